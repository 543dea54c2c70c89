/*
 * Shows the level-complete panel with the run's time, lit and unlit stars, and buttons to restart,
 * go home, play the next level or pick a truck, and slides the panel in from off screen. The
 * constructor places every panel node at an offset from m_MenuPosition. Update re-applies those
 * offsets each frame, eases that position toward m_FinalMenuPosition, and then lets the parent
 * ScreenLevel keep updating. Each button action first calls Return, which saves the best stars and
 * time for this pack and level. It then returns the parent level screen and may register a new
 * ScreenLevel or ScreenTruckSelect. Gamepad presses are handled only between OnRegistered and
 * OnUnRegistered.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using ValmeLor;
using ValmeLor.Gfx.Menu;
using Microsoft.Xna.Framework;
using ValmeLor.Storage;
using ValmeLor.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TopTruck.Screens
{
    internal class ScreenLevelEnd : Screen
    {
        /// <summary>
        /// Start point off the left edge of the screen; Update eases from here toward
        /// m_FinalMenuPosition, so the panel slides in.
        /// </summary>
        Vector2 m_MenuPosition = new Vector2(-800.0f,260.0f);
        Vector2 m_FinalMenuPosition = new Vector2(400.0f, 260.0f);

        Sprite m_LevelCompleteBack;
        SpriteButton btn_Reset;
        SpriteButton btn_Home;
        SpriteButton btn_Reset2;
        SpriteButton btn_Next;
        SpriteButton btn_Select;
        Text txt_Time;

        List<Sprite> m_Stars = new List<Sprite>();

        int m_Level;
        int m_Pack;
        int m_StarRating;
        /// <summary>
        /// Run time in milliseconds, formatted for txt_Time and stored under the "score" key.
        /// </summary>
        int m_Time;

        /// <summary>
        /// score is the star rating, so stars with an index below it are lit; time is in
        /// milliseconds.
        /// </summary>
        public ScreenLevelEnd(int level, int pack, int time, int score)
        {
            m_Level = level;
            m_Pack = pack;
            m_StarRating = score;
            m_Time = time;

            m_LevelCompleteBack = GraphicsManager.Manager.CreateSprite("levelcomplete");
            m_LevelCompleteBack.m_Scale = 0.75f;
            m_LevelCompleteBack.m_LayerDepth = 0.5f;
            m_LevelCompleteBack.m_Position = m_MenuPosition;
            m_Nodes.Add(m_LevelCompleteBack);

            // The restart and home buttons stay at fixed screen corners, while the two buttons
            // below move with the panel.
            btn_Reset = new SpriteButton("restart",new Vector2(50.0f,50.0f),OnResetPress);
            m_Menu.AddButton(btn_Reset);

            btn_Home = new SpriteButton("home",new Vector2(750.0f,50.0f),OnHomePress);
            m_Menu.AddButton(btn_Home);

            btn_Reset2 = new SpriteButton("reset", new Vector2(245.0f, 315.0f), OnResetPress);
            btn_Reset2.GetNode().m_Scale = 0.75f;
            m_Menu.AddButton(btn_Reset2);

            btn_Next = new SpriteButton("next", new Vector2(560.0f, 313.0f), OnNextLevelPress);
            btn_Next.GetNode().m_Scale = 0.75f;
            m_Menu.AddButton(btn_Next);

            btn_Select = new SpriteButton("btn_truck_hd", new Vector2(420.0f, 420.0f), OnTruckSelectPress);
            btn_Select.GetNode().m_Scale = 0.6f;
            m_Menu.AddButton(btn_Select);

            // These offsets must match the ones in Update, or the buttons jump when the first
            // frame runs.
            btn_Next.GetNode().m_Position = m_MenuPosition + new Vector2(160.0f, 53.0f);
            btn_Reset2.GetNode().m_Position = m_MenuPosition + new Vector2(-155.0f, 55.0f);
            

            txt_Time = GraphicsManager.Manager.CreateText(ValmeLor.Utility.Maths.TimeStringFromMilliseconds(time));
            txt_Time.m_Position = m_MenuPosition + new Vector2(0.0f, -30.0f);
            txt_Time.m_OutlineDetail = 2;
            txt_Time.m_Scale = 0.75f;
            txt_Time.m_LayerDepth = 0.6f;
            m_Nodes.Add(txt_Time);

            

            for (int i = 0; i < TopTruck.MAX_STARS; i++)
            {
                Sprite star;
                // A score of 2 lights indices 0 and 1 and leaves every later star unlit.
                if(i < score)
                {
                    star = GraphicsManager.Manager.CreateSprite("starLit2");
                }
                else
                {
                    star = GraphicsManager.Manager.CreateSprite("star2");
                }

                // Stars sit 50 apart, starting 50 left of the panel centre, so indices 0, 1 and 2
                // get x offsets of -50, 0 and 50.
                star.m_Position = m_MenuPosition + new Vector2((i * 50) - 50, 20.0f);
                m_Nodes.Add(star);

                m_Stars.Add(star);
            }
        }

        public override bool Update(float dTime)
        {
            m_LevelCompleteBack.m_Position = m_MenuPosition;
            txt_Time.m_Position = m_MenuPosition + new Vector2(0.0f, -30.0f);

            if(btn_Next != null && btn_Next.GetNode() != null)
            {
                btn_Next.GetNode().m_Position = m_MenuPosition + new Vector2(160.0f, 53.0f);
                btn_Reset2.GetNode().m_Position = m_MenuPosition + new Vector2(-155.0f, 55.0f);
            }

            
            // m_Stars was filled with exactly MAX_STARS entries in the constructor, so indexing by
            // i stays in range.
            for (int i = 0; i < TopTruck.MAX_STARS; i++)
            {
                m_Stars[i].m_Position = m_MenuPosition + new Vector2((i * 50) - 50, 20.0f); 
            }

            // Moves a quarter of the remaining distance, since (X + (X + F)/2)/2 = (3X + F)/4.
            // From -800 toward 400 the steps are -500, then -275, approaching 400 without quite
            // reaching it. The step is per call and ignores dTime. Y already equals the final 260,
            // so it stays put.
            m_MenuPosition.X = (m_MenuPosition.X + (m_MenuPosition.X + m_FinalMenuPosition.X) / 2) / 2;
            m_MenuPosition.Y = (m_MenuPosition.Y + (m_MenuPosition.Y + m_FinalMenuPosition.Y) / 2) / 2;

            (Parent as ScreenLevel).UpdateEndLevel(dTime);

            return true;
        }

        public override void OnRegistered()
        {
            // Removed again in OnUnRegistered; without that, pad presses would keep reaching this
            // screen after it is gone.
            InputManager.Manager._ButtonPressHandler += OnButtonPress;
        }

        public override void OnUnRegistered()
        {
            InputManager.Manager._ButtonPressHandler -= OnButtonPress;
        }


        public override bool OnPreDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            return true;
        }

        public override void OnBackButtonPress()
        {
            OnHomePress();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }

        public override void Return()
        {

            // Keys join pack and level, so pack 1 level 3 reads "starsP1L3" and "scoreP1L3"; the
            // "score" key holds the time.
            int score =  StorageManager.GetData("starsP" + m_Pack + "L" + m_Level);
            int time = StorageManager.GetData("scoreP" + m_Pack + "L" + m_Level);

            // A value of -12345 is treated as no stored record, so both the time and the stars are
            // written.
            if ( (time ==  -12345) || (score == -12345))
            {
                StorageManager.StoreData("scoreP" + m_Pack + "L" + m_Level,m_Time);
                StorageManager.StoreData("starsP" + m_Pack + "L" + m_Level, m_StarRating);
            }
            else if (m_StarRating > score)
            {
                // Beating the stored star count replaces both values, even if the new time is
                // slower.
                StorageManager.StoreData("scoreP" + m_Pack + "L" + m_Level, m_Time);
                StorageManager.StoreData("starsP" + m_Pack + "L" + m_Level, m_StarRating);
            }
            else if (m_StarRating == score && m_Time < time)
            {
                // Equal stars with a faster time replace only the time. Stored 2 stars at 50000 ms
                // against a new 2 stars at 45000 ms stores 45000. Fewer stars store nothing.
                StorageManager.StoreData("scoreP" + m_Pack + "L" + m_Level, m_Time);

            }

            
            // Storage is saved even when no value changed.
            StorageManager.SaveDataToStorage();

            ReturnScreen();
        }

        void OnHomePress()
        {
            // Closes this screen and then the parent level screen.
            Return();
            Parent.Return();
        }

        void OnResetPress()
        {
            Return();
            Parent.Return();
            // The new level with the same pack and number is registered only after both screens
            // have returned.
            ScreenManager.Manager.RegisterScreen(new ScreenLevel(m_Level, m_Pack,true));
        }

        void OnNextLevelPress()
        {
            Return();
            Parent.Return();
            // The trial flag is re-read only while it is still true, so once it turns false it
            // stays false.
            if (Game1.IS_TRIAL)
            {
                Game1.IS_TRIAL = Guide.IsTrialMode;
            }

            // In trial mode, finishing level 4 or later shows a purchase prompt instead of opening
            // the next level.
            if (Game1.IS_TRIAL && m_Level >= 4)
            {
                ValmeLor.OS.OSControls.BuyGamePrompt("Top Truck - Trial Mode",
                "Futher levels are locked in the Trial Mode.\nWould you like to buy Top Truck now to be able to play them?");
            }
            else
            {

                // From level 11 upward no next level is registered. The pre-increment also changes
                // m_Level itself.
                if (m_Level < 11)
                {
                    ScreenManager.Manager.RegisterScreen(new ScreenLevel(++m_Level, m_Pack, true));
                }
            }
        }

        void OnButtonPress(object sender, ButtonPressArgs e)
        {
            // Start goes home, Y restarts, and B or X both go to the next level; releases are
            // ignored.
            if (e.Pressed)
            {
                if (e.Button == Buttons.Start)
                {
                    OnHomePress();
                }
                if (e.Button == Buttons.Y)
                {
                    OnResetPress();
                }
                if (e.Button == Buttons.B || e.Button == Buttons.X)
                {
                    OnNextLevelPress();
                }
            }
        }

        void OnTruckSelectPress()
        {
            Return();
            Parent.Return();
            // The truck picker is opened after the finished level has been closed.
            ScreenManager.Manager.RegisterScreen(new ScreenTruckSelect());
        }
    }
}
