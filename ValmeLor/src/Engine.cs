using System;
using ValmeLor.Assets;
using ValmeLor.Audio;
using ValmeLor.Gfx;
using ValmeLor.Input;
using ValmeLor.OS;
using ValmeLor.Storage;
using ValmeLor.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
///   Class responsible for handling other core classes, rendering and updating the game loop
/// </summary>
namespace ValmeLor
{
    /// <summary>
    ///   Class responsible for handling other core classes, rendering and updating the game loop
    /// </summary>
    public class Engine
    {
        public static Engine Manager;
        private readonly Game m_GameClass;
        public AudioManager Audio;
        public GraphicsManager Graphics;
        public InputManager Input;

        public ScreenManager Screen;

        /// <summary>
        /// Private constructor used for singleton implementation 
        /// </summary>
        private Engine(Game game)
        {
            m_GameClass = game;
        }

        /// <summary>
        /// Initilize statement called from XBox main class
        /// </summary>
        public static bool Initialize(Game game, bool landscape)
        {
            // create instance
            Manager = new Engine(game);
            //Load Persistent data
            StorageManager.LoadDataFromStorage();
            // Load managers
            GraphicsManager.Initialize(new GraphicsDeviceManager(Manager.m_GameClass), landscape);
            InputManager.Initialize();
            AudioManager.Initialize();
            ScreenManager.Initialize();
            AssetManager.ContentManager = Manager.m_GameClass.Content;
            OSControls.Initialize(Manager.m_GameClass);

            // Fixes the game's frame rate at 30 per second; the device wakes once per second while
            // inactive.
            game.TargetElapsedTime = Maths.GetTicksForFPS(30);
            game.InactiveSleepTime = TimeSpan.FromSeconds(1.0);


            // get important references
            Manager.Graphics = GraphicsManager.Manager;
            Manager.Input = InputManager.Manager;
            Manager.Audio = AudioManager.Manager;
            Manager.Screen = ScreenManager.Manager;

            game.Content.RootDirectory = "Content";

            // Always returns false.
            return false;
        }

        /// <summary>
        /// Method called from draw loop in XBox main class. time step passed from outside 
        /// </summary>
        public bool Update(int dTime)
        {
            // When no screen is active the game is asked to exit, and false is returned.
            if (ScreenManager.Active)
            {
                return Screen.Update(dTime);
            }
            m_GameClass.Exit();
            return false;
        }

        /// <summary>
        /// Method to render one frame over the change in time passed in sim from outside 
        /// </summary>
        public void Draw(int dTime)
        {
            Screen.Draw(dTime);
        }

    }
}
