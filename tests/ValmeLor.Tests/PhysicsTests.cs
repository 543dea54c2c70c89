/*
 * Builds a fresh PhysWorld subclass in each test, outside the shared engine collection, and steps
 * it 33 ms at a time. This checks the body and joint constructors: static lines, circles,
 * rectangles of each body type with collision groups, a fan sensor, the barrel, cannon, hat and
 * switch shapes, a seesaw, trapdoor locks and a distance joint. It also checks that Destroy
 * reaches the entities and leaves the world usable. Positions are compared in pixels through
 * m_PixelToMeterRatio.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using ValmeLor.Physics;
using Xunit;

namespace ValmeLor.Tests
{
    public class PhysicsTests
    {
        class ProbeEntity : Entity
        {
            public int Destroyed;

            public ProbeEntity(Body body) { m_physBody = body; body.SetUserData(this); }

            public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB) { }
            public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB) { }
            public override void Update(float dTime) { }
            /// <summary>
            /// Counts calls so the test sees world.Destroy reach this entity exactly once.
            /// </summary>
            public override void Destroy() { Destroyed++; }
        }

        class TestWorld : PhysWorld
        {
            public TestWorld() { InitializePhysics(2, 1 / 60f, 10, 10); }

            public void Add(Entity entity) { m_Entities.Add(entity); }
            public List<Entity> Entities { get { return m_Entities; } }

            public void Run(int frames)
            {
                for (int i = 0; i < frames; i++)
                    StepWorld(33);
            }
        }

        /// <summary>A body's centre in pixels.</summary>
        static Vector2 Pixels(Body body)
        {
            // Box2D works in meters; multiplying by the ratio gives back the pixel values the
            // constructors took.
            return body.GetWorldCenter() * PhysWorld.m_PixelToMeterRatio;
        }

        [Fact]
        public void StaticLinesCarryADroppedCircle()
        {
            var world = new TestWorld();
            // A single line is expected to give null rather than a body.
            Assert.Null(world.ConstructStaticLineBody(0, 0, 100, 100));
            // The flat stretch at y 100 lies under the origin, so the ball of radius 10 dropped
            // there rests with its centre near 100 - 10 = 90.
            world.ConstructStaticLineBodyList(new[] { new Vector2(-200, 100), new Vector2(200, 100), new Vector2(200, 100), new Vector2(400, 150) });
            Body ball = world.ConstructCircularDynamicBody(0, 0, 10, 1, 0.5f, 0);
            Body post = world.ConstructCircularStaticBody(300, 0, 10, 1, 0.5f, 0);
            world.Run(90);
            Assert.InRange(Pixels(ball).Y, 88f, 91f);
            Assert.InRange(Pixels(ball).X, -1f, 1f);
            Assert.Equal(new Vector2(300, 0), Pixels(post));
        }

        [Fact]
        public void RectanglesMoveByTheirTypeAndGroupsDecideWhoMeets()
        {
            var world = new TestWorld();
            // The floor is 20 tall at y 200, so its top is at 190 and a 40 tall box resting on it
            // is centred at 170.
            Body floor = world.ConstructRectangleBody(0, 200, 1000, 20, 0, 0, 0.5f, 0, false);
            Body mover = world.ConstructKinematicRectangleBody(-300, 0, 20, 20, 0, 1, 0.5f, 0);
            mover.SetLinearVelocity(new Vector2(1, 0));
            Body lower = world.ConstructDynamicRectangleBody(0, 170, 40, 40, 0, 1, 0.5f, 0, -1);
            Body through = world.ConstructDynamicRectangleBody(0, 100, 40, 40, 0, 1, 0.5f, 0, -1);
            Body lowerB = world.ConstructDynamicRectangleBody(200, 170, 40, 40, 0, 1, 0.5f, 0, 1);
            Body stacked = world.ConstructDynamicRectangleBody(200, 100, 40, 40, 0, 1, 0.5f, 0, 1);
            world.Run(60);
            Assert.Equal(new Vector2(0, 200), Pixels(floor));
            // The bounds work out to -236 ± 1, 64 pixels right of the start, and the kinematic
            // body stays at y 0 while the others fall.
            Assert.InRange(Pixels(mover).X, -300 + 2 * 60 * 32 / 60f - 1, -300 + 2 * 60 * 32 / 60f + 1);
            Assert.Equal(0f, Pixels(mover).Y);
            // Boxes sharing the negative group -1 never collide in Box2D, so through falls past
            // lower and also rests on the floor near 170; group 1 is positive, so stacked lands on
            // lowerB, near 170 - 40 = 130.
            Assert.InRange(Pixels(through).Y, 168f, 172f);
            Assert.InRange(Pixels(stacked).Y, 128f, 132f);
        }

        [Fact]
        public void AFanSensorReportsTheBallFallingThroughIt()
        {
            var world = new TestWorld();
            Body fan = world.ConstructFanShapedBody(0, 100, 30, 0);
            Body ball = world.ConstructCircularDynamicBody(0, 0, 5, 1, 0.5f, 0);
            bool touched = false;
            for (int i = 0; i < 60; i++)
            {
                world.Run(1);
                // Contacts are checked after every step because the fan's contact can end once the
                // ball has passed; the ball still ends below 200, so the fan does not stop it.
                for (Contact c = world.GetPhysicsWorldInstance().GetContactList(); c != null; c = c.GetNext())
                    touched |= c.IsTouching() && (c.GetFixtureA().GetBody() == fan || c.GetFixtureB().GetBody() == fan);
            }
            Assert.True(touched);
            Assert.True(Pixels(ball).Y > 200);
        }

        [Fact]
        public void BarrelCannonHatAndSwitchCatchADroppedBall()
        {
            var world = new TestWorld();
            world.ConstructStaticBarrelBody(0, 0, 10, 10);
            world.ConstructStaticCannonBody(200, 0, 10, 10);
            world.ConstructMagicHat(400, 0, 10, 10, MathHelper.Pi);
            world.ConstructSwitch(600, 0, 10, 10, 0, 1, 0.5f);
            var balls = new List<Body>();
            foreach (int x in new[] { 0, 200, 400, 600 })
                balls.Add(world.ConstructCircularDynamicBody(x, -80, 5, 1, 0.5f, 0));
            world.Run(120);
            // Barrel and hat floors lie 10 pixels up, the cannon's 3, the switch's top at 0.
            Assert.InRange(Pixels(balls[0]).Y, -16f, -14f);
            Assert.InRange(Pixels(balls[1]).Y, -9f, -7f);
            Assert.InRange(Pixels(balls[2]).Y, -16f, -14f);
            Assert.InRange(Pixels(balls[3]).Y, -6f, -4f);
        }

        [Fact]
        public void ASeesawTipsUnderAWeight()
        {
            var world = new TestWorld();
            Body plank = world.ConstructSeesaw(0, 0, 200, 10, 0, 1, 0.5f, 0, 0.5f);
            // The heavy box, with density 20, lands at x 80 on one side of the plank and tips it,
            // while the plank's centre stays within a pixel of the pivot.
            world.ConstructDynamicRectangleBody(80, -40, 20, 20, 0, 20, 0.5f, 0);
            world.Run(30);
            Assert.True(plank.GetAngle() > 0.1f);
            Assert.InRange(Pixels(plank).Length(), 0f, 1f);
        }

        [Fact]
        public void TrapdoorLocksHoldTheDoorsUntilTheyAreDestroyed()
        {
            var world = new TestWorld();
            world.ConstructTrapdoor(0, 0, 100, 40, out Body left, out Body right, out DistanceJoint lockA, out DistanceJoint lockB, out DistanceJoint lockC);
            world.Run(30);
            // While the three locks exist, both doors stay within 0.05 radians of level; once all
            // three are destroyed they swing past 0.3.
            Assert.InRange(left.GetAngle(), -0.05f, 0.05f);
            Assert.InRange(right.GetAngle(), -0.05f, 0.05f);

            world.DestroyDistanceJoint(lockA);
            world.DestroyDistanceJoint(lockB);
            world.DestroyDistanceJoint(lockC);
            world.Run(30);
            Assert.True(Math.Abs(left.GetAngle()) > 0.3f);
            Assert.True(Math.Abs(right.GetAngle()) > 0.3f);
        }

        [Fact]
        public void ADistanceJointKeepsItsLengthAndDestroyFreesTheWorld()
        {
            var world = new TestWorld();
            Body anchor = world.ConstructCircularStaticBody(0, 0, 5, 1, 0.5f, 0);
            Body bob = world.ConstructCircularDynamicBody(100, 0, 5, 1, 0.5f, 0);
            world.ConstructDistanceJoint(anchor, bob, Vector2.Zero, Vector2.Zero);
            var probe = new ProbeEntity(bob);
            world.Add(probe);
            world.Run(30);
            // The joint keeps the bob about 100 pixels from the anchor, within 2, as it swings
            // down below y 30.
            Assert.InRange(Pixels(bob).Length(), 98f, 102f);
            Assert.True(Pixels(bob).Y > 30);

            world.Destroy();
            // Destroy calls the entity's Destroy once and empties the entity list; afterwards the
            // world still builds a body and steps.
            Assert.Equal(1, probe.Destroyed);
            Assert.Empty(world.Entities);
            Assert.NotNull(world.ConstructCircularDynamicBody(0, 0, 5, 1, 0.5f, 0));
            world.Run(1);
        }
    }
}
