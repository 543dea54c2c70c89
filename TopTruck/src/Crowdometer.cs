using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValmeLor.Gfx;

namespace TopTruck
{
    /// <summary>
    /// Represents the Crowd Level Guage.
    /// </summary>
    class Crowdometer
    {
        /// <summary>
        /// Rate of fill smoothing and sparkle rotation.
        /// </summary>
        private const float FILL_RATE = 0.005f;

        /// <summary>
        /// Number of units the bar spans. Ticks and star positions are placed at m_Width /
        /// m_MaxValue per unit.
        /// </summary>
        private float m_MaxValue = 1f;
        private float m_Scale = 1f;
        private float m_ZDepth = 0.4f;

        private Sprite m_spriteLeft; //Left end
        private Sprite m_spriteRight; //Right end

        private Sprite m_spriteBack; //Bar background
        private Sprite m_spriteFill; //Fill fluid

        private float m_Width; //Bar width
        private float m_CurrentValue; //Current value
        private float m_CurrentSmoothValue; //Visable value - smoothed
        
        //Level info
        private bool m_StarsSet = false; //Only draw the stars once
        private List<Sprite> m_LitStars = new List<Sprite>();
        private List<Sprite> m_DimStars = new List<Sprite>();
        private int m_CrowdB1 = 1;
        private int m_CrowdB2 = 1;
        private int m_CrowdB3 = 1;

        //Position
        private float m_XPos;
        private float m_YPos;

        /// <summary>
        /// Every sprite this gauge creates is added to the parent's screen node list.
        /// </summary>
        private TruckWorld m_Parent; //Parent world

        //Crowdology
        private Sprite m_spriteSnake;
        private AnimatedSprite m_anispriteSnake;
        
        /// <summary>
        /// AddFrostSprite reuses m_spriteSnake for the frost base sprite.
        /// </summary>
        private Sprite m_spriteFrostParticle;
        private bool m_AnimatingFrost = false;

        //Animation timers
        private int m_AnimationTimer = 0;
        /// <summary>
        /// Milliseconds until the next snake or frost animation fires. After that it is re-rolled
        /// between 0 and 5000.
        /// </summary>
        private int m_AnimationTimeNext = 1000;

        Random rnd = new Random();
        
        //Debugging
        private bool DEBUG_SPRITES = false;
        private Text m_DebugText;
        #region CONSTRUCTOR

        /// <summary>
        /// Create a new crowdometer.
        /// </summary>
        /// <param name="x">x position of left end.</param>
        /// <param name="y">y position of left end.</param>
        /// <param name="maxValue">Maximum value of crowdometer.</param>
        /// <param name="barWidth">Generic meter bar width.</param>
        /// <param name="scale">Scaling.</param>
        /// <param name="zDepth">z depth.</param>
        /// <param name="left">Left sprite.</param>
        /// <param name="right">Right sprite.</param>
        /// <param name="back">Back sprite.</param>
        /// <param name="fill">Fill sprite.</param>
        /// <param name="parent">Parent world.</param>
        public Crowdometer(int x, int y, int maxValue, float barWidth, float scale, float zDepth,
            Sprite left, Sprite right, Sprite back, Sprite fill, TruckWorld parent)
        {
            this.m_spriteLeft = left;
            this.m_spriteRight = right;
            this.m_spriteBack = back;
            this.m_spriteFill = fill;

            this.m_XPos = x;
            this.m_YPos = y;

            this.m_Scale = scale;

            this.m_Parent = parent;

            this.m_ZDepth = zDepth;

            //Set scaling
            left.m_Scale = scale;
            right.m_Scale = scale;
            back.m_Scale = scale;
            fill.m_Scale = scale;

            //Position left and right ends
            this.m_spriteLeft.m_Position = new Vector2(x - barWidth / 2 - m_spriteLeft.GetBounds().Width / 2, y - 1 * m_Scale);
            this.m_spriteRight.m_Position = new Vector2(x + barWidth / 2 + m_spriteRight.GetBounds().Width / 2, y);
            //Position back sprite such that it is the correct size
            this.m_spriteBack.m_Position = new Vector2(x, y);
            // Horizontal stretch of the back sprite. For example, barWidth 200, scale 0.5 and back
            // width 100 give (int)400 / 100 / 2 = 2.
            this.m_spriteBack.m_ScaleWH = new Vector2((int)(barWidth / scale) / m_spriteBack.GetBounds().Width / 2, 1);
            
            this.m_spriteFill.m_Position = new Vector2(x - barWidth / 2, y);

            //Set layer depth
            this.m_spriteLeft.m_LayerDepth = zDepth + 0.002f;
            this.m_spriteRight.m_LayerDepth = zDepth + 0.002f;
            this.m_spriteBack.m_LayerDepth = zDepth;
            this.m_spriteFill.m_LayerDepth = zDepth + 0.001f;
            
            //Add to node list
            parent.m_ScreenNodeList.Add(left);
            parent.m_ScreenNodeList.Add(right);
            parent.m_ScreenNodeList.Add(back);
            parent.m_ScreenNodeList.Add(fill);

            this.m_MaxValue = maxValue;
            this.m_Width = barWidth;
            
            //Debugging - sprite invisible
            if (DEBUG_SPRITES)
            {
                this.m_spriteLeft.m_Color = new Color(100, 100, 100, 100);
                this.m_spriteRight.m_Color = new Color(100, 100, 100, 100);
                this.m_DebugText = GraphicsManager.Manager.CreateText("");
                this.m_DebugText.m_Scale = 0.4f;
                this.m_DebugText.m_OutlineDetail = 2;
                this.m_DebugText.m_Position = new Vector2(400, 100);
                parent.m_ScreenNodeList.Add(m_DebugText);
            }

            // Stars are not set yet, so this call only resets the stored value to 0.
            SetValue(0); //Initialise the value
        }

