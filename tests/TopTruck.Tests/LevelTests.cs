/*
 * Exercises levels and the physics beneath them. It checks that all 36 levels of three packs load
 * with the truck upright on the ground, and that touching the right half of the screen drives to
 * the finish and saves a time and stars. It checks that the left half reverses, that crushes and
 * pickups add to the crowd rating under their limits, and that the physics world reports contacts
 * to both entities and removes dead ones. Peek reads private fields by reflection to reach the
 * world, its trucks and entities, and to count event handlers. Each test starts from the title
 * with storage wiped and ends by lifting the finger and returning to the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using TopTruck.Entities;
using TopTruck.Screens;
using ValmeLor;
using ValmeLor.Physics;
using ValmeLor.Storage;
using Xunit;

namespace TopTruck.Tests
{
    static class Peek
    {
        /// <summary>
        /// Walks from the runtime type up through its base types. Type.GetField with Instance does
        /// not return private fields that a base class declares. It throws MissingFieldException
        /// when no type in the chain has the name.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        public static TruckWorld World(ScreenLevel level) { return Field<TruckWorld>(level, "m_World"); }

        public static TopTruckObject[] Trucks(TruckWorld world) { return Field<TopTruckObject[]>(world, "m_Trucks"); }

        public static List<Entity> Entities(PhysWorld world) { return Field<List<Entity>>(world, "m_Entities"); }

        /// <summary>How many handlers an event of the owner holds.</summary>
        public static int Handlers(object owner, string name) { return Field<Delegate>(owner, name)?.GetInvocationList().Length ?? 0; }
    }

    /// <summary>
    /// Tests in one xUnit collection share the fixture and run one after another, which the
    /// singleton managers need.
    /// </summary>
    [Collection("Game")]
    public class LevelTests : IDisposable
    {
        readonly GameFixture m_Game;

        public LevelTests(GameFixture game)
        {
            m_Game = game;
            game.BackToTitle();
            // Wiping storage keeps scores saved by earlier tests from unlocking levels or changing
            // records here.
            StorageManager.DeleteAllData("confirmDelete");
        }

        public void Dispose()
        {
            // Lifts any finger a test left down and runs a frame, so the release is handled before
            // the level is unwound. Without this, a held press could carry into the next test.
            Touch.Panel(0, 0, TouchLocationState.Released);
            m_Game.Frames(1);
            m_Game.BackToTitle();
        }

        [Fact]
        public void EveryLevelLoadsWithItsTruckStandingOnTheGround()
        {
            // This screen is never registered. It only serves as the owner for each TruckWorld
            // built below.
            var host = new ScreenLevel(1, 0, false);
            int unlocks = 0;
            for (int pack = 0; pack < 3; pack++)
            {
                for (int level = 0; level < 12; level++)
                {
                    var world = new TruckWorld(host, true);
                    world.InitializePhysics(TruckWorld.TruckType.Standard, 0.014f, 40, 40);
                    // LoadLevel reports success. The message numbers from 1, so pack 0 level 4
                    // shows as "level 1-5".
                    Assert.True(world.LoadLevel(pack, level), "level " + (pack + 1) + "-" + (level + 1));
                    // Sixty steps of 33 let the truck drop onto the ground and come to rest before
                    // its position is checked.
                    for (int i = 0; i < 60; i++)
                        world.StepWorld(33);
                    // The ground lies 90 pixels (2.25 m) up; the body rides about 1.5 m above it.
                    Assert.InRange(world.GetTruckPosition().Y, -4.5f, -3f);
                    Assert.InRange(world.GetTruckPosition().X, 3f, 4.5f);
                    Assert.False(world.IsTruckFlipped());
                    // Counts unlock objects across all 36 levels; the total must be exactly 15.
                    // Each world is destroyed before the next one is built.
                    unlocks += Peek.Entities(world).OfType<TopUnlockObject>().Count();
                    world.Destroy();
                }
            }
            Assert.Equal(15, unlocks);
        }

        [Fact]
        public void HoldingTheRightHalfDrivesToTheFinishWhereTimeAndStarsAreSaved()
        {
            // OpenLevel pushes level 1 without the opening pan, so the truck can be driven at
            // once.
            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            Touch.Panel(700, 240, TouchLocationState.Pressed);
            // Keeps the right half pressed for up to 600 frames, stopping as soon as the results
            // screen is on top.
            for (int i = 0; i < 600 && !(m_Game.Top is ScreenLevelEnd); i++)
                m_Game.Frames(1);

            Assert.IsType<ScreenLevelEnd>(m_Game.Top);
            Assert.True(world.Finished);
            Touch.Panel(700, 240, TouchLocationState.Released);

            // The results slide in; "next" saves the record and opens the next level.
            m_Game.Frames(60);
            // Going by the comment above, the tap at (560, 313) is "next". The new top's m_Level
            // of 2 shows it opened the level after 1, and the record for pack 0 level 1 was saved.
            m_Game.Input.Tap(560, 313);
            Assert.Equal(2, Peek.Field<int>(m_Game.Top, "m_Level"));
            Assert.InRange(StorageManager.GetData("scoreP0L1"), 1000, 60000);
            Assert.InRange(StorageManager.GetData("starsP0L1"), 0, 3);
        }

        [Fact]
        public void TheLeftHalfBrakesAndReverses()
        {
            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            // Lets the truck settle for 20 frames, so the starting X is read after it has landed.
            m_Game.Frames(20);
            float start = world.GetTruckPosition().X;
            Touch.Panel(100, 240, TouchLocationState.Pressed);
            m_Game.Frames(60);
            // Sixty frames on the left half must move the truck back by more than 1 in world
            // units.
            Assert.True(world.GetTruckPosition().X < start - 1f);
        }

        TruckWorld LevelWithCrowd(out TopTruckObject truck)
        {
            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            truck = Peek.Trucks(world)[0];
            // Clears the rating that opening the level produced, so the assertions count only this
            // test's hits.
            world.m_CrowdRating = 0;
            return world;
        }

        [Fact]
        public void ACrushCountsOncePerFallingHitAndTwiceAtMost()
        {
            TruckWorld world = LevelWithCrowd(out TopTruckObject truck);
            TopCrushableObject car = Peek.Entities(world).OfType<TopCrushableObject>().First();
            Fixture truckFixture = truck.GetBody()._fixtures[0];

            // With no downward velocity, a hit does not count as a crush.
            car.CollidedWith(truck, truckFixture, truckFixture);
            Assert.Equal(0, TopCrushableObject.TOTAL_CRUSH_COUNT);

            // Positive Y is downward here, since the ground sits at negative Y. A velocity of (0,
            // 2) is therefore the falling hit that counts.
            truck.GetBody().SetLinearVelocity(new Vector2(0, 2));
            // Three falling hits give only two crushes, each adding 1 to the crowd rating. The
            // first crush also turns on the wrecked sprite.
            for (int i = 0; i < 3; i++)
                car.CollidedWith(truck, truckFixture, truckFixture);
            Assert.Equal(2, TopCrushableObject.TOTAL_CRUSH_COUNT);
            Assert.Equal(2f, world.m_CrowdRating);
            Assert.True(car.m_DestroyedSprite.m_Active);

            // Reset clears the static crush count and hides the wreck, so a single falling hit
            // counts again afterwards.
            world.Reset();
            Assert.Equal(0, TopCrushableObject.TOTAL_CRUSH_COUNT);
            Assert.False(car.m_DestroyedSprite.m_Active);
            truck.GetBody().SetLinearVelocity(new Vector2(0, 2));
            car.CollidedWith(truck, truckFixture, truckFixture);
            Assert.Equal(1, TopCrushableObject.TOTAL_CRUSH_COUNT);
        }

        [Fact]
        public void APickupScoresOnceUntilTheLevelIsReset()
        {
            TruckWorld world = LevelWithCrowd(out TopTruckObject truck);
            TopPickupObject good = Peek.Entities(world).OfType<TopPickupObject>().First();
            Fixture truckFixture = truck.GetBody()._fixtures[0];

            // The second hit adds nothing: a pickup scores 1 only once.
            good.CollidedWith(truck, truckFixture, truckFixture);
            good.CollidedWith(truck, truckFixture, truckFixture);
            Assert.Equal(1f, world.m_CrowdRating);

            // Reset zeroes the rating and re-arms the pickup, so it can score 1 again.
            world.Reset();
            Assert.Equal(0f, world.m_CrowdRating);
            good.CollidedWith(truck, truckFixture, truckFixture);
            Assert.Equal(1f, world.m_CrowdRating);
        }

        /// <summary>An entity on a body of its own that counts the callbacks the world makes.</summary>
        class ProbeEntity : Entity
        {
            /// <summary>
            /// Hits records every entity the world reports touching this one. Ended and Destroyed
            /// count the other two callbacks.
            /// </summary>
            public readonly List<Entity> Hits = new List<Entity>();
            public int Ended, Destroyed;

            public ProbeEntity(Body body)
            {
                // Links the two both ways: the entity holds the body, and the body's user data
                // holds the entity.
                m_physBody = body;
                body.SetUserData(this);
            }

            /// <summary>
            /// Clearing m_Alive marks the entity dead. The next StepWorld then calls Destroy on it
            /// and drops it from the list.
            /// </summary>
            public void Kill() { m_Alive = false; }
            public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB) { Hits.Add(entity); }
            public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB) { Ended++; }
            public override void Update(float dTime) { }
            public override void Destroy() { Destroyed++; }
        }

        class ProbeWorld : PhysWorld
        {
            /// <summary>
            /// Lets the test place entities directly into the world's own list.
            /// </summary>
            public void Add(Entity entity) { m_Entities.Add(entity); }
        }

        [Fact]
        public void TheWorldReportsTouchingEntitiesToBothAndRemovesTheDead()
        {
            var world = new ProbeWorld();
            world.InitializePhysics(2, 0.014f, 10, 10);
            // A static floor at y 100 and a dynamic box starting at y 60, each with a probe
            // entity.
            var floor = new ProbeEntity(world.ConstructRectangleBody(0, 100, 400, 20, 0, 0, 0.5f, 0, false));
            var box = new ProbeEntity(world.ConstructDynamicRectangleBody(0, 60, 20, 20, 0, 1, 0.5f, 0));
            // A static line at y 80 with no entity, lying between the box and the floor. The box
            // lands on it, and since the line has no entity no hit is reported.
            world.ConstructStaticLineBody(-200, 80, 200, 80.5f);
            world.Add(floor);
            world.Add(box);

            for (int i = 0; i < 10; i++)
                world.StepWorld(33);
            Assert.Empty(box.Hits);

            for (int i = 0; i < 40; i++)
                world.StepWorld(33);
            Assert.Empty(box.Hits);
            // After 50 steps the box rests on the line: its centre is still above y 80 once
            // converted by PTM.
            Assert.True(box.GetBody().GetWorldCenter().Y < PhysWorld.PTM(80));

            // Moves the box below the line into the floor, so the next step makes a contact that
            // both entities hear of.
            box.GetBody().SetTransform(new Vector2(0, PhysWorld.PTM(85)), 0);
            world.StepWorld(33);
            Assert.Contains(floor, box.Hits);
            Assert.Contains(box, floor.Hits);

            // One step after the kill, Destroy has run exactly once and the box is gone from the
            // world's list.
            box.Kill();
            world.StepWorld(33);
            Assert.Equal(1, box.Destroyed);
            Assert.DoesNotContain(box, Peek.Entities(world));
        }
    }
}
