using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Input;
using System.Collections.Generic;

namespace TopTruck.Screens
{
    /// <summary>
    /// Overlay shown over a running level. Tap or Start resumes the level; Back leaves the level as
    /// well.
    /// </summary>
    class ScreenPause : Screen
    {
        /// <summary>
        /// Background pause overlay colour.
        /// </summary>
        private Color PAUSE_OVERLAY_COLOR = new Color(0, 0, 0, 150);

        /// <summary>
        /// State text.
        /// </summary>
        private Text m_PauseText;

        /// <summary>
        /// Pause information.
        /// </summary>
        private Text m_PauseInfo;


        public ScreenPause()
        {
            this.m_PauseText = GraphicsManager.Manager.CreateText("Paused"); //Create the text
            this.m_PauseText.m_OutlineDetail = 2; //Set the text outline
            this.m_PauseText.m_Position = new Vector2(400f, 100f); //Position the text
            this.m_PauseText.m_LayerDepth = 0.6f; //Set the text layer depth
            base.m_Nodes.Add(m_PauseText); //Add the text to the node list

            //Pause info
            this.m_PauseInfo = GraphicsManager.Manager.CreateText("Tap Screen To Continue or/Press Back to Return to Menu"); //Create the text
            this.m_PauseInfo.m_OutlineDetail = 2; //Set the text outline
            this.m_PauseInfo.m_Position = new Vector2(400f, 250f); //Position the text
            this.m_PauseInfo.m_Scale = 0.5f;
            this.m_PauseInfo.m_LayerDepth = 0.6f; //Set the text layer depth
            base.m_Nodes.Add(m_PauseInfo); //Add the text to the node list
        }


        #region SCREEN HANDLER
        /// <summary>
        /// Screen update handler.
        /// </summary>
        /// <param name="dTime">Delta time to accumulate.</param>
        /// <returns>The return state of this screen.</returns>
        public override bool Update(float dTime)
        {
            //End the tutorial of the current level
            (Parent as ScreenLevel).EndTutorial();
            return true; //Update the lower screens
        }


        /// <summary>
        /// Screen registered handler - called whenever the screen is registered
        /// for use.
        /// </summary>
        public override void OnRegistered()
        {
            //Add a button press handler
            InputManager.Manager._ButtonPressHandler += new ButtonPress(this.OnButtonPress);
            //Register the touch screen handler
            InputManager.Manager._TapHandler += OnTap;
        }


        /// <summary>
        /// Screen unregistered handler - called whenever the screen is unregistered.
        /// </summary>
        public override void OnUnRegistered()
        {
            //Remove the button press handler
            InputManager.Manager._ButtonPressHandler -= new ButtonPress(this.OnButtonPress);
            InputManager.Manager._TapHandler -= OnTap;
        }


        /// <summary>
        /// Screen predraw handler.
        /// </summary>
        /// <param name="spriteBatch">Sprite batch to register for drawing.</param>
        /// <returns>The return state of this screen.</returns>
        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true; //Draw lower screens
        }


        /// <summary>
        /// Screen postdraw Handler.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to register for drawing.</param>
        /// <returns></returns>
        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            //Draw a pause overlay
            spriteBatch.Draw(GraphicsManager.Manager.GetPixelTexture(), //Draw register
                new Rectangle(0, 0, ScreenManager.SCREEN_WIDTH, ScreenManager.SCREEN_HEIGHT), //Dimensions
                new Rectangle(0, 0, 1, 1), //Pixel segment of the pixel texture
                PAUSE_OVERLAY_COLOR, //Darkened gray overlay
                0f, new Vector2(0f, 0f), SpriteEffects.None, 0.5f); //Set depth so ordering is correct

            return true;
        }


        /// <summary>
        /// Screen on back button press handler.
        /// </summary>
        public override void OnBackButtonPress()
        {
            this.ReturnToHome();
        }


        /// <summary>
        /// Screen node list request handler.
        /// </summary>
        /// <param name="nodes">The node list requested.</param>
        /// <returns>User handles the request? - always false.</returns>
        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }
        #endregion

        #region RETURN/OPERATIONS

        /// <summary>
        /// Remove this screen from history.
        /// </summary>
        public override void Return()
        {
            this.ReturnScreen();
        }


        /// <summary>
        /// Returns to the home menu.
        /// </summary>
        private void ReturnToHome()
        {
            // The pause screen is removed first, then its parent level is asked to return.
            this.Return();
            //Return to the screen above - level
            this.Parent.Return();
        }

        #endregion
        #region INPUT/EVENT HANDLERS

        /// <summary>
        /// On touchscreen tap handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnTap(object sender, TapEventArgs e)
        {
            //Continue the current game
            this.Return();
        }


        /// <summary>
        /// Button press handler.
        /// </summary>
        /// <param name="sender">Event Sender.</param>
        /// <param name="e">Event Arguments.</param>
        void OnButtonPress(object sender, ButtonPressArgs e)
        {
            //Check for an actual press event
            if (e.Pressed)
            {
                if (e.Button == Buttons.Back)
                {
                    //Return from the pause screen
                    this.OnBackButtonPress();
                }
                // Start resumes the level like a tap does. Back goes through OnBackButtonPress and
                // leaves the level.
                if (e.Button == Buttons.Start)
                {
                    //Unpause the current game
                    this.Return();
                }
            }
        }
        #endregion
    }
}
