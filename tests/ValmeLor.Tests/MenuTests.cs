/*
 * Exercises menu widgets on ProbeScreens registered with the shared engine, feeding taps, drags
 * and button presses through TestInput: a menu loaded from XML, a text button, a slide selector, a
 * slider, a button grid that destroys itself, and an animation built from partly missing frames.
 * Where widgets add sprites to the scene, the node count from GraphicsManager is compared before
 * and after the screens are cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using Xunit;

namespace ValmeLor.Tests
{
    [Collection("Engine")]
    public class MenuTests
    {
        readonly EngineFixture m_Engine;

        public MenuTests(EngineFixture engine)
        {
            m_Engine = engine;
            engine.ClearScreens();
        }

        [Fact]
        public void AMenuFileBuildsSpritesAndButtonsForRegisteredFunctions()
        {
            var screen = new ProbeScreen();
            int presses = 0;
            Assert.True(screen.LoadMenu("Data/menu.xml", "restart", () => presses++));
            ScreenManager.Manager.RegisterScreen(screen);

            Assert.Equal(new[] { "back_main_hd" }, screen.Nodes.Select(n => n.ToString()));
            Assert.Equal(new[] { "restart" }, screen.Menu.GetMenuNodes().Select(n => n.ToString()));
            Assert.Equal(0.5f, screen.Menu.GetMenuNodes()[0].m_LayerDepth);
            // Only one of the two taps lands on the loaded button, so its action runs once.
            m_Engine.Input.Tap(100, 100);
            m_Engine.Input.Tap(300, 100);
            Assert.Equal(1, presses);
        }

        [Fact]
        public void ATextButtonAnswersTapsOnItsText()
        {
            var screen = new ProbeScreen();
            int chosen = -1;
            // The button passes its index 3 to the action; a tap at (400, 400) falls well below
            // the text at (400, 240), while (420, 245) falls on it.
            screen.Menu.AddButton(new TextButton("Play", Color.White, new Vector2(400, 240), i => chosen = i, 3, 1f));
            ScreenManager.Manager.RegisterScreen(screen);

            m_Engine.Input.Tap(400, 400);
            Assert.Equal(-1, chosen);
            m_Engine.Input.Tap(420, 245);
            Assert.Equal(3, chosen);
        }

        [Fact]
        public void ASlideSelectorFollowsDragsStickAndPicksWithTapOrA()
        {
            // This count, taken before the screen exists, is compared at the end to show that the
            // selector's items and dots are removed.
            int nodes = GraphicsManager.Manager.GetTotalNodes();
            var screen = new ProbeScreen();
            var items = Enumerable.Range(0, 3).Select(i => GraphicsManager.Manager.CreateSprite("restart")).ToArray();
            var picked = new List<int>();
            var selector = new SlideSelector(items, picked.Add, 400, 240, 300, 0.01f, 1f);
            screen.Menu.AddSliderSelection(selector);
            screen.Nodes.AddRange(items);
            ScreenManager.Manager.RegisterScreen(screen);

            // 0.01 items a pixel: 100 pixels to the left move on one item, which then sits in the middle.
            m_Engine.Input.Drag(500, 240, 400, 240);
            // Two frames let the selector settle, leaving the middle item at the centre with its
            // dot lit Lime; a tap there then picks index 1.
            m_Engine.Frames(2);
            Assert.Equal(new Vector2(400, 240), items[1].m_Position);
            Assert.Equal(Color.Lime, selector.m_SelectionDots[1].m_Color);
            m_Engine.Input.Tap(400, 240);
            Assert.Equal(new[] { 1 }, picked);

            // Drags outside the band between y 100 and 380 are ignored.
            m_Engine.Input.Drag(500, 50, 300, 50);
            // The stick moves one item on, from 1 to 2, and 40 frames of 33 ms give the motion
            // time to finish before A picks it.
            m_Engine.Input.Button(Buttons.LeftThumbstickRight);
            m_Engine.Frames(40);
            m_Engine.Input.Button(Buttons.A);
            Assert.Equal(new[] { 1, 2 }, picked);

            // Leaving the screen takes the items and their dots out of the scene.
            m_Engine.ClearScreens();
            Assert.Equal(nodes, GraphicsManager.Manager.GetTotalNodes());
        }

        [Fact]
        public void ASliderClampsDragsPastItsEnds()
        {
            int nodes = GraphicsManager.Manager.GetTotalNodes();
            var screen = new ProbeScreen();
            var values = new List<int>();
            var slider = new Slider(GraphicsManager.Manager.CreateSprite("joystick2"), GraphicsManager.Manager.CreateSprite("joystickMiddle"),
                GraphicsManager.Manager.CreateSprite("joystickLeft"), GraphicsManager.Manager.CreateSprite("joystickRight"),
                400, 300, 200, 20, 60, 1f, values.Add);
            screen.Menu.AddSlider(slider);
            ScreenManager.Manager.RegisterScreen(screen);

            // Dragging far right to x 900 reports the top value 60, and far left to x 100 the
            // bottom value 20, one value per drag.
            m_Engine.Input.Drag(400, 300, 900, 300);
            m_Engine.Input.Drag(400, 300, 100, 300);
            Assert.Equal(new[] { 60, 20 }, values);
            // After the left drag the knob rests at x 300, which is 400 minus half of 200.
            Assert.Equal(300f, slider.GetKnobSprite().m_Position.X);

            // Leaving the screen takes the knob, the track and both end caps out of the scene.
            m_Engine.ClearScreens();
            Assert.Equal(nodes, GraphicsManager.Manager.GetTotalNodes());
        }

        /// <summary>A grid of two overlapping buttons whose function destroys the grid.</summary>
        class ClosingGrid : ButtonGrid
        {
            /// <summary>
            /// Each button index that the grid's function is called with.
            /// </summary>
            public readonly List<int> Pressed = new List<int>();

            public ClosingGrid() : base("restart")
            {
                m_Nodes.Add(GraphicsManager.Manager.CreateSprite("restart"));
                m_Nodes.Add(GraphicsManager.Manager.CreateSprite("restart"));
                // The function records the index and then destroys the grid from inside its own
                // call.
                m_Function = i => { Pressed.Add(i); Destroy(); };
            }
        }

        [Fact]
        public void AButtonGridThatClosesOnATapCallsOnce()
        {
            var grid = new ClosingGrid();
            grid.Register();
            // The tap lands on both overlapping buttons, yet only index 0 is recorded, so
            // destroying the grid stops the second button from firing.
            m_Engine.Input.Tap(0, 0);
            Assert.Equal(new[] { 0 }, grid.Pressed);
            // Once destroyed, the grid no longer answers taps.
            m_Engine.Input.Tap(0, 0);
            Assert.Single(grid.Pressed);
        }

        [Fact]
        public void AnAnimationSkipsFramesItCannotFind()
        {
            // A list whose only frame is missing gives no animation; missing names in a longer
            // list are skipped, leaving 2 frames.
            Assert.Null(GraphicsManager.Manager.CreateAnimatedSprite(new[] { "noSuchFrame" }));
            AnimatedSprite animation = GraphicsManager.Manager.CreateAnimatedSprite(new[] { "noSuchFrame", "restart", "noSuchFrame", "pixel" });
            Assert.Equal(2, animation.GetNumFrames());

            var screen = new ProbeScreen();
            screen.Nodes.Add(animation);
            ScreenManager.Manager.RegisterScreen(screen);
            animation.PlayOnce();
            // The screen is still drawn on each of the 10 frames while the two-frame animation
            // plays once.
            m_Engine.Frames(10);
            Assert.Equal(10, screen.Draws);
        }
    }
}