        #endregion
        #region SET

        /// <summary>
        /// Set the crowd level
        /// </summary>
        /// <param name="value">Crowd level</param>
        public void SetValue (float value)
        {
            //If we need to set the stars, the star values have been set
            if (this.m_StarsSet)
            {
                //Set the stars
                //Check Star 3
                if (value >= m_CrowdB3)
                {
                    // m_LitStars holds sprites in creation order: index 0 is star 1, indices 1-2
                    // are star 2, and indices 3-5 are star 3.
                    this.m_LitStars[3].SetVisible(true);
                    this.m_LitStars[4].SetVisible(true);
                    this.m_LitStars[5].SetVisible(true);
                }
                else
                {
                    this.m_LitStars[3].SetVisible(false);
                    this.m_LitStars[4].SetVisible(false);
                    this.m_LitStars[5].SetVisible(false);
                }

                //Check Star 2
                if (value >= m_CrowdB2)
                {
                    this.m_LitStars[1].SetVisible(true);
                    this.m_LitStars[2].SetVisible(true);
                }
                else
                {
                    this.m_LitStars[1].SetVisible(false);
                    this.m_LitStars[2].SetVisible(false);
                }

                //Check Star 1
                if (value >= m_CrowdB1)
                {
                    this.m_LitStars[0].SetVisible(true);
                }
                else
                {
                    this.m_LitStars[0].SetVisible(false);
                }
            }

            // The value is stored clamped to the range 0 to m_MaxValue. The fill only moves toward
            // it through Update.
            this.m_CurrentValue = value; //Set the current value

            //Limit the value to fit fluid sprite
            if (m_CurrentValue > m_MaxValue)
            {
                m_CurrentValue = m_MaxValue;
            }
            if (m_CurrentValue < 0)
            {
                m_CurrentValue = 0;
            }
        }


