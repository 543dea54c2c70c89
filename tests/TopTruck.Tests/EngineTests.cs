/*
 * Checks the engine layer under the game: the storage manager's save, load and guarded delete; the
 * screen stack's rule that only the top screen gets input and that a covered screen can't be left;
 * and a menu's forwarding of taps and drags to its button and slider. ProbeScreen counts what
 * reaches it, so each test can assert on plain numbers. All tests share the one game of the "Game"
 * collection and unwind its stack to the title first, so every screen pushed here sits above the
 * title.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Storage;
using Xunit;

namespace TopTruck.Tests
{
    /// <summary>A screen with one button and one slider that counts what reaches it.</summary>
    class ProbeScreen : Screen
    {
        /// <summary>
        /// The tests show that OnRegistered and OnUnRegistered also fire when a screen is uncovered
        /// and covered. Registered therefore reads 0 once another screen is pushed over this one,
        /// and 1 again when that screen leaves.
        /// </summary>
        public int Presses, Registered;
        public readonly List<int> SliderValues = new List<int>();

        public ProbeScreen(Vector2 buttonPosition)
        {
            // The position comes from the test, so two probes can put their buttons at the same
            // spot. Each press the menu forwards adds one to Presses.
            m_Menu.AddButton(new SpriteButton("restart", buttonPosition, () => Presses++));
            // Going by the drag test below, this gives a track from x 300 to 500 on y 300 that
            // maps to 0..100. The menu hands each value it sets to SliderValues.Add, so the list
            // records every accepted drag in order.
            m_Menu.AddSlider(new Slider(GraphicsManager.Manager.CreateSprite("joystick2"), GraphicsManager.Manager.CreateSprite("joystickMiddle"),
                GraphicsManager.Manager.CreateSprite("joystickLeft"), GraphicsManager.Manager.CreateSprite("joystickRight"),
                400, 300, 200, 0, 100, 1f, SliderValues.Add));
        }

        public override bool Update(float dTime) { return true; }
        public override void OnRegistered() { Registered++; }
        public override void OnUnRegistered() { Registered--; }
        public override bool OnPreDraw(SpriteBatch spriteBatch) { return true; }
        public override bool OnPostDraw(SpriteBatch spriteBatch) { return true; }
        public override void OnBackButtonPress() { }
        /// <summary>
        /// Returns no nodes of its own. GetNodeList still yields the slider's sprites, because the
        /// test below finds "joystick2" there.
        /// </summary>
        public override bool NodeListRequest(out List<IDrawableNode> nodes) { nodes = null; return false; }
        public override void Return() { ReturnScreen(); }
    }

    [Collection("Game")]
    public class EngineTests
    {
        readonly GameFixture m_Game;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. BackToTitle
        /// removes any screens an earlier test left above the title.
        /// </summary>
        public EngineTests(GameFixture game)
        {
            m_Game = game;
            game.BackToTitle();
        }

        [Fact]
        public void StorageSavesLoadsAndDeletes()
        {
            // This value lives only in memory until SaveDataToStorage writes it out.
            StorageManager.StoreData("testKey", 42);
            StorageManager.SaveDataToStorage();
            // Storing 7 and then loading restores 42, which shows that LoadDataFromStorage
            // replaces the in-memory value with the saved one. A key that was never stored reads
            // as -12345.
            StorageManager.StoreData("testKey", 7);
            StorageManager.LoadDataFromStorage();
            Assert.Equal(42, StorageManager.GetData("testKey"));
            Assert.Equal(-12345, StorageManager.GetData("neverStored"));

            // Only the exact string "confirmDelete" wipes the data; any other string leaves both
            // the memory and the saved copy alone.
            StorageManager.DeleteAllData("wrong");
            Assert.Equal(42, StorageManager.GetData("testKey"));

            // The delete clears both the memory and the saved copy, since a reload still gives
            // -12345. The save file itself remains on disk.
            StorageManager.DeleteAllData("confirmDelete");
            Assert.Equal(-12345, StorageManager.GetData("testKey"));
            StorageManager.LoadDataFromStorage();
            Assert.Equal(-12345, StorageManager.GetData("testKey"));
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("aceData.adf"));
        }

        [Fact]
        public void OnlyTheTopScreenTakesInputAndLeaves()
        {
            // Both buttons sit at (400, 100), so a single tap lies on both. Only the screen on top
            // may take it.
            var lower = new ProbeScreen(new Vector2(400, 100));
            var upper = new ProbeScreen(new Vector2(400, 100));
            ScreenManager.Manager.RegisterScreen(lower);
            ScreenManager.Manager.RegisterScreen(upper);

            m_Game.Input.Tap(400, 100);
            Assert.Equal(0, lower.Presses);
            Assert.Equal(1, upper.Presses);
            Assert.Equal(0, lower.Registered);

            // A screen that is covered can't be removed: the call returns false and upper stays on
            // top.
            Assert.False(ScreenManager.Manager.UnRegisterScreen(lower));
            Assert.Same(upper, m_Game.Top);

            // Once upper leaves, lower is on top again. It now takes the tap, and its registered
            // count climbs back to 1.
            Assert.True(ScreenManager.Manager.UnRegisterScreen(upper));
            m_Game.Input.Tap(400, 100);
            Assert.Equal(1, lower.Presses);
            Assert.Equal(1, upper.Presses);
            Assert.Equal(1, lower.Registered);
        }

        [Fact]
        public void MenuForwardsTapsAndDragsToItsControls()
        {
            var probe = new ProbeScreen(new Vector2(400, 100));
            ScreenManager.Manager.RegisterScreen(probe);

            // This tap is far from both controls, so nothing is pressed. The tap at (410, 105) is
            // 10 and 5 pixels off the button's position and still counts as a press.
            m_Game.Input.Tap(700, 400);
            Assert.Equal(0, probe.Presses);
            m_Game.Input.Tap(410, 105);
            Assert.Equal(1, probe.Presses);

            // The track runs 300..500 for 0..100; a drag that starts on it sets the value where it ends.
            m_Game.Input.Drag(400, 300, 450, 300);
            // Worked: the drag ends at x 450, and (450 - 300) / 200 * 100 = 75.
            Assert.Equal(new[] { 75 }, probe.SliderValues);
            // This drag starts at y 150, off the track, so the slider reports no new value.
            m_Game.Input.Drag(400, 150, 450, 150);
            Assert.Single(probe.SliderValues);
            Assert.Contains(probe.GetNodeList(), node => node.ToString() == "joystick2");

            // Once the probe is removed, its menu no longer gets taps.
            ScreenManager.Manager.UnRegisterScreen(probe);
            m_Game.Input.Tap(410, 105);
            Assert.Equal(1, probe.Presses);
        }
    }
}
