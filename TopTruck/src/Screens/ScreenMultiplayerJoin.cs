/*
 * Runs a four-player join screen split into quadrants, one per controller slot. The constructor
 * records already signed-in gamers in a four-entry array indexed by PlayerIndex. It then builds
 * six display nodes per quadrant in row-major order, so index i of every node list, slot i of the
 * array and PlayerIndex i all describe the same player. While the screen is registered, sign-in
 * and sign-out events rewrite the array and call UpdatePlayers to redraw the slots, and button
 * presses open the sign-in pane, start the game or go back. Start proceeds only when at least two
 * slots are filled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using System.Collections.Generic;
using ValmeLor.Input;

namespace TopTruck.Screens
{
    class ScreenMultiplayerJoin : ValmeLor.Screen
    {
        private int m_MainController;

        /// <summary>
        /// One entry per PlayerIndex, with One to Four cast to 0 to 3; null means the slot is open.
        /// PlayGame hands this array to Game1.MULTIPLAYER_GAMERS.
        /// </summary>
        private SignedInGamer[] m_GamerList = new SignedInGamer[4];
        /// <summary>
        /// Each of the six lists below gets exactly four nodes, added in the same row-major order
        /// as the slots, so one gamerIndex reaches one quadrant's nodes across all of them.
        /// </summary>
        private List<Text> m_txt_ProfName = new List<Text>();
        private List<Text> m_txt_Ready = new List<Text>();
        private List<Text> m_txt_Press = new List<Text>();
        private List<Sprite> m_btn_A = new List<Sprite>();
        private List<Sprite> m_btn_B = new List<Sprite>();
        private List<Text> m_txt_ToJoinReturn = new List<Text>();

        #region Constructor
        public ScreenMultiplayerJoin(int controllerSelected)
        {
            m_MainController = controllerSelected;

            #region Background

            Sprite back = GraphicsManager.Manager.CreateSprite("back_levelselect_hd");
            back.m_LayerDepth = 0f;
            back.m_Scale = 0.75f;
            back.m_Position = new Vector2(400, 240);
            m_Nodes.Add(back);
            #endregion

            // Creating Slots for each potential player
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer != null)
                {
                    // Casting PlayerIndex gives 0 to 3, which fits the four-entry array, so gamers
                    // are placed by controller rather than by sign-in order.
                    m_GamerList[(int)gamer.PlayerIndex] = gamer;
                }
            }

            // Row-major walk where slot = row * 2 + col: slot 0 is top-left, 1 top-right, 2
            // bottom-left and 3 bottom-right.
            for (int row = 0; row < 2; row++)
            {
                for (int col = 0; col < 2; col++)
                {
                    // Each quadrant is 400 by 240, and all text sits at its horizontal centre, x +
                    // 200; for row 1, col 1 the offset is (400, 240), so the profile name lands at
                    // (600, 260).
                    Vector2 pos = new Vector2(col * 400, row * 240);
                    int gamerIndex = row * 2 + col;

                    Text prof,ready, press;
                    Sprite btnA, btnB;
                    Text toJoin;

                    #region Create

                        //  Profile Name
                        prof = GraphicsManager.Manager.CreateText("");
                        prof.m_Scale = 0.5f;
                        prof.m_Position = new Vector2(200, 20) + pos;
                        m_Nodes.Add(prof);
                        m_txt_ProfName.Add(prof);

                        //  "Ready"
                        ready = GraphicsManager.Manager.CreateText("Ready");
                        ready.m_Scale = 0.5f;
                        ready.m_Position = new Vector2(200, 50) + pos;
                        m_Nodes.Add(ready);
                        m_txt_Ready.Add(ready);

                        //  "Press"
                        press = GraphicsManager.Manager.CreateText("Press");
                        press.m_Scale = 0.5f;
                        press.m_Position = new Vector2(200, 110) + pos;
                        m_Nodes.Add(press);
                        m_txt_Press.Add(press);

                        //  Sprite Button A
                        btnA = GraphicsManager.Manager.CreateSprite("xboxControllerButtonA");
                        btnA.m_Scale = 0.5f;
                        btnA.m_Position = new Vector2(200, 150) + pos;
                        m_Nodes.Add(btnA);
                        m_btn_A.Add(btnA);

                        //  Sprite Button B
                        btnB = GraphicsManager.Manager.CreateSprite("xboxControllerButtonB");
                        btnB.m_Scale = 0.5f;
                        // B shares A's position, and one of the two is hidden in every branch, so
                        // they swap in place.
                        btnB.m_Position = new Vector2(200, 150) + pos;
                        m_Nodes.Add(btnB);
                        m_btn_B.Add(btnB);

                        //  "To Join"
                        toJoin = GraphicsManager.Manager.CreateText("To Join");
                        toJoin.m_Scale = 0.5f;
                        toJoin.m_Position = new Vector2(200, 180) + pos;
                        m_Nodes.Add(toJoin);
                        m_txt_ToJoinReturn.Add(toJoin);
                    #endregion

                        // If there is no gamer assigned...
                        SignedInGamer assignedGamer = m_GamerList[gamerIndex];

                        // Sets the slot's starting look; later changes go through UpdatePlayers,
                        // which also clears the name and sets the Ready text's active state.
                        if (assignedGamer == null )
                        {
                            // "Ready" disappears
                            ready.m_Active = false;
                            // "Press A to Join" is shown
                            btnA.SetVisible(true);
                            btnB.SetVisible(false);
                        }
                        else
                        {
                            prof.m_Text = assignedGamer.Gamertag;
                            // "Press A to Join" disappears
                            btnA.SetVisible(false);
                            btnB.SetVisible(true);

                            toJoin.m_Text = "To Return";
                        }
                }
            }
        }
        #endregion

        #region Overloaded Virtuals

        public override bool Update(float dTime)
        {
            return true;
        }

        public override void OnRegistered()
        {
            // Presses reach OnButtonPress only between OnRegistered and OnUnRegistered.
            InputManager.Manager._ButtonPressHandler += new ButtonPress(OnButtonPress);
            // These handlers are static events, so OnUnRegistered removes them again.
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;
        }

        /// <summary>
        /// Called whenever a new user signs in.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // The gamer is stored at its own PlayerIndex, replacing whatever that slot held, and
            // then all four quadrants are redrawn.
            m_GamerList[(int)e.Gamer.PlayerIndex] = e.Gamer;
            UpdatePlayers();
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // An emptied slot counts as open in PlayGame, and UpdatePlayers shows the join prompt
            // there again.
            m_GamerList[(int)e.Gamer.PlayerIndex] = null;
            UpdatePlayers();
        }

        public override void OnUnRegistered()
        {
            // Removing a freshly created delegate works because delegate equality compares target
            // and method, so this one matches the delegate added in OnRegistered.
            InputManager.Manager._ButtonPressHandler -= new ButtonPress(OnButtonPress);
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;
        }

        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            // Draws the cross between the quadrants: a 2-pixel vertical line at x = 400 from y =
            // 50 to 430, and a 2-pixel horizontal line at y = 240 from x = 100 to 700.
            GraphicsManager.Manager.DrawRectangle(new Rectangle(400, 50, 2, 380), new Color(0, 0, 0, 255), 0.5f);
            GraphicsManager.Manager.DrawRectangle(new Rectangle(100, 240, 600, 2), new Color(0, 0, 0, 255), 0.5f);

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

        /// <summary>
        /// Assign Players before playing the game
        /// </summary>
        private void PlayGame()
        {
            // With no gamers or only one, Start does nothing.
            int count = 0;

            foreach (SignedInGamer player in m_GamerList)
            {
                if (player != null)
                {
                    count++;
                }
            }

            if (count > 1)
            {
                // The array itself is assigned, not a copy, so later writes to m_GamerList also
                // show through Game1.MULTIPLAYER_GAMERS; empty slots stay null, so a gamer in slot
                // 3 keeps index 3 even when slot 2 is empty.
                Game1.MULTIPLAYER_GAMERS = m_GamerList;
                ScreenManager.Manager.RegisterScreen(new ScreenPackSelect());
            }
        }


        /// <summary>
        ///  Updates the visual layout of the player join
        /// </summary>
        public void UpdatePlayers()
        {
            // Rewrites all four slots rather than only the one that changed, so it can follow any
            // change to m_GamerList.
            for (int row = 0; row < 2; row++)
            {
                for (int col = 0; col < 2; col++)
                {
                    int gamerIndex = row * 2 + col;
                    SignedInGamer assignedGamer = m_GamerList[gamerIndex];

                    if (assignedGamer == null)
                    {
                        m_txt_ProfName[gamerIndex].m_Text = "";
                        // "Ready" disappears
                        m_txt_Ready[gamerIndex].m_Active = false;
                        // "Press A to Join" is shown
                        m_btn_A[gamerIndex].SetVisible(true);
                        m_btn_B[gamerIndex].SetVisible(false);
                        m_txt_ToJoinReturn[gamerIndex].m_Text = "To Join";
                    }
                    else
                    {
                        m_txt_ProfName[gamerIndex].m_Text = assignedGamer.Gamertag;
                        // "Ready" appears
                        m_txt_Ready[gamerIndex].m_Active = true;
                        // "Press A to Join" disappears
                        m_btn_A[gamerIndex].SetVisible(false);
                        m_btn_B[gamerIndex].SetVisible(true);
                        m_txt_ToJoinReturn[gamerIndex].m_Text = "To Return";
                    }
                }
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Opens the sign-in pane, starts the game or goes back
        /// </summary>
        public void OnButtonPress(object sender, ButtonPressArgs e)
        {
            // Only process the button when the guide is not open
            if (e.Pressed && !Guide.IsVisible)
            {
                // A and B both open the sign-in pane for up to four players, with offline profiles
                // allowed; joining or leaving then arrives through the SignedIn and SignedOut
                // handlers, not here.
                if (e.Button == Buttons.A)
                {
                    Guide.ShowSignIn(4, false);
                }

                if (e.Button == Buttons.B)
                {
                    Guide.ShowSignIn(4, false);
                }

                // The handler does not look at which controller pressed, so any player can start
                // or leave.
                if(e.Button == Buttons.Start)
                {
                    PlayGame();
                }

                if(e.Button == Buttons.Back)
                {
                    OnBackButtonPress();
                }
            }
        }
        #endregion
    }

}
