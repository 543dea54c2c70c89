using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValmeLor;
using ValmeLor.Input;
using ValmeLor.Gfx;
using ValmeLor.Audio;
using ValmeLor.Assets;
using TopTruck.Screens;
using ValmeLor.Utility;
using Microsoft.Xna.Framework.Media;
using ValmeLor.OS;
using ValmeLor.Physics;
using ValmeLor.Storage;

namespace TopTruck
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Defaults to true; the constructor reads the real trial state.
        /// </summary>
        public static string APP_TITLE = "Top Truck";
        public static bool IS_TRIAL = true;
        public static Version CURRENT_VERSION;

        public static bool MULTIPLAYER_SESSION = false;
        public static SignedInGamer[] MULTIPLAYER_GAMERS = new SignedInGamer[4];

        public Game1()
        {
            // Saved data is loaded before managers start so screens can read unlocks.
            StorageManager.LoadDataFromStorage();
            /** Manager Initialization **/
            GraphicsManager.Initialize(new GraphicsDeviceManager(this));
            InputManager.Initialize();
            AudioManager.Initialize();
            ScreenManager.Initialize();
            AssetManager.ContentManager = Content;
            OSControls.Initialize(this);

            Content.RootDirectory = "Content";

            string myAssemblyName = Assembly.GetExecutingAssembly().FullName;
            string version = myAssemblyName.Split('=')[1].Split(',')[0];
            CURRENT_VERSION = new Version(version);

            // The update rate is fixed at 30 frames per second.
            TargetElapsedTime = Maths.GetTicksForFPS(30);

            // 40 pixels are one physics meter; m_Scale also scales sprite positions and sizes in
            // the entities.
            PhysWorld.m_PixelToMeterRatio = 40f;
            PhysWorld.m_Scale = 1.45f;

            IS_TRIAL = Guide.IsTrialMode;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            AssetManager.PrepareAsset(new Asset("sixpack", typeof(SpriteFont)));
            AssetManager.PrepareAsset(new Asset("xeron", typeof(SpriteFont)));
            AssetManager.PrepareAsset(new Asset("preloaderSprite", typeof(Texture2D)));
            AssetManager.PrepareAsset(new Asset("spriteXML", typeof(Texture2D)));

            AssetManager.PrepareAsset(new Asset("sfx/carCrush", typeof(SoundEffect)));
            AssetManager.PrepareAsset(new Asset("sfx/hutCrush", typeof(SoundEffect)));
            AssetManager.PrepareAsset(new Asset("sfx/iceCrush", typeof(SoundEffect)));
            AssetManager.PrepareAsset(new Asset("sfx/pickup", typeof(SoundEffect)));
            AssetManager.PrepareAsset(new Asset("sfx/pickupBad", typeof(SoundEffect)));
            AssetManager.PrepareAsset(new Asset("sfx/yeah_2", typeof(SoundEffect)));

            AssetManager.PrepareAsset(new Asset("bgm/bgmusic1", typeof(Song)));

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            GraphicsManager.Manager.SetGraphicsDevice(GraphicsDevice);
            ScreenManager.Manager.RegisterScreen(new ScreenSplash());
        }

        /// <summary>
        /// Unload your graphics content, skip if you use the Content Pipeline.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // When no screen stays active, the game exits.
            if (ScreenManager.Active)
            {
                // Delta time is passed as whole milliseconds of the frame's elapsed time.
                ScreenManager.Manager.Update(gameTime.ElapsedGameTime.Milliseconds);
            }
            else
            {
                Exit();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            ScreenManager.Manager.Draw(gameTime.ElapsedGameTime.Milliseconds);
            base.Draw(gameTime);
        }

        public static void LevelLockedPrompt(string title)
        {
            List<string> options = new List<string>();
            options.Add("OK");
            options.Add("Cancel");

            // Button 0 ("OK") is the default; PromptPurchase opens the marketplace only for that
            // choice.
            Guide.BeginShowMessageBox(title, "Go to the marketplace to buy the full version of Top Truck?",
                options, 0, MessageBoxIcon.None,
                                  new AsyncCallback(PromptPurchase), null);
        }

        private static void PromptPurchase(IAsyncResult ar)
        {
            try
            {
                while (Guide.IsVisible) ;
                // A null result means the box was dismissed without a choice, which is treated
                // like Cancel.
                int? response = Guide.EndShowMessageBox(ar);
                if (response.HasValue && response == 0)
                {
                    Guide.ShowMarketplace(PlayerIndex.One);
                }
            }
            catch { }
        }
    }
}
