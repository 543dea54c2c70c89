using Microsoft.Xna.Framework;
using ValmeLor.Gfx;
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
            ScreenManager.Manager.RegisterScreen(screen);

            m_Engine.Frames(3);
            Assert.Equal(3, screen.Updates);
            Assert.Equal(3, screen.Draws);
            Assert.NotEqual(Color.Black, m_Engine.Pixel(400, 240));
        }
    }
}
