/*
 * Lets the player pick a level pack from a horizontal slide selector of five sprites. Indexes 1 to
 * 3 are packs, while the first and last open a web page. A chosen pack opens a ScreenLevelSelect
 * with this screen as parent. While in trial mode, only the first pack can be opened, and the
 * others show the purchase prompt. The handler for the back button is added on registration and
 * removed on unregistration, so these two calls must stay paired.
 */
using System.Collections.Generic;
using System.Linq;
using ValmeLor;
using ValmeLor.Assets;
using ValmeLor.Audio;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using ValmeLor.Storage;

namespace TopTruck.Screens
{
    class ScreenPackSelect : Screen
    {
        SlideSelector m_Selector;
        /// <summary>
        /// Highest pack number that may be opened. UpdateOpenPacks sets it to 5, above every pack
        /// number, so no pack is blocked by it.
        /// </summary>
        int m_PacksOpen;

        public ScreenPackSelect()
        {
            Sprite back = GraphicsManager.Manager.CreateSprite("back_levelselect_hd");
            back.m_LayerDepth = 0.0f;
            back.m_Scale = 0.75f;
            back.m_ScaleWH = new Vector2(1.15f, 1f);
            back.m_Position = new Vector2(400, 240);
            m_Nodes.Add(back);

            SpriteButton backButton = new SpriteButton("btn_back_hd", new Vector2(100, 420), new ButtonFunction(Return));
            m_Menu.AddButton(backButton);

            List<Sprite> sprites = new List<Sprite>();
            sprites.Add(GraphicsManager.Manager.CreateSprite("bikeAdWide"));
            sprites.Add(GraphicsManager.Manager.CreateSprite("pack1Icon"));
            sprites.Add(GraphicsManager.Manager.CreateSprite("pack2Icon"));
            sprites.Add(GraphicsManager.Manager.CreateSprite("pack3Icon"));
            sprites.Add(GraphicsManager.Manager.CreateSprite("clownAdWide"));

            // Adding the selector's sprites to m_Nodes is what makes the screen draw them.
            m_Nodes.AddRange(sprites.ToArray());
            // The selector is centred on the screen, and PackSelected receives the index of the
            // chosen sprite.
            m_Selector = new SlideSelector(sprites.ToArray(), new SlideSelectorFunction(PackSelected), (int)(m_ScreenSize.X / 2), (int)(m_ScreenSize.Y / 2), 500, 0.003f, 0.6f);
            m_Menu.AddSliderSelection(m_Selector);

            UpdateOpenPacks();

            // Starts on the first real pack, not on the sprite at index 0.
            m_Selector.SetSelection(1);
        }

        public override bool Update(float dTime)
        {
            if (m_Menu != null)
            {
                m_Menu.Update(dTime);
            }
            return true;
        }

        public override void OnRegistered()
        {
            UpdateOpenPacks();
            // If registration is not balanced by unregistration, the handler stays attached twice,
            // so one BACK press would call Return twice.
            InputManager.Manager._ButtonPressHandler += new ButtonPress(OnButtonPress);
        }

        public override void OnUnRegistered()
        {
            UpdateOpenPacks();
            InputManager.Manager._ButtonPressHandler -= new ButtonPress(OnButtonPress);
        }

        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            return true;
        }
        public void PackSelected(int pack)
        {
            if (pack == 0)
            {
                WebBrowser.OpenWebPage("http://redirect.zune.net/External/LaunchZuneProtocol.aspx?pathuri=navigate%3FphoneAppID%3DBIKE_APP_ID");
                return;
            }
            else if (pack == 4)
            {
                WebBrowser.OpenWebPage("http://redirect.zune.net/External/LaunchZuneProtocol.aspx?pathuri=navigate%3FphoneAppID%3DCLOWN_APP_ID");
                return;
            }
            // Turns the selector index into a zero-based pack number: index 1 gives pack 0 and
            // index 3 gives pack 2.
            pack--;

            if( pack <= m_PacksOpen)
            {
                if (Game1.IS_TRIAL)
                {
                    // Reads the trial state again so that a purchase made since the last check
                    // takes effect here. Example: in trial, index 2 gives pack 1, which shows the
                    // "Pack Locked" prompt.
                    Game1.IS_TRIAL = Guide.IsTrialMode;
                    if ( Game1.IS_TRIAL && pack > 0)
                    {
                        Game1.LevelLockedPrompt("Pack Locked");
                        return;
                    }
                }

                ScreenLevelSelect selectScreen = new ScreenLevelSelect(pack);
                selectScreen.Parent = this;
                ScreenManager.Manager.RegisterScreen(selectScreen);
            }
        }

        public void ScrollNextPack(int pack)
        {
            m_Selector.SetSelection(pack);
        }

        public override void OnBackButtonPress()
        {
            Return();
        }

        public override void Return()
        {
            ReturnScreen();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            // Returns false with no nodes; the screen's nodes are held in m_Nodes instead.
            nodes = null;
            return false;
        }

        void OnButtonPress(object sender, ButtonPressArgs e)
        {
            // Reacts only to the current controller, and only to the press of BACK, not its
            // release.
            if (e.Controller == InputManager.CURRENT_CONTROLLER)
            {
                if (e.Button == ControlButton.BACK && e.Pressed)
                {
                    OnBackButtonPress();
                }
            }
        }

        private void ArcadeMode()
        { }

        private void UpdateOpenPacks()
        {
            m_PacksOpen = 5;
        }
    }
}
