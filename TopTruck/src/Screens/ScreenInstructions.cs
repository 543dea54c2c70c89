/*
 * A pop-up screen opened over a level screen, with RenderParent set on it. It shows the
 * instructions image as its only button, and pressing that image or the back button leaves through
 * ReturnScreen. In its post-draw step it dims the 800×480 area with a translucent black fill.
 */
using System.Collections.Generic;
using ValmeLor;
using ValmeLor.Gfx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TopTruck.Screens
{
    class ScreenInstructions : Screen
    {
        /// <summary>
        /// An alpha of 150 out of 255 darkens what is behind without hiding it.
        /// </summary>
        private Color PAUSE_OVERLAY_COLOR = new Color(0, 0, 0, 150);

        public ScreenInstructions(ScreenLevel parent)
        {
            this.Parent = parent;
            this.RenderParent = true;

            // The instructions image itself is the button, centred on the 800×480 area, so
            // pressing anywhere on it closes the screen.
            ValmeLor.Gfx.Menu.SpriteButton back = new ValmeLor.Gfx.Menu.SpriteButton( "instructions", new Vector2( 400, 240 ), OnBackButtonPress);
            back.GetNode().m_Scale = 1.0f;
            back.GetNode().m_LayerDepth = 1.0f;
            m_Menu.AddButton( back );
        }
        public override bool Update(float dTime)
        {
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
            // The 1×1 source pixel is stretched over the full 800×480 rectangle and tinted with
            // the overlay colour, at layer depth 0.5 against the button's 1.0.
            spriteBatch.Draw( GraphicsManager.Manager.GetPixelTexture(), new Rectangle( 0, 0, 800, 480 ), new Rectangle( 0, 0, 1, 1 ), PAUSE_OVERLAY_COLOR, 0 , new Vector2(), SpriteEffects.None, 0.5f );
            return true;
        }

        public override void OnBackButtonPress()
        {
            Return();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }
		
		public override void Return()
		{
			ReturnScreen();
		}
    }
}
