/*
 * Pops up a congratulations panel over the previous screen and then reveals a newly unlocked
 * truck. The constructor builds the panel as a menu button at a tiny scale, plus hidden text, a
 * truck body, two wheels and two rims named from the truck number, and places the wheels per
 * truck. Each Update grows the panel and darkens the full-screen overlay drawn in OnPreDraw. Once
 * the panel reaches full size it is clamped and every hidden node is shown. Activating the panel,
 * or pressing back, returns to the previous screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;

namespace TopTruck.Screens
{
    class ScreenTruckUnlock : ValmeLor.Screen
    {
        #region Private Constants
        private const float BACK_WINDOW_MAX_SCALE = 1f;
        private const float BACK_WINDOW_SCALE_MULTIPLIER = 10f;
        #endregion

        #region Private Members

        private Sprite m_CongratsBackSprite;
        private SpriteButton m_CongratsBack;
        
        private Sprite truck;
        private Sprite wheelA;
        private Sprite wheelB;
        private Sprite rimA;
        private Sprite rimB;

        Text m_txtNewTruck, m_txtContinue;

        /// <summary>
        /// Alpha starts at 10 and grows in Update while the panel zooms; the field is not readonly,
        /// because its A component is written in place.
        /// </summary>
        private Color PAUSE_OVERLAY_COLOR = new Color(0, 0, 0, 10);
        #endregion

        #region Constructor
        public ScreenTruckUnlock(string truckNum)
        {
            #region Overlay
            // The panel is itself a button whose action is OnBackButtonPress, so activating it
            // closes this screen.
            m_CongratsBack = new SpriteButton("congratulations", new Vector2(400, 240), new ButtonFunction(OnBackButtonPress));
            m_CongratsBackSprite = m_CongratsBack.GetNode() as Sprite;
            m_CongratsBackSprite.m_LayerDepth = .6f;
            // Starts almost invisible; Update scales it up from here to BACK_WINDOW_MAX_SCALE.
            m_CongratsBackSprite.m_Scale = 0.01f;
            m_Menu.AddButton(m_CongratsBack);
            #endregion

            #region Texts
            m_txtNewTruck = GraphicsManager.Manager.CreateText("You've Unlocked a New Truck!");
            m_txtNewTruck.m_Active = false;
            m_txtNewTruck.m_LayerDepth = 1;
            m_txtNewTruck.m_Scale = 0.5f;
            m_txtNewTruck.m_OutlineDetail = 2;
            m_txtNewTruck.m_Position = new Vector2(400, 150);
            m_Nodes.Add(m_txtNewTruck);

            m_txtContinue = GraphicsManager.Manager.CreateText("Tap to Continue");
            m_txtContinue.m_Active = false;
            m_txtContinue.m_LayerDepth = 1;
            m_txtContinue.m_Scale = 0.5f;
            m_txtContinue.m_OutlineDetail = 2;
            m_txtContinue.m_Position = new Vector2(400, 350);
            m_Nodes.Add(m_txtContinue);
            #endregion

            #region Trucks
            // truckNum is appended as given, so a value of "12" asks for "truckBody12" and
            // "wheel12".
            truck = GraphicsManager.Manager.CreateSprite("truckBody" + truckNum);
            truck.m_LayerDepth = 0.8f;
            truck.m_Scale = 0.5f;
            truck.m_Position = new Vector2(400f, 240f);
            truck.SetVisible(false);
            m_Nodes.Add(truck);

            wheelA = GraphicsManager.Manager.CreateSprite("wheel"+truckNum);
            wheelA.m_LayerDepth = 0.9f;
            wheelA.m_Scale = 0.5f;
            // Wheels and rims take the truck as parent node; their positions are set in
            // AdjustWheelPositions.
            wheelA.m_ParentNode = truck;
            wheelA.SetVisible(false);
            m_Nodes.Add(wheelA);

            wheelB = GraphicsManager.Manager.CreateSprite("wheel" + truckNum);
            wheelB.m_LayerDepth = 0.9f;
            wheelB.m_Scale = 0.5f;
            wheelB.m_ParentNode = truck;
            wheelB.SetVisible(false);
            m_Nodes.Add(wheelB);

            // Only the rims have a fallback: if no rim sprite exists for this truck, wheel becomes
            // "00", and because rimB reuses wheel, both rims use that sprite.
            string wheel = truckNum;

            rimA = GraphicsManager.Manager.CreateSprite("wheelRim" + wheel);
            if (rimA == null)
            {
                wheel = "00";
                rimA = GraphicsManager.Manager.CreateSprite("wheelRim" + wheel);
            }
            rimA.m_LayerDepth = 0.91f;
            rimA.m_Scale = 0.5f;
            rimA.m_ParentNode = truck;
            rimA.SetVisible(false);
            m_Nodes.Add(rimA);

            rimB = GraphicsManager.Manager.CreateSprite("wheelRim" + wheel);
            rimB.m_LayerDepth = 0.91f;
            rimB.m_Scale = 0.5f;
            rimB.m_ParentNode = truck;
            rimB.SetVisible(false);
            m_Nodes.Add(rimB);

            // int.Parse throws on a truckNum that is not an integer; "12" parses to 12 and selects
            // that case.
            AdjustWheelPositions(int.Parse(truckNum), truck, wheelA, wheelB, rimA, rimB);

            #endregion

            RenderParent = true;
        }
        #endregion

        #region Overloaded Virtualii

        public override bool Update(float dTime)
        {
            // The growth factor is 1 + 10 / dTime, so a larger dTime grows the panel more slowly;
            // with dTime of 16 the factor is 1.625, and starting from 0.01 the scale passes 1 on
            // the tenth update, at about 1.28.
            if (m_CongratsBackSprite.m_Scale < BACK_WINDOW_MAX_SCALE)
            {
                m_CongratsBackSprite.m_Scale *= 1f + (BACK_WINDOW_SCALE_MULTIPLIER / dTime);
                // Overlay alpha rises only while the panel is still zooming; over those ten
                // updates it goes 10, 12, 14, 16, 19, 22, 26, 31, 37, 44, 52, each step truncated
                // by the byte cast. Any value under 150 times 1.2 stays below 180, so the cast
                // cannot wrap.
                if (PAUSE_OVERLAY_COLOR.A < 150)
                {
                    float a = PAUSE_OVERLAY_COLOR.A;
                    a *= 1.2f;
                    PAUSE_OVERLAY_COLOR.A = (byte)a;
                }
            }

            // Clamp to max zoom.
            if (m_CongratsBackSprite.m_Scale >= BACK_WINDOW_MAX_SCALE)
            {
                // Clamping removes an overshoot such as 1.28; the reveal runs on this and every
                // later update, repeating the same assignments.
                m_CongratsBackSprite.m_Scale = BACK_WINDOW_MAX_SCALE;

                m_txtNewTruck.m_Active = true;
                m_txtContinue.m_Active = true;
                truck.SetVisible(true);
                wheelA.SetVisible(true);
                wheelB.SetVisible(true);
                rimA.SetVisible(true);
                rimB.SetVisible(true);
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
            // Stretches the one-pixel source rectangle over the full 800 by 480 view at layer
            // depth 0.5, tinted by the current overlay colour.
            spriteBatch.Draw(GraphicsManager.Manager.GetPixelTexture(), new Rectangle(0, 0, 800, 480), new Rectangle(0, 0, 1, 1), PAUSE_OVERLAY_COLOR, 0f, Vector2.Zero, SpriteEffects.None, 0.5f);
            return true;
        }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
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
        #endregion

        #region Virtual Implementation
        public override void Return()
        {
            ReturnScreen();
        }
        #endregion

        #region Private Utility
        /// <summary>
        /// Each case adds its own shift to the base offsets (50, 40) for wheel A and (-55, 40) for
        /// wheel B. For truck 1, A lands at (70, 60), B at (-35, 60), and the body moves 10 left to
        /// (390, 240). Numbers without a case keep the base offsets unchanged.
        /// </summary>
        private void AdjustWheelPositions(int truck, Sprite spTruck, Sprite spWheelA, Sprite spWheelB, Sprite spRimA, Sprite spRimB)
        {
            switch (truck)
            {
                case 1:
                    spTruck.m_Position = spTruck.m_Position + new Vector2(-10f, 0f);
                    spWheelA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    spWheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    spRimA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    spRimB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    break;

                // From here on the cases write the fields rather than the parameters; the
                // constructor passes those same fields, so both reach the same sprites.
                case 3:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(0f, 0f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(0f, 0f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    break;

                case 4:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(0f, 0f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(0f, 0f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    break;

                case 10:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 20f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 20f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 20f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 20f);
                    break;

                case 11:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    break;

                case 12:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 20f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 20f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 20f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 20f);
                    break;

                case 14:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(20f, 20f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(20f, 20f);
                    break;

                case 15:
                    wheelA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 0f);
                    wheelB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    rimA.m_Position = new Vector2(50f, 40f) + new Vector2(10f, 0f);
                    rimB.m_Position = new Vector2(-55f, 40f) + new Vector2(10f, 0f);
                    break;

                // In every case each rim gets its wheel's position, so each rim sits over its
                // wheel.
                default:
                    wheelA.m_Position = new Vector2(50f, 40f);
                    wheelB.m_Position = new Vector2(-55f, 40f);
                    rimA.m_Position = new Vector2(50f, 40f);
                    rimB.m_Position = new Vector2(-55f, 40f);
                    break;
            }
        }
        #endregion
    }
}
