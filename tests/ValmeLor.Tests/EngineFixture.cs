/*
 * Builds the one game that every test in the "Engine" collection shares. EngineGame hands itself
 * to the engine, prepares a font and a texture before base initialisation, loads them once the
 * graphics device exists, and forwards every update and draw to the engine with a fixed 33 ms
 * step. EngineFixture creates that game, wipes stored data, installs TestInput as the input
 * manager so tests can inject taps, drags and button presses, and runs one frame so content is
 * loaded before any test runs. It also reads and empties the screen stack and samples back-buffer
 * pixels, while ProbeScreen counts the engine's calls on a screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValmeLor.Assets;
using ValmeLor.Gfx;
using ValmeLor.Input;
using ValmeLor.Storage;
using Xunit;

namespace ValmeLor.Tests
{
    /// <summary>A plain game run through the engine, as a game built on the library would.</summary>
    public class EngineGame : Game
    {
        public EngineGame()
        {
            Engine.Initialize(this, true);
            // Each RunOneFrame runs exactly one update and one draw, however slow the machine.
            IsFixedTimeStep = false;
            ((GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))).PreferMultiSampling = false;
        }

        protected override void Initialize()
        {
            // Assets are only prepared here; base.Initialize goes on to LoadContent, where they
            // are loaded after the graphics manager gets the device.
            AssetManager.PrepareAsset(new Asset("sixpack", typeof(SpriteFont)));
            AssetManager.PrepareAsset(new Asset("spriteXML", typeof(Texture2D)));
            base.Initialize();
        }

        protected override void LoadContent()
        {
            GraphicsManager.Manager.SetGraphicsDevice(GraphicsDevice);
            AssetManager.LoadAllAssets();
        }

        protected override void Update(GameTime gameTime)
        {
            // The fixed 33 ms, not gameTime, lets tests reason in whole frames, such as the 40
            // frames a slide selector is given to move.
            Engine.Manager.Update(33);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            Engine.Manager.Draw(33);
            base.Draw(gameTime);
        }
    }

    public class EngineFixture
    {
        public readonly EngineGame Game;
        public readonly TestInput Input;

        public EngineFixture()
        {
            Game = new EngineGame();
            StorageManager.DeleteAllData("confirmDelete");
            Input = new TestInput();
            InputManager.Manager = Input;
            // The first frame initialises the game, so LoadContent has run before a test starts.
            Game.RunOneFrame();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        public Screen Top
        {
            get
            {
                var stack = (Stack<Screen>)typeof(ScreenManager).GetField("m_ScreenStack", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(ScreenManager.Manager);
                // Returns null when no screen is registered, which ends the loop in ClearScreens.
                return stack.Count > 0 ? stack.Peek() : null;
            }
        }

        public void ClearScreens()
        {
            // Top is read again on each pass, so screens come off from the top down.
            while (Top != null)
                ScreenManager.Manager.UnRegisterScreen(Top);
        }

        public Color Pixel(int x, int y)
        {
            var data = new Color[800 * 480];
            Game.GraphicsDevice.GetBackBufferData(data);
            // The buffer is read row by row for an 800 by 480 back buffer, so pixel (55, 55) is
            // element 55 * 800 + 55 = 44055.
            return data[y * 800 + x];
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }

    public class TestInput : InputManager
    {
        public void Tap(float x, float y) { OnTap(new TapEventArgs { posX = x, posY = y }); }

        public void Drag(float startX, float startY, float endX, float endY)
        {
            OnFreeDrag(new DragEventArgs { startX = startX, startY = startY, endX = endX, endY = endY });
        }

        public void Button(Buttons button)
        {
            OnButtonPress(new ButtonPressArgs { Button = button, Pressed = true });
        }
    }

    /// <summary>A screen whose nodes and menu the tests fill in, counting the engine's calls.</summary>
    class ProbeScreen : Screen
    {
        /// <summary>
        /// Raised by Update and OnPreDraw, so a test can count the frames that reached this screen.
        /// </summary>
        public int Updates, Draws;

        public List<IDrawableNode> Nodes { get { return m_Nodes; } }
        public Gfx.Menu.Menu Menu { get { return m_Menu; } }

        public bool LoadMenu(string file, string function, Gfx.Menu.ButtonFunction action)
        {
            RegisterFunction(function, action);
            return LoadMenuFromXml(file);
        }

        /// <summary>
        /// The menu is updated with the screen, so menu widgets only move while frames run.
        /// </summary>
        public override bool Update(float dTime) { Updates++; m_Menu.Update(dTime); return true; }
        public override void OnRegistered() { }
        public override void OnUnRegistered() { }
        public override bool OnPreDraw(SpriteBatch spriteBatch) { Draws++; return true; }
        public override bool OnPostDraw(SpriteBatch spriteBatch) { return true; }
        public override void OnBackButtonPress() { }
        /// <summary>
        /// The engine draws from the same list that tests fill through Nodes.
        /// </summary>
        public override bool NodeListRequest(out List<IDrawableNode> nodes) { nodes = m_Nodes; return true; }
        public override void Return() { ReturnScreen(); }
    }
}
