/*
 * Runs against the shared engine with an emptied screen stack, checking that the top screen is
 * updated and drawn once per frame and that its sprites reach the back buffer, that the screen
 * manager works again after a shutdown and a new start, and how milliseconds become time text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using ValmeLor.Utility;
using Xunit;

namespace ValmeLor.Tests
{
    [Collection("Engine")]
    public class EngineTests
    {
        readonly EngineFixture m_Engine;

        public EngineTests(EngineFixture engine)
        {
            m_Engine = engine;
            // xUnit makes a new instance for each test, so each one starts with no screens left
            // over from another.
            engine.ClearScreens();
        }

        [Fact]
        public void TheEngineUpdatesAndDrawsTheTopScreen()
        {
            Assert.Same(GraphicsManager.Manager, Engine.Manager.Graphics);
            var screen = new ProbeScreen();
            Sprite sprite = GraphicsManager.Manager.CreateSprite("back_main_hd");
            sprite.m_Position = new Vector2(400, 240);
            screen.Nodes.Add(sprite);
            // A sprite built by its own constructor draws in its texture's colours too.
            var white = new Texture2D(m_Engine.Game.GraphicsDevice, 1, 1);
            white.SetData(new[] { Color.White });
            screen.Nodes.Add(new Sprite(new SubTexture("white", new Rectangle(0, 0, 1, 1), white), new Vector2(50, 50), 0, 10, 1));
            ScreenManager.Manager.RegisterScreen(screen);

            m_Engine.Frames(3);
            Assert.Equal(3, screen.Updates);
            Assert.Equal(3, screen.Draws);
            // The background sprite sits at the screen centre, so that pixel must no longer be
            // black.
            Assert.NotEqual(Color.Black, m_Engine.Pixel(400, 240));
            Assert.Equal(Color.White, m_Engine.Pixel(55, 55));
        }

        [Fact]
        public void TheScreenManagerRunsScreensAgainAfterAShutdownAndANewStart()
        {
            ScreenManager.Shutdown();
            Assert.False(ScreenManager.Manager.Update(33));
            Assert.False(ScreenManager.Active);
            try
            {
                ScreenManager.Initialize();
                var screen = new ProbeScreen();
                ScreenManager.Manager.RegisterScreen(screen);
                Assert.True(ScreenManager.Manager.Update(33));
                Assert.Equal(1, screen.Updates);
            }
            finally
            {
                // The engine keeps the manager it started with.
                ScreenManager.Manager = Engine.Manager.Screen;
                ScreenManager.Active = true;
            }
        }

        [Fact]
        public void TimesShowSecondsAndHundredths()
        {
            // 12345 ms is 12 seconds and 345 ms, shown as 34 hundredths; 1045 ms gives 1 second
            // and a zero-padded 04; 5 ms is under one hundredth, so 0:00.
            Assert.Equal("12:34", Maths.TimeStringFromMilliseconds(12345));
            Assert.Equal("1:04", Maths.TimeStringFromMilliseconds(1045));
            Assert.Equal("0:00", Maths.TimeStringFromMilliseconds(5));
        }
    }
}
