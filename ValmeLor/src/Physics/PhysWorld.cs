/*
 * Wraps a Box2D world for a game that works in pixel units. It converts pixel coordinates to
 * meters, builds static, kinematic and dynamic bodies and joints, and records every body and joint
 * it creates so they can be torn down together. InitializePhysics must run first: it creates the
 * world and the debug drawer, and until then the construct methods return null. Each frame,
 * StepWorld updates the entities, advances the world in a fixed number of substeps and reports
 * contacts between entity-owned bodies to both entities. It then removes dead entities together
 * with the joints on their bodies. Destroy tears down the entities and their joints, destroys the
 * tracked bodies and empties both lists, but keeps the world itself.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using ValmeLor.Utility;
using Box2D.XNA;

namespace ValmeLor.Physics
{
    /// <summary>
    /// Holds one Box2D world plus the lists that track what was built in it. All geometry passed to
    /// the construct methods is in pixels and is divided by m_PixelToMeterRatio before it reaches
    /// Box2D. Rotation angles are passed straight through, so they are in radians.
    /// </summary>
    public class PhysWorld
    {
        /// <summary>
        /// Number of pixels per Box2D meter, used by both PTM and MTP. The field is static and
        /// public, so changing it affects every later conversion in every instance, but it does not
        /// rescale bodies that already exist.
        /// </summary>
        public static float m_PixelToMeterRatio = 32.0f;
        /// <summary>
        /// Extra factor that only MTP applies. A value converted with PTM and then back with MTP
        /// therefore comes out 1.5 times larger: 64 px becomes 2 m, and 2 m becomes 96.
        /// </summary>
        public static float m_Scale = 1.5f;

        #region Variables
        /// <summary>
        /// Created only by InitializePhysics. Every construct method checks this field for null,
        /// but StepWorld and DrawDebugPhysics use it without a check.
        /// </summary>
        protected World m_physWorld;

        /// <summary>
        /// Applied as a positive Y component, so bodies accelerate toward increasing Y, which is
        /// downward in XNA screen coordinates. The value is read once, when the world is created.
        /// </summary>
        protected float m_Gravity = 12.81f;
        /// <summary>
        /// Assigned to the world in InitializePhysics and flushed after each DrawDebugData call in
        /// DrawDebugPhysics.
        /// </summary>
        protected DebugDraw m_DebugDraw;

        protected int m_PositionIterators;
        protected int m_VelocityIterators;
        /// <summary>
        /// Number of Box2D steps StepWorld runs per call. The contact callbacks run once for each
        /// of these steps.
        /// </summary>
        protected int m_UpdateRate;
        /// <summary>
        /// Fixed time span handed to each Box2D step. StepWorld ignores its dTime argument for
        /// stepping, so simulated time per call is m_UpdateRate × m_StepRate. For example, 2 steps
        /// of 1/120 s give 1/60 s.
        /// </summary>
        protected float m_StepRate;

        /// <summary>
        /// Entities updated each StepWorld and dropped once IsAlive returns false. The list is
        /// protected, so derived classes can fill it.
        /// </summary>
        protected List<Entity> m_Entities;
        /// <summary>
        /// Every body made by the construct methods is added here, so that Destroy can remove it
        /// from the world.
        /// </summary>
        protected List<Box2D.XNA.Body> m_physBodies;
        /// <summary>
        /// Joints made here. The list is scanned when an entity dies, so that joints referring to
        /// its body can be destroyed before the entity is.
        /// </summary>
        protected List<Joint> m_physJoints;
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Creates only the tracking lists. The world stays null until InitializePhysics runs,
        /// which makes every construct method return null until then.
        /// </summary>
        public PhysWorld()
        {
            m_Entities = new List<Entity>();
            m_physBodies = new List<Box2D.XNA.Body>();
            m_physJoints = new List<Joint>();
        }
        #endregion

        #region Unit Converters
        /// <summary>
        /// Converts pixels to meters by dividing by the ratio only. With the default ratio of 32,
        /// 48 px gives 1.5 m.
        /// </summary>
        public static float PTM(float input)
        {
            return input / m_PixelToMeterRatio;
        }

        /// <summary>
        /// Converts meters to pixels, applying both the ratio and m_Scale. With the defaults, 1 m
        /// gives 32 × 1.5 = 48.
        /// </summary>
        public static float MTP(float input)
        {
            return input * m_PixelToMeterRatio * m_Scale;
        }

        /// <summary>
        /// Applies the same conversion as the float overload to each component, so (1, 2) m becomes
        /// (48, 96) with the defaults.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 MTP(Microsoft.Xna.Framework.Vector2 input)
        {
            return new Microsoft.Xna.Framework.Vector2(input.X * m_PixelToMeterRatio * m_Scale, input.Y * m_PixelToMeterRatio * m_Scale);
        }
        #endregion

        #region Initialization/Clear
        /// <summary>
        /// Returns null before InitializePhysics has run.
        /// </summary>
        public World GetPhysicsWorldInstance()
        {
            return m_physWorld;
        }

        /// <summary>
        /// Creates the world with sleeping disabled, which is the false argument, and stores the
        /// step settings that StepWorld uses. Calling it again replaces the world without touching
        /// bodies in the old one or the tracking lists. It is virtual, so a derived class can
        /// extend the setup. It always returns true.
        /// </summary>
        public virtual bool InitializePhysics(int updateRate, float stepRate, int positionIterators, int velocityIterators)
        {
            m_physWorld = new World(new Vector2(0.0f, m_Gravity), false);
            
            // Stored values take effect on the next StepWorld; nothing is validated. An updateRate
            // of 0 or less means StepWorld never advances the world.
            m_UpdateRate = updateRate;
            m_StepRate = stepRate;
            m_PositionIterators = positionIterators;
            m_VelocityIterators = velocityIterators;

            #region Debug Drawing
            // The same DebugDraw object is both attached to the world and kept in the field, so
            // DrawDebugPhysics can flush what the world drew into it.
            m_physWorld.DebugDraw = m_DebugDraw = new DebugDraw();
            // Turns on shapes, joints, bounding boxes, broad-phase pairs and centers of mass for
            // debug output.
            m_DebugDraw.Flags = DebugDrawFlags.Shape | DebugDrawFlags.Joint | DebugDrawFlags.AABB | DebugDrawFlags.Pair | DebugDrawFlags.CenterOfMass;
            #endregion

            return true;
        }

        /// <summary>
        /// Tears everything down in dependency order: joints on each entity's body, then the
        /// entity, then the remaining tracked bodies. The world object survives, so new bodies can
        /// be built afterwards without calling InitializePhysics again.
        /// </summary>
        public void Destroy()
        {
            #region Entities
            // Walks backwards so RemoveAt(i) does not shift entities that are still to be visited.
            for (int i = m_Entities.Count - 1; i >= 0; i--)
            {
                // Joints are scanned backwards too, because DestroyDistanceJoint removes entries
                // from m_physJoints during the loop.
                for(int j = m_physJoints.Count - 1; j >= 0; j--)
                {
                    if (m_physJoints[j].GetBodyA() == m_Entities[i].GetBody() ||
                        m_physJoints[j].GetBodyB() == m_Entities[i].GetBody())
                    {
                        // Joints that refer to this entity's body are destroyed before the
                        // entity's own Destroy runs.
                        DestroyDistanceJoint(m_physJoints[j] as DistanceJoint);
                    }
                }
                // The entity's own Destroy runs before it leaves the list.
                m_Entities[i].Destroy();
                m_Entities.RemoveAt(i);
            }
            #endregion

            #region Free Bodies
            // Destroys each body in the tracking list through the world.
            foreach (Box2D.XNA.Body body in m_physBodies)
            {
                m_physWorld.DestroyBody(body);
            }
            #endregion

            // The lists are emptied only after the world calls, so a later build starts with empty
            // tracking.
            m_physJoints.Clear();
            m_physBodies.Clear();
        }
        #endregion

        #region World Stepping
        /// <summary>
        /// Advances one frame in three phases that must stay in this order. First, each entity
        /// updates with dTime. Next, m_UpdateRate fixed steps run, each followed by a contact scan.
        /// Last, dead entities are removed once, so an entity that dies mid-frame still receives
        /// contact callbacks for the remaining substeps. It is virtual and always returns true.
        /// </summary>
        public virtual bool StepWorld(float dTime)
        {
            #region Update Entities
            // A foreach loop, so an entity's Update must not add to or remove from m_Entities;
            // removal is done afterwards by RemoveDeadEntities.
            foreach (Entity ent in m_Entities)
            {
                ent.Update(dTime);
            }
            #endregion

            #region Update Physics
            for (int i = 0; i < m_UpdateRate; i++)
            {
                // The library call takes velocity iterations before position iterations, which is
                // the reverse of the order used in InitializePhysics' parameters.
                m_physWorld.Step(m_StepRate, m_VelocityIterators, m_PositionIterators);

                #region Collision Detection
                // The world's contact list holds every pair whose bounding boxes overlap, not only
                // pairs whose shapes touch, so both branches below run on every substep for every
                // listed pair.
                Contact current = m_physWorld.GetContactList();
                while (current != null)
                {
                    // Touching pairs produce CollidedWith on each substep for as long as they
                    // touch, not only on the first one. With m_UpdateRate 3, a resting contact
                    // produces three calls per entity per frame.
                    if (current.IsTouching())
                    {
                        // Entities are found through the body's user data. Bodies without an
                        // Entity there, such as the static lines built here, make the cast return
                        // null and are skipped.
                        Entity entityA = current.GetFixtureA().GetBody().GetUserData() as Entity;
                        Entity entityB = current.GetFixtureB().GetBody().GetUserData() as Entity;
                        // Skips pairs where either side has no entity, and pairs of fixtures on
                        // the same entity's body.
                        if (entityA != entityB && entityA != null && entityB != null)
                        {
                            // Both calls pass the fixtures in the world's A, B order, whichever
                            // entity is receiving the call. A receiver must compare the fixtures
                            // with its own body to tell which is its own.
                            entityA.CollidedWith(entityB, current.GetFixtureA(), current.GetFixtureB());
                            entityB.CollidedWith(entityA, current.GetFixtureA(), current.GetFixtureB());
                        }
                    }
                    else
                    {
                        // Pairs whose bounding boxes overlap but whose shapes do not touch produce
                        // EndedCollisionWith on every substep while they stay in the list, not
                        // just once when a touch ends.
                        Entity entityA = current.GetFixtureA().GetBody().GetUserData() as Entity;
                        Entity entityB = current.GetFixtureB().GetBody().GetUserData() as Entity;
                        if (entityA != entityB && entityA != null && entityB != null)
                        {
                            entityA.EndedCollisionWith(entityB, current.GetFixtureA(), current.GetFixtureB());
                            entityB.EndedCollisionWith(entityA, current.GetFixtureA(), current.GetFixtureB());
                        }
                    }
                    // Moves to the next contact in the world's contact list.
                    current = current.GetNext();
                }
                #endregion
            }

            // Runs once per frame, after all substeps, so that bodies are never destroyed while
            // the contact list is being walked.
            RemoveDeadEntities();
            #endregion

            return true;
        }

        /// <summary>
        /// Removes entities for which IsAlive returns false, and the joints on their bodies. It
        /// runs backwards over both lists for the same reason as Destroy: RemoveAt and joint
        /// removal shift the entries that follow.
        /// </summary>
        private void RemoveDeadEntities()
        {

            #region Remove Entities
            if (m_Entities.Count > 0)
            {
                for (int i = m_Entities.Count - 1; i >= 0; i--)
                {
                    // Dead entities are detected here; live ones stay in the list untouched.
                    if (m_Entities[i] == null || !m_Entities[i].IsAlive())
                    {
                        #region Remove Joints
                        // The joint scan runs before the entity's Destroy, so a joint still refers
                        // to a body when it is destroyed.
                        for (int j = m_physJoints.Count - 1; j >= 0; j--)
                        {
                            if (m_physJoints[j].GetBodyA() == m_Entities[i].GetBody() ||
                                m_physJoints[j].GetBodyB() == m_Entities[i].GetBody())
                            {
                                DestroyDistanceJoint(m_physJoints[j] as DistanceJoint);
                            }
                        }
                        #endregion

                        #region Remove Entitiy, Destroy Body
                        // Same teardown as in Destroy: the entity's Destroy runs first, then its
                        // slot is removed.
                        m_Entities[i].Destroy();
                        m_Entities.RemoveAt(i);
                        #endregion
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Debug Draw
        /// <summary>
        /// Requires InitializePhysics to have run, because both the world and the drawer are used
        /// without checks. The world emits its debug geometry into m_DebugDraw, and the two Finish
        /// calls then flush the shapes and the text that were collected.
        /// </summary>
        public void DrawDebugPhysics()
        {
            m_physWorld.DrawDebugData();

            m_DebugDraw.FinishDrawShapes();
            m_DebugDraw.FinishDrawString();
        }
        #endregion

        #region Construct Physics Bodies
        /// <summary>
        /// Builds a static body with a single edge fixture from (x1, y1) to (x2, y2) in pixels. The
        /// body sits at the world origin, so the endpoints are world coordinates. It returns null
        /// if the world does not exist or creation throws; a thrown exception is passed to
        /// Monitor.HandleException.
        /// </summary>
        public Box2D.XNA.Body ConstructStaticLineBody(float x1, float y1, float x2, float y2)
        {
            // Any endpoint exactly at (0, 0) is rejected. A line from (0, 0) to (100, 0) returns
            // null, while one from (1, 0) to (100, 0) is built.
            if ((x1 == 0 && y1 == 0) || (x2 == 0 && y2 == 0))
            {
                return null;
            }

            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef lineDef = new Box2D.XNA.BodyDef();
                    lineDef.type = Box2D.XNA.BodyType.Static;

                    PolygonShape poly = new PolygonShape();
                    // The endpoints are converted with PTM. With the default ratio, (64, 32) to
                    // (128, 32) becomes (2, 1) to (4, 1) m.
                    poly.SetAsEdge(new Microsoft.Xna.Framework.Vector2(PTM(x1), PTM(y1)), new Microsoft.Xna.Framework.Vector2(PTM(x2), PTM(y2)));

                    FixtureDef fixture = new FixtureDef();
                    fixture.shape = poly;
                    // Full friction and no bounce, the same surface settings
                    // ConstructStaticLineFixture uses.
                    fixture.friction = 1.0f;
                    fixture.restitution = 0.0f;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(lineDef);
                    newBody.CreateFixture(fixture);
                    // Tracked so Destroy removes it. No user data is set, so StepWorld's contact
                    // reporting ignores this body.
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one static body at the origin with an edge fixture for each consecutive pair of
        /// pixel vertices. Four vertices give up to three edges. Fewer than two vertices give a
        /// body with no fixtures, which is still tracked and returned. A null array throws inside
        /// the try, and the method then returns null.
        /// </summary>
        public Box2D.XNA.Body ConstructStaticLineBodyList(Microsoft.Xna.Framework.Vector2[] vertices)
        {
            if (m_physWorld != null)
            {
                try
                {
                    BodyDef def = new BodyDef();
                    def.type = BodyType.Static;
                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(def);

                    for (int i = 1; i < vertices.Length; i++)
                    {
                        // Each segment reuses ConstructStaticLineFixture, which returns null for
                        // zero-length segments and for endpoints at (0, 0). Those segments are
                        // skipped while the rest of the chain is still built.
                        FixtureDef fixture = ConstructStaticLineFixture(vertices[i - 1].X, vertices[i - 1].Y, vertices[i].X, vertices[i].Y);
                        if (fixture != null)
                        {
                            newBody.CreateFixture(fixture);
                        }
                    }

                    // Added to the tracking list once, however many fixtures it carries.
                    m_physBodies.Add(newBody);
                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an unattached edge fixture definition in meters for a pixel segment, or null.
        /// The caller must attach it with CreateFixture. Although it builds no body, it returns
        /// null while the world does not exist.
        /// </summary>
        public FixtureDef ConstructStaticLineFixture(float x1, float y1, float x2, float y2)
        {
            // Same origin rule as ConstructStaticLineBody: any endpoint exactly at (0, 0) yields
            // null.
            if ((x1 == 0 && y1 == 0) || (x2 == 0 && y2 == 0))
            {
                return null;
            }

            // A zero-length segment, such as (5, 5) to (5, 5), also yields null, so that no
            // degenerate edge is handed to Box2D.
            if (x1 == x2 && y1 == y2)
            {
                return null;
            }

            if (m_physWorld != null)
            {
                try
                {
                    PolygonShape poly = new PolygonShape();
                    poly.SetAsEdge(new Microsoft.Xna.Framework.Vector2(PTM(x1), PTM(y1)), new Microsoft.Xna.Framework.Vector2(PTM(x2), PTM(y2)));

                    FixtureDef fixture = new FixtureDef();
                    fixture.shape = poly;
                    fixture.friction = 1.0f;
                    fixture.restitution = 0.0f;

                    return fixture;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a dynamic circle centered at (x, y) in pixels. The radius is converted too, so a
        /// 16 px radius becomes 0.5 m with the default ratio. Density, friction and restitution are
        /// passed to Box2D unchanged. The method returns null if the world does not exist or an
        /// exception is caught.
        /// </summary>
        public Box2D.XNA.Body ConstructCircularDynamicBody(float x, float y, float radius, float density, float friction, float restitution)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef circleDef = new Box2D.XNA.BodyDef();
                    circleDef.type = Box2D.XNA.BodyType.Dynamic;
                    circleDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));

                    FixtureDef fixture = new FixtureDef();
                    CircleShape circle = new CircleShape();
                    circle._radius = PTM(radius);
                    fixture.shape = circle;
                    fixture.density = density;
                    fixture.friction = friction;
                    fixture.restitution = restitution;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(circleDef);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Same construction as ConstructCircularDynamicBody, but the body is static, so it never
        /// moves. Box2D ignores density for static bodies.
        /// </summary>
        public Box2D.XNA.Body ConstructCircularStaticBody(float x, float y, float radius, float density, float friction, float restitution)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef circleDef = new Box2D.XNA.BodyDef();
                    circleDef.type = Box2D.XNA.BodyType.Static;
                    circleDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));

                    FixtureDef fixture = new FixtureDef();
                    CircleShape circle = new CircleShape();
                    circle._radius = PTM(radius);
                    fixture.shape = circle;
                    fixture.density = density;
                    fixture.friction = friction;
                    fixture.restitution = restitution;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(circleDef);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a static box centered at (x, y), even though the name gives no body type.
        /// SetAsBox takes half extents, which is why width and height are halved before conversion:
        /// a 64 × 32 px box gets half extents of 1 m and 0.5 m. Pass sensor as true to get overlap
        /// reports with no collision response.
        /// </summary>
        public Box2D.XNA.Body ConstructRectangleBody(float x, float y, float width, float height, float angle, float density, float friction, float restitution, bool sensor)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef rectDef = new Box2D.XNA.BodyDef();
                    rectDef.type = Box2D.XNA.BodyType.Static;
                    rectDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    rectDef.angle = angle;

                    FixtureDef fixture = new FixtureDef();
                    PolygonShape rectangle = new PolygonShape();
                    // Halves before converting: PTM(width / 2) equals PTM(width) / 2.
                    rectangle.SetAsBox(PTM(width / 2), PTM(height / 2));
                    fixture.shape = rectangle;
                    fixture.density = density;
                    fixture.friction = friction;
                    fixture.restitution = restitution;
                    fixture.isSensor = sensor;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(rectDef);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Same box geometry as ConstructRectangleBody, but kinematic: it moves only by the
        /// velocity set on it, is not affected by gravity or collisions, and always builds a solid
        /// fixture.
        /// </summary>
        public Box2D.XNA.Body ConstructKinematicRectangleBody(float x, float y, float width, float height, float angle, float density, float friction, float restitution)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef rectDef = new Box2D.XNA.BodyDef();
                    rectDef.type = Box2D.XNA.BodyType.Kinematic;
                    rectDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    rectDef.angle = angle;

                    FixtureDef fixture = new FixtureDef();
                    PolygonShape rectangle = new PolygonShape();
                    rectangle.SetAsBox(PTM(width / 2), PTM(height / 2));
                    fixture.shape = rectangle;
                    fixture.density = density;
                    fixture.friction = friction;
                    fixture.restitution = restitution;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(rectDef);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Dynamic box with an explicit collision group. In Box2D, fixtures that share a positive
        /// groupIndex always collide, fixtures that share a negative one never collide, and 0 falls
        /// back to category and mask filtering.
        /// </summary>
        public Box2D.XNA.Body ConstructDynamicRectangleBody(float x, float y, float width, float height, float angle, float density, float friction, float restitution, short filter)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef rectDef = new Box2D.XNA.BodyDef();
                    rectDef.type = Box2D.XNA.BodyType.Dynamic;
                    rectDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    rectDef.angle = angle;

                    FixtureDef fixture = new FixtureDef();
                    PolygonShape rectangle = new PolygonShape();
                    rectangle.SetAsBox(PTM(width / 2), PTM(height / 2));
                    fixture.shape = rectangle;
                    fixture.density = density;
                    fixture.friction = friction;
                    fixture.restitution = restitution;
                    // The short is written straight into the fixture filter. The overload without
                    // a filter passes 0, so normal filtering applies there.
                    fixture.filter.groupIndex = filter;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(rectDef);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Static sensor body centered at (x, y). Despite the name, its shape is a square:
        /// SetAsBox(reach, reach) uses reach as the half extent, so a reach of 32 px gives a 2 m ×
        /// 2 m area. Being a sensor, it reports overlaps but pushes nothing.
        /// </summary>
        public Box2D.XNA.Body ConstructFanShapedBody(float x, float y, float reach, float angle)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef sense = new Box2D.XNA.BodyDef();
                    sense.type = Box2D.XNA.BodyType.Static;
                    sense.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    sense.angle = angle;

                    FixtureDef fixture = new FixtureDef();
                    PolygonShape rectangle = new PolygonShape();
                    rectangle.SetAsBox(PTM(reach), PTM(reach));
                    fixture.shape = rectangle;
                    fixture.density = 1;
                    fixture.friction = 0.0f;
                    fixture.isSensor = true;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(sense);
                    newBody.CreateFixture(fixture);
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience overload that uses group index 0, so the box takes part in ordinary
        /// filtering.
        /// </summary>
        public Box2D.XNA.Body ConstructDynamicRectangleBody(float x, float y, float width, float height, float angle, float density, float friction, float restitution)
        {
            return ConstructDynamicRectangleBody(x, y, width, height, angle, density, friction, restitution, 0x0000);
        }

        /// <summary>
        /// Dynamic version of the barrel shape; see ConstructBarrelBody.
        /// </summary>
        public Box2D.XNA.Body ConstructDynamicBarrelBody(float x, float y, float scaleX, float scaleY)
        {
            return ConstructBarrelBody(x, y, scaleX, scaleY, Box2D.XNA.BodyType.Dynamic);
        }
        /// <summary>
        /// Static version of the barrel shape; see ConstructBarrelBody.
        /// </summary>
        public Box2D.XNA.Body ConstructStaticBarrelBody(float x, float y, float scaleX, float scaleY)
        {
            return ConstructBarrelBody(x, y, scaleX, scaleY, Box2D.XNA.BodyType.Static);
        }

        /// <summary>
        /// The cannon shape is offered only as a static body here.
        /// </summary>
        public Box2D.XNA.Body ConstructStaticCannonBody(float x, float y, float scaleX, float scaleY)
        {
            return ConstructCannonBody(x, y, scaleX, scaleY, Box2D.XNA.BodyType.Static);
        }

        /// <summary>
        /// Builds a container from four fixtures on one body: two walls, a floor and a sensor strip
        /// inside. Outline coordinates are in pixels before scaling. X values scale with scaleX,
        /// and most Y values with scaleY. The body is rotated by π, so every local offset is
        /// mirrored through (x, y): the floor ends up on the side of decreasing Y and the open top
        /// on increasing Y.
        /// </summary>
        private Box2D.XNA.Body ConstructBarrelBody(float x, float y, float scaleX, float scaleY, Box2D.XNA.BodyType type)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef barrelDef = new Box2D.XNA.BodyDef();
                    barrelDef.type = type;
                    barrelDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    // A half turn in radians. The local +Y direction of the outline points to
                    // world −Y after this rotation.
                    barrelDef.angle = MathHelper.Pi;

                    // Left wall, 1 × scaleX px thick. Its bottom edge sits at a fixed 0.5 px,
                    // which is not scaled, and its outer corner reaches 4 × scaleY against 3.5 ×
                    // scaleY inside, so the top edge slopes. The vertices are listed
                    // counter-clockwise, which Box2D's polygon set-up expects.
                    FixtureDef left = CreatePolyShape( new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-3.0f * scaleX), PTM(0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(3.5f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-3.0f * scaleX), PTM(4.0f * scaleY))
                    }, 10.0f);
                    left.isSensor = false;

                    // Mirror of the left wall about local x = 0, again listed counter-clockwise.
                    FixtureDef right = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(3.0f * scaleX), PTM(0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(3.0f * scaleX), PTM(4.0f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(3.5f * scaleY))
                    }, 10.0f);
                    right.isSensor = false;

                    // Floor between the walls, spanning 4 × scaleX. It runs from a fixed 0.2 px to
                    // 1 × scaleY, so it overlaps the wall bottoms.
                    FixtureDef bottom = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(0.2f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(0.2f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(1.0f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(1.0f * scaleY))
                    }, 30.0f);
                    bottom.isSensor = false;

                    // Sensor strip just above the floor, 1 × scaleX wide, from 1 × scaleY to 1.8 ×
                    // scaleY. It reports bodies resting inside the container without pushing them.
                    FixtureDef inside = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-0.5f * scaleX), PTM(1.0f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(0.5f * scaleX), PTM(1.0f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(0.5f * scaleX), PTM(1.8f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-0.5f * scaleX), PTM(1.8f * scaleY))
                    }, 0.0f);
                    inside.isSensor = true;

                    // These assignments replace the friction passed to CreatePolyShape, so the
                    // walls and the floor all end at 10. Only the sensor keeps its value of 0.
                    left.friction = 10.0f;
                    right.friction = 10.0f;
                    bottom.friction = 10.0f;

                    // The body is created after all fixture definitions are ready, so a failure
                    // while building the definitions leaves nothing in the world.
                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(barrelDef);

                    newBody.CreateFixture(left);
                    newBody.CreateFixture(right);
                    newBody.CreateFixture(bottom);
                    newBody.CreateFixture(inside);

                    // One tracked body carries all four fixtures, so contacts with any of them
                    // report that single body.
                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Same four-fixture layout as ConstructBarrelBody, with a lower outline. The walls run
        /// from a fixed −0.5 px to 2.5 × scaleY, the floor is only 0.1 × scaleY thick, and the
        /// sensor strip is 2 × scaleX wide, between 0.7 × scaleY and 1.1 × scaleY. The body is
        /// rotated by π as well.
        /// </summary>
        private Box2D.XNA.Body ConstructCannonBody(float x, float y, float scaleX, float scaleY, Box2D.XNA.BodyType type)
        {
            if (m_physWorld != null)
            {
                try
                {
                    Box2D.XNA.BodyDef barrelDef = new Box2D.XNA.BodyDef();
                    barrelDef.type = type;
                    barrelDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    barrelDef.angle = MathHelper.Pi;

                    // Left wall; its bottom edge extends below local y = 0 by a fixed 0.5 px.
                    FixtureDef left = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-3.0f * scaleX), PTM(-0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(-0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(2.0f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-3.0f * scaleX), PTM(2.5f * scaleY))
                    }, 10.0f);
                    left.isSensor = false;

                    // Mirror of the left wall about local x = 0.
                    FixtureDef right = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(-0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(3.0f * scaleX), PTM(-0.5f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(3.0f * scaleX), PTM(2.5f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(2.0f * scaleY))
                    }, 10.0f);
                    right.isSensor = false;

                    // Thin floor from 0.2 px to 0.3 × scaleY. When scaleY is below about 0.67, the
                    // top edge falls below the bottom edge.
                    FixtureDef bottom = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(0.2f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(0.2f)),
                        new Microsoft.Xna.Framework.Vector2(PTM(2.0f * scaleX), PTM(0.3f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * scaleX), PTM(0.3f * scaleY))
                    }, 0.0f);
                    bottom.isSensor = false;

                    // Sensor strip above the floor, detecting bodies that sit inside the cannon.
                    FixtureDef inside = CreatePolyShape(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-1.0f * scaleX), PTM(0.7f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(1.0f * scaleX), PTM(0.7f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(1.0f * scaleX), PTM(1.1f * scaleY)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-1.0f * scaleX), PTM(1.1f * scaleY))
                    }, 0.0f);
                    inside.isSensor = true;

                    // As in the barrel, the walls and floor end at friction 10 whatever value was
                    // given to CreatePolyShape.
                    left.friction = 10.0f;
                    right.friction = 10.0f;
                    bottom.friction = 10.0f;

                    Box2D.XNA.Body newBody = m_physWorld.CreateBody(barrelDef);

                    newBody.CreateFixture(left);
                    newBody.CreateFixture(right);
                    newBody.CreateFixture(bottom);
                    newBody.CreateFixture(inside);

                    m_physBodies.Add(newBody);

                    return newBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps caller-supplied vertices, which must already be in meters, in a polygon fixture
        /// definition. Box2D expects a convex outline listed counter-clockwise. Density is fixed at
        /// 10 and friction comes from the argument; callers can still change the returned
        /// definition before attaching it.
        /// </summary>
        public FixtureDef CreatePolyShape(Microsoft.Xna.Framework.Vector2[] verts, float frictionLevel)
        {
            PolygonShape Shape = new PolygonShape();
            // Uses the whole array as the vertex count.
            Shape.Set(verts, verts.Length);

            FixtureDef fix = new FixtureDef()
            {
                shape = Shape,
                density = 10.0f,
                friction = frictionLevel
            };
            return fix;
        }

        /// <summary>
        /// Links two bodies at anchor points given in each body's local frame, in meters; no PTM is
        /// applied here. Initialize turns the anchors into world points and takes their current
        /// distance as the rest length. A null body throws inside the try and the method returns
        /// null.
        /// </summary>
        public DistanceJoint ConstructDistanceJoint(Box2D.XNA.Body bodyA, Box2D.XNA.Body bodyB, Microsoft.Xna.Framework.Vector2 offsetA, Microsoft.Xna.Framework.Vector2 offsetB)
        {
            if (m_physWorld != null)
            {
                try
                {
                    DistanceJointDef jointDef = new DistanceJointDef();
                    // GetWorldPoint applies each body's current position and rotation. An offset
                    // of (0, 0) means the body origin.
                    jointDef.Initialize(bodyA, bodyB, bodyA.GetWorldPoint(offsetA), bodyB.GetWorldPoint(offsetB));
                    // The two linked bodies still collide with each other.
                    jointDef.collideConnected = true;
                    DistanceJoint joint = m_physWorld.CreateJoint(jointDef) as DistanceJoint;

                    // Tracked so RemoveDeadEntities and Destroy can find it by its bodies.
                    m_physJoints.Add(joint);

                    return joint;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the joint from tracking and from the world. A null argument skips the world
        /// call, and a caught exception is passed to Monitor.HandleException. The world must exist
        /// for either step to run.
        /// </summary>
        public void DestroyDistanceJoint(DistanceJoint joint)
        {
            if (m_physWorld != null)
            {
                try
                {
                    // Removed from the list first, so the list is cleared even if the world call
                    // that follows throws.
                    m_physJoints.Remove(joint);
                    if (joint != null)
                    {
                        m_physWorld.DestroyJoint(joint);
                    }
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
        }

        /// <summary>
        /// Builds a seesaw: a dynamic plank and a static fulcrum, both created at (x, y), joined by
        /// a revolute joint. pivot is a fraction along the plank where it turns, with 0.5 as the
        /// center. The plank is returned; the fulcrum and the joint are only tracked. The
        /// restitution argument is not applied to any fixture.
        /// </summary>
        public Box2D.XNA.Body ConstructSeesaw(float x, float y, float width, float height, float angle, float density, float friction, float restitution, float pivot)
        {
            if (m_physWorld != null)
            {
                try
                {
                    #region Variable Setup
                    BodyDef barrelDef = new BodyDef();
                    // The plank is created as dynamic so it can turn.
                    barrelDef.type = BodyType.Dynamic;
                    barrelDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    Box2D.XNA.Body barrelBody = m_physWorld.CreateBody(barrelDef);

                    // The same definition is reused: CreateBody reads it at the time of the call,
                    // so changing the type afterwards gives a static fulcrum at the same position
                    // and leaves the plank unchanged.
                    barrelDef.type = BodyType.Static;
                    Box2D.XNA.Body fulcrumBody = m_physWorld.CreateBody(barrelDef);

                    FixtureDef barrelFixture = new FixtureDef();
                    FixtureDef fulcrumFixture = new FixtureDef();

                    RevoluteJointDef joint = new RevoluteJointDef();
                    #endregion

                    #region Fixture Construction
                    /* Barrel */
                    PolygonShape barrel = new PolygonShape();
                    // Plank box centered on the body; the half extents are half the pixel width
                    // and height, converted.
                    barrel.SetAsBox(PTM(width / 2), PTM(height / 2));
                    barrelFixture.shape = barrel;
                    barrelFixture.density = density;
                    barrelFixture.friction = friction;

                    /* Foot */
                    CircleShape fulcrum = new CircleShape();
                    // Shifts the fraction so that it is measured from the plank's center. Pivot 0
                    // becomes −0.5, the left end; 1 becomes 0.5, the right end; 0.5 becomes 0, the
                    // middle. For example, width 200 and pivot 0.75 give an offset of 0.25 × 200 =
                    // 50 px, which is about 1.56 m.
                    pivot -= 0.5f; // position correction due to object origin alignment!
                    // The fulcrum circle is placed at that offset along local X on the static
                    // body.
                    fulcrum._p = new Microsoft.Xna.Framework.Vector2(PTM(pivot * width), 0.0f);
                    fulcrum._radius = PTM(height / 2);
                    fulcrumFixture.shape = fulcrum;
                    fulcrumFixture.density = 100.0f;
                    fulcrumFixture.friction = 1000.0f;
                    // A sensor, so the fulcrum never pushes the plank. Only the joint holds the
                    // plank in place.
                    fulcrumFixture.isSensor = true;

                    barrelBody.CreateFixture(barrelFixture);
                    fulcrumBody.CreateFixture(fulcrumFixture);
                    #endregion

                    #region Weld Construction
                    // The anchor is the fulcrum's center shifted by the same offset as the circle,
                    // so the hinge lands on the circle's center.
                    Microsoft.Xna.Framework.Vector2 anchor = fulcrumBody.GetWorldCenter();
                    anchor.X += PTM(pivot * width);
                    joint.Initialize(barrelBody, fulcrumBody, anchor);
                    // Keeps the plank and the fulcrum from colliding where they overlap at the
                    // hinge.
                    joint.collideConnected = false;
                    Box2D.XNA.Joint pivotJoint = m_physWorld.CreateJoint(joint);
                    // The plank's angle is applied only after the joint has stored its anchors
                    // from the unrotated pose. The plank is also moved to the fulcrum's center.
                    barrelBody.SetTransform(fulcrumBody.GetWorldCenter(), angle);
                    #endregion

                    m_physBodies.Add(barrelBody);
                    m_physBodies.Add(fulcrumBody);
                    // Tracked so that removing an entity on either body also removes this joint.
                    m_physJoints.Add(pivotJoint);
                    
                    return barrelBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a static pressure-switch shape: a solid base with a thin sensor plate on top,
        /// both on one rotated body. For width 10 and height 20 px, the base spans x −20 to 20 and
        /// y 0 to 20, and the plate spans x −10 to 10 and y 20 to 22. The density argument is set
        /// on both fixtures, although the body is static.
        /// </summary>
        public Box2D.XNA.Body ConstructSwitch(float x, float y, float width, float height, float angle, float density, float friction)
        {
            if (m_physWorld != null)
            {
                try
                {
                    #region Variable Setup
                    BodyDef barrelDef = new BodyDef();
                    barrelDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    barrelDef.type = BodyType.Static;
                    barrelDef.angle = angle;

                    Box2D.XNA.Body barrelBody = m_physWorld.CreateBody(barrelDef);

                    FixtureDef barrelFixture = new FixtureDef();
                    FixtureDef plateFixture = new FixtureDef();
                    #endregion

                    #region Fixture Construction
                    /* Barrel */
                    PolygonShape barrel = new PolygonShape();
                    // The base is four times the width wide and one height tall, listed
                    // counter-clockwise.
                    barrel.Set(new Microsoft.Xna.Framework.Vector2[4]{
                         new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(0.0f)),
                         new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(0.0f)),
                         new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(1.0f*height)),
                         new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(1.0f*height)),
                    }
                    , 4);
                    barrelFixture.shape = barrel;
                    barrelFixture.density = density;
                    barrelFixture.friction = friction;
                    barrelFixture.isSensor = false;

                    /* Foot */
                    PolygonShape plate = new PolygonShape();
                    // The plate starts exactly at the base's top edge and rises 0.1 × height, half
                    // as wide as the base.
                    plate.Set(new Microsoft.Xna.Framework.Vector2[4]{
                        new Microsoft.Xna.Framework.Vector2(PTM(-1 * width), PTM(1*height)),
                        new Microsoft.Xna.Framework.Vector2(PTM(1 * width), PTM(1*height)),
                        new Microsoft.Xna.Framework.Vector2(PTM(1 * width), PTM(1.1f*height)),
                        new Microsoft.Xna.Framework.Vector2(PTM(-1 * width), PTM(1.1f*height))
                    }
                    , 4);
                    plateFixture.shape = plate;
                    plateFixture.density = density;
                    // No friction on the plate; as a sensor, it reports bodies that press onto it
                    // without blocking them.
                    plateFixture.friction = 0.0f;
                    plateFixture.isSensor = true;

                    barrelBody.CreateFixture(barrelFixture);
                    barrelBody.CreateFixture(plateFixture);
                    #endregion

                    m_physBodies.Add(barrelBody);

                    return barrelBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a trapdoor: two static lock posts and two dynamic door panels, all created at (x,
        /// y) and sized from w and h in pixels. Each door hangs on a revolute pivot limited to
        /// ±90°. Three distance joints hold the doors shut: each door to its post, and the doors to
        /// each other. The doors and those three joints are returned through out parameters, and
        /// destroying the joints leaves only the limited pivots holding the doors.
        /// </summary>
        public void ConstructTrapdoor(float x, float y, float w, float h, out Box2D.XNA.Body leftDoor, out Box2D.XNA.Body rightDoor, out Box2D.XNA.DistanceJoint lockA, out Box2D.XNA.DistanceJoint lockB, out Box2D.XNA.DistanceJoint lockC)
        {
            // Every out parameter gets a value before the world check, as C# requires on all
            // paths. If creation throws midway, bodies and joints made before the failure keep
            // their values.
            lockA = lockB = lockC = null;
            leftDoor = rightDoor = null;
            if (m_physWorld != null)
            {
                try
                {
                    #region Variable Space
                    BodyDef staticBodyDef = new BodyDef();
                    staticBodyDef.type = BodyType.Static;
                    staticBodyDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));

                    #region Static Doors
                    // Both posts use the same static definition, so they start at the same
                    // position; their fixtures are offset to the left and right.
                    Box2D.XNA.Body lockBody = m_physWorld.CreateBody(staticBodyDef);
                    Box2D.XNA.Body lockBodyB = m_physWorld.CreateBody(staticBodyDef);

                    FixtureDef lockFixture = new FixtureDef();
                    FixtureDef lockFixtureB = new FixtureDef();

                    Microsoft.Xna.Framework.Vector2[] verts = new Microsoft.Xna.Framework.Vector2[4];
                    PolygonShape lockShape = new PolygonShape();
                    PolygonShape lockShapeB = new PolygonShape();
                    // Left post: a thin strip from −w/2 to −w/2.1, for height h. For w = 210 px it
                    // spans x −105 to −100, which is 5 px wide.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2), PTM(0));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2.1f), PTM(0));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2.1f), PTM(h));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2), PTM(h));
                    lockShape.Set(verts, 4);
                    lockFixture.shape = lockShape;
                    lockFixture.density = 1.0f;
                    lockFixture.isSensor = false;

                    // Right post: mirror of the left one, from w/2.1 to w/2.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2.1f), PTM(0));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2), PTM(0));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2), PTM(h));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2.1f), PTM(h));
                    lockShapeB.Set(verts, 4);
                    lockFixtureB.shape = lockShapeB;
                    lockFixtureB.density = 1.0f;
                    lockFixtureB.isSensor = false;

                    lockBody.CreateFixture(lockFixture);
                    lockBodyB.CreateFixture(lockFixtureB);
                    #endregion

                    #region Dynamic Trapdoor
                    // The same definition becomes dynamic for the doors. CreateBody has already
                    // read the static version for the posts.
                    staticBodyDef.type = BodyType.Dynamic;
                    staticBodyDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));

                    leftDoor = m_physWorld.CreateBody(staticBodyDef);
                    rightDoor = m_physWorld.CreateBody(staticBodyDef);

                    FixtureDef left = new FixtureDef();
                    FixtureDef right = new FixtureDef();

                    Microsoft.Xna.Framework.Vector2[] verts2 = new Microsoft.Xna.Framework.Vector2[4];
                    PolygonShape leftShape = new PolygonShape();
                    PolygonShape rightShape = new PolygonShape();
                    // Left door: a trapezoid from −w/2 out to a slanted inner edge from w/20 at y
                    // = −h to −w/20 at y = 0, lying below the posts, on −h to 0. For w = 200, the
                    // inner edge runs from 10 to −10 px.
                    verts2[0] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2), PTM(-h));
                    verts2[1] = new Microsoft.Xna.Framework.Vector2(PTM(w / 20), PTM(-h));
                    verts2[2] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 20), PTM(0));
                    verts2[3] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 2), PTM(0));
                    leftShape.Set(verts2, 4);
                    left.shape = leftShape;
                    left.density = 10.0f;
                    left.isSensor = false;
                    // Both doors use group −1, and fixtures sharing a negative group never
                    // collide, so the overlapping middle edges do not push the doors apart.
                    left.filter.groupIndex = -1;

                    // Right door: the mirror trapezoid, whose inner edge slants the opposite way
                    // and overlaps the left door between −w/20 and w/20.
                    verts2[0] = new Microsoft.Xna.Framework.Vector2(PTM(w / 20), PTM(-h));
                    verts2[1] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2), PTM(-h));
                    verts2[2] = new Microsoft.Xna.Framework.Vector2(PTM(w / 2), PTM(0));
                    verts2[3] = new Microsoft.Xna.Framework.Vector2(PTM(-w / 20), PTM(0));
                    rightShape.Set(verts2, 4);
                    right.shape = rightShape;
                    right.density = 10.0f;
                    right.isSensor = false;
                    right.filter.groupIndex = -1;

                    leftDoor.CreateFixture(left);
                    rightDoor.CreateFixture(right);
                    #endregion

                    #region Door Lock Distance Joints
                    // Each lock joint links a door's center to its post's center, with their
                    // current distance as the rest length. This keeps the door from swinging on
                    // its pivot.
                    Microsoft.Xna.Framework.Vector2 anchorA = leftDoor.GetWorldCenter();
                    DistanceJointDef jointDefA = new DistanceJointDef();
                    jointDefA.Initialize(leftDoor, lockBody, anchorA, lockBody.GetWorldCenter());
                    lockA = m_physWorld.CreateJoint(jointDefA) as DistanceJoint;

                    Microsoft.Xna.Framework.Vector2 anchorB = rightDoor.GetWorldCenter();
                    DistanceJointDef jointDefB = new DistanceJointDef();
                    jointDefB.Initialize(rightDoor, lockBodyB, anchorB, lockBodyB.GetWorldCenter());
                    lockB = m_physWorld.CreateJoint(jointDefB) as DistanceJoint;

                    DistanceJointDef jointDefC = new DistanceJointDef();
                    jointDefC.Initialize(leftDoor, rightDoor, leftDoor.GetWorldCenter(), rightDoor.GetWorldCenter());
                    // The doors overlap in the middle, and this joint also keeps them from
                    // colliding with each other.
                    jointDefC.collideConnected = false;
                    lockC = m_physWorld.CreateJoint(jointDefC) as DistanceJoint;

                    RevoluteJointDef leftPivot = new RevoluteJointDef();
                    // Left hinge at the left post's center, moved out by w/2 and toward lower Y by
                    // h/8, which places it near the door's outer edge.
                    leftPivot.Initialize(leftDoor, lockBody, new Microsoft.Xna.Framework.Vector2((lockBody.GetWorldCenter().X - PTM(w / 2)), (lockBody.GetWorldCenter().Y - PTM(h / 8))));

                    RevoluteJointDef rightPivot = new RevoluteJointDef();
                    // Right hinge mirrored: moved out by +w/2 from the right post's center.
                    rightPivot.Initialize(rightDoor, lockBodyB, new Microsoft.Xna.Framework.Vector2((lockBodyB.GetWorldCenter().X + PTM(w / 2)), (lockBodyB.GetWorldCenter().Y - PTM(h / 8))));

                    // The swing limits are given as ±90 through Maths.DegreeToRadian, since Box2D
                    // joint angles are in radians.
                    leftPivot.lowerAngle = ValmeLor.Utility.Maths.DegreeToRadian(-90.0f);
                    leftPivot.upperAngle = ValmeLor.Utility.Maths.DegreeToRadian(90.0f);
                    leftPivot.enableLimit = true;

                    rightPivot.lowerAngle = ValmeLor.Utility.Maths.DegreeToRadian(-90.0f);
                    rightPivot.upperAngle = ValmeLor.Utility.Maths.DegreeToRadian(90.0f);
                    rightPivot.enableLimit = true;

                    Box2D.XNA.Joint pivotJointA = m_physWorld.CreateJoint(leftPivot);
                    Box2D.XNA.Joint pivotJointB = m_physWorld.CreateJoint(rightPivot);
                    #endregion

                    #region Lists
                    // The pivot joints are tracked as well, although they are not returned to the
                    // caller.
                    m_physJoints.Add(pivotJointA);
                    m_physJoints.Add(pivotJointB);

                    m_physJoints.Add(lockA);
                    m_physJoints.Add(lockB);
                    m_physJoints.Add(lockC);

                    // Both doors and both posts are tracked so Destroy removes them.
                    m_physBodies.Add(leftDoor);
                    m_physBodies.Add(rightDoor);
                    m_physBodies.Add(lockBody);
                    m_physBodies.Add(lockBodyB);
                    #endregion

                    #endregion
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
        }

        /// <summary>
        /// Builds a static hat-shaped container on one rotated body: two tall walls, a solid base
        /// and a thin sensor strip halfway up inside. Shapes are in pixels scaled by width and
        /// height. Unlike the barrel, the body is not rotated by π unless the caller passes that
        /// rotation, so the open top lies along local +Y.
        /// </summary>
        public Box2D.XNA.Body ConstructMagicHat(float x, float y, float width, float height, float rotation)
        {
            if (m_physWorld != null)
            {
                try
                {
                    #region Variable Space
                    /* Hat is made of 3 shapes forming the sides and base,
                     * and a sensor inside the hat */
                    BodyDef hatDef = new BodyDef();
                    hatDef.type = BodyType.Static;
                    hatDef.position = new Microsoft.Xna.Framework.Vector2(PTM(x), PTM(y));
                    hatDef.angle = rotation;

                    Box2D.XNA.Body hatBody = m_physWorld.CreateBody(hatDef);

                    FixtureDef hatFixtureLeft = new FixtureDef();
                    FixtureDef hatFixtureRight = new FixtureDef();
                    FixtureDef hatFixtureBase = new FixtureDef();
                    FixtureDef hatFixtureSensor = new FixtureDef();

                    #region Hat Fixture Construction
                    Microsoft.Xna.Framework.Vector2[] verts = new Microsoft.Xna.Framework.Vector2[4];
                    PolygonShape left = new PolygonShape();
                    PolygonShape right = new PolygonShape();
                    PolygonShape bottom = new PolygonShape();
                    PolygonShape inside = new PolygonShape();

                    #region LEFT
                    // Left wall, 0.1 × width thick, from −2.1w to −2.0w. The outer corner rises to
                    // 4h against 3.5h inside, so the top edge slopes; the vertices run
                    // counter-clockwise.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(-2.1f * width), PTM(0));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(0));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(3.5f * height));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(-2.1f * width), PTM(4.0f * height));
                    left.Set(verts, 4);
                    hatFixtureLeft.shape = left;
                    hatFixtureLeft.density = 10.0f;
                    hatFixtureLeft.friction = 10.0f;
                    #endregion

                    #region RIGHT
                    // Right wall, mirrored about local x = 0.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(0));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(2.1f * width), PTM(0));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(2.1f * width), PTM(4.0f * height));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(3.5f * height));
                    right.Set(verts, 4);
                    hatFixtureRight.shape = right;
                    hatFixtureRight.density = 10.0f;
                    hatFixtureRight.friction = 10.0f;
                    #endregion

                    #region BASE
                    // The base spans the gap between the walls from y 0 to 1 × height. Its
                    // friction of 30 is kept, because nothing overwrites it afterwards.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(0));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(0));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(2.0f * width), PTM(1.0f * height));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(-2.0f * width), PTM(1.0f * height));
                    bottom.Set(verts, 4);
                    hatFixtureBase.shape = bottom;
                    hatFixtureBase.density = 10.0f;
                    hatFixtureBase.friction = 30.0f;
                    #endregion

                    #region Sensor Top
                    // Sensor strip 2 × width wide at 2h to 2.1h, above the base. It reports bodies
                    // that drop into the hat.
                    verts[0] = new Microsoft.Xna.Framework.Vector2(PTM(-1.0f * width), PTM(2.0f * height));
                    verts[1] = new Microsoft.Xna.Framework.Vector2(PTM(1.0f * width), PTM(2.0f * height));
                    verts[2] = new Microsoft.Xna.Framework.Vector2(PTM(1.0f * width), PTM(2.1f * height));
                    verts[3] = new Microsoft.Xna.Framework.Vector2(PTM(-1.0f * width), PTM(2.1f * height));
                    inside.Set(verts, 4);
                    hatFixtureSensor.shape = inside;
                    hatFixtureSensor.density = 10.0f;
                    hatFixtureSensor.friction = 0.0f;
                    hatFixtureSensor.isSensor = true;
                    #endregion
                    #endregion

                    #region Body Fixture Integration
                    // All four fixtures go on the one body, so any contact with the hat reports
                    // that single body.
                    hatBody.CreateFixture(hatFixtureLeft);
                    hatBody.CreateFixture(hatFixtureRight);
                    hatBody.CreateFixture(hatFixtureBase);
                    hatBody.CreateFixture(hatFixtureSensor);
                    #endregion
                    #endregion

                    m_physBodies.Add(hatBody);

                    return hatBody;
                }
                catch (Exception e)
                {
                    Monitor.HandleException(e, e.Message);
                }
            }
            return null;
        }
        #endregion

    }
}
