using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Physics;
using ValmeLor.OS;
using ValmeLor.Storage;
using ValmeLor.Utility;

namespace TopTruck.Screens
{
    /// <summary>
    /// Level grid for one pack. Button, label and time-text lists are indexed by level number (row
    /// * 6 + column), and the star lists by level * MAX_STARS + star.
    /// </summary>
    class ScreenLevelSelect : Screen
    {
        //Constants
        private const int NUM_BUTTONS_X = 6; //Number of buttons in row
        /// <summary>
        /// The 6 x 2 grid makes 12 buttons. UpdateOpenLevels indexes these lists up to
        /// TopTruck.MAX_LEVELS, so the grid must hold at least that many.
        /// </summary>
        private const int NUM_BUTTONS_Y = 2; //Number of buttons in column
        private const float SPACE_WIDTH = 120f; //Button spacing (x)
        private const float SPACE_HEIGHT = 150f; //Button spacing (y)
        /// <summary>
        /// Column j sits at 100 + j * 120, so columns run from x = 100 to x = 700.
        /// </summary>
        private const float X_POSITION = 100f; //Button starting x position
        private const float Y_POSITION = 130f; // Button starting y position

        private List<SpriteButton> m_Buttons; //Buttons on the screen
        
        private List<Text> m_ButtonText; //Button numbering

        //Level state data
        private List<Text> m_TimeText;
        private List<Sprite> m_Stars; //Sprites for the number of stars earned (gold)
        private List<Sprite> m_DullStars;
        private int m_Pack; //Number of the current level pack


        
        private int m_LevelsOpen;
        private int m_PackStars;
        
        //Full/Trial demo
        private bool m_IsTrial = true;
        /// <summary>
        /// Highest level index the player may open. It stays 0 until a score is found, so level
        /// index 0 is always selectable.
        /// </summary>
        private int m_UnlockedLevels;

