/*
 * Drives the game with game pads. TestInput raises button, stick and trigger events tagged with a
 * controller index, and one test attaches an SDL virtual pad so that pad one also goes through the
 * real input path. It covers which pad takes control from the title, joining and starting
 * multiplayer, one truck per pad, the X, Y and Start shortcuts in a level, handler cleanup after
 * pausing and leaving, a held Back leaving one screen at a time, and skipping the first level's
 * pan. Dispose signs everyone out and resets the static session flag, the gamers array and the
 * current controller, because later tests share those statics.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using TopTruck.Screens;
using ValmeLor;
using ValmeLor.Input;
using ValmeLor.Storage;
using Xunit;

namespace TopTruck.Tests
{
    [Collection("Game")]
    public class PadTests : IDisposable
    {
        readonly GameFixture m_Game;

        public PadTests(GameFixture game)
        {
            m_Game = game;
            game.BackToTitle();
            StorageManager.DeleteAllData("confirmDelete");
        }

        public void Dispose()
        {
            m_Game.BackToTitle();
            // Loops over a copy, so signing out can change the live list without disturbing the
            // loop.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers.ToArray())
                SignedInGamer.SignOutForTest(gamer);
            Game1.MULTIPLAYER_SESSION = false;
            Game1.MULTIPLAYER_GAMERS = new SignedInGamer[4];
            InputManager.CURRENT_CONTROLLER = 0;
        }

        /// <summary>
        /// Sends the press and the release with no frame in between. Screens act on the event
        /// itself, so no tick is needed.
        /// </summary>
        void Press(Buttons button, int controller = 0)
        {
            m_Game.Input.Button(button, true, controller);
            m_Game.Input.Button(button, false, controller);
        }

        /// <summary>Lets the truck settle, then holds the pad's right trigger and checks it drove on; gives where it stood.</summary>
        float Drive(TruckWorld world, int controller)
        {
            // The trigger value is sent again on every one of the 40 frames. The truck must then
            // be more than 2 ahead of the start read after settling.
            m_Game.Frames(10);
            float start = world.GetTruckPosition().X;
            for (int i = 0; i < 40; i++)
            {
                m_Game.Input.Triggers(0, 1, controller);
                m_Game.Frames(1);
            }
            Assert.True(world.GetTruckPosition().X > start + 2f);
            return start;
        }

        [Fact]
        public void AOnTheTitleOpensPackSelectForThatPad()
        {
            // A on pad 2 opens pack select and makes pad 2 the current controller, without
            // starting multiplayer.
            Press(Buttons.A, 2);
            Assert.IsType<ScreenPackSelect>(m_Game.Top);
            Assert.Equal(2, InputManager.CURRENT_CONTROLLER);
            Assert.False(Game1.MULTIPLAYER_SESSION);
        }

        [Fact]
        public void MultiplayerStartsWithTwoSignedInPlayersEachDrivingATruckWithItsTriggers()
        {
            // X opens the join screen. With only pad 0 joined, Start stays there; once pad 1
            // joins, Start moves on to pack select with multiplayer on.
            Press(Buttons.X);
            Assert.IsType<ScreenMultiplayerJoin>(m_Game.Top);
            Press(Buttons.A);
            Press(Buttons.Start);
            Assert.IsType<ScreenMultiplayerJoin>(m_Game.Top);
            Press(Buttons.A, 1);
            Press(Buttons.Start);
            Assert.IsType<ScreenPackSelect>(m_Game.Top);
            Assert.True(Game1.MULTIPLAYER_SESSION);

            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            var trucks = Peek.Trucks(world);
            // Truck slots follow the joined pads: slots 0 and 1 hold trucks and slot 2 is empty.
            Assert.NotNull(trucks[0]);
            Assert.NotNull(trucks[1]);
            Assert.Null(trucks[2]);
            m_Game.Frames(20);
            float start0 = trucks[0].GetPosition().X, start1 = trucks[1].GetPosition().X;

            // Pad 1's trigger moves only truck 1; truck 0 stays within 0.5 of where it stood. Pad
            // 0's trigger then moves truck 0.
            for (int i = 0; i < 60; i++)
            {
                m_Game.Input.Triggers(0, 1, 1);
                m_Game.Frames(1);
            }
            Assert.True(trucks[1].GetPosition().X > start1 + 2f);
            Assert.InRange(trucks[0].GetPosition().X, start0 - 0.5f, start0 + 0.5f);

            for (int i = 0; i < 60; i++)
            {
                m_Game.Input.Triggers(0, 1, 0);
                m_Game.Frames(1);
            }
            Assert.True(trucks[0].GetPosition().X > start0 + 2f);
        }

        [Fact]
        public void AMultiplayerGameWithoutPlayerOneRunsAndKeepsItsPlayersOnceStarted()
        {
            // Pads 0, 1 and 2 join, then player one signs out before Start. The game still starts
            // with the pads that remain.
            Press(Buttons.X);
            Press(Buttons.A);
            Press(Buttons.A, 1);
            Press(Buttons.A, 2);
            SignedInGamer.SignOutForTest(Gamer.SignedInGamers.First(g => g.PlayerIndex == PlayerIndex.One));
            Press(Buttons.Start);
            Assert.IsType<ScreenPackSelect>(m_Game.Top);

            // The join screen is left, so a later sign-out no longer empties the game's slot.
            SignedInGamer.SignOutForTest(Gamer.SignedInGamers.First(g => g.PlayerIndex == PlayerIndex.Two));
            // The game's slot for pad 1 stays filled even after that player has signed out.
            Assert.NotNull(Game1.MULTIPLAYER_GAMERS[1]);

            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            // Pad 0 did not play, so slot 0 has no truck. Five frames of touch with no truck there
            // leave the level running and on top.
            Assert.Null(Peek.Trucks(world)[0]);
            Touch.Panel(700, 240, Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Pressed);
            m_Game.Frames(5);
            Touch.Panel(700, 240, Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released);
            m_Game.Frames(1);
            Assert.Same(level, m_Game.Top);
        }

        [Fact]
        public void PausingResumingAndLeavingALevelLeaveNoHandlersBehind()
        {
            // Records the tap handler count before the level, so after leaving it can be compared
            // with the same baseline.
            int taps = Peek.Handlers(m_Game.Input, "_TapHandler");
            m_Game.OpenLevel(out ScreenLevel level);
            // The level adds one accelerometer handler. Start pauses, and the tap at (400, 300) on
            // the pause screen resumes the level.
            Assert.Equal(1, Peek.Handlers(m_Game.Input, "_AccelerometerHandler"));
            Press(Buttons.Start);
            Assert.IsType<ScreenPause>(m_Game.Top);
            m_Game.Input.Tap(400, 300);
            Assert.Same(level, m_Game.Top);

            m_Game.BackToTitle();
            // After leaving, the tap handlers are back to the baseline and no accelerometer
            // handler remains.
            Assert.Equal(taps, Peek.Handlers(m_Game.Input, "_TapHandler"));
            Assert.Equal(0, Peek.Handlers(m_Game.Input, "_AccelerometerHandler"));
        }

        [Fact]
        public void InALevelXResetsYTogglesThePhysicsViewAndStartPauses()
        {
            TruckWorld world = m_Game.OpenLevel(out ScreenLevel level);
            float start = Drive(world, 0);

            // Releases the triggers first, so X's reset is not followed by more driving.
            m_Game.Input.Triggers(0, 0, 0);
            Press(Buttons.X);
            m_Game.Frames(2);
            // X puts the truck back within 0.5 of where it stood before driving.
            Assert.InRange(world.GetTruckPosition().X, start - 0.5f, start + 0.5f);

            // Each press of Y flips drawingDebugWorld.
            Press(Buttons.Y);
            Assert.True(Peek.Field<bool>(level, "drawingDebugWorld"));
            m_Game.Frames(2);
            Press(Buttons.Y);
            Assert.False(Peek.Field<bool>(level, "drawingDebugWorld"));

            Press(Buttons.Start);
            Assert.IsType<ScreenPause>(m_Game.Top);
        }

        [Fact]
        public void AHeldBackOnPadOneActsOnceOnTheScreenOnTop()
        {
            // Pack select, then pack 1's level grid, then the first level. Opening that level
            // shows the instructions screen.
            m_Game.Input.Tap(700, 420);
            m_Game.Frames(2);
            m_Game.Input.Tap(400, 240);
            m_Game.Input.Tap(100, 130);
            Assert.IsType<ScreenInstructions>(m_Game.Top);
            using (var pad = new VirtualPad(m_Game.Game))
            {
                foreach (Type screen in new[] { typeof(ScreenLevel), typeof(ScreenPause), typeof(ScreenLevelSelect), typeof(ScreenPackSelect), typeof(ScreenTitle) })
                {
                    // Each 10-frame hold of Back moves exactly one screen back: instructions to
                    // level, level to pause, pause to the level grid, then pack select, then the
                    // title.
                    pad.Hold(VirtualPad.BACK, 10);
                    Assert.IsType(screen, m_Game.Top);
                }
            }
        }

        [Fact]
        public void StartSkipsTheFirstLevelsPanWithoutTheTutorialAndATapShowsIt()
        {
            // The third argument of true gives the first level its opening pan, which Start below
            // cuts short.
            var skipped = new ScreenLevel(0, 0, true);
            ScreenManager.Manager.RegisterScreen(skipped);
            m_Game.Frames(3);
            Press(Buttons.Start);
            m_Game.Frames(3);
            Assert.Same(skipped, m_Game.Top);
            // Start ends the pan without showing the tutorial. On a second level, a tap during the
            // pan shows the tutorial instead.
            Assert.False(Peek.Field<bool>(skipped, "m_Panning"));
            Assert.False(Peek.Field<bool>(skipped, "m_ShowingTutorial"));

            var tapped = new ScreenLevel(0, 0, true);
            ScreenManager.Manager.RegisterScreen(tapped);
            m_Game.Input.Tap(400, 300);
            m_Game.Frames(3);
            Assert.True(Peek.Field<bool>(tapped, "m_ShowingTutorial"));
        }

        [Fact]
        public void InSinglePlayerThePadThatPressedAOnTheTitleDrivesTheTruck()
        {
            // A on pad 1 picks pad 1 on the title. Only that pad's trigger is then used to drive
            // the truck.
            Press(Buttons.A, 1);
            Drive(m_Game.OpenLevel(out ScreenLevel level), 1);
        }
    }
}
