/*
 * Runs one truck level on top of PhysWorld. LoadLevel reads the level XML in one forward pass:
 * crowd-meter thresholds, the start point, ground polylines, placed objects, and crush points
 * linked to those objects. It then builds ground tiles, the trucks, and, in single player only,
 * the crowd meter. Each StepWorld polls touch to steer truck 0 and moves and clamps the camera: it
 * follows truck 0 in single player and the average truck position in multiplayer. It also drains
 * the crowd rating, detects the finish and then runs the base physics step. The camera that
 * LoadLevel hands to sprites and trucks is created in InitializePhysics, so that call must come
 * first. OnRegistered and OnUnRegistered attach and detach the pad, stick and accelerometer
 * handlers and show or hide the on-screen buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;

using ValmeLor;
using ValmeLor.Physics;
using ValmeLor.Gfx;
using ValmeLor.Input;
using ValmeLor.Utility;
using TopTruck.Entities;
using ValmeLor.Storage;

namespace TopTruck
{
    /// <summary>
    /// Holds the per-level state shared by loading, input and stepping: trucks, camera, crowd
    /// rating and its thresholds, level end point and the go and stop button sprites.
    /// </summary>
    class TruckWorld : PhysWorld
    {
        /// <summary>Physics sub-steps a frame for each kind of truck.</summary>
        public static class TruckType
        {
            public const int Standard = 2;
        }

        #region Level Skills

        public Screens.ScreenLevel      m_Screen;
        /// <summary>
        /// Draw list supplied by the screen, and null when the screen gives none. In that case no
        /// buttons are made and ground sprites are not added for drawing.
        /// </summary>
        public List<IDrawableNode>      m_ScreenNodeList;
        Crowdometer              m_Crowdometer;
        /// <summary>
        /// Star thresholds compared against the rounded rating in GetScore, checked from m_CrowdB3
        /// down to m_CrowdB1. All three come from the crowdometer element by attribute position.
        /// </summary>
        int                      m_CrowdB1;
        int                      m_CrowdB2;
        int                      m_CrowdB3;
        /// <summary>
        /// Upper bound for m_CrowdRating in AdjustScore. It also scales the per-step drain in
        /// StepWorld and sets the meter's range.
        /// </summary>
        int                      m_CrowdMax;
        /// <summary>
        /// Drain rate read from the fifth crowdometer attribute. StepWorld turns it into a per-step
        /// loss of dTime * (m_CrowdRate / 60) * m_CrowdMax / 60.
        /// </summary>
        float                    m_CrowdRate;
        float                    m_CrowdTimer;
        /// <summary>
        /// Kept within 0 to m_CrowdMax by AdjustScore. Reset and a fresh world start it at 0.
        /// </summary>
        public float             m_CrowdRating;
        Sprite                   m_spriteCrowdEdge;
        Sprite                   m_spriteCrowdEmpty;
        Sprite                   m_spriteCrowdFill;
        Sprite                   m_spriteCrowdCap;
        Sprite                   m_spriteSnake;
        AnimatedSprite           m_anispriteSnake;
        /// <summary>
        /// Start point shared by every truck. The Y value is stored negated from the file, like
        /// every Y read from the level XML.
        /// </summary>
        int                      m_TruckStartX;
        int                      m_TruckStartY;
        AceCamera                m_TruckCam;
        /// <summary>
        /// Four slots indexed by gamer slot in multiplayer; only slot 0 is filled in single player.
        /// Empty slots stay null, so every loop over the array checks for null.
        /// </summary>
        TopTruckObject[]         m_Trucks                           = new TopTruckObject[4];
        int                      m_Pack;
        int                      m_Level;
        /// <summary>
        /// Ground point with the largest X seen while parsing. It stays unscaled until the end of
        /// LoadLevel multiplies it by PhysWorld.m_Scale, and after that StepWorld compares it with
        /// MTP truck positions.
        /// </summary>
        Vector2                  m_LevelLength;
        Sprite[]                 m_GroundSprites;
        List<Sprite>             m_Stars                            = new List<Sprite>();
        List<Sprite>             m_LitStars                         = new List<Sprite>();
        /// <summary>
        /// Cleared by Destroy, which stops HandleInput from reading touches or steering.
        /// </summary>
        bool                     m_Running                          = true;
        /// <summary>
        /// Whether the panel was touched on the previous step. HandleInput uses it to send one
        /// final zero direction on release.
        /// </summary>
        bool                     m_TouchSteering;
        public bool Finished { set; get; }
        /// <summary>
        /// Touches are ignored until this reaches m_TimeUntilInputAllowed. It counts whole dTime
        /// units, so a step of 16.7 adds 16, and input opens on the seventh such step (112 ≥ 100).
        /// </summary>
        int                      m_InputTimer                       = 0;
        int                      m_TimeUntilInputAllowed            = 100;
        /// <summary>
        /// Slot of the truck that crossed the level end in multiplayer. It is never set in single
        /// player.
        /// </summary>
        public int               m_Winner                           = 0;
        bool                     m_UsingAccelerometer               = true;
        Sprite                   m_spriteGoButton;
        Sprite                   m_spriteStopButton;
        /// <summary>
        /// Button brightness and alpha fade. It drops by 8 each touched step down to 100 and rises
        /// by 8 each untouched step up to 255, so from 255 it takes 20 steps of pressing to bottom
        /// out (255 - 160 = 95, clamped to 100).
        /// </summary>
        int                      m_ButtonAlphaCurrent               = 255;
        int                      m_ButtonAlphaMin                   = 100;
        int                      m_ButtonAlphaRate                  = 8;
        #endregion


        /// <summary>
        /// Creates the go and stop buttons at layer depth 0.45. With accelerometer steering they
        /// sit at full scale on the right (710, 400) and left (90, 400). Otherwise they sit at 0.6
        /// scale, stacked on the right at (720, 410) and (720, 280).
        /// </summary>
        public TruckWorld( Screens.ScreenLevel screen, bool Accelerometer )
        {
            m_Screen = screen;
            m_UsingAccelerometer = Accelerometer;
            // The screen may hand back a null list; both branches below test for it before
            // creating any sprite.
            screen.NodeListRequest( out m_ScreenNodeList );



            // if accel, large buttons
            if( m_UsingAccelerometer )
            {
                if( m_ScreenNodeList != null )
                {
                    m_spriteGoButton = GraphicsManager.Manager.CreateSprite( "go button" );
                    m_spriteGoButton.m_LayerDepth = 0.45f;
                    m_spriteGoButton.m_Position = new Vector2( 710f, 400f );
                    m_ScreenNodeList.Add( m_spriteGoButton );

                    m_spriteStopButton = GraphicsManager.Manager.CreateSprite( "stop button" );
                    m_spriteStopButton.m_LayerDepth = 0.45f;
                    m_spriteStopButton.m_Position = new Vector2( 90f, 400f );
                    m_ScreenNodeList.Add( m_spriteStopButton );
                }  
            }
            // otherwise; small buttons
            else if( m_ScreenNodeList != null )
            {
                m_spriteGoButton = GraphicsManager.Manager.CreateSprite( "go button" );
                m_spriteGoButton.m_LayerDepth = 0.45f;
                m_spriteGoButton.m_Position = new Vector2( 720f, 410f );
                m_spriteGoButton.m_Scale = 0.6f;
                m_ScreenNodeList.Add( m_spriteGoButton );

                m_spriteStopButton = GraphicsManager.Manager.CreateSprite( "stop button" );
                m_spriteStopButton.m_LayerDepth = 0.45f;
                m_spriteStopButton.m_Position = new Vector2( 720f, 280f );
                m_spriteStopButton.m_Scale = 0.6f;
                m_ScreenNodeList.Add( m_spriteStopButton );
            }

        }
        /// <summary>
        /// Sizes the fill bar as a percentage of the edge-to-cap distance. For example, with the
        /// edge at X 100 and the cap at X 500, one percent is 4 units, so 50 gives a fill 200 wide
        /// centred at 200 + half the edge width + 100.
        /// </summary>
        void SetCrowdometer( float percentage )
        {
            // In multiplayer the fill bar is left untouched.
            if( Game1.MULTIPLAYER_SESSION )
            {
                // turn off crowdometer for multiplayer
                return;
            }
            if( this.m_ScreenNodeList != null )
            {
                float fIncrement = ( m_spriteCrowdCap.m_Position.X - m_spriteCrowdEdge.m_Position.X ) / 100f;
                float PosX = 200 + ( ( m_spriteCrowdEdge.GetBounds().Width / 2f ) + ( percentage * fIncrement / 2 ) );
                m_spriteCrowdFill.m_Position = new Vector2( PosX, 50 );
                m_spriteCrowdFill.SetTiled( (int)( percentage * fIncrement ) );
            }
        }
        /// <summary>
        /// Adds a signed change to the crowd rating and clamps it. For example, rating 10 with -15
        /// becomes 0, and rating 500 at a maximum of 500 with +20 stays 500.
        /// </summary>
        public void AdjustScore( float scoreMod)
        {
            m_CrowdRating += scoreMod;
            if ( m_CrowdRating < 0f ) 
            {
                m_CrowdRating = 0f;
            }
            if ( m_CrowdRating > m_CrowdMax )
            {
                m_CrowdRating = m_CrowdMax;
            }

            // if adjusting score negatively, reset timer.
            if ( scoreMod < 0f) 
            {
                m_CrowdTimer = 0f;
            }
        }
        /// <summary>
        /// Converts the rating into 0 to 3 stars by rounding and testing the highest threshold
        /// first. For example, with thresholds 100, 200 and 300, a rating of 249.6 rounds to 250
        /// and returns 2.
        /// </summary>
        public int GetScore()
        {
            int score = Maths.FloatToIntRounded(m_CrowdRating);
            if ( score >= m_CrowdB3 )
                return 3;
            if ( score >= m_CrowdB2 )
                return 2;
            if ( score >= m_CrowdB1 )
                return 1;
            return 0;
        }
        #region Overrides
        public override bool InitializePhysics( int updateRate, float stepRate, int positionIterators, int velocityIterators )
        {
            // Starts the view at Y -480, the same limit StepWorld clamps to, so the first frame
            // matches later frames.
            m_TruckCam = new AceCamera();
            m_TruckCam.Position = new Vector2( 0, -480 );
            // Finished is cleared here rather than in Reset.
            Finished = false;



            return base.InitializePhysics( updateRate, stepRate, positionIterators, velocityIterators );
        }
        /// <summary>
        /// Stops touch handling before the base teardown, so a step that still runs sends no
        /// steering.
        /// </summary>
        public void Destroy()
        {
            m_Running = false;
            base.Destroy();
        }
        // Returns the camera for use in rendering
        public AceCamera GetCamera()
        {
            return m_TruckCam;
        }
        // Returns the physics position of the truck.
        public Vector2 GetTruckPosition()
        {
            return m_Trucks[ 0 ].GetPosition();
        }
        /// <summary>
        /// Y is already negated from the file value.
        /// </summary>
        public Vector2 GetTruckStartPosition()
        {
            return new Vector2( m_TruckStartX, m_TruckStartY );
        }
        public bool IsTruckFlipped()
        {
            // In multiplayer slot 0 may have no gamer and so no truck.
            return m_Trucks[ 0 ] != null && m_Trucks[ 0 ].Flipped;
        }
        /// <summary>
        /// Restarts a level in place. It zeroes the rating and the shared crush count, then resets
        /// every truck and every pickup and crushable entity, leaving ground and scenery as they
        /// are.
        /// </summary>
        public void Reset()
        {
            m_CrowdRating = 0;
            // The crush count is static and shared by all worlds, so it is zeroed both here and in
            // LoadLevel.
            TopCrushableObject.TOTAL_CRUSH_COUNT = 0;

            foreach( TopTruckObject truck in m_Trucks )
            {
                if( truck != null )
                {
                    truck.Reset();
                }
            }

            foreach( Entity ent in m_Entities )
            {
                if( ent is TopPickupObject )
                {
                    TopPickupObject pickup = ent as TopPickupObject;
                    pickup.Reset();
                }
                else if( ent is TopCrushableObject )
                {
                    TopCrushableObject crushable = ent as TopCrushableObject;
                    crushable.Reset();
                }
            }
        }


        /// <summary>
        /// Each subscription here has a matching removal in OnUnRegistered. Registering twice
        /// without unregistering would add every handler twice and run it twice per event.
        /// </summary>
        public void OnRegistered()
        {
            InputManager.Manager._FreeDragHandler += this.DragInput;
            InputManager.Manager._ShoulderMoveHandler += this.OnShoulderPress;
            InputManager.Manager._ThumbStickMoveHandler += this.OnStickMoved;
            // The accelerometer only leans truck 0 when the world was built in accelerometer mode.
            if( m_UsingAccelerometer )
                InputManager.Manager._AccelerometerHandler += this.OnAccelerometerChanged;
            m_spriteGoButton.SetVisible( true );
            m_spriteStopButton.SetVisible( true );
        }
        public void OnUnRegistered()
        {
            InputManager.Manager._FreeDragHandler -= this.DragInput;
            InputManager.Manager._ShoulderMoveHandler -= this.OnShoulderPress;
            InputManager.Manager._ThumbStickMoveHandler -= this.OnStickMoved;
            InputManager.Manager._AccelerometerHandler -= this.OnAccelerometerChanged;
            m_spriteGoButton.SetVisible( false );
            m_spriteStopButton.SetVisible( false );
        }

        /// <summary>
        /// Per-step order: advance the input timer, read touches, then update camera, score and
        /// finish, and only then run the base physics step. As a result, steering and lean set this
        /// step act in the same physics step.
        /// </summary>
        override public bool StepWorld( float dTime )
        {
            if( m_InputTimer < m_TimeUntilInputAllowed )
            {
                // Only touches are gated by this timer. Pad and stick handlers steer from the
                // first step.
                m_InputTimer += (int)dTime;
            }
            // move trucks WITH the cam in single player
            HandleInput();
            if( Game1.MULTIPLAYER_SESSION == false )
            {
                if( Finished == false )
                {
                    // Places truck 0's MTP point 400 right and 240 below the camera position, the
                    // middle of the 800 by 480 view that the clamps below assume.
                    m_TruckCam.Position = MTP( m_Trucks[0].GetPosition() ) + new Vector2( -400, -240 );
                    // Continuous drain while racing. For example, dTime 16, rate 6 and max 3600
                    // give 16 * 0.1 * 3600 / 60 = 96 taken off the rating, and because the change
                    // is negative AdjustScore also zeroes m_CrowdTimer.
                    AdjustScore( -( dTime * ( m_CrowdRate / 60f ) ) * m_CrowdMax / 60f );
                }
                else
                {
                    // After the finish the camera stops following and the drain stops, and the
                    // buttons are hidden every step from then on.
                    m_spriteGoButton.SetVisible( false );
                    m_spriteStopButton.SetVisible( false );
                }
                // prevent camera from going off screen
                if ( m_TruckCam.Position.Y > -480 )
                {
                    m_TruckCam.Position = new Vector2( m_TruckCam.Position.X, -480 );
                }
                if ( m_TruckCam.Position.X < 0 )
                {
                    m_TruckCam.Position = new Vector2( 0, m_TruckCam.Position.Y );
                }
                // Keeps the view's right edge at or before the level end. When m_LevelLength.X is
                // under 800, this clamp runs last and leaves X negative.
                if ( m_TruckCam.Position.X > m_LevelLength.X - 800 )
                {
                    m_TruckCam.Position = new Vector2( m_LevelLength.X - 800, m_TruckCam.Position.Y );
                }

                // Single player finishes as soon as truck 0's MTP X passes the scaled level end.
                if( MTP( m_Trucks[0].GetPosition() ).X > m_LevelLength.X )
                {
                    Finished = true;
                }

                // The meter receives the rating every step, including after the finish, when it no
                // longer drains.
                m_Crowdometer.SetValue( m_CrowdRating );
                m_Crowdometer.Update( dTime );
            }
            // move the camera with the trucks in multiplayer 
            else
            {
                // Once Finished is set, neither the winner check nor camera tracking runs again,
                // so m_Winner stays fixed.
                if( Finished == false )
                {
                    // go through each truck
                    for(int i = 0; i < 4; i++)
                    {
                        // if there is a truck, check its position
                        if( m_Trucks[i] != null && MTP( m_Trucks[i].GetPosition() ).X > m_LevelLength.X )
                        {
                            // When several trucks cross in the same step, later slots overwrite
                            // earlier ones, so the highest slot among them becomes the winner.
                            Finished = true;
                            m_Winner = i;
                        }
                    }

                    Vector2 v = new Vector2();
                    int div = 0;
                    // Averages the MTP positions of the trucks that exist. For example, trucks at
                    // X 1000 and 1400 put the camera at X 1200 - 400 = 800.
                    for ( int i=0; i < 4; i++)
                    {
                        if( m_Trucks[i] != null )
                        {
                            v += MTP( m_Trucks[i].GetPosition() );
                            div++;
                        }
                    }
                    // Only the vertical clamp follows in multiplayer; X is left unclamped at both
                    // ends.
                    m_TruckCam.Position = (v / div) + new Vector2(-400, -240);
                }

                // prevent camera from going off screen
                if ( m_TruckCam.Position.Y > -480 )
                {
                    m_TruckCam.Position = new Vector2( m_TruckCam.Position.X, -480 );
                }
            }
            // The crushable sound flag is set again each step before the base step runs.
            TopCrushableObject.CAN_PLAY_SOUND = true;
            return base.StepWorld( dTime );
        }
        #endregion


        void DragInput( object sender, DragEventArgs e )
        {
        }
        /// <summary>
        /// Reads every current touch point and keeps the direction of the last one that hit a
        /// control, so with two touches on opposite controls the later one in the collection wins.
        /// </summary>
        void HandleInput()
        {
            if ( m_Running )
            {
                bool InputSent = false;
                float targetDir = 0f;

                // XNA's TouchPanel.GetState returns the touches present at this moment, polled
                // once per step.
                var touchCollection = Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState();

                foreach( var c in touchCollection )
                {
                    // Until the input timer opens, touches still count toward m_TouchSteering
                    // below and send direction 0, but never a non-zero direction.
                    if( m_InputTimer >= m_TimeUntilInputAllowed )
                    {
                        // In accelerometer mode, the screen strips decide direction: X 500 to 800
                        // gives -1 and X 0 to 300 gives +1, and the middle 200 does nothing. The
                        // go button at X 710 lies in the first strip and the stop button at X 90
                        // in the second, matching their values in button mode.
                        if( m_UsingAccelerometer )
                        {
                            // if touching right half..
                            if( Maths.DoesPointIntersectRect( new Vector2( c.Position.X, c.Position.Y ), new Rectangle( 500, 0, 300, 480 ) ) )
                            {
                                InputSent = true;
                                targetDir = -1f;
                            }


                            // if touching left half..
                            if( Maths.DoesPointIntersectRect( new Vector2( c.Position.X, c.Position.Y ), new Rectangle( 0, 0, 300, 480 ) ) )
                            {
                                InputSent = true;
                                targetDir = 1f;
                            }
                        }
                        else if( m_spriteGoButton != null )
                        {
                            // buttons
                            Rectangle rectangle = m_spriteGoButton.GetBounds();
                            // Moves the hit box right and down by a quarter of the sprite size,
                            // then widens it with ExpandRectangle by 20. For example, bounds of
                            // 100 by 80 at (670, 370) move to (695, 390) before widening.
                            rectangle.Offset( new Point( rectangle.Width / 4, rectangle.Height / 4 ) );
                            rectangle = Maths.ExpandRectangle( rectangle, 20 );

                            if( Maths.DoesPointIntersectRect( new Vector2( c.Position.X, c.Position.Y ), rectangle ) )
                            {
                                InputSent = true;
                                targetDir = -1f;
                            }
                            else
                            {
                                // The stop button is tested only when go missed, so a touch inside
                                // both boxes counts as go.
                                rectangle = m_spriteStopButton.GetBounds();
                                rectangle.Offset( new Point( rectangle.Width / 4, rectangle.Height / 4 ) );
                                rectangle = Maths.ExpandRectangle( rectangle, 20 );

                                if( Maths.DoesPointIntersectRect( new Vector2( c.Position.X, c.Position.Y ), rectangle ) )
                                {
                                    InputSent = true;
                                    targetDir = 1f;
                                }
                            }
                        }


                    }
                }
                // The fade runs every step the world is running, whether or not buttons exist, so
                // the value is ready when they are coloured.
                if( InputSent )
                {
                    m_ButtonAlphaCurrent -= m_ButtonAlphaRate;
                    if( m_ButtonAlphaCurrent < m_ButtonAlphaMin )
                    {
                        m_ButtonAlphaCurrent = m_ButtonAlphaMin;
                    }
                }
                else
                {
                    m_ButtonAlphaCurrent += m_ButtonAlphaRate;
                    if( m_ButtonAlphaCurrent > 255 )
                    {
                        m_ButtonAlphaCurrent = 255;
                    }
                }

                // The same value goes in all four channels, so the buttons dim and turn
                // translucent together. A world whose screen gave no node list has no buttons.
                if( m_spriteGoButton != null )
                {
                    m_spriteGoButton.m_Color = new Color( m_ButtonAlphaCurrent, m_ButtonAlphaCurrent, m_ButtonAlphaCurrent, m_ButtonAlphaCurrent );
                    m_spriteStopButton.m_Color = new Color( m_ButtonAlphaCurrent, m_ButtonAlphaCurrent, m_ButtonAlphaCurrent, m_ButtonAlphaCurrent );
                }

                // Touch steers truck 0 while the panel is touched, and sends it 0 once when let go,
                // so a pad can drive truck 0 when the panel is not in use.
                if( ( touchCollection.Count > 0 || m_TouchSteering ) && m_Trucks[0] != null )
                {
                    // A direction of 0 is sent when touches exist but none hit a control, which
                    // overrides any pad direction on truck 0 for that step.
                    m_Trucks[0].SetDirection(targetDir);
                }
                // Remembered after steering so the step on which the last finger lifts still sends
                // the zero above.
                m_TouchSteering = touchCollection.Count > 0;
            }
        }

        #region Accelerometer
        private void OnAccelerometerChanged(object sender, AccelerometerEventArgs e)
        {
            // Divides by 2.5 and halves, and SetTruckLean then multiplies by 2.5, so the truck
            // gets half of e.Y. For example, 0.4 becomes 0.08 and then 0.2.
            SetTruckLean( 0, ( e.Y / 2.5f * 0.5f ) );
        }

        /// <summary>
        /// The slot must be between 0 and 3 because the array has four entries; an empty slot is
        /// ignored.
        /// </summary>
        public void SetTruckLean( int truck, float leanVal )
        {
            if ( m_Trucks[ truck ] != null )
            {
                // Every lean source passes through this 2.5 factor.
                m_Trucks[ truck ].SetLean( leanVal * 2.5f );
            }
        }
        #endregion

        void OnStickMoved(object sender, StickEventArgs e)
        {
            // Inverted and halved, then scaled by 2.5 in SetTruckLean, so LeftX 1 gives a lean of
            // -1.25 and LeftX -0.4 gives 0.5.
            float leanVal = (e.LeftX / -2.0f);
            // Returns -1 in single player for pads other than the starting one, and those pads are
            // then ignored.
            int truck = PadTruck( e.Controller );
            if( truck >= 0 )
                SetTruckLean( truck, leanVal );
        }
        void OnShoulderPress(object sender, ShoulderPadEventArgs e)
        {
            // Left alone gives 1 - 0 = +1, the same as the stop control. Right alone gives -1,
            // like go. Both fully pressed cancel to 0.
            int truck = PadTruck( e.Controller );
            if ( truck >= 0 && m_Trucks[ truck ] != null )
                m_Trucks[truck].SetDirection( (e.LeftPad - e.RightPad) );
        }
        /// <summary>
        /// The truck a pad drives: its own slot in multiplayer; in single player truck 0 for the pad
        /// that started the game (InputManager.CURRENT_CONTROLLER), and none (-1) for any other pad.
        /// </summary>
        int PadTruck( int controller )
        {
            // In multiplayer the controller index is used directly as the slot in m_Trucks.
            if( Game1.MULTIPLAYER_SESSION )
                return controller;
            return controller == InputManager.CURRENT_CONTROLLER ? 0 : -1;
        }

        #region Loading
        /// <summary>
        /// Reads "LevelXML/Stage{pack+1}_Level{level+1}.xml", so pack 0, level 2 loads
        /// Stage1_Level3.xml. It returns false when the file does not open or any section reader
        /// fails; in that case no ground tiles, trucks or meter are built, but entities parsed so
        /// far remain. The reader is disposed on every return by the using declaration.
        /// </summary>
        public bool LoadLevel( int pack, int level )
        {
            m_Pack = pack;
            m_Level = level;
            // Zeroed before objects load, because crushable objects are added during this pass.
            TopCrushableObject.TOTAL_CRUSH_COUNT = 0;

            // Create the Xml reader
            using XmlReader xmlReader = FileHandler.loadXmlFile( "LevelXML/Stage" + ( pack + 1 ) + "_Level" + ( level + 1 ) + ".xml" );
            // If the reader is null,
            if( xmlReader == null ) { return false; /* Fail */ }

            // Each section reader consumes its element's children and returns on that element's
            // end tag, so this loop resumes after the section. Elements this switch does not name
            // are skipped.
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {                    
                    switch ( xmlReader.Name )
                    {
                        case "crowdometer":
                            {
                                // Attributes are read by position, so their order in the file
                                // matters. A missing or non-numeric value makes Parse throw
                                // instead of returning false.
                                m_CrowdB1       = Int32.Parse( xmlReader.GetAttribute( 0 ), System.Globalization.CultureInfo.InvariantCulture );
                                m_CrowdB2       = Int32.Parse( xmlReader.GetAttribute( 1 ), System.Globalization.CultureInfo.InvariantCulture );
                                m_CrowdB3       = Int32.Parse( xmlReader.GetAttribute( 2 ), System.Globalization.CultureInfo.InvariantCulture );
                                m_CrowdMax      = Int32.Parse( xmlReader.GetAttribute( 3 ), System.Globalization.CultureInfo.InvariantCulture );
                                m_CrowdRate     = float.Parse( xmlReader.GetAttribute( 4 ), System.Globalization.CultureInfo.InvariantCulture );
                            }
                            break;
                        case "bikeStart":
                            {
                                // The start point is read from the element named bikeStart.
                                m_TruckStartX    = Int32.Parse( xmlReader.GetAttribute( 0 ), System.Globalization.CultureInfo.InvariantCulture );
                                m_TruckStartY    = -Int32.Parse( xmlReader.GetAttribute( 1 ), System.Globalization.CultureInfo.InvariantCulture );
                            }
                            break;
                        case "collision":
                            {
                                if ( !LoadCollisions( xmlReader ) )
                                {
                                    return false;
                                }
                            }
                            break;
                        case "crushableObjects":
                            {
                                if( !ReadCrushableObjects( xmlReader ) )
                                {
                                    return false;
                                }
                            }
                            break;
                        case "objects":
                            {
                                if ( !LoadObjects( xmlReader ) )
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                }
            }
            // Ground tiles are made only when some ground point had X above 0, because
            // m_LevelLength starts at 0 and only grows.
            if ( m_LevelLength.X != 0 )
            {
                // A sprite is created here only to measure the tile width.
                int spriteWidth = GraphicsManager.Manager.CreateSprite( "Stage"  + ( pack + 1 ).ToString() + "_ground_repeat" ).GetBounds().Width;
                // Tiles cover the unscaled level length plus 10 spare, starting one tile left of
                // 0. For example, length 5000 and width 512 give 9 + 10 = 19 tiles, from X -512 to
                // 8704 before scaling.
                int spriteCount = ( (int)( m_LevelLength.X / spriteWidth ) );
                spriteCount += 10;
                m_GroundSprites = new Sprite[ spriteCount ];

                for( int i = 0; i < spriteCount; i++ )
                {
                    m_GroundSprites[i] = GraphicsManager.Manager.CreateSprite( "Stage" + ( pack + 1 ).ToString() + "_ground_repeat" );
                    if( m_GroundSprites[i] != null )
                    {
                        m_GroundSprites[i].m_LayerDepth = 0.0001f;
                        m_GroundSprites[i].m_Scale = 1.0f * PhysWorld.m_Scale;
                        float yScale = 1.5f;
                        m_GroundSprites[i].m_ScaleWH = new Vector2( 1.0f, yScale );
                        // Each position is multiplied by the world scale, like the tile scale
                        // itself, so the tiles sit in the same space as the scaled level end.
                        m_GroundSprites[i].m_Position = new Vector2( ( -spriteWidth ) + ( i * spriteWidth ), -30 * yScale ) * PhysWorld.m_Scale;
                        m_GroundSprites[i].SpriteCamera = m_TruckCam;

                        if( m_ScreenNodeList != null )
                        {
                            m_ScreenNodeList.Add( m_GroundSprites[i] );
                        }
                    }
                }

                

            }
            
            // In multiplayer, a truck is made for each gamer slot that is not null, at the same
            // index and named by that gamer's gamertag. All trucks share the one start point.
            if( Game1.MULTIPLAYER_SESSION )
            {
                // generate a truck for each player
                for (int i = 0; i < Game1.MULTIPLAYER_GAMERS.Length; i++)
                {
                    if (Game1.MULTIPLAYER_GAMERS[i] != null)
                    {
                        m_Trucks[i] = new TopTruckObject(m_TruckStartX, m_TruckStartY, m_TruckCam, this);
                        m_Trucks[i].SetName(Game1.MULTIPLAYER_GAMERS[i].Gamertag);
                        m_Entities.Add(m_Trucks[i]);
                    }
                }
            }
            else
            {
                // Single player fills only slot 0, which GetTruckPosition, IsTruckFlipped and
                // StepWorld read.
                m_Trucks[ 0 ] = new TopTruckObject( m_TruckStartX, m_TruckStartY, m_TruckCam, this );
                m_Entities.Add(m_Trucks[0]);
            }
            DebugDraw._camera = m_TruckCam;

            if( Game1.MULTIPLAYER_SESSION == false )
            {
                // The meter exists only in single player, and StepWorld uses it only on that path.
                m_Crowdometer = new Crowdometer( 400, 30, m_CrowdMax, 350, 0.5f, 0.4f, GraphicsManager.Manager.CreateSprite( "crowdometerEdge" ), GraphicsManager.Manager.CreateSprite( "crowdometerCap" ), GraphicsManager.Manager.CreateSprite( "crowdometerMiddle" ), GraphicsManager.Manager.CreateSprite( "crowdometerFill" ), this );
                m_Crowdometer.SetStarValues( m_CrowdB1, m_CrowdB2, m_CrowdB3 );
                // Pack 1 adds the meter's snake sprite and pack 2 adds its frost sprite.
                if( pack == 1 )
                {
                    m_Crowdometer.AddSnakeSprite();
                }
                if( pack == 2 )
                {
                    m_Crowdometer.AddFrostSprite();
                }
            }
            // Scaling happens last because the ground tiles and the end ground segment above use
            // the unscaled length.
            m_LevelLength *= PhysWorld.m_Scale;
            return true;
        }

        /// <summary>
        /// Accepts only object children. Any other element inside objects fails the whole load.
        /// Returns true at the closing objects tag, or when the file ends.
        /// </summary>
        public bool LoadObjects( XmlReader xmlReader )
        {
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {
                    switch ( xmlReader.Name )
                    {
                        case "object":
                            {
                                if ( !LoadObject( xmlReader ) )
                                {
                                    return false;
                                }
                            }
                            break;

                        default:
                            {
                                return false;
                            }
                    }
                }
                else if ( xmlReader.NodeType == XmlNodeType.EndElement )
                {
                    if ( xmlReader.Name == "objects" )
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        public bool LoadObject( XmlReader xmlReader )
        {
            // Defaults apply to attributes that are absent: sprite starLit, position (0, 0), no
            // rotation, scale 1, zOrder 1, plain scenery, and truck type 01.
            string sprite = "starLit";
            int x = 0, y = 0, scaleX = 1, zOrder = 1;
            float angle = 0f;
            string type = "";
            string truckType = "01";

            // Walks the attributes of the current object element. Names not in the switch are
            // skipped.
            while ( xmlReader.MoveToNextAttribute() )
            {
                switch ( xmlReader.Name )
                {
                    case "sprite":
                        // Keeps the text before the first dot, so "crate.png" becomes "crate".
                        sprite = xmlReader.Value.Split( '.' )[0];
                        break;
                    case "x":
                        x = int.Parse( xmlReader.Value );
                        break;
                    case "y":
                        y = -int.Parse( xmlReader.Value );
                        break;
                    case "angle":
                        // The angle is given in degrees in the file and stored in radians.
                        angle = Maths.DegreeToRadian( float.Parse( xmlReader.Value, System.Globalization.CultureInfo.InvariantCulture ) );
                        break;
                    case "scaleX":
                        scaleX = int.Parse(xmlReader.Value);
                        break;
                    case "zOrder":
                        zOrder = int.Parse( xmlReader.Value );
                        break;
                    case "crushable":
                        bool crushable = bool.Parse( xmlReader.Value );
                        break;
                    case "type":
                        type = xmlReader.Value;
                        break;
                    case "truck":
                        truckType = xmlReader.Value;
                        break;
                    case "pickup":
                        bool pickup = bool.Parse( xmlReader.Value );
                        break;
                }
            }
            // The type chooses the entity. An empty type gives scenery, and the car, jhut, limo
            // and igloo types all give the same crushable object. Any unlisted type adds nothing,
            // and the method still returns true.
            switch (type)
            {
                case "":
                    {
                        // Layer depth is 0.1 + zOrder / 1000, so zOrder 25 draws at 0.125.
                        m_Entities.Add( new TopSpriteObject( x, y, sprite, angle, 0.1f + ( zOrder / 1000f ), scaleX, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "car1":
                    {
                        // The crushable receives zOrder both inside its depth and as a separate
                        // argument.
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "car2":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "car3":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "car4":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "car5":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "jhut1":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "limo1":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "limo2":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "iceigloo1":
                    {
                        m_Entities.Add( new TopCrushableObject( x, y, sprite, 0.1f + (zOrder/1000f), scaleX, zOrder, m_TruckCam, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "pickupGood":
                {
                    // Pickups are left out in multiplayer. Good pickups carry +1 and bad ones -1.
                    if (Game1.MULTIPLAYER_SESSION) break;
                        m_Entities.Add( new TopPickupObject( x, y, sprite, 0.1f + ( zOrder / 1000f ), 1, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;
                case "pickupBad":
                {
                    if (Game1.MULTIPLAYER_SESSION) break;
                        m_Entities.Add( new TopPickupObject( x, y, sprite, 0.1f + ( zOrder / 1000f ), -1, this ) );
                        if ( m_Entities[ m_Entities.Count - 1 ].GetSprite() != null )
                        {
                            m_Entities[ m_Entities.Count - 1 ].GetSprite().SpriteCamera = m_TruckCam;
                        }
                    }
                    break;

                case "truckUnlock":
                {
                    if (Game1.MULTIPLAYER_SESSION) break;
                    // The key is "truck" followed by the truck type, so the default becomes
                    // "truck01".
                    int data = StorageManager.GetData( "truck" + truckType );
                    // The unlock object is placed only for these two stored values. Any other
                    // value means no unlock appears in this level.
                    if( data == 0 || data == -12345 )
                    {
                        m_Entities.Add( new TopUnlockObject( x, y, truckType, this ) );
                    }
                }
                break;
            }

            return true;
        }

        /// <summary>
        /// Builds one ground object per ground element. At the closing collision tag it adds a flat
        /// run from the farthest point 1000 units further right. For example, an end point of
        /// (5000, -120) adds a segment to (6000, -120). Returns on that tag.
        /// </summary>
        public bool LoadCollisions( XmlReader xmlReader )
        {
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {
                    switch ( xmlReader.Name )
                    {
                        case "ground":
                            {
                                ReadGround( xmlReader );
                            }
                            break;
                    }
                }
                else if ( xmlReader.NodeType == XmlNodeType.EndElement )
                {
                    switch ( xmlReader.Name )
                    {
                        case "collision":
                            {
                                // This segment uses the unscaled end point because the scaling in
                                // LoadLevel happens later.
                                List<Vector2> points = new List<Vector2>();
                                points.Add( new Vector2( m_LevelLength.X, m_LevelLength.Y ) );
                                points.Add( new Vector2( m_LevelLength.X + 1000, m_LevelLength.Y ) );
                                m_Entities.Add( new TopGroundObject( points, this ) );
                                return true;
                            }

                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Collects points until the closing ground tag, then adds one ground object from them. If
        /// the file ends first, nothing is added and it still returns true.
        /// </summary>
        public bool ReadGround( XmlReader xmlReader )
        {
            List<Vector2> points = new List<Vector2>();
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {
                    switch ( xmlReader.Name )
                    {
                        case "point":
                            {
                                float x = float.Parse( xmlReader.GetAttribute( 0 ), System.Globalization.CultureInfo.InvariantCulture );
                                float y = -float.Parse( xmlReader.GetAttribute( 1 ), System.Globalization.CultureInfo.InvariantCulture );
                                points.Add( new Vector2( x, y ) );
                                // Only a strictly larger X replaces the end point, so among points
                                // with equal X the first one read is kept.
                                if ( m_LevelLength.X < x )
                                {
                                    m_LevelLength.X = x;
                                    m_LevelLength.Y = y;
                                }
                            }
                            break;
                    }
                }
                else if( xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    switch ( xmlReader.Name )
                    {
                        case "ground":
                            {
                                m_Entities.Add( new TopGroundObject( points, this ) );
                                return true;
                            }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns true at the closing crushableObjects tag; child elements with other names are
        /// skipped.
        /// </summary>
        public bool ReadCrushableObjects( XmlReader xmlReader )
        {
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {                    
                    switch ( xmlReader.Name )
                    {
                        case "crushableObject":
                            {
                                if ( !ReadCrushableObject( xmlReader ) )
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                }
                else if ( xmlReader.NodeType == XmlNodeType.EndElement )
                {
                    if ( xmlReader.Name == "crushableObjects" )
                    {
                        return true;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Gathers one linked ID and a list of crush points, then attaches the points to the
        /// crushable whose ID matches. The ID stays -1 when there is no linked element.
        /// </summary>
        public bool ReadCrushableObject( XmlReader xmlReader )
        {
            List<Vector2> points = new List<Vector2>();
            int iLinkedId = -1;
            while ( xmlReader.Read() )
            {
                if ( xmlReader.NodeType == XmlNodeType.Element )
                {
                    switch ( xmlReader.Name )
                    {
                        case "linked":
                            {
                                iLinkedId = Int32.Parse( xmlReader.GetAttribute( 0 ), System.Globalization.CultureInfo.InvariantCulture );
                            }
                            break;
                        case "crushPoint":
                            {
                                float x = float.Parse( xmlReader.GetAttribute( 0 ), System.Globalization.CultureInfo.InvariantCulture );
                                float y = -float.Parse( xmlReader.GetAttribute( 1 ), System.Globalization.CultureInfo.InvariantCulture );
                                points.Add( new Vector2( x, y ) );
                            }
                            break;
                    }
                }
                else if ( xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    switch ( xmlReader.Name )
                    {
                        case "crushableObject":
                            {
                                // The search sees only entities already loaded, so the matching
                                // object element must come earlier in the file. With no match the
                                // points are dropped and true is still returned; with several
                                // matches only the first gets them.
                                foreach ( Entity e in m_Entities )
                                {
                                    if ( e is TopCrushableObject)
                                    {
                                        TopCrushableObject c = e as TopCrushableObject;
                                        if ( c.ID == iLinkedId )
                                        {
                                            c.AddPhysics( points, this );
                                            break;
                                        }
                                    }
                                }
                                return true;
                            }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Gives the scaled end point once LoadLevel has finished, and the raw parsed value before
        /// that.
        /// </summary>
        public Vector2 GetLevelEndPoint()
        {
            return m_LevelLength;
        }
        #endregion

    }
}
