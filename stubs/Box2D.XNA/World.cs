// Box2D.XNA replacement (no registry serves the library): the world and its sequential-impulse solver.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    [Flags]
    public enum DebugDrawFlags { Shape = 1, Joint = 2, AABB = 4, Pair = 8, CenterOfMass = 16 }

    /// <summary>Receives what World.DrawDebugData draws, in meters.</summary>
    public abstract class DebugDraw
    {
        public DebugDrawFlags Flags { get; set; }

        public abstract void DrawSolidPolygon(Vector2[] vertices, int count, Color color);
        public abstract void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color);
        public abstract void DrawSegment(Vector2 p1, Vector2 p2, Color color);
        /// <summary>A line of text at a screen position in pixels.</summary>
        public abstract void DrawString(int x, int y, string text);
    }

    public class World
    {
        const float AabbMargin = 0.1f;
        const float LinearSlop = 0.005f;
        const float Baumgarte = 0.2f;
        const float MaxCorrection = 0.2f;

        readonly Vector2 m_Gravity;
        readonly List<Body> m_Bodies = new List<Body>();
        readonly List<Joint> m_Joints = new List<Joint>();
        readonly List<Contact> m_Contacts = new List<Contact>();

        public World(Vector2 gravity, bool doSleep)
        {
            // Bodies never sleep here, whatever doSleep says.
            m_Gravity = gravity;
        }

        public DebugDraw DebugDraw { get; set; }

        public Body CreateBody(BodyDef def)
        {
            var body = new Body(this, def);
            m_Bodies.Add(body);
            return body;
        }

        public void DestroyBody(Body body)
        {
            if (!m_Bodies.Remove(body)) return;
            m_Joints.RemoveAll(j => j._bodyA == body || j._bodyB == body);
            DestroyContactsOf(body);
        }

        public Joint CreateJoint(JointDef def)
        {
            Joint joint = def.Create();
            m_Joints.Add(joint);
            return joint;
        }

        public void DestroyJoint(Joint joint)
        {
            m_Joints.Remove(joint);
        }

        public Contact GetContactList()
        {
            return m_Contacts.Count > 0 ? m_Contacts[0] : null;
        }

        /// <summary>
        /// Removes the body's contacts. A removed contact still leads on to the next one that
        /// remains, so a walk of the list that is under way goes on.
        /// </summary>
        internal void DestroyContactsOf(Body body)
        {
            Contact next = null;
            for (int i = m_Contacts.Count - 1; i >= 0; i--)
            {
                Contact c = m_Contacts[i];
                c._next = next;
                if (c._a._body == body || c._b._body == body)
                    m_Contacts.RemoveAt(i);
                else
                    next = c;
            }
        }

        void Relink()
        {
            for (int i = 0; i < m_Contacts.Count; i++)
                m_Contacts[i]._next = i + 1 < m_Contacts.Count ? m_Contacts[i + 1] : null;
        }

        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            UpdateContacts();
            if (dt <= 0) return;

            foreach (Body b in m_Bodies)
            {
                if (!b._active || b._type != BodyType.Dynamic) continue;
                b._v += dt * (m_Gravity + b._invMass * b._force);
                b._w += dt * b._invI * b._torque;
                // Only angular velocity is damped here, whereas Box2D also damps linear velocity
                // the same way, v *= 1 / (1 + dt * linearDamping).
                b._w *= 1f / (1f + dt * b._angularDamping);
                b._force = Vector2.Zero;
                b._torque = 0;
            }

            var solid = m_Contacts.FindAll(c => c.IsTouching() && !c.IsSensor);
            var joints = m_Joints.FindAll(j => j._bodyA._active && j._bodyB._active);
            foreach (Contact c in solid) PrepareContact(c, dt);
            foreach (Joint j in joints) j.InitVelocity(dt);

            for (int i = 0; i < velocityIterations; i++)
            {
                foreach (Joint j in joints) j.SolveVelocity(dt);
                foreach (Contact c in solid) SolveContactVelocity(c);
            }

            foreach (Body b in m_Bodies)
            {
                if (!b._active || b._type == BodyType.Static) continue;
                // Positions advance by dt times velocity with no cap and no continuous collision,
                // whereas Box2D limits each step's translation and rotation and sweeps fast bodies
                // against static ones, so here a fast body can pass through a thin shape in a
                // single step.
                b._c += dt * b._v;
                b._angle += dt * b._w;
            }

            for (int i = 0; i < positionIterations; i++)
            {
                bool done = true;
                foreach (Joint j in joints) done &= j.SolvePosition();
                foreach (Contact c in solid) done &= SolveContactPosition(c);
                if (done) break;
            }
        }

        /// <summary>Finds the fixture pairs whose bounds overlap, drops the others, and collides each.</summary>
        void UpdateContacts()
        {
            var fixtures = new List<Fixture>();
            foreach (Body b in m_Bodies)
            {
                if (!b._active) continue;
                foreach (Fixture f in b._fixtures)
                {
                    f.UpdateAABB(AabbMargin);
                    fixtures.Add(f);
                }
            }
            var existing = new Dictionary<(Fixture, Fixture), Contact>();
            foreach (Contact c in m_Contacts) existing[(c._a, c._b)] = c;
            var next = new List<Contact>();
            // Every active fixture is tested against every later one on each step, n(n-1)/2 tests
            // (100 fixtures give 4950), whereas Box2D queries a dynamic tree of fattened boxes.
            for (int i = 0; i < fixtures.Count; i++)
            {
                Fixture fa = fixtures[i];
                for (int j = i + 1; j < fixtures.Count; j++)
                {
                    Fixture fb = fixtures[j];
                    if (!Overlap(fa, fb) || !ShouldCollide(fa, fb)) continue;
                    // A polygon is always A against a circle, so the normal runs from polygon to circle.
                    Fixture a = fa, b = fb;
                    if (a._shape is CircleShape && b._shape is PolygonShape) { a = fb; b = fa; }
                    if (!existing.TryGetValue((a, b), out Contact contact))
                        contact = new Contact(a, b);
                    contact.Update();
                    next.Add(contact);
                }
            }
            m_Contacts.Clear();
            m_Contacts.AddRange(next);
            Relink();
        }

        static bool Overlap(Fixture a, Fixture b)
        {
            return a._lower.X <= b._upper.X && b._lower.X <= a._upper.X && a._lower.Y <= b._upper.Y && b._lower.Y <= a._upper.Y;
        }

        bool ShouldCollide(Fixture a, Fixture b)
        {
            Body ba = a._body, bb = b._body;
            if (ba == bb) return false;
            if (ba._type != BodyType.Dynamic && bb._type != BodyType.Dynamic) return false;
            // Only the group index filters here, whereas Box2D also requires each fixture's
            // categoryBits to match the other's maskBits, which this stub ignores.
            if (a._filter.groupIndex == b._filter.groupIndex && a._filter.groupIndex != 0)
                return a._filter.groupIndex > 0;
            foreach (Joint j in m_Joints)
            {
                if (!j._collideConnected && ((j._bodyA == ba && j._bodyB == bb) || (j._bodyA == bb && j._bodyB == ba)))
                    return false;
            }
            return true;
        }

        static void PrepareContact(Contact c, float dt)
        {
            Body a = c._a._body, b = c._b._body;
            Vector2 n = c._normal, t = new Vector2(n.Y, -n.X);
            for (int i = 0; i < c._points.Length; i++)
            {
                ManifoldPoint p = c._points[i];
                p.RA = p.Point - a._c;
                p.RB = p.Point - b._c;
                float rnA = MathUtil.Cross(p.RA, n), rnB = MathUtil.Cross(p.RB, n);
                float rtA = MathUtil.Cross(p.RA, t), rtB = MathUtil.Cross(p.RB, t);
                float kn = a._invMass + b._invMass + a._invI * rnA * rnA + b._invI * rnB * rnB;
                float kt = a._invMass + b._invMass + a._invI * rtA * rtA + b._invI * rtB * rtB;
                p.NormalMass = kn > 0 ? 1f / kn : 0;
                p.TangentMass = kt > 0 ? 1f / kt : 0;
                float vn = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), n);
                p.VelocityBias = vn < -1f ? -c._restitution * vn : 0;
                // Warm start with last step's impulses.
                ApplyImpulse(a, b, p.RA, p.RB, p.NormalImpulse * n + p.TangentImpulse * t);
                c._points[i] = p;
            }
        }

        static Vector2 RelativeVelocity(Body a, Body b, Vector2 rA, Vector2 rB)
        {
            return b._v + MathUtil.Cross(b._w, rB) - a._v - MathUtil.Cross(a._w, rA);
        }

        internal static void ApplyImpulse(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 impulse)
        {
            a._v -= a._invMass * impulse;
            a._w -= a._invI * MathUtil.Cross(rA, impulse);
            b._v += b._invMass * impulse;
            b._w += b._invI * MathUtil.Cross(rB, impulse);
        }

        static void SolveContactVelocity(Contact c)
        {
            Body a = c._a._body, b = c._b._body;
            Vector2 n = c._normal, t = new Vector2(n.Y, -n.X);
            // Each point is solved on its own, whereas Box2D solves the normal impulses of a
            // two-point manifold together as a block.
            for (int i = 0; i < c._points.Length; i++)
            {
                ManifoldPoint p = c._points[i];
                float vt = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), t);
                float maxFriction = c._friction * p.NormalImpulse;
                float newT = MathHelper.Clamp(p.TangentImpulse - vt * p.TangentMass, -maxFriction, maxFriction);
                ApplyImpulse(a, b, p.RA, p.RB, (newT - p.TangentImpulse) * t);
                p.TangentImpulse = newT;

                float vn = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), n);
                float newN = Math.Max(p.NormalImpulse - p.NormalMass * (vn - p.VelocityBias), 0);
                ApplyImpulse(a, b, p.RA, p.RB, (newN - p.NormalImpulse) * n);
                p.NormalImpulse = newN;
                c._points[i] = p;
            }
        }

        /// <summary>Pushes overlapping shapes apart by moving them; true when little overlap is left.</summary>
        static bool SolveContactPosition(Contact c)
        {
            Body a = c._a._body, b = c._b._body;
            ManifoldPoint[] points = Contact.Collide(c._a._shape, a.GetXf(), c._b._shape, b.GetXf(), out Vector2 n);
            float minSeparation = 0;
            foreach (ManifoldPoint p in points)
            {
                Vector2 rA = p.Point - a._c, rB = p.Point - b._c;
                minSeparation = Math.Min(minSeparation, p.Separation);
                float correction = MathHelper.Clamp(Baumgarte * (p.Separation + LinearSlop), -MaxCorrection, 0);
                float rnA = MathUtil.Cross(rA, n), rnB = MathUtil.Cross(rB, n);
                float k = a._invMass + b._invMass + a._invI * rnA * rnA + b._invI * rnB * rnB;
                if (k <= 0) continue;
                Vector2 impulse = (-correction / k) * n;
                a._c -= a._invMass * impulse;
                a._angle -= a._invI * MathUtil.Cross(rA, impulse);
                b._c += b._invMass * impulse;
                b._angle += b._invI * MathUtil.Cross(rB, impulse);
            }
            // Box2D accepts a minimum separation of -1.5 times LinearSlop, whereas this stub stops
            // at -3 times, which is looser, so position iterations end sooner.
            return minSeparation >= -3 * LinearSlop;
        }

        /// <summary>Hands the world's counts, each fixture's shape and each joint to the debug drawer.</summary>
        public void DrawDebugData()
        {
            if (DebugDraw == null) return;
            DebugDraw.DrawString(10, 10, "bodies " + m_Bodies.Count + "  contacts " + m_Contacts.Count + "  joints " + m_Joints.Count);
            // Only the Shape and Joint flags draw anything here, whereas Box2D also draws AABB,
            // Pair and CenterOfMass and draws no line of counts.
            if ((DebugDraw.Flags & DebugDrawFlags.Shape) != 0)
            {
                foreach (Body b in m_Bodies)
                {
                    Xf xf = b.GetXf();
                    Color color = !b._active ? Color.Gray : b._type == BodyType.Dynamic ? Color.Pink : b._type == BodyType.Kinematic ? Color.LightBlue : Color.LightGreen;
                    foreach (Fixture f in b._fixtures)
                    {
                        Color fc = f._isSensor ? Color.Yellow : color;
                        var circle = f._shape as CircleShape;
                        if (circle != null)
                        {
                            DebugDraw.DrawSolidCircle(xf.Apply(circle._p), circle._radius, xf.Rotate(Vector2.UnitX), fc);
                            continue;
                        }
                        var poly = (PolygonShape)f._shape;
                        var v = new Vector2[poly.Count];
                        for (int i = 0; i < v.Length; i++) v[i] = xf.Apply(poly._vertices[i]);
                        if (v.Length == 2) DebugDraw.DrawSegment(v[0], v[1], fc);
                        else DebugDraw.DrawSolidPolygon(v, v.Length, fc);
                    }
                }
            }
            if ((DebugDraw.Flags & DebugDrawFlags.Joint) != 0)
            {
                foreach (Joint j in m_Joints)
                    DebugDraw.DrawSegment(j._bodyA.GetWorldCenter(), j._bodyB.GetWorldCenter(), Color.CornflowerBlue);
            }
        }
    }
}