        /// <summary>
        /// Create a new level select screen.
        /// </summary>
        /// <param name="pack">The number of the current level pack.</param>
        public ScreenLevelSelect(int pack)
        {
            this.m_Buttons = new List<SpriteButton>(); //Create new button lists
            this.m_ButtonText = new List<Text>();
            this.m_TimeText = new List<Text>();
            this.m_Stars = new List<Sprite>();
            this.m_DullStars = new List<Sprite>();

            this.m_Pack = pack; //Save the Level Pack

            //Create Background
            Sprite backgroundSprite = GraphicsManager.Manager.CreateSprite("back_levelselect_hd");
            backgroundSprite.m_LayerDepth = 0f;
            backgroundSprite.m_Scale = 0.75f;
            // The ScaleWH of 1.15 stretches the background only horizontally, on top of the
            // uniform 0.75 scale.
            backgroundSprite.m_Position = new Vector2(ScreenManager.SCREEN_WIDTH / 2f,
                ScreenManager.SCREEN_HEIGHT / 2f); //centered
            backgroundSprite.m_ScaleWH = new Vector2(1.15f, 1f);
            base.m_Nodes.Add(backgroundSprite);//Add the sprite
            
            //Create back button
            SpriteButton back = new SpriteButton("btn_back_hd", new Vector2(X_POSITION, 420),
                new ButtonFunction(this.OnBackButtonPress)); //Register back function and set the button position
            base.m_Menu.AddButton(back); //Add the button to the current screen
            
            //Create trucks button
            SpriteButton truck = new SpriteButton("btn_truck_hd", new Vector2(660f, 415f), 
                new ButtonFunction(this.OnTruckSelectPressed)); //Register the truck select function
            truck.GetNode().m_Scale = 0.65f; //Scale down the button sprite
            base.m_Menu.AddButton(truck);
            
            //Setup the 12 level buttons
            String text = "btn_level_hd"; //The sprite for the level button
            for (int i = 0; i < NUM_BUTTONS_Y; i++) //2 Rows
            {
                for (int j = 0; j < NUM_BUTTONS_X; j++) //6 Columns
                {
                    //Make a new button in position, register level select function which is passed the level
                    SpriteButton button = new SpriteButton(text, new Vector2(X_POSITION + j * SPACE_WIDTH, Y_POSITION + i * SPACE_HEIGHT), new ButtonFunctionSelect(this.OnLevelSelect),
                        i * NUM_BUTTONS_X + j);
                    button.GetNode().m_Scale = 0.75f; //Scale the button sprite
                    button.GetNode().m_LayerDepth = 0.5f; //Set the button depth
                    button.m_BoundsVariance = 0; //Set the button expand radius to 0
                    m_Buttons.Add(button); //Add the button to the local button list
                    
                    //Setup the level number text
                    base.m_Menu.AddButton(button); //Add the button to the current screen
                    // The label shows the one-based number, so index 8 is labelled "9".
                    Text number = GraphicsManager.Manager.CreateText("" + (i * NUM_BUTTONS_X + j + 1)); //Create the level number text
                    // The number sits 50 above the button centre, and the time text 15 above it.
                    number.m_Position = new Vector2(X_POSITION + j * SPACE_WIDTH - 0f, Y_POSITION + i * SPACE_HEIGHT - 50f);
                    //Text position
                    number.m_Color = Color.Yellow;
                    number.m_Active = true;
                    number.m_Scale = 0.8f;
                    number.m_OutlineColor = Color.Black;
                    number.m_OutlineDetail = 2; //Set the outline
                    number.m_LayerDepth = 1f;
                    number.FontIndex = 1;
                    m_ButtonText.Add(number);
                    base.m_Nodes.Add(number); //Add th text to the current screen node list
                    
                    //Setup the level time text
                    Text time = GraphicsManager.Manager.CreateText("TIME"); //Create the level number text
                    time.m_Position = new Vector2(X_POSITION + j * SPACE_WIDTH - 0f, Y_POSITION + i * SPACE_HEIGHT - 15f);
                    //Text position
                    time.m_Color = Color.White;
                    time.m_Active = true;
                    time.m_Scale = 0.4f;
                    time.m_OutlineColor = Color.Black;
                    time.m_OutlineDetail = 2; //Set the outline
                    time.m_LayerDepth = 1f;
                    time.FontIndex = 1;
                    m_TimeText.Add(time);
                    base.m_Nodes.Add(time); //Add th text to the current screen node list
                    
                    //Setup the star sprites
                    for (int k = 0; k < TopTruck.MAX_STARS; k++) //3 stars per level
                    {
                        //Setup the lit stars
                        Sprite star = GraphicsManager.Manager.CreateSprite("starLit2");
                        star.m_LayerDepth = 1f; //Sprite depth
                        // Star offsets are -22, 0 and +22 in x. The middle star (k == 1) sits
                        // lower (y + 30, the others y + 15), which forms an arc.
                        if(k == 1)
                            star.m_Position = button.GetNode().m_Position + new Vector2(-22 + k * 22, 30); //Position each star depending on number
                        else
                            star.m_Position = button.GetNode().m_Position + new Vector2(-22 + k * 22, 15); //Position each star depending on number
                        //Sprite scale
                        star.m_Scale = 0.6f;
                        star.SetVisible(false); //Set the sprite invisible
                        // Lit and dull stars are added in the same order, so both lists share the
                        // index level * MAX_STARS + k.
                        m_Stars.Add(star);
                        base.m_Nodes.Add(star); //Add th text to the current screen node list
                        
                        //Setup the dull backround star
                        star = GraphicsManager.Manager.CreateSprite("star2");
                        // The dull star is drawn at 0.9, just below the lit star at 1.0, so a lit
                        // star covers it if both are shown.
                        star.m_LayerDepth = 0.9f; //Sprite depth
                        if(k == 1)
                            star.m_Position = button.GetNode().m_Position + new Vector2(-22 + k * 22, 30); //Position each star depending on number
                        else
                            star.m_Position = button.GetNode().m_Position + new Vector2(-22 + k * 22, 15); //Position each star depending on number
                        //Sprite scale
                        star.m_Scale = 0.6f;
                        star.SetVisible(false); //Set the sprite invisible
                        m_DullStars.Add(star);
                        base.m_Nodes.Add(star); //Add th text to the current screen node list
                    }
                }
            }
        }