        /// <summary>
        /// Set the visable crowd level - smoothing handled here.
        /// Sets the fluid sprite selection.
        /// </summary>
        /// <param name="value">The value to be made visable.</param>
        private void SetVisableValue(float value)
        {
            //Calculate the sprite selection
            float singleBarLength = m_Width / m_MaxValue;
            // Fill width in sprite scale. For example, width 300, max 10 and value 5 at scale 1
            // give 30 * 5 = 150.
            float barLength = singleBarLength * value / m_Scale;
            //Set visable values
            this.m_spriteFill.m_ScaleWH = new Vector2(barLength, 1);
        }

        
        /// <summary>
        /// Set the number of crowd levels for each star.
        /// </summary>
        /// <param name="a">Star 1.</param>
        /// <param name="b">Star 2.</param>
        /// <param name="c">Star 3.</param>
        public void SetStarValues(int a, int b, int c)
        {
            //Do this only once
            if (!m_StarsSet)
            {
                //Set the values locally
                m_CrowdB1 = a;
                m_CrowdB2 = b;
                m_CrowdB3 = c;

                //Position the lit and dull stars
                float singleBarLength = m_Width / m_MaxValue;

                //Offset the stars
                float yOffset = m_spriteFill.GetBounds().Height / 3 - 6;
                
                //Create pixel lines
                //Create lines that extend the curve sections
                for (int i = 0; i < m_MaxValue; i++)
                {
                    //Center pixel
                    Sprite s = GraphicsManager.Manager.CreateSprite("pixel");
                    s.m_ScaleWH = new Vector2(1, 5);
                    s.m_Color = new Color(0, 0, 0, 255);
                    s.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * i, m_YPos + yOffset);
                    s.m_LayerDepth = m_ZDepth + 0.03f;
                    m_Parent.m_ScreenNodeList.Add(s);
                }
                //Create larger pixels for star position
                //Star 1
                Sprite s2 = GraphicsManager.Manager.CreateSprite("pixel");
                s2.m_ScaleWH = new Vector2(2, 8);
                s2.m_Color = new Color(0, 0, 0, 255);
                s2.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * a, m_YPos + yOffset - 3);
                s2.m_LayerDepth = m_ZDepth + 0.03f;
                m_Parent.m_ScreenNodeList.Add(s2);

                //Star 1
                Sprite star = GraphicsManager.Manager.CreateSprite("starLit1");
                star.m_Scale = 1.1f;
                star.m_LayerDepth = 1f;
                star.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * a,
                m_YPos + yOffset);
                m_Parent.m_ScreenNodeList.Add(star);
                m_LitStars.Add(star);

