#region Using Statements

using System;
using System.Collections.Generic;

using Box2D.XNA;

using ValmeLor;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Input;
using ValmeLor.Physics;
using ValmeLor.Storage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace TopTruck.Screens
{
    class ScreenLevel : Screen
    {
        // The leaning value is divided by this number every frame
        private const float LEAN_RATE = 1.3f;

        // These constants are related to the panning animation that appears at the start of each level
        private const float MIN_PAN_SPEED = 2f;
        private const float MAX_PAN_SPEED = 40f;

        int m_Level;
        int m_Pack;

        SpriteButton btn_Reset;
        SpriteButton btn_Pause;
        SpriteButton btn_Home;
        SpriteButton btn_SelectTruck;

        Slider slide_LeanSlider;

        // True when the level end screen has been registered
        bool m_FinishedSwitch;

        // True if the slider is being used to lean the truck, false if the built in accelerometer is being used.
        bool m_UsingSlider;
        
        // The value of the lean that we are about to apply, which is decreased gradually to zero.
        // This value is only use if m_usingSlider is true.
        float m_LeanValue;

        // This text is displayed on the screen when one of the button debugging functions are pressed
        Text m_DebugText;

        // The physics and truck simulation engine
        TruckWorld m_World;

        // True if we're drawing the under the hood debug information of what's happening in the physics engine
        bool drawingDebugWorld = false;

        // The current level time, counted in milliseconds
        int m_Time;

        // The following variables are related to performing the panning animation at the start of the level
        bool m_Panning;
        Vector2 m_PanStart;
        Vector2 m_PanEnd;
        Vector2 m_PanCurrent;
        float m_PanTotalDistance;

        // The camera used to pan across the level.
        AceCamera m_Camera;

        // The text displaying the current level being played
        Text m_LevelNameText;

        // A counter to keep track of how long the tutorial has been on the screen
        int m_TutorialShowTime;

        // The minimum amount of time the tutorial is displayed on screen
        int m_TutorialMinShowTime = 1000;

        // How often to flash the reset button when the truck is flipped over
        int m_ResetFlashTime = 0;

        // True if we've shown the tutorial and it is being shown. False if the tutorial has finished or if this level doesn't need a tutorial.
        bool m_ShowingTutorial = false;

        // True if arrow's bouncing way is pointing up
        bool m_TutorialArrowUp = true;

        // This is the speed value applies to things that are animating on the tutorial screen
        int m_TutorialArrowSpeed = 5;

        // True if we've selected a new truck and we're clearing our screen before going to the next one
        bool m_TruckSelected = false;
        
        // Sprites that are shown when the tutorial is active
        Sprite m_TutorialArrow;
        Sprite m_TutorialGoButton;
        Text m_TutorialPress;
        Text m_TutorialToAccelerate;

        Sprite m_TutorialWP7;
        Text m_TutorialAccelerate;
        Text m_TutorialReverse;
        Text m_TutorialTilt;

        /// <summary>
        /// Builds the level for the given zero-based pack and level. The panning argument decides
        /// between the camera pan and showing the tutorial straight away.
        /// </summary>
        public ScreenLevel(int level, int pack, bool panning)
        {
            m_Level = level;
            m_Pack = pack;

            // Load in the level background
            Sprite background = GraphicsManager.Manager.CreateSprite("Stage" + (pack + 1) + "_background");
            background.m_LayerDepth = 0.0f;
            background.m_Scale = 1.6f;
            background.m_Position = new Vector2(400f, 240f);

            // Add the background to the list of drawable things
            m_Nodes.Add(background);

            // Ding'n find out what lean input mechanism we're using
            int c = StorageManager.GetData("control");

            //If our lean input is 1, then the slider is the input, otherwise it's the accelorometer
            if (c == 1)
                m_UsingSlider = true;


            // If we're using the slider, add it to the menu, and remove the accelorometer from input
            if (m_UsingSlider)
            {
                slide_LeanSlider = new ValmeLor.Gfx.Menu.Slider(
                GraphicsManager.Manager.CreateSprite("joystick2"),
                GraphicsManager.Manager.CreateSprite("joystickMiddle"),
                GraphicsManager.Manager.CreateSprite("joystickLeft"),
                GraphicsManager.Manager.CreateSprite("joystickRight"),
                180,
                410,
                210,
                0,
                100,
                0.8f,
                OnSliderMoved);
                slide_LeanSlider.YOffset = -3;
                // The knob starts centred, which matches a lean value of 0.
                slide_LeanSlider.SetKnobPosition(0.5f);
                slide_LeanSlider.Padding = 250;
                m_Menu.AddSlider(slide_LeanSlider);

            }

            // Add the reset button to the menu
            btn_Reset = new SpriteButton("restart",
                new Vector2(50, 50),
                ResetLevelPressed);
            btn_Reset.GetNode().m_LayerDepth = 0.99f;
            m_Menu.AddButton(btn_Reset);

            // Add the pause button to the menu
            btn_Pause = new SpriteButton("pause",
                new Vector2(50, 150),
                PauseLevelPressed);
            btn_Pause.GetNode().m_LayerDepth = 0.99f;
            m_Menu.AddButton(btn_Pause);

            // Add the home button to the menu
            btn_Home = new SpriteButton("home",
                new Vector2(750, 50),
                HomePressed);
            btn_Home.GetNode().m_LayerDepth = 0.99f;
            m_Menu.AddButton(btn_Home);

            // Add the button for selecting trucks
            btn_SelectTruck = new SpriteButton("truck",
                new Vector2(750, 150),
                TruckSelectPressed);
            btn_SelectTruck.GetNode().m_LayerDepth = 0.99f;
            btn_SelectTruck.GetNode().m_Scale = 0.75f;
            m_Menu.AddButton(btn_SelectTruck);

            // Sets up the debug text that flashes up on screen when it's triggered
            m_DebugText = GraphicsManager.Manager.CreateText("");
            m_DebugText.m_Position = new Vector2(400, 100);
            m_DebugText.m_OutlineDetail = 2;
            m_Nodes.Add(m_DebugText);

           
            // Show the level number near the start line
            m_LevelNameText = GraphicsManager.Manager.CreateText("Level " + (pack+1) + "-" + (level+1));
            m_LevelNameText.m_Position = new Vector2(400, 240);
            // This depth is just below the 0.5 used by the tutorial tap-zone rectangles. Buttons
            // sit at 0.99 and the background sits at 0.
            m_LevelNameText.m_LayerDepth = 0.4999999f;
            m_LevelNameText.m_OutlineDetail = 2;
            m_Nodes.Add(m_LevelNameText);

            // True if we are using the WP7 accelerometer, false if we are using the slider and not the accelerometer
            bool useAccelerometer = !m_UsingSlider;

            // Seta up the physics engine
            m_World = new TruckWorld(this, useAccelerometer);

            // Tell the physics engine how to make a level
            float truckScale = 0.007f;
            // The truck scale passed in is 2 × 0.007 = 0.014.
            m_World.InitializePhysics(TruckWorld.TruckType.Standard, 2 * truckScale, 40, 40);

            // Load an individual level
            m_World.LoadLevel(pack, level);

            // Run the engine for 33 milliseconds to force the physics to take effect instead of just using defaults (we might not even need this)
            m_World.StepWorld(33);

            // Grab the camera that the world is using and store it
            m_Camera = m_World.GetCamera();

            // Bug fix for the object positions being wrong until we step the pysics engine
            if (m_Panning=panning)
            {
                m_World.StepWorld(0);

                // The panning effect is pretty easy to do
                // We calculate our starting position, the end position, and the distance between them.
                // The distance is used to slow the camera down as it approaches the end
                m_PanStart = m_World.GetLevelEndPoint();
                // The pan starts 400 to the left of the level end, and Y is clamped to at most
                // -480 so the camera never sits below that height.
                m_PanStart.X -= 400;
                if (m_PanStart.Y > -480)
                    m_PanStart.Y = -480;
                m_PanCurrent = m_PanStart;

                // The truck start is offset by 150 in world units and only then scaled to pixels
                // with PhysWorld.m_Scale. The level end point above is used without scaling.
                m_PanEnd = m_World.GetTruckStartPosition();
                m_PanEnd.X -= 150;
                m_PanEnd *= PhysWorld.m_Scale;
                // A 240 upward offset, half the 480 screen height, followed by the same -480 clamp
                // as the start point.
                m_PanEnd.Y -= 240;
                if (m_PanEnd.Y > -480)
                    m_PanEnd.Y = -480;

                // The full path length. It is both the sine period in Update and the basis for the
                // maximum speed.
                m_PanTotalDistance = Vector2.Distance(m_PanStart, m_PanEnd);
            }

            // If we're not panning, show the tutorial now that we're done with all THAT physics jazz
            else
                ShowTutorial();
        }

        #region Update

        /// <summary>
        /// Use this deal to run the physics engine for our truck and other physics-y objects.
        /// </summary>
        /// <param name="dTime"></param>
        /// <returns></returns>
        public override bool Update(float dTime)
        {
            // This odd looking if statement displays our story-telling panning action at the beginning of the level
            if (m_Panning)
            {
                // The pan starts at the level end and moves toward the truck start, so it finishes
                // once the current X drops below the end X. Returning true here skips the physics
                // step for that frame.
                if (m_PanCurrent.X < m_PanEnd.X)
                {
                    m_Panning = false;

                    if (m_Level == 0)
                        ShowTutorial();
                    return true;
                }

                // The camera speed is tied to how smooth I want the pan to be. I just did different stuff until
                // it worked pretty well. The first thing is to get the distance between the two points (the points being the
                // way too far away point and the new camera position)
                float distanceBetweenPoints = Vector2.Distance(m_PanCurrent, m_PanEnd);

                // calculate sin(pi/startDistance * currDistance) to get the number between 0 and 1 to descibe speed
                float multiplier = (float)Math.Sin((Math.PI / m_PanTotalDistance) * distanceBetweenPoints);

                // Set the max speed
                float movementSpeedRate = MAX_PAN_SPEED * (int)(m_PanTotalDistance / (50000 / dTime));

                // Create a speed value to be used based on maxValueRate to sin
                float movementSpeed = MIN_PAN_SPEED + (movementSpeedRate * multiplier);

                // Change currPos to startPos subtracting endPos
                Vector2 movementDirection = m_PanCurrent - m_PanEnd;
                movementDirection.Normalize();
                m_PanCurrent -= movementDirection * movementSpeed;

                // This positions the camera in the correct place
                m_Camera.Position = m_PanCurrent + new Vector2(-200, 0);
                return true;
            }

            // Do ye olde physics
            else
            {
                //Hide the level number
                m_LevelNameText.m_Active = false;

                //Add to our time
                m_Time += (int)dTime;

                // Run the tutorial and all its animation and junk
                if (m_Level == 0)
                    UpdateTutorial(dTime);
                
                // Reset flicker
                if (m_World.IsTruckFlipped())
                {
                    // While the truck is flipped, the reset button alpha toggles between 255 and
                    // 100 each time more than 500 ms has built up.
                    m_ResetFlashTime += (int)dTime;
                    if (m_ResetFlashTime > 500)
                    {
                        m_ResetFlashTime = 0;
                        if (btn_Reset.GetNode().m_Color.A == 255)
                        {
                            btn_Reset.GetNode().m_Color = new Color(255,255,255,100);
                        }
                        else
                        {
                            btn_Reset.GetNode().m_Color = new Color(255, 255, 255, 255);
                        }
                    }
                    
                }
                else
                {
                    // When the truck is upright, the button is forced back to fully opaque so it
                    // never stays dimmed after a flip.
                    btn_Reset.GetNode().m_Color = new Color(255, 255, 255, 255);
                }

                // If we're at the finish line, stop the level and switch to the end level screen
                if (m_World.Finished)
                {
                    // The finish check is true on every frame after the finish. The flag makes the
                    // end screen get registered only once, while the world keeps stepping.
                    if (!m_FinishedSwitch)
                    {
                        m_FinishedSwitch = true;

                        ScreenLevelEnd levelEnd = new ScreenLevelEnd(m_Level, m_Pack, m_Time, 
                            
                            m_World.GetScore());
                        // The level stays as the parent and keeps rendering under the end screen.
                        levelEnd.Parent = this;
                        levelEnd.RenderParent = true;

                        ScreenManager.Manager.RegisterScreen(levelEnd);
                    }
                }
                
                //Otherwise, if we're still running the level
                else
                {
                    //Dampen the lean value if the slider is being used
                    if (m_UsingSlider)
                    {
                        // m_LeanValue runs from -50 to 50 and maps to a knob position of 0 to 1,
                        // where 0.5 is centre.
                        slide_LeanSlider.SetKnobPosition(((m_LeanValue + 50) / 100));
                        SetTruckLean((m_LeanValue / 100));
                        // Dividing by 1.3 each frame decays the lean toward zero: 50 becomes 38.5,
                        // then 29.6, and so on.
                        m_LeanValue /= LEAN_RATE;
                        // The world lean is the value divided by -200, so a value of 50 becomes
                        // -0.25.
                        m_World.SetTruckLean(0, m_LeanValue / -200);
                    }
                }

                // The frame result is whatever StepWorld returns.
                return m_World.StepWorld(dTime);
            }
        }

    #endregion

        /// <summary>
        /// Called when the level end screen is on top, so we're just cleaning out any junk animations that might be hanging about
        /// </summary>
        /// <param name="dTime"> The change in time, in milliseconds</param>
        /// <returns></returns>
        public bool UpdateEndLevel(float dTime)
        {
            // While the end screen is on top, only the physics is stepped. There is no panning,
            // tutorial or lean handling.
            return m_World.StepWorld(dTime);
        }

        #region Register/Unregister Stuff

        public override void OnRegistered()
        {
            // We were reset from a different screen
            if (m_TruckSelected)
            {
                Return();
                // Register new screen
                ScreenManager.Manager.RegisterScreen(new ScreenLevel(m_Level, m_Pack, true) { Parent = Parent});
                m_TruckSelected = false;
                return;
            }

            // If we're drawing the debug world textures, put them on the screen.
            if (drawingDebugWorld)
                GraphicsManager.Manager.SetDrawingImmediate(true);

            // Call all the TruckWorld registering stuff we need done
            m_World.OnRegistered();

            // Draw in all the buttons at full alpha
            btn_Reset.GetNode().m_Color = new Color(255, 255, 255, 255);
            btn_Pause.GetNode().m_Color = new Color(255, 255, 255, 255);
            btn_Home.GetNode().m_Color = new Color(255, 255, 255, 255);
            btn_SelectTruck.GetNode().m_Color = new Color(255, 255, 255, 255);

            // If we're using the slider, draw it on the screen
            if (slide_LeanSlider != null)
            {
                slide_LeanSlider.m_KnobSprite.SetVisible(true);
                slide_LeanSlider.m_SliderSprite.SetVisible(true);
                slide_LeanSlider.m_SliderSpriteLeft.SetVisible(true);
                slide_LeanSlider.m_SliderSpriteRight.SetVisible(true);
            }

            // If we're showing the tutorial, show all the tutorial stuff
            if (m_ShowingTutorial)
            {
                if (m_TutorialWP7 != null)
                    m_TutorialWP7.SetVisible(true);
            }

            // Register touch ability
            InputManager.Manager._TapHandler += OnScreenTap;
            InputManager.Manager._TouchHandler += OnScreenTouch;

            // Register button press ability (only useful on the phone, you know)
            InputManager.Manager._ButtonPressHandler += OnButtonPress;
        }

        public override void OnUnRegistered()
        {
            // Make all that debug textures stuff go away
            GraphicsManager.Manager.SetDrawingImmediate(false);

            // Tell the physics engine we're done
            m_World.OnUnRegistered();

            // Make all the menu buttons transparent so they don't overlap with the ones on the next screen
            if (btn_Reset.GetNode() != null)
                btn_Reset.GetNode().m_Color = new Color(0, 0, 0, 0);
            if (btn_Pause.GetNode() != null)
                btn_Pause.GetNode().m_Color = new Color(0, 0, 0, 0);
            if (btn_Home.GetNode() != null)
                btn_Home.GetNode().m_Color = new Color(0, 0, 0, 0);
            if (btn_SelectTruck.GetNode() != null)
                btn_SelectTruck.GetNode().m_Color = new Color(0, 0, 0, 0);

            // Get rid of the slider if we're using it
            if (slide_LeanSlider != null)
            {
                slide_LeanSlider.m_KnobSprite.SetVisible(false);
                slide_LeanSlider.m_SliderSprite.SetVisible(false);
                slide_LeanSlider.m_SliderSpriteLeft.SetVisible(false);
                slide_LeanSlider.m_SliderSpriteRight.SetVisible(false);
            }

            // Unregister touch ability
            InputManager.Manager._TapHandler -= OnScreenTap;
            InputManager.Manager._TouchHandler -= OnScreenTouch;

            // Get rid of the tutorial
            if (m_TutorialWP7 != null)
                m_TutorialWP7.SetVisible(false);

            if (m_TutorialArrow != null)
                m_TutorialArrow.SetVisible(false);

            if (m_TutorialGoButton != null)
                m_TutorialGoButton.SetVisible(false);

            if (m_TutorialPress != null)
                m_TutorialPress.m_Active = false;

            if (m_TutorialToAccelerate != null)
                m_TutorialToAccelerate.m_Active = false;

            // Unregister button presses
            InputManager.Manager._ButtonPressHandler -= OnButtonPress;

        }

        #endregion

        #region Draw Me Like...

        public override bool OnPreDraw(SpriteBatch spriteBatch) { return true; }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            // If we're drawing debug info about the physics world
            if (drawingDebugWorld)
                m_World.DrawDebugPhysics();

            // If we're showing the tutorial and we're using the WP7 accellerometer control scheme, then
            // show the graphics that represent which tap area does what
            if (m_ShowingTutorial && m_Level == 0 && !m_UsingSlider && !m_Panning)
            {
                // Reverse direction. Do your thing!
                GraphicsManager.Manager.DrawRectangle(new Rectangle(0, 0, 200, 480), new Color(100, 0, 0, 25), 0.5f);

                // Accelerate, baby!
                GraphicsManager.Manager.DrawRectangle(new Rectangle(600, 0, 200, 480), new Color(0, 100, 0, 25), 0.5f);
            }

            return true;
        }
        #endregion

        #region Button Presses Handlers Stuff

        public override void OnBackButtonPress()
        {
            // The back button opens the pause screen instead of leaving the level.
            PauseLevelPressed();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = m_Nodes;
            return true;
        }

        /// <summary>
        /// Clean up the tutorial before leaving this screen
        /// </summary>
        public override void Return()
        {
            EndTutorial();
            base.ReturnScreen();
        }

        /// <summary>
        /// When a level needs to be reset, it gets set to defaults and all the physics thinga majingies are set to their defaults and off we go!
        /// </summary>
        private void ResetLevelPressed()
        {
            // The time is zeroed together with the world reset, so the time sent to the results
            // screen counts from the last reset.
            m_Time = 0;
            m_World.Reset();
        }

        /// <summary>
        /// When the pause button is pressed, we pause our level and show the pause screen
        /// </summary>
        private void PauseLevelPressed()
        {
            ScreenPause p = new ScreenPause();
            p.Parent = this;
            p.RenderParent = true;
            ScreenManager.Manager.RegisterScreen(p);
        }

        /// <summary>
        /// Called when the home button is pressed.
        /// </summary>
        private void HomePressed()
        {
            // Clean up the tutorial
            EndTutorial();

            // Return to level select
            Return();
        }

        /// <summary>
        /// This function is triggered every time the slider is used to change what direction
        /// the truck is supposed to be leaning
        /// </summary>
        /// <param name="value"></param>
        private void OnSliderMoved(int value)
        {
            // Subtracting 50 makes a slider value of 50 neutral. A value of 0 becomes -50, which
            // gives a world lean of 0.25.
            value -= 50;
            m_LeanValue = value;
            m_World.SetTruckLean(0, value / -200f);
        }

        private void SetTruckLean(float lean)
        {
        }

        /// <summary>
        /// When the truck select button is pressed, we bring up the truck select screen.
        /// This screen returns to this screen, and we recreate this screen immediately
        /// after to reset any changes in the physics engine.
        /// </summary>
        void TruckSelectPressed()
        {
            //Workaround until bug is fixed for the game re-activating during the buy game prompt
            //http://social.msdn.microsoft.com/Forums/en-US/windowsphone7series/thread/fc221efb-43c3-40c3-9ab1-d92f75312545
            if (Game1.IS_TRIAL)
                Game1.IS_TRIAL = Guide.IsTrialMode;

            if (!Game1.IS_TRIAL)
            {
                // The flag makes OnRegistered rebuild the level when this screen is shown again.
                ScreenManager.Manager.RegisterScreen(new ScreenTruckSelect());
                m_TruckSelected = true;
            }
            else
                ValmeLor.OS.OSControls.BuyGamePrompt("Top Truck - Trial Mode",
                    "Extra trucks are only available in the full version.\n" +
                    "Would you like to buy Top Truck now to be able to use them?");
        }
        #endregion

        #region Input Handlers

        /// <summary>
        /// Clear away the tutorial if we're showing it.
        /// If we are in the middle of panning, then skip past it and show the level
        /// </summary>
        void OnScreenTap(object sender, TapEventArgs e)
        {
            // The tutorial is ended first and only then shown again if a pan on level 0 is
            // skipped. This way the tap that skips the pan does not also close the new tutorial.
            if(m_ShowingTutorial)
                EndTutorial();

            if (m_Panning)
            {
                m_Panning = false;

                if (m_Level == 0)
                    ShowTutorial();
            }
        }

        /// <summary>
        /// Hitting the start button gets the pause screen to show up, right?
        /// </summary>
        void OnButtonPress(object sender, ButtonPressArgs e)
        {
            if (e.Button == Buttons.Start && e.Pressed)
            {
                //If we're panning the camera, then the start button skips the panning.
                if (m_Panning)
                {
                    // Skipping the pan with Start does not show the tutorial, unlike skipping it
                    // with a tap.
                    m_Panning = false;
                }
                else
                    OnBackButtonPress();
            }
            if (e.Button == Buttons.X && e.Pressed)
            {
                ResetLevelPressed();
            }
            
            // Show debug textures, yo!
            if(e.Button == Buttons.Y && e.Pressed)
            {
                drawingDebugWorld = !drawingDebugWorld;
                GraphicsManager.Manager.SetDrawingImmediate(drawingDebugWorld);
            }
        }

        private void OnScreenTouch(object sender, EventArgs e)
        {
            // A touch closes the tutorial only after it has been shown for more than 1000 ms. That
            // time only builds up in UpdateTutorial, which runs only on level 0.
            if(m_TutorialShowTime > m_TutorialMinShowTime)
                EndTutorial();
        }
        #endregion
        
        #region Tutorial Stuff

        /// <summary>
        /// Begin the tutorial animations
        /// </summary>
        private void ShowTutorial()
        {
            // The constructor calls this for any level when there is no pan, but the tutorial is
            // only animated and its tap zones only drawn on level 0.
            m_ShowingTutorial = true;
            // Any exception while building the tutorial is passed to Monitor and swallowed, so the
            // level still loads.
            try
            {
                if (m_UsingSlider)
                {
                    m_TutorialPress = GraphicsManager.Manager.CreateText("Press");
                    m_TutorialPress.m_Position = new Vector2(200, 240);
                    m_TutorialPress.m_Scale = 0.75f;
                    m_TutorialPress.m_OutlineDetail = 2;
                    m_Nodes.Add(m_TutorialPress);

                    m_TutorialGoButton = GraphicsManager.Manager.CreateSprite("go button");
                    m_TutorialGoButton.m_Position = new Vector2(310, 250);
                    m_TutorialGoButton.m_Scale = 0.4f;
                    m_Nodes.Add(m_TutorialGoButton);

                    m_TutorialToAccelerate = GraphicsManager.Manager.CreateText("To Accelerate");
                    m_TutorialToAccelerate.m_Position = new Vector2(500, 240);
                    m_TutorialToAccelerate.m_Scale = 0.75f;
                    m_TutorialToAccelerate.m_OutlineDetail = 2;
                    m_Nodes.Add(m_TutorialToAccelerate);

                    m_TutorialArrow = GraphicsManager.Manager.CreateSprite("tutorial_arrow");
                    m_TutorialArrow.m_Position = new Vector2(720, 300);
                    m_TutorialArrow.m_Scale = 2;
                    m_Nodes.Add(m_TutorialArrow);
                }
                else
                {
                    m_TutorialWP7 = GraphicsManager.Manager.CreateSprite("wp7");
                    m_TutorialWP7.m_Position = new Vector2(400, 240);
                    m_Nodes.Add(m_TutorialWP7);

                    m_TutorialTilt = GraphicsManager.Manager.CreateText("Tilt to lean");
                    m_TutorialTilt.m_Position = new Vector2(400, 160);
                    m_TutorialTilt.m_Scale = 0.75f;
                    m_TutorialTilt.m_OutlineDetail = 2;
                    m_Nodes.Add(m_TutorialTilt);

                    m_TutorialAccelerate = GraphicsManager.Manager.CreateText("Hold to/accelerate");
                    m_TutorialAccelerate.m_Position = new Vector2(700, 210);
                    m_TutorialAccelerate.m_Scale = 0.6f;
                    m_TutorialAccelerate.m_OutlineDetail = 2;
                    m_Nodes.Add(m_TutorialAccelerate);

                    m_TutorialReverse = GraphicsManager.Manager.CreateText("Hold to/reverse");
                    m_TutorialReverse.m_Position = new Vector2(100, 210);
                    m_TutorialReverse.m_Scale = 0.6f;
                    m_TutorialReverse.m_OutlineDetail = 2;
                    m_Nodes.Add(m_TutorialReverse);
                }
            }
            catch (Exception e)
            {
                ValmeLor.Utility.Monitor.HandleException(e, "Some tutorial crap");
            }
        }

        private void UpdateTutorial(float dTime)
        {
            //If our tutorial is showing, then animate it
            if (m_ShowingTutorial)
            {
                m_TutorialShowTime += (int)dTime;
                if (m_UsingSlider)
                {

                    // The arrow bounces between Y 200 and Y 300, moving 5 pixels per frame.
                    if (m_TutorialArrowUp)
                    {
                        m_TutorialArrow.m_Position += new Vector2(0, -m_TutorialArrowSpeed);
                        if (m_TutorialArrow.m_Position.Y <= 200)
                            m_TutorialArrowUp = false;
                    }

                    else
                    {
                        m_TutorialArrow.m_Position += new Vector2(0, m_TutorialArrowSpeed);
                        if (m_TutorialArrow.m_Position.Y >= 300)
                            m_TutorialArrowUp = true;
                    }
                }

                else
                {
                    if (m_TutorialArrowUp)
                    {
                        // The phone sprite rocks by 0.1 radians per frame between -pi/4 and pi/4
                        // (about 0.785), which takes about 8 frames each way. It shares the
                        // direction flag with the arrow.
                        m_TutorialWP7.m_Rotation -= m_TutorialArrowSpeed / 50f;
                        if (m_TutorialWP7.m_Rotation <= -MathHelper.Pi / 4)
                        {
                            m_TutorialArrowUp = false;
                        }
                    }

                    else
                    {
                        m_TutorialWP7.m_Rotation += m_TutorialArrowSpeed / 50f;
                        if (m_TutorialWP7.m_Rotation >= MathHelper.Pi / 4)
                        {
                            m_TutorialArrowUp = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tutorial is over, so we make it go away.
        /// </summary>
        public void EndTutorial()
        {
            // The guard makes repeat calls do nothing. Home, Return and the input handlers can all
            // call this.
            if (m_ShowingTutorial)
            {
                m_ShowingTutorial = false;

                // Only the sprites for the active control scheme were created, so the null checks
                // cover the other scheme and the case where creation failed.
                if (m_UsingSlider)
                {
                    if (m_TutorialArrow != null)
                        m_TutorialArrow.SetVisible(false);
                    if (m_TutorialGoButton != null)
                        m_TutorialGoButton.SetVisible(false);
                    if (m_TutorialPress != null)
                        m_TutorialPress.m_Active = false;
                    if (m_TutorialToAccelerate != null)
                        m_TutorialToAccelerate.m_Active = false;
                }
                else
                {
                    if (m_TutorialWP7 != null)
                        m_TutorialWP7.SetVisible(false);
                    if (m_TutorialTilt != null)
                        m_TutorialTilt.m_Active = false;
                    if (m_TutorialReverse != null)
                        m_TutorialReverse.m_Active = false;
                    if (m_TutorialAccelerate != null)
                        m_TutorialAccelerate.m_Active = false;
                }
            }
        }
        #endregion


    }
}