        /// <summary>
        /// Screen update handler.
        /// </summary>
        /// <param name="dTime">Delta time to accumulate.</param>
        /// <returns>The return state of this screen.</returns>
        public override bool Update(float dTime)
        {
            // Returning true lets the screens below keep updating.
            return true; //Update the lower screens
        }

        /// <summary>
        /// Screen registered handler - called whenever the screen is registered
        /// for use.
        /// </summary>
        public override void OnRegistered()
        {
            //Update the level state
            this.UpdateOpenLevels();
        }


        /// <summary>
        /// Screen unregistered handler - called whenever the screen is unregistered.
        /// </summary>
        public override void OnUnRegistered()
        {
            //Update the level state again, since there's a habit for coming back to the level
            this.UpdateOpenLevels();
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
            return true;
        }

        /// <summary>
        /// Screen on back button press handler.
        /// </summary>
        public override void OnBackButtonPress()
        {
            //Return from the current level
            this.Return();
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


        /// <summary>
        /// Return from the current level.
        /// </summary>
        public override void Return()
        {
            this.ReturnScreen();
        }


        /// <summary>
        /// Level button press, go chosen level.
        /// Also deals with trial demo etc.
        /// </summary>
        /// <param name="level">The chosen level.</param>
        private void OnLevelSelect(int level)
        {
            // Clicks on levels above m_UnlockedLevels do nothing.
            if (level <= m_UnlockedLevels)
            {
                if (level > (int)TopTruck.Level.Level5)
                { //Above level 5 only unlocked on full game
                    // Guide.IsTrialMode is only queried while the flag is still true. Once a
                    // purchase clears it, the flag stays false.
                    if (Game1.IS_TRIAL) Game1.IS_TRIAL = Guide.IsTrialMode; //Check the mode but don't call if not in trial mode anyway
                    if (Game1.IS_TRIAL)
                    {
                        OSControls.BuyGamePrompt("Top Truck - Trial Mode",
                            "Futher levels are locked in the Trial Mode.\nWould you like to buy " + Game1.APP_TITLE + " now" +
                            " to be able to play them?");
                        return;
                    }
                }
                ScreenLevel level_screen = new ScreenLevel(level, m_Pack, true); //Create a new level - is test level
                // The level screen returns to this screen through Parent.
                level_screen.Parent = this; //Set the current screen as the levels parent 
                ScreenManager.Manager.RegisterScreen(level_screen); //Register the new level screen

                //Pop up an instructions screen if tutorial
                if (level == (int)TopTruck.Level.Level1)
                {
                    // The instructions screen is registered after the level screen and is handed
                    // the level, so the tutorial opens over the first level.
                    ScreenManager.Manager.RegisterScreen(new ScreenInstructions(level_screen));
                }
            }
        }

        /// <summary>
        /// Show the truck select screen.
        /// </summary>
        private void OnTruckSelectPressed()
        {

            // Same trial re-check as OnLevelSelect: only the trial flag gates the truck screen,
            // not the level count.
            if (Game1.IS_TRIAL) Game1.IS_TRIAL = Guide.IsTrialMode; //Check the mode but don't call if not in trial mode anyway
            if (Game1.IS_TRIAL)
            {
                //Prompt users to buy the game to access trucks
                OSControls.BuyGamePrompt("Top Truck - Trial Mode", 
                    "Extra trucks are only available in the full version.\nWould you like to buy " + Game1.APP_TITLE
                    + " now to be able to use them?");
            }
            else
            {
                ScreenManager.Manager.RegisterScreen(new ScreenTruckSelect()); //Go to truck select screen
            }
        }

    
        /// <summary>
        /// Update the open levels.
        /// </summary>
        private void UpdateOpenLevels()
        {
            //Get level completion condition
            //for level scores
            List<int> levelScores = new List<int>();
            // Both lists end up holding MAX_LEVELS entries, indexed by level.
            List<int> levelStars = new List<int>();

            // Never read.
            int starCount = 0;
            for (int i = 0; i < TopTruck.MAX_LEVELS; i++)
            {
                // Keys take the form "scoreP<pack>L<level>". For pack 2, level 3 the key is
                // "scoreP2L3". A value of -12345 means no time is stored.
                levelScores.Add(StorageManager.GetData("scoreP" + this.m_Pack + "L" + i));
                levelStars.Add((StorageManager.GetData("starsP" + this.m_Pack + "L" + i)));

                //Set the time text
                if (levelScores[i] == -12345) m_TimeText[i].m_Text = "";
                else m_TimeText[i].m_Text = Maths.TimeStringFromMilliseconds(levelScores[i]);
                //Set the stars
                if (levelStars[i] == -12345)
                {
                    //Set stars invisible
                    for (int j = 0; j < TopTruck.MAX_STARS; j++)
                    {
                        // A level with no stored stars shows neither lit nor dull stars.
                        m_Stars[i * TopTruck.MAX_STARS + j].SetVisible(false); //Invisible - next star level
                        m_DullStars[i * TopTruck.MAX_STARS + j].SetVisible(false);
                    }
                }
                else
                {
                    //Set stars visible
                    for (int j = 0; j < TopTruck.MAX_STARS; j++)
                    {
                        //Check we need to set each star visible, always set the stars as not previously asigned
                        if (j < levelStars[i])
                        {
                            //Earned
                            m_Stars[i * TopTruck.MAX_STARS + j].SetVisible(true); //Lit star shown
                            // If j < stars earned, the lit star is shown. For example, 2 stars
                            // lights indices 0 and 1 and dims index 2.
                            m_DullStars[i * TopTruck.MAX_STARS + j].SetVisible(false);
                        }
                        else
                        {
                            //Not earned
                            m_Stars[i * TopTruck.MAX_STARS + j].SetVisible(false); //Dull star shown
                            m_DullStars[i * TopTruck.MAX_STARS + j].SetVisible(true);
                        }
                    }
                }
            }

            //Loop each level setting unlock status and stars
            for (int i = 1; i < TopTruck.MAX_LEVELS; i++)
            {
                //Check if level unlocked
                if (levelScores[i - 1] != -12345) //Previous level passed
                {
                    //Unlocked
                    this.m_UnlockedLevels = i; //Update the current unlocked level
                    // m_UnlockedLevels ends at the highest i whose predecessor has a score, even
                    // if an earlier level in between has none.
                    if (this.m_Buttons[i].GetNode() != null)
                    {
                        this.m_Buttons[i].GetNode().m_Color =
                            new Color(255, 255, 255, 255); //Coloured light
                    }
                }
                else
                {
                    //Locked
                    if (this.m_Buttons[i].GetNode() != null)
                    {
                        // Locked buttons are tinted grey (150) and their stars are hidden,
                        // overriding the star state set in the first loop.
                        this.m_Buttons[i].GetNode().m_Color =
                            new Color(150, 150, 150, 255); //Coloured dark
                    }
                    //Stars
                    for (int j = 0; j < TopTruck.MAX_STARS; j++)
                    {
                        //Invisible
                        m_Stars[i * TopTruck.MAX_STARS + j].SetVisible(false); //Invisible - next star level
                        m_DullStars[i * TopTruck.MAX_STARS + j].SetVisible(false);
                    }
                }
            }
        }
    }
}
