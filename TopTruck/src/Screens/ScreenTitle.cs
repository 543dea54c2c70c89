#region using ...
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Audio;
using ValmeLor.Storage;
using ValmeLor.Input;
using ValmeLor.Utility;
using ValmeLor.OS;

using System.Collections.Generic;
#endregion

namespace TopTruck.Screens
{
    /// <summary>
    /// A screen should select game options and let you set up new games. This is THE HOME SCREEN!
    /// </summary>
    public class ScreenTitle : Screen
    {
        private Text m_TrialMode;

        public ScreenTitle()
            : base()
        {
            //Grab them nodes!
            Sprite backgroundNode = GraphicsManager.Manager.CreateSprite("back_main_hd");
            backgroundNode.m_Scale = 0.75f;
            backgroundNode.m_ScaleWH = new Vector2(1.15f, 1);
            backgroundNode.m_Position = new Vector2(400, 240);
            backgroundNode.m_LayerDepth = 0;
            m_Nodes.Add(backgroundNode);

            //Add some buttons!
            SpriteButton play = new SpriteButton("btn_play_hd", new Vector2(700, 420), new ButtonFunction(PlayGame));
            play.GetNode().m_Scale = 0.9f;
            m_Menu.AddButton(play);

            SpriteButton settings = new SpriteButton("btn_settings_hd", new Vector2(100, 420), new ButtonFunction(Settings));
            settings.GetNode().m_Scale = 0.9f;
            m_Menu.AddButton(settings);

            //Store that all–important VERSION
            Text version = GraphicsManager.Manager.CreateText("V " + Game1.CURRENT_VERSION.ToString());
            version.m_Position = new Vector2(780, 60);
            version.m_OutlineDetail = 2;
            version.Alignment = 2;
            version.m_Scale = 0.3f;
            m_Nodes.Add(version);

            //About Text!
            Text aboutLine1 = GraphicsManager.Manager.CreateText("Studio.example LTD");
            aboutLine1.m_Position = new Vector2(780, 20);
            aboutLine1.m_OutlineDetail = 2;
            aboutLine1.m_Scale = 0.3f;
            aboutLine1.Alignment = 2;
            m_Nodes.Add(aboutLine1);

            Text aboutLine2 = GraphicsManager.Manager.CreateText("www.studio.example");
            aboutLine2.m_Position = new Vector2(780, 40);
            aboutLine2.m_OutlineDetail = 2;
            aboutLine2.m_Scale = 0.3f;
            aboutLine2.Alignment = 2;
            m_Nodes.Add(aboutLine2);

            //Trial Mode?
            m_TrialMode = GraphicsManager.Manager.CreateText("Trial Mode");
            m_TrialMode.m_Position = new Vector2(780, 80);
            m_TrialMode.m_OutlineDetail = 2;
            m_TrialMode.m_Scale = 0.3f;
            m_TrialMode.Alignment = 2;
            
            m_Nodes.Add(m_TrialMode);

            AudioManager.Manager.SetControlFunction(new AudioFunction(AudioControl));
            AudioManager.Manager.PlaySong("bgm/bgmusic1");

            //Ask for the control method if it was never chosen.
            int control = StorageManager.GetData("control");
            // -12345 is what GetData gives back for a key that was never stored, so the control
            // prompt only shows until a choice has been saved.
            if (control == -12345)
            {
                List<string> options = new List<string>();
                options.Add("Slider");
                options.Add("Tilt");
                // The box opens asynchronously and the constructor carries on; ControlMethod gets
                // the answer later on another thread.
                Guide.BeginShowMessageBox("Control Method", "Would you like to control the truck lean using the slider, or by tilting the device? \n(You can change this later in the settings menu)", options, 0, MessageBoxIcon.None, new AsyncCallback(ControlMethod), null);
            }

            // Launch counter for the rating prompt, read, bumped and saved on every title screen
            // build.
            int asks = StorageManager.GetData("reviewAsks");

            // Once the count reaches 3 the prompt shows and the count goes back to 0, so it comes
            // up every few launches.
            if (asks >= 3)
            {
                asks = 0;
                OSControls.RateGamePrompt("Top Truck");
            }
            else
            {
                // First run: the missing-key marker becomes 1 and then 2 after the increment, so
                // the first prompt comes a launch sooner than after a reset.
                if (asks == -12345)
                    asks = 1;

                asks++;
            }

            // Saved at once so the count survives if the app is closed from this screen.
            StorageManager.StoreData("reviewAsks", asks);
            StorageManager.SaveDataToStorage();
        }

