using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace TopTruck
{
    public static class Program
    {
        /// <summary>
        /// Starts the game. The mouse stands in for the phone's touch panel.
        /// </summary>
        public static void Main()
        {
            using (var game = new Game1())
            {
                // Xvfb's software GL offers no multisampled visual, so the device would fail to start.
                var graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
                graphics.PreferMultiSampling = false;
                TouchPanel.EnableMouseTouchPoint = true;
                TouchPanel.EnableMouseGestures = true;
                game.Components.Add(new MouseTouchPoint(game));
                game.Run();
            }
        }

        /// <summary>
        /// DesktopGL's window does not pass the mouse to the touch panel, so this hands the left button
        /// to it each frame as the mouse touch point, which the options above turn into touches and gestures.
        /// </summary>
        class MouseTouchPoint : GameComponent
        {
            static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
            bool m_Down;

            public MouseTouchPoint(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                MouseState mouse = Mouse.GetState();
                bool down = mouse.LeftButton == ButtonState.Pressed && Game.IsActive;
                if (down || m_Down)
                {
                    TouchLocationState state = !m_Down ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released;
                    AddEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
                }
                m_Down = down;
            }
        }
    }
}
