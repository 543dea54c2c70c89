using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValmeLor;
using ValmeLor.Input;
using ValmeLor.Storage;
using Xunit;

namespace TopTruck.Tests
{
    /// <summary>
    /// One game for all tests (its managers are singletons), started from a clean save and run
    /// frame by frame from the splash to the title screen in a real window (under Xvfb).
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly Game1 Game;
        public readonly TestInput Input;
        public readonly List<Type> TopScreens = new List<Type>();

        public GameFixture()
        {
            Game = new Game1();
            StorageManager.DeleteAllData("confirmDelete");
            ((GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager))).PreferMultiSampling = false;
            Input = new TestInput();
            InputManager.Manager = Input;
            Game.RunOneFrame();
            for (int i = 0; i < 300 && !(Top is Screens.ScreenTitle); i++)
            {
                Game.Tick();
                if (TopScreens.Count == 0 || TopScreens[TopScreens.Count - 1] != Top.GetType())
                    TopScreens.Add(Top.GetType());
            }
        }

        public Screen Top
        {
            get
            {
                var stack = (Stack<Screen>)typeof(ScreenManager).GetField("m_ScreenStack", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(ScreenManager.Manager);
                return stack.Peek();
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.Tick();
        }

        /// <summary>Opens a level without the opening pan, as the level grid would, and gives its world.</summary>
        internal TruckWorld OpenLevel(out Screens.ScreenLevel level)
        {
            level = new Screens.ScreenLevel(1, 0, false);
            ScreenManager.Manager.RegisterScreen(level);
            return Peek.World(level);
        }

        /// <summary>Leaves screens until the title is on top again.</summary>
        public void BackToTitle()
        {
            while (!(Top is Screens.ScreenTitle))
                ScreenManager.Manager.UnRegisterScreen(Top);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An SDL virtual game pad (SDL_JoystickAttachVirtual, in the SDL that MonoGame loads), so that
    /// GamePad.GetState reports pad one connected. Its frames run as the game loop runs them: SDL's
    /// events, then a tick.
    /// </summary>
    public sealed class VirtualPad : IDisposable
    {
        // SDL_GameControllerButton's numbering, which the virtual pad's mapping follows.
        public const int BACK = 4;

        delegate int AttachVirtual(int type, int axes, int buttons, int hats);
        delegate int DetachVirtual(int index);
        delegate IntPtr Open(int index);
        delegate void Close(IntPtr joystick);
        delegate int SetVirtualButton(IntPtr joystick, int button, byte value);

        static readonly IntPtr SdlLibrary = (IntPtr)typeof(Game).Assembly.GetType("Sdl")
            .GetField("NativeLibrary", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        readonly Game m_Game;
        readonly int m_Index;
        readonly IntPtr m_Joystick;

        public VirtualPad(Game game)
        {
            m_Game = game;
            m_Index = Sdl<AttachVirtual>("SDL_JoystickAttachVirtual")(1, 6, 15, 0);
            m_Joystick = Sdl<Open>("SDL_JoystickOpen")(m_Index);
            Frames(1);
        }

        static T Sdl<T>(string name)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(SdlLibrary, name));
        }

        void Frames(int count)
        {
            object platform = typeof(Game).GetField("Platform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Game);
            MethodInfo events = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < count; i++)
            {
                events.Invoke(platform, null);
                m_Game.Tick();
            }
        }

        /// <summary>Holds a button down for the given frames, then lets it go for a frame.</summary>
        public void Hold(int button, int frames)
        {
            Sdl<SetVirtualButton>("SDL_JoystickSetVirtualButton")(m_Joystick, button, 1);
            Frames(frames);
            Sdl<SetVirtualButton>("SDL_JoystickSetVirtualButton")(m_Joystick, button, 0);
            Frames(1);
        }

        public void Dispose()
        {
            Sdl<Close>("SDL_JoystickClose")(m_Joystick);
            Sdl<DetachVirtual>("SDL_JoystickDetachVirtual")(m_Index);
            Frames(1);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>Raises the input manager's events as the touch panel and the pads would.</summary>
    public class TestInput : InputManager
    {
        public void Tap(float x, float y)
        {
            OnTap(new TapEventArgs { posX = x, posY = y });
        }

        public void Drag(float startX, float startY, float endX, float endY)
        {
            OnFreeDrag(new DragEventArgs { startX = startX, startY = startY, endX = endX, endY = endY });
        }

        public void Button(Buttons button, bool pressed, int controller = 0)
        {
            OnButtonPress(new ButtonPressArgs { Button = button, Pressed = pressed, Controller = controller });
        }

        public void Sticks(float leftX, int controller)
        {
            OnThumbStickMove(new StickEventArgs { LeftX = leftX, Controller = controller });
        }

        public void Triggers(float left, float right, int controller)
        {
            OnShoulderPadMove(new ShoulderPadEventArgs { LeftPad = left, RightPad = right, Controller = controller });
        }
    }
}
namespace TopTruck.Tests
{
    public static class Touch
    {
        static readonly System.Reflection.MethodInfo AddEvent = typeof(Microsoft.Xna.Framework.Input.Touch.TouchPanel).GetMethod("AddEvent",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null,
            new[] { typeof(int), typeof(Microsoft.Xna.Framework.Input.Touch.TouchLocationState), typeof(Microsoft.Xna.Framework.Vector2) }, null);

        /// <summary>Puts a finger on the touch panel (Pressed) or lifts it (Released).</summary>
        public static void Panel(float x, float y, Microsoft.Xna.Framework.Input.Touch.TouchLocationState state)
        {
            AddEvent.Invoke(null, new object[] { 1, state, new Microsoft.Xna.Framework.Vector2(x, y) });
        }
    }
}
