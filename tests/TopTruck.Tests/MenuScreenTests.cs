using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using TopTruck.Screens;
using ValmeLor;
using ValmeLor.Assets;
using ValmeLor.Audio;
using ValmeLor.Storage;
using Xunit;

namespace TopTruck.Tests
{
    [Collection("Game")]
    public class MenuScreenTests : IDisposable
    {
        readonly GameFixture m_Game;
        readonly StringWriter m_Console = new StringWriter();
        /// <summary>
        /// The current writer is kept before the redirect, so Dispose can put it back.
        /// </summary>
        readonly TextWriter m_OldConsole = Console.Out;

        public MenuScreenTests(GameFixture game)
        {
            m_Game = game;
            game.BackToTitle();
            StorageManager.DeleteAllData("confirmDelete");
            Console.SetOut(m_Console);
        }

        public void Dispose()
        {
            Console.SetOut(m_OldConsole);
            // Trial state is held both by Guide and by Game1.IS_TRIAL. Both are reset here because
            // a test may switch trial mode off.
            Guide.SetTrialModeForTest(true);
            Game1.IS_TRIAL = true;
            m_Game.BackToTitle();
        }

        [Fact]
        public void SplashLoadsEveryAssetThenHandsOverToTheTitle()
        {
            // TopScreens holds each screen type the fixture saw on top while starting up. Only the
            // splash and then the title appear there.
            Assert.Equal(new[] { typeof(ScreenSplash), typeof(ScreenTitle) }, m_Game.TopScreens);
            Assert.True(AssetManager.HasLoaded());
            Assert.Equal(100, AssetManager.GetPercentLoaded());
        }

        [Fact]
        public void TheTitleAsksForARatingEveryFewLaunches()
        {
            // Each title registration raises reviewAsks by one. With a count of 1 it just goes to
            // 2, and no prompt appears.
            StorageManager.StoreData("reviewAsks", 1);
            ScreenManager.Manager.RegisterScreen(new ScreenTitle());
            Assert.Equal(2, StorageManager.GetData("reviewAsks"));
            Assert.DoesNotContain("Are you enjoying", m_Console.ToString());
            // Removes the extra title this test pushed, so the title below it comes back to the
            // top.
            ScreenManager.Manager.UnRegisterScreen(m_Game.Top);

            // With a count of 3, registering the title shows the rating question on the console
            // and resets the count to 0.
            StorageManager.StoreData("reviewAsks", 3);
            ScreenManager.Manager.RegisterScreen(new ScreenTitle());
            Assert.Equal(0, StorageManager.GetData("reviewAsks"));
            Assert.Contains("Are you enjoying", m_Console.ToString());
            ScreenManager.Manager.UnRegisterScreen(m_Game.Top);
        }

        [Fact]
        public void SettingsStoreTheControlAndVolumesOnLeaving()
        {
            // The tap at (100, 420) on the title opens settings.
            m_Game.Input.Tap(100, 420);
            Assert.IsType<ScreenSettings>(m_Game.Top);

            // This tap picks the control option that is saved as 1 below.
            m_Game.Input.Tap(537, 163);
            // The music track spans 193..343 for 0..100.
            m_Game.Input.Drag(268, 345, 313, 345);
            Assert.Equal(0.8f, AudioManager.Manager.GetMusicVolume(), 3);
            // Drags the effects slider to the left, down to its lowest value.
            m_Game.Input.Drag(532, 345, 460, 345);
            Assert.Equal(0f, AudioManager.Manager.GetEffectVolume());

            // Leaving settings is what saves them. Reloading from storage proves the values were
            // written, not just kept in memory.
            m_Game.Input.Tap(400, 430);
            Assert.IsType<ScreenTitle>(m_Game.Top);
            StorageManager.LoadDataFromStorage();
            Assert.Equal(1, StorageManager.GetData("control"));
            Assert.Equal(80, StorageManager.GetData("musicVolume"));
            Assert.Equal(0, StorageManager.GetData("effectVolume"));
        }

        [Fact]
        public void CarouselMovesByDragAndOpensWhatIsTapped()
        {
            // The tap at (700, 420) on the title opens the pack carousel.
            m_Game.Input.Tap(700, 420);
            Assert.IsType<ScreenPackSelect>(m_Game.Top);

            // 0.003 items a pixel: a 333-pixel drag to the left moves from pack 1 to pack 2.
            m_Game.Input.Drag(600, 240, 267, 240);
            // Two frames let the carousel finish moving before the centre is tapped.
            m_Game.Frames(2);
            m_Game.Input.Tap(400, 240);
            // Pack 2 is locked, so tapping it prints the notice and the screen stays on pack
            // select.
            Assert.Contains("Pack Locked", m_Console.ToString());
            Assert.IsType<ScreenPackSelect>(m_Game.Top);

            m_Game.Input.Drag(100, 240, 767, 240);
            m_Game.Frames(2);
            m_Game.Input.Tap(400, 240);
            Assert.Contains("[web browser]", m_Console.ToString());

            // A 333-pixel drag to the left returns to pack 1, which opens its level grid.
            m_Game.Input.Drag(400, 240, 67, 240);
            m_Game.Frames(2);
            m_Game.Input.Tap(400, 240);
            Assert.IsType<ScreenLevelSelect>(m_Game.Top);

            // Tapping (100, 420) on the level grid goes back to pack select.
            m_Game.Input.Tap(100, 420);
            Assert.IsType<ScreenPackSelect>(m_Game.Top);
        }

        [Fact]
        public void LevelsOpenOnceThePreviousHasATime()
        {
            // Only the first level of pack 0 has a time, so just the level after it is open.
            StorageManager.StoreData("scoreP0L0", 30000);
            StorageManager.StoreData("starsP0L0", 2);
            ScreenManager.Manager.RegisterScreen(new ScreenLevelSelect(0));

            // The tap at (340, 130) hits a level whose previous level has no time, so nothing
            // opens. The tap at (220, 130) opens the level that follows the timed one.
            m_Game.Input.Tap(340, 130);
            Assert.IsType<ScreenLevelSelect>(m_Game.Top);
            m_Game.Input.Tap(220, 130);
            Assert.IsType<ScreenLevel>(m_Game.Top);
        }

        [Fact]
        public void TheTrialLocksLevelsPastTheFifth()
        {
            // Gives levels 0 to 4 a time, so the level past the fifth is unlocked by times and
            // blocked only by trial mode.
            for (int level = 0; level < 5; level++)
                StorageManager.StoreData("scoreP0L" + level, 30000);
            ScreenManager.Manager.RegisterScreen(new ScreenLevelSelect(0));

            m_Game.Input.Tap(700, 130);
            Assert.IsType<ScreenLevelSelect>(m_Game.Top);
            Assert.Contains("Trial Mode", m_Console.ToString());

            // Only Guide's trial flag is turned off here. The same tap now opens the level.
            Guide.SetTrialModeForTest(false);
            m_Game.Input.Tap(700, 130);
            Assert.IsType<ScreenLevel>(m_Game.Top);
        }
    }
}
