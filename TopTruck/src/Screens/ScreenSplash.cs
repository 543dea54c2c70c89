/*
 * Shows the splash image while loading assets one per update, then swaps itself for the title
 * screen once a minimum display time has passed and the asset manager reports everything loaded.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor;
using ValmeLor.Assets;
using ValmeLor.Gfx;

namespace TopTruck.Screens
{
    class ScreenSplash : ValmeLor.Screen
    {
        #region Private Members
        private int m_CurrentDisplayTime = 0;
        private int m_DisplayTime = 2000;
        #endregion

        #region Constructor
        public ScreenSplash()
        {
        }
        #endregion

        #region Overloaded Virtuals
        public override bool Update(float dTime)
        {
            // Loading waits for at least one draw, so the splash is on screen before the first
            // asset loads.
            if (GraphicsManager.Manager.GetNumDraws() > 0)
            {
                AssetManager.LoadOneAsset();
            }

            // dTime is truncated to an int each update: with dTime of 16.7, each frame adds 16,
            // and the strict > test in HasEnded first passes on update 126, at 2016.
            m_CurrentDisplayTime += (int)dTime;

            if (HasEnded())
            {
                ScreenManager.Manager.UnRegisterScreen(this);
                ScreenManager.Manager.RegisterScreen(new ScreenTitle());
            }

            return true;
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnRegistered()
        {
        }

        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            GraphicsManager.Manager.DrawSplash();

            return true;
        }

        public bool HasEnded()
        {
            // Both conditions must hold: a fast load still shows the splash past m_DisplayTime,
            // and a slow load keeps it up until loading finishes.
            if (m_CurrentDisplayTime > m_DisplayTime && AssetManager.HasLoaded())
            {
                return true;
            }

            return false;
        }

        public override void OnBackButtonPress()
        {
            // No backsies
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
        #endregion
    }
}