                //Star 2
                for (int i = 0; i < 2; i++)
                {
                    star = GraphicsManager.Manager.CreateSprite("starLit1");
                    star.m_Scale = 1.1f;
                    // The two star-2 sprites are 10 apart, at -5 and +5. The left one is drawn
                    // slightly above the right (0.03 vs 0.02 offset).
                    star.m_LayerDepth = m_ZDepth + 0.05f + (0.03f - (float)i / 100);
                    star.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * b + i * 10 - 5,
                        m_YPos + yOffset);
                    m_Parent.m_ScreenNodeList.Add(star);
                    m_LitStars.Add(star);
                }

                //Star 2
                s2 = GraphicsManager.Manager.CreateSprite("pixel");
                s2.m_ScaleWH = new Vector2(2, 8);
                s2.m_Color = new Color(0, 0, 0, 255);
                s2.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * b, m_YPos + yOffset - 3);
                s2.m_LayerDepth = m_ZDepth + 0.03f;
                m_Parent.m_ScreenNodeList.Add(s2);

                //Star 3 - single star representation
                for (int i = 0; i < 3; i++)
                {
                    star = GraphicsManager.Manager.CreateSprite("starLit1");
                    star.m_Scale = 1.1f;
                    if (i == 1)
                    {
                        // The middle star-3 sprite sits 2 lower and on top at depth 1, in front of
                        // its two neighbours.
                        star.m_LayerDepth = 1f;
                        star.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * c + i * 10 - 10,
                            m_YPos + yOffset + 2);
                    }
                    else
                    {
                        star.m_LayerDepth = m_ZDepth + 0.05f + (0.03f - (float)i / 100);
                        star.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * c + i * 10 - 10,
                            m_YPos + yOffset);
                    }
                    m_Parent.m_ScreenNodeList.Add(star);
                    m_LitStars.Add(star);
                }

                //Star 3
                s2 = GraphicsManager.Manager.CreateSprite("pixel");
                s2.m_ScaleWH = new Vector2(2, 8);
                s2.m_Color = new Color(0, 0, 0, 255);
                s2.m_Position = new Vector2(m_XPos - m_Width / 2 + singleBarLength * c, m_YPos + yOffset - 3);
                s2.m_LayerDepth = m_ZDepth + 0.03f;
                m_Parent.m_ScreenNodeList.Add(s2);

                this.m_StarsSet = true;
            }
        }


        /// <summary>
        /// Add the snake sprites to the bar.
        /// </summary>
        public void AddSnakeSprite()
        {
            this.m_spriteSnake = GraphicsManager.Manager.CreateSprite("snake");
            this.m_spriteSnake.m_Position = new Vector2(m_XPos, m_YPos + m_spriteFill.GetBounds().Height / 2 + 2);
            this.m_spriteSnake.m_Scale = 1f;
            this.m_spriteSnake.m_LayerDepth = m_ZDepth + 0.032f;
            m_Parent.m_ScreenNodeList.Add(m_spriteSnake);
                
            m_anispriteSnake = GraphicsManager.Manager.CreateAnimatedSprite(new string[]{"snakeTongue1", 
                    "snakeTongue2"});
            this.m_anispriteSnake.m_Scale = 1f;
            // A negative origin places the tongue animation 133 to the right of its position. It
            // is parented to the snake so the two move together.
            this.m_anispriteSnake.m_Origin = new Vector2(-133, 10);
            this.m_anispriteSnake.m_LayerDepth = m_ZDepth + 0.031f;
            this.m_anispriteSnake.SetParentNode(m_spriteSnake);
            m_Parent.m_ScreenNodeList.Add(m_anispriteSnake);
        }


        /// <summary>
        /// Add the frost sprites to the bar.
        /// </summary>
        public void AddFrostSprite()
        {
            this.m_spriteSnake = GraphicsManager.Manager.CreateSprite("frost");
            this.m_spriteSnake.m_Position = new Vector2(m_XPos - 16f, m_YPos + 9f);
            this.m_spriteSnake.m_Scale = 0.7f;
            this.m_spriteSnake.m_LayerDepth = m_ZDepth + 0.02f;
            m_Parent.m_ScreenNodeList.Add(m_spriteSnake);

            m_spriteFrostParticle = GraphicsManager.Manager.CreateSprite("frostSparkle");
            this.m_spriteFrostParticle.m_Position = new Vector2(m_XPos - 16, m_YPos + 9);
            // Scale 0 keeps the sparkle hidden. The growth code in Update only runs once a timer
            // tick sets it above 0.
            this.m_spriteFrostParticle.m_Scale = 0f;
            this.m_spriteFrostParticle.m_LayerDepth = m_ZDepth + 0.03f;
            m_Parent.m_ScreenNodeList.Add(m_spriteFrostParticle);
        }
        #endregion
        #region UPDATE

        /// <summary>
        /// Update handler - smoothing and animation.
        /// </summary>
        /// <param name="dTime">Delta time to accumulate.</param>
        public void Update(float dTime)
        {
            //Smoothing
            this.m_CurrentSmoothValue = m_CurrentSmoothValue - (m_CurrentSmoothValue - m_CurrentValue) * FILL_RATE * dTime;
            this.SetVisableValue(m_CurrentSmoothValue);

            //Crowd animations
            this.m_AnimationTimer += (int)dTime;
            if (this.m_AnimationTimer > this.m_AnimationTimeNext)
            {
                //Frost animation
                if (this.m_spriteFrostParticle != null)
                {
                    // The difference of two uniform randoms lies in (-1, 1) and clusters around 0,
                    // so sparkles favour the bar centre.
                    int xPos = (int)((rnd.NextDouble() - rnd.NextDouble()) * (this.m_Width / 2));
                    int yPos = (int)((rnd.NextDouble() - rnd.NextDouble()) * (this.m_spriteFill.GetBounds().Height / 2));
                    this.m_spriteFrostParticle.m_Position = new Vector2(m_XPos + xPos, m_YPos + yPos);
                    this.m_spriteFrostParticle.m_Scale = 0.1f;
                    this.m_AnimatingFrost = true;
                }

                //Snake animation
                if (this.m_anispriteSnake != null)
                {
                    this.m_anispriteSnake.PlayOnce();
                }

                //Reset the timer
                this.m_AnimationTimer = 0;
                this.m_AnimationTimeNext = (int)(rnd.NextDouble() * 5000); //milliseconds
            }
            // The sparkle grows at 0.001 per ms until scale 1, then shrinks. It stops once the
            // scale drops to 0 or below, until the next trigger.
            if (m_spriteFrostParticle != null && m_spriteFrostParticle.m_Scale > 0)
            {
                if (this.m_AnimatingFrost)
                {
                    this.m_spriteFrostParticle.m_Scale += 0.001f * dTime; //Increase the scale
                }
                else
                {
                    this.m_spriteFrostParticle.m_Scale -= 0.001f * dTime; //Decrease the scale
                }
                //Check for scale limit
                if (this.m_spriteFrostParticle.m_Scale >= 1)
                {
                    this.m_AnimatingFrost = false;
                }

                //Rotate the sprite
                this.m_spriteFrostParticle.m_Rotation += FILL_RATE * dTime;
            }
        }
        #endregion
    }
}