        /// <summary>
        /// Update this component and all sub components.
        /// </summary>
        /// <param name="dTime">Time passed since the last frame.</param>
        /// <returns>Does this component allow others to update?</returns>
        public override bool Update(float dTime)
        {
            return true;
        }

        /// <summary>
        /// Called when this Component is registered to a list in the screen manager.
        /// </summary>
        public override void OnRegistered()
        {
            //Are we making the thingy visible?
            Game1.IS_TRIAL = Guide.IsTrialMode;
            if (Game1.IS_TRIAL)
            {
                m_TrialMode.m_Color = new Color(255, 255, 255, 255);
            }
            else
            {
                // Deactivated and made fully transparent so the label neither draws nor takes part
                // in anything while hidden.
                m_TrialMode.m_Active = false;
                m_TrialMode.m_Color = new Color(255, 255, 255, 0);
            }

            // Must stay paired with the removal in OnUnRegistered, or a covered title screen would
            // keep reacting to controller buttons.
            InputManager.Manager._ButtonPressHandler += OnButtonPress;
        }

        /// <summary>
        /// Called when this Component is unregistered from a list in the screen manager.
        /// </summary>
        public override void OnUnRegistered()
        {
            InputManager.Manager._ButtonPressHandler -= OnButtonPress;
        }

        /// <summary>
        /// Extra draw call before the base.Draw(..) is called.
        /// Commonly used for backdrop screens. 
        /// </summary>
        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        /// <summary>
        /// Extra draw call after the base.Draw(..) is called.
        /// </summary>
        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        /// <summary>
        /// Play the fucken game.
        /// </summary>
        public void PlayGame()
        {
            Game1.MULTIPLAYER_SESSION = false;

            ScreenManager.Manager.RegisterScreen(new ScreenPackSelect());
        }

        /// <summary>
        /// Play the fucken multiplayer game.
        /// </summary>
        public void PlayMultiPlayerGame(int controller)
        {
            Game1.MULTIPLAYER_SESSION = true;

            ScreenManager.Manager.RegisterScreen(new ScreenMultiplayerJoin(controller));
        }

        /// <summary>
        /// Edit the game's settings.
        /// </summary>
        public void Settings()
        {
            ScreenManager.Manager.RegisterScreen(new ScreenSettings());
        }

        /// <summary>
        /// Hook for when the BACK button is pressed.
        /// </summary>
        public override void OnBackButtonPress()
        {
            ScreenManager.Shutdown();
        }

        private void AudioControl()
        {
            AudioManager.Manager.PlaySong("bgm/bgmusic1");
        }

        public override void Return()
        {
            ReturnScreen();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }

        void OnButtonPress(object sender, ButtonPressArgs e)
        {
            if (e.Pressed && e.Button == Buttons.A)
            { 
                // Remembers which pad started single player so later screens read that controller.
                InputManager.CURRENT_CONTROLLER = e.Controller;
                PlayGame();
            }


            if (e.Pressed && e.Button == Buttons.X)
            {
                PlayMultiPlayerGame(e.Controller);
            }

            //Exit!
            if (e.Pressed && e.Button == Buttons.Back) OnBackButtonPress();
        }
        /// <summary>
        /// Runs on the message box callback, not the game thread.
        /// </summary>
        void ControlMethod(IAsyncResult ar)
        {
            //Wait until the guide is closed
            do
            {
            } while (Guide.IsVisible);

            //Now try to get the result
            try
            {
                // Null means the box was dismissed without a choice; nothing is stored then and
                // the prompt shows again next launch.
                int? result = Guide.EndShowMessageBox(ar);

                // Button 0 ("Slider") stores control 1 and button 1 ("Tilt") stores 0, so the
                // stored value is not the button index.
                if (result != null && result == 0)
                {
                    StorageManager.StoreData("control", 1);
                }

                if (result != null && result == 1)
                {
                    StorageManager.StoreData("control", 0);
                }

                StorageManager.SaveDataToStorage();
            }
            catch (Exception e)
            {
                // A failed Guide call is reported and the control value stays unset, so the
                // question is asked again.
                Monitor.HandleException(e, "Control method selection failed");
            }
        }
    }
}
