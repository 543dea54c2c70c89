/*
 * Builds a two-wheeled truck in a Box2D world and keeps its sprites in step with it each frame.
 * The constructor takes the world from the parent and builds a body, two sensor axles on prismatic
 * spring joints and two wheels on motor revolute joints through ConstructFlippedEltatorTruck. It
 * then reads the truck selection and steering sensitivity from StorageManager. Sprites, shadows,
 * the name label and smoke are made only when the parent has a screen node list, and Update
 * null-checks each of them before use. SetDirection and SetLean feed Update, which turns them into
 * motor speeds, spring motor settings and opposing wheel forces, while Reset returns the truck to
 * the spawn point the constructor stored.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using System;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Particles;
using ValmeLor.Physics;
using ValmeLor.Storage;
using ValmeLor.Utility;

namespace TopTruck.Entities
{
    class TopTruckObject : Entity
    {
        /// <summary>
        /// Box2D's SetAsBox takes half-extents, so the main box spans twice these values before
        /// PhysWorld.PTM conversion. ENGINE_HEIGHT also sizes the mount boxes and offsets the
        /// axles, and ENGINE_WIDTH doubles as the default steering sensitivity.
        /// </summary>
        const float ENGINE_WIDTH = 50.0f;
        const float ENGINE_HEIGHT = 10.0f;
        const float ENGINE_DENSITY = 2.0f;
        const float ENGINE_FRICTION = 0.0f;
        const float ENGINE_RESTITUTION = 0.0f;
        const float ENGINE_ANGULAR_DAMPING = 15.0f;

        /// <summary>
        /// Added to m_CurrentMotorSpeed once per Update while a direction is held, and taken off
        /// once per Update when released. From rest, 45 steps give 7.875, which is still below 8,
        /// so one more step is taken and the ramp tops out at 8.05 after 46 calls.
        /// </summary>
        const float MOTOR_ACCELERATION = 0.175f;

        const float AXEL_DENSITY = 1.0f;
        const float AXEL_FRICTION = 0.5f;
        const float AXEL_RESTITUTION = 0.2f;

        /// <summary>
        /// Scales both spring limits, so the lower limit becomes 0.8 × PTM(-12).
        /// </summary>
        const float SPRING_STIFFNESS_MULTIPLIER = 0.8f;

        const float SPRING_LOWER_TRANSLATION = -12.0f;
        const float SPRING_UPPER_TRANSLATION = 0.0f;
        /// <summary>
        /// Sixty degrees in radians. The mount and axle boxes are rotated by plus or minus this
        /// angle, and the axle and wheel offsets use its cosine of 0.5 and its sine of about 0.866.
        /// </summary>
        const double SPRING_ANGLE = Math.PI / 3.0;
        float SPRING_AXIS = (float)Math.Sin(SPRING_ANGLE);
        /// <summary>
        /// Fixed spring axes for the build the constructor uses. They are mirror images in x, one
        /// per side, so the two suspension slides are symmetric about the body's y axis.
        /// </summary>
        Vector2 SPRING_AXIS_A = new Vector2(-0.3f, 0.8f);
        Vector2 SPRING_AXIS_B = new Vector2(0.3f, 0.8f);

        const float WHEEL_RADIUS = 26.75f;
        /// <summary>
        /// Box2D mixes two fixtures' friction as the square root of their product, so against
        /// ground friction 1 the contact friction is still 1000.
        /// </summary>
        const float WHEEL_FRICTION = 1000000;
        const float WHEEL_BOUNCEYNESS = 0.0f;
        /// <summary>
        /// The A wheel gets 0.1 and the B wheel gets 0.5, so the same-sized circle on side B weighs
        /// five times as much.
        /// </summary>
        const float WHEEL_FRONT_DENSITY = 0.1f;
        const float WHEEL_BACK_DENSITY = 0.5f;
        const float WHEEL_DAMPING = 1.0f;
        /// <summary>
        /// X offsets of the two mount boxes and the base for the axle positions. Update reuses
        /// them, doubled and scaled, to place the wheel shadows.
        /// </summary>
        const float WHEELA_POSX = -29.5f;
        const float WHEELB_POSX = 25.5f;
        const float WHEEL_POSY = 10.0f;

        const float MAX_MOTOR_TORQUE = 24.0f;
        /// <summary>
        /// Ceiling for the ramped m_CurrentMotorSpeed. Update multiplies the ramp by π and the
        /// direction and halves the result when the direction is positive. At the top value of
        /// 8.05, direction -1 gives about -25.3 rad/s and direction +1 about 12.6.
        /// </summary>
        const float MOTOR_SPEED = 8.0f;

        const float ROTATE_MUL = -2.9f;

        const bool AUTO_LEAN = true;
        /// <summary>
        /// Update assigns this to m_AutoLeanFactor on every call while upright, and assigns 0 when
        /// flipped.
        /// </summary>
        const float AUTO_LEAN_DEFAULT_FACTOR = -32.0f;
        /// <summary>
        /// Update assigns this field before it reads it, so the lean force only ever sees 0 or
        /// AUTO_LEAN_DEFAULT_FACTOR.
        /// </summary>
        float m_AutoLeanFactor = -28.0f;

        const bool USING_SHADOWS = true;

        /// <summary>
        /// Two-digit form of the stored selection, such as "07". The sprite names are built from
        /// the same string.
        /// </summary>
        string m_TruckNumber = "00";

        /* Physics Objects */
        World m_Box2DWorld;
        /// <summary>
        /// Spawn coordinates kept unconverted for Reset. Teleport applies PTM to them itself.
        /// </summary>
        float m_XPos;
        float m_YPos;
        /// <summary>
        /// The axles hang off the inherited m_physBody through the prismatic springs, and each
        /// wheel turns on its axle through a revolute motor. The A members belong to the
        /// WHEELA_POSX side and the B members to the WHEELB_POSX side.
        /// </summary>
        Body m_physAxelA;
        Body m_physAxelB;
        PrismaticJoint m_physSpringA;
        PrismaticJoint m_physSpringB;
        Body m_physWheelA;
        Body m_physWheelB;
        RevoluteJoint m_physMotorA;
        RevoluteJoint m_physMotorB;

        /* Graphical Objects */
        Sprite m_spriteTruck;
        /// <summary>
        /// Wheel and rim art are separate sprites, so Update can rotate the wheel art with its body
        /// while it only moves the rim art.
        /// </summary>
        Sprite m_spriteWheelA;
        Sprite m_spriteWheelB;
        Sprite m_spriteWheelRimA;
        Sprite m_spriteWheelRimB;
        /// <summary>
        /// The shadows reuse the body, wheel and rim art, tinted black at alpha 150. They are drawn
        /// at layer depths near 0.0003, far under the 0.4 to 0.42 range of the truck sprites.
        /// </summary>
        Sprite m_spriteTruckShadow;
        Sprite m_spriteWheelAShadow;
        Sprite m_spriteWheelBShadow;
        Sprite m_spriteWheelRimAShadow;
        Sprite m_spriteWheelRimBShadow;

        /// <summary>
        /// Read only in the constructor. When true, the wheel and rim sprites get motion blur with
        /// the two constants below.
        /// </summary>
        bool MOTION_BLUR_ON;
        const int MOTION_REPETITIONS = 3;
        const int MOTION_FRAME_DELAY = 1;

        /* Settings */
        bool m_SmokeEffects;

        /* Smoke Effects */
        SmokeParticleEmitter m_Emitter;
        /// <summary>
        /// Source of the random jitter for smoke position and drift in Update.
        /// </summary>
        Random rnd = new Random();
        /// <summary>
        /// Update sets the emitter frequency to m_FrequencyMin divided by m_CurrentMotorSpeed, then
        /// raises it to at least m_FrequencyMax. A speed of 4 gives 50, and the top speed of 8.05
        /// gives 24 after truncation.
        /// </summary>
        const int m_FrequencyMin = 200;
        const int m_FrequencyMax = 20;

        /* Text Label */
        Text m_Name;

        /* Control */
        float m_Direction;
        /// <summary>
        /// The constructor replaces this with the stored "accSense" or "sliderSense" value, or with
        /// 50 if none is stored. SetLean scales its input by this value over 10.
        /// </summary>
        float LEAN_SENSITIVITY = 4.0f;
        float m_LeanValue;
        /// <summary>
        /// Ramped wheel speed shared by motor handling and smoke. It stays between 0 and 8.05.
        /// </summary>
        float m_CurrentMotorSpeed;

        /* State Info */
        public bool Flipped = false;

        /// <summary>
        /// The world is fetched first because the build call creates every body and joint in it. If
        /// parent.m_ScreenNodeList is null, only the physics and the sensitivity settings are set
        /// up, and SetColour and SetName then have no graphics to write to.
        /// </summary>
        public TopTruckObject(int x, int y, AceCamera camera, TruckWorld parent)
        {
            m_Box2DWorld = parent.GetPhysicsWorldInstance();
            m_XPos = x;
            m_YPos = y;

            // Construct Truck
            ConstructFlippedEltatorTruck(x, y);

            // Get selection from storage and map onto the present size
            int tSel = StorageManager.GetData("truckSelection");
            // Any stored selection outside 0 to 15 is reset to 0 and saved at once, so the sprite
            // names below always use one of "00" to "15".
            if (tSel < 0 || tSel > 15)
            {
                tSel = 0;
                StorageManager.StoreData("truckSelection", 0);
                StorageManager.SaveDataToStorage();
            }

            // Map onto present
            string sSel = "00";
            // Pads to two digits: 7 becomes "07" and 12 stays "12", giving names such as
            // "truckBody07".
            if (tSel >= 10)
            {
                sSel = tSel.ToString();
            }
            else
            {
                sSel = "0" + tSel;
            }

            m_TruckNumber = sSel;

            // Initialize if not server
            if (parent.m_ScreenNodeList != null)
            {
                // Initialize graphics
                m_spriteTruck = GraphicsManager.Manager.CreateSprite("truckBody" + sSel);
                // The body sits at depth 0.4, the rims at 0.41 and the wheels at 0.42. Each starts
                // at half of PhysWorld.m_Scale.
                m_spriteTruck.SpriteCamera = camera;
                m_spriteTruck.m_LayerDepth = 0.4f;
                m_spriteTruck.m_Scale = 0.5f * PhysWorld.m_Scale;
                parent.m_ScreenNodeList.Add(m_spriteTruck);

                m_spriteWheelA = GraphicsManager.Manager.CreateSprite("wheel" + sSel);
                m_spriteWheelA.SpriteCamera = camera;
                m_spriteWheelA.m_LayerDepth = 0.42f;
                m_spriteWheelA.m_Scale = 0.5f * PhysWorld.m_Scale;
                if (MOTION_BLUR_ON)
                    m_spriteWheelA.EnableMotionBlur(TopTruckObject.MOTION_REPETITIONS, TopTruckObject.MOTION_FRAME_DELAY, false);
                parent.m_ScreenNodeList.Add(m_spriteWheelA);

                m_spriteWheelB = GraphicsManager.Manager.CreateSprite("wheel" + sSel);
                m_spriteWheelB.SpriteCamera = camera;
                m_spriteWheelB.m_LayerDepth = 0.42f;
                m_spriteWheelB.m_Scale = 0.5f * PhysWorld.m_Scale;
                if (MOTION_BLUR_ON)
                    m_spriteWheelB.EnableMotionBlur(TopTruckObject.MOTION_REPETITIONS, TopTruckObject.MOTION_FRAME_DELAY, false);
                parent.m_ScreenNodeList.Add(m_spriteWheelB);

                m_spriteWheelRimA = GraphicsManager.Manager.CreateSprite("wheelRim" + sSel);
                // Only the rim sprites fall back to "wheelRim00" when the selection has no rim
                // art. The body and wheel sprites are used without a null check.
                if (m_spriteWheelRimA == null)
                    m_spriteWheelRimA = GraphicsManager.Manager.CreateSprite("wheelRim00");
                m_spriteWheelRimA.SpriteCamera = camera;
                m_spriteWheelRimA.m_LayerDepth = 0.41f;
                m_spriteWheelRimA.m_Scale = 0.5f * PhysWorld.m_Scale;
                if (MOTION_BLUR_ON)
                    m_spriteWheelRimA.EnableMotionBlur(TopTruckObject.MOTION_REPETITIONS, TopTruckObject.MOTION_FRAME_DELAY, false);
                parent.m_ScreenNodeList.Add(m_spriteWheelRimA);

                m_spriteWheelRimB = GraphicsManager.Manager.CreateSprite("wheelRim" + sSel);
                if (m_spriteWheelRimB == null)
                    m_spriteWheelRimB = GraphicsManager.Manager.CreateSprite("wheelRim00");
                m_spriteWheelRimB.SpriteCamera = camera;
                m_spriteWheelRimB.m_LayerDepth = 0.41f;
                m_spriteWheelRimB.m_Scale = 0.5f * PhysWorld.m_Scale;
                if (MOTION_BLUR_ON)
                    m_spriteWheelRimB.EnableMotionBlur(TopTruckObject.MOTION_REPETITIONS, TopTruckObject.MOTION_FRAME_DELAY, false);
                parent.m_ScreenNodeList.Add(m_spriteWheelRimB);

                // Each selection nudges the body art's origin so the art lines up with the physics
                // body, and "12" also shrinks the wheel and rim art to 0.4 of PhysWorld.m_Scale.
                // The shadows are created after this switch, so they keep the unshifted origin and
                // the 0.5 scale.
                switch (sSel)
                {
                    case "01": m_spriteTruck.m_Origin += new Vector2(30.0f, 40f); break;
                    case "03": m_spriteTruck.m_Origin += new Vector2(10f, -5f); break;
                    case "04": m_spriteTruck.m_Origin += new Vector2(10f, -5f); break;
                    case "06":
                        m_spriteTruck.m_Origin += new Vector2(10f, -5f);
                        break;
                    case "09":
                        m_spriteTruck.m_Origin += new Vector2(0f, 20f);
                        break;
                    case "10":
                        m_spriteTruck.m_Origin += new Vector2(20f, 40f);
                        break;
                    case "11":
                        m_spriteTruck.m_Origin += new Vector2(20f, 40f);
                        break;
                    case "12":
                        m_spriteTruck.m_Origin += new Vector2(20f, 45f);
                        m_spriteWheelA.m_Scale = 0.4f * PhysWorld.m_Scale;
                        m_spriteWheelB.m_Scale = 0.4f * PhysWorld.m_Scale;
                        m_spriteWheelRimA.m_Scale = 0.4f * PhysWorld.m_Scale;
                        m_spriteWheelRimB.m_Scale = 0.4f * PhysWorld.m_Scale;
                        break;
                    case "13": m_spriteTruck.m_Origin += new Vector2(5f, 20f); break;
                    case "14":
                        m_spriteTruck.m_Origin += new Vector2(30f, 30f);
                        break;
                    case "15":
                        m_spriteTruck.m_Origin += new Vector2(5f, 0f);
                        break;
                    case "16":
                        m_spriteTruck.m_Origin += new Vector2(10f, -5f);
                        break;
                    default:
                        break;
                }

                // TRUCK SHADOW ---
                m_spriteTruckShadow = GraphicsManager.Manager.CreateSprite("truckBody" + sSel);
                m_spriteTruckShadow.SpriteCamera = camera;
                // The body shadow sits at 0.0003, the rim shadows at 0.00031 and the wheel shadows
                // at 0.00032. Update replaces the colour and ScaleWH set here on every call.
                m_spriteTruckShadow.m_LayerDepth = 0.00029999999f;
                m_spriteTruckShadow.m_Scale = 0.5f * PhysWorld.m_Scale;
                m_spriteTruckShadow.m_Color = new Color(0, 0, 0, 150);
                m_spriteTruckShadow.m_ScaleWH = new Vector2(1f, 0.7f);
                parent.m_ScreenNodeList.Add(m_spriteTruckShadow);

                m_spriteWheelAShadow = GraphicsManager.Manager.CreateSprite("wheel" + sSel);
                m_spriteWheelAShadow.SpriteCamera = camera;
                m_spriteWheelAShadow.m_LayerDepth = 0.00032000002f;
                m_spriteWheelAShadow.m_Scale = 0.5f * PhysWorld.m_Scale;
                m_spriteWheelAShadow.m_Color = new Color(0, 0, 0, 150);
                m_spriteWheelAShadow.m_ScaleWH = new Vector2(0.9f, 0.4f);
                parent.m_ScreenNodeList.Add(m_spriteWheelAShadow);

                m_spriteWheelBShadow = GraphicsManager.Manager.CreateSprite("wheel" + sSel);
                m_spriteWheelBShadow.SpriteCamera = camera;
                m_spriteWheelBShadow.m_LayerDepth = 0.00032000002f;
                m_spriteWheelBShadow.m_Scale = 0.5f * PhysWorld.m_Scale;
                m_spriteWheelBShadow.m_Color = new Color(0, 0, 0, 150);
                m_spriteWheelBShadow.m_ScaleWH = new Vector2(0.9f, 0.4f);
                parent.m_ScreenNodeList.Add(m_spriteWheelBShadow);

                m_spriteWheelRimAShadow = GraphicsManager.Manager.CreateSprite("wheelRim" + sSel);
                if (m_spriteWheelRimAShadow == null)
                    m_spriteWheelRimAShadow = GraphicsManager.Manager.CreateSprite("wheelRim00");
                m_spriteWheelRimAShadow.SpriteCamera = camera;
                m_spriteWheelRimAShadow.m_LayerDepth = 0.00031f;
                m_spriteWheelRimAShadow.m_Scale = 0.5f * PhysWorld.m_Scale;
                m_spriteWheelRimAShadow.m_Color = new Color(0, 0, 0, 150);
                m_spriteWheelRimAShadow.m_ScaleWH = new Vector2(0.9f, 0.4f);
                parent.m_ScreenNodeList.Add(m_spriteWheelRimAShadow);

                m_spriteWheelRimBShadow = GraphicsManager.Manager.CreateSprite("wheelRim" + sSel);
                if (m_spriteWheelRimBShadow == null)
                    m_spriteWheelRimBShadow = GraphicsManager.Manager.CreateSprite("wheelRim00");
                m_spriteWheelRimBShadow.SpriteCamera = camera;
                m_spriteWheelRimBShadow.m_LayerDepth = 0.00031f;
                m_spriteWheelRimBShadow.m_Scale = 0.5f * PhysWorld.m_Scale;
                m_spriteWheelRimBShadow.m_Color = new Color(0, 0, 0, 150);
                m_spriteWheelRimBShadow.m_ScaleWH = new Vector2(0.9f, 0.4f);
                parent.m_ScreenNodeList.Add(m_spriteWheelRimBShadow);

                // Initialize text
                m_Name = GraphicsManager.Manager.CreateText("");
                // Update replaces this fixed position, keeping the label 50 units above the body's
                // sprite position.
                m_Name.m_OutlineDetail = 2;
                m_Name.SpriteCamera = camera;
                m_Name.m_Scale = 0.5f;
                m_Name.m_LayerDepth = 1.0f;
                m_Name.m_Position = new Vector2(400f, 450f);
                parent.m_ScreenNodeList.Add(m_Name);

                // Initialize smoke if enabled
                if (m_SmokeEffects)
                {
                    // Update overwrites Frequency, Density, position, PositionTransform and
                    // RotationTransform on every call. Only the camera, ParticleScale,
                    // ScaleTransform and AlphaTransform set here persist.
                    m_Emitter = new SmokeParticleEmitter(0, 0, "smoke_particle");
                    m_Emitter.Camera = camera;
                    m_Emitter.ParticleScale = TopTruckObject.WHEEL_FRONT_DENSITY;
                    m_Emitter.Density = 1;
                    m_Emitter.Frequency = 1000;
                    m_Emitter.PositionTransform = new Vector2(0f, -1f);
                    m_Emitter.ScaleTransform = 0.01f;
                    m_Emitter.AlphaTransform = -5;
                    parent.m_ScreenNodeList.Add(m_Emitter);
                }
            }

            // Others
            m_Direction = 0f;
            m_LeanValue = 0f;
            m_CurrentMotorSpeed = 0f;

            // A stored value of -12345 is replaced by 0 and written back. A value of 0 selects the
            // "accSense" setting below, and any other value selects "sliderSense".
            int Ctrl = StorageManager.GetData("control");
            if (Ctrl == -12345)
            {
                Ctrl = 0;
                StorageManager.StoreData("control", Ctrl);
            }

            if (Ctrl == 0)
            {
                LEAN_SENSITIVITY = StorageManager.GetData("accSense");
                // The int from GetData converts exactly to float, so this matches the same -12345
                // the "control" check uses. On a match the sensitivity becomes ENGINE_WIDTH, which
                // is 50, and that value is stored.
                if (LEAN_SENSITIVITY == -12345f)
                {
                    LEAN_SENSITIVITY = TopTruckObject.ENGINE_WIDTH;
                    StorageManager.StoreData("accSense", (int)LEAN_SENSITIVITY);
                }
            }
            else
            {
                // Same fallback for the other control mode under its own key, so each mode keeps
                // its own sensitivity.
                LEAN_SENSITIVITY = StorageManager.GetData("sliderSense");
                if (LEAN_SENSITIVITY == -12345f)
                {
                    LEAN_SENSITIVITY = TopTruckObject.ENGINE_WIDTH;
                    StorageManager.StoreData("sliderSense", (int)LEAN_SENSITIVITY);
                }
            }
        }

        /// <summary>
        /// The truck takes no action when a contact starts or ends.
        /// </summary>
        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {

        }

        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {

        }

        /// <summary>
        /// With sensitivity 50, an input of 1 gives m_LeanValue 5; with the field's initial 4 it
        /// would give 0.4.
        /// </summary>
        public void SetLean(float p) { m_LeanValue = p * (LEAN_SENSITIVITY/10.0f); }

        /// <summary>
        /// Update uses only the sign of the direction for the mode and its value as a multiplier.
        /// Zero frees both motors, a negative value drives at the full ramped speed, and a positive
        /// value drives at half.
        /// </summary>
        public void SetDirection(float direction) { m_Direction = direction; }

        public void SetColour(Color color) { m_spriteTruck.m_Color = color; }

        public void SetName(string name) { m_Name.m_Text = name; }

        /// <summary>
        /// Each call detects flipping, drives the motors, runs the spring motors, applies the lean
        /// forces, and then copies the physics poses into the sprites and smoke. Every rate is
        /// applied per call, without scaling by dTime.
        /// </summary>
        public override void Update(float dTime)
        {
            // Updating Flipped status
            Flipped = false;
            // Wraps the body angle into -π to π by whole turns, so 7.0 becomes about 0.717. Beyond
            // 2.5 radians either way, about 143 degrees, the truck counts as flipped.
            float TAngle = m_physBody.GetAngle();
            for (; TAngle < -(Math.PI); TAngle += MathHelper.TwoPi) ;
            for (; TAngle > (Math.PI); TAngle -= MathHelper.TwoPi) ;
            if (TAngle < -2.5f || TAngle > 2.5f)
            {
                Flipped = true;
                // While flipped, the auto-lean lift is zero, so only the lean input moves the
                // body.
                m_AutoLeanFactor = 0f;
            }
            else 
            {
                m_AutoLeanFactor = AUTO_LEAN_DEFAULT_FACTOR;
            }

            // Handle Input
            // Motor handling
            if (m_Direction != 0)
            {
                // The ramp is never negative, so it keeps its built-up size when the direction
                // changes sign.
                m_physMotorA.EnableMotor(true);
                m_physMotorB.EnableMotor(true);
                
                if (m_CurrentMotorSpeed < MOTOR_SPEED)
                    m_CurrentMotorSpeed += MOTOR_ACCELERATION;

                if (m_Direction < 0)
                {
                    m_physMotorA.SetMotorSpeed(this.m_CurrentMotorSpeed * (float)Math.PI * m_Direction);
                    m_physMotorB.SetMotorSpeed(this.m_CurrentMotorSpeed * (float)Math.PI * m_Direction);
                }
                else
                {
                    // At the top ramp value with direction 1, the joint speed is 8.05 × π × 0.5,
                    // about 12.6.
                    m_physMotorA.SetMotorSpeed((this.m_CurrentMotorSpeed * (float)Math.PI * m_Direction) * 0.5f);
                    m_physMotorB.SetMotorSpeed((this.m_CurrentMotorSpeed * (float)Math.PI * m_Direction) * 0.5f);
                }
            }
            else
            {
                // With the motors off, the wheels roll freely. The ramp decays by 0.175 per call
                // and is clamped at 0, so 0.1 drops to 0 rather than to -0.075.
                m_physMotorA.EnableMotor(false);
                m_physMotorB.EnableMotor(false);
             
                if (m_CurrentMotorSpeed > 0f)
                    m_CurrentMotorSpeed -= MOTOR_ACCELERATION;
                if (m_CurrentMotorSpeed < 0f)
                    m_CurrentMotorSpeed = 0f;
            }

            // Suspension handling
            m_physSpringA.SetMaxMotorForce(30f + (float)Math.Abs(800 * Math.Pow(m_physSpringA.GetJointTranslation(), 2)));
            m_physSpringA.SetMotorSpeed((m_physSpringA.GetMotorSpeed() - 10f * m_physSpringA.GetJointTranslation()) * 0.4f);
            m_physSpringB.SetMaxMotorForce(20f + (float)Math.Abs(800 * Math.Pow(m_physSpringB.GetJointTranslation(), 2)));
            m_physSpringB.SetMotorSpeed(-4f * m_physSpringB.GetJointTranslation());

            // Lean handling
            Vector2 maxLeanForceDirection = new Vector2(0f, 1f);
            float bodyAngle = m_physBody.GetAngle();
            Vector2 t_vec = Maths.RotatePoint(maxLeanForceDirection, bodyAngle);
            t_vec.Normalize();
            Vector2 liftLeanVec = t_vec * (float)(Math.Sin(bodyAngle) * m_AutoLeanFactor);
            
            // XTime lies between -1.76 and -1.16 because |t_vec.Y| is at most 1 after normalizing.
            // When level, Y is 1 and XTime is -1.76, so a lean value of 5 gives a force of length
            // 5 × 1.76 × 11 = 96.8.
            float XTime = -Math.Abs(t_vec.Y) * 0.6f - 1.1600001f;
            t_vec = t_vec * m_LeanValue * XTime * 11.0f;

            // Wheel A receives minus the lean force minus the lift, and wheel B receives the lean
            // force plus the lift. The two add to zero, so lean twists the truck without pushing
            // it as a whole.
            Vector2 grvf = new Vector2(t_vec.X, t_vec.Y);
            grvf = grvf * -1;

            // Control input
            m_physWheelA.ApplyForce(grvf - liftLeanVec, m_physWheelA.GetWorldCenter());
            m_physWheelB.ApplyForce(t_vec + liftLeanVec, m_physWheelB.GetWorldCenter());

            // Graphics
            if (m_spriteTruck != null)
            {
                // The body and wheel sprites copy position and rotation. The rim sprites copy only
                // position, and Update leaves their rotation alone.
                m_spriteTruck.m_Position = PhysWorld.MTP(m_physBody.Position);
                m_spriteTruck.m_Rotation = m_physBody.Rotation;
            }

            if (m_Name != null)
            {
                m_Name.m_Position = PhysWorld.MTP(m_physBody.Position) + new Vector2(0, -50);
            }

            if (m_spriteWheelA != null)
            {
                m_spriteWheelA.m_Position = PhysWorld.MTP(m_physWheelA.Position);
                m_spriteWheelA.m_Rotation = m_physWheelA.Rotation;
            }

            if (m_spriteWheelRimA != null)
            {
                m_spriteWheelRimA.m_Position = PhysWorld.MTP(m_physWheelA.Position);
            }

            if (m_spriteWheelB != null)
            {
                m_spriteWheelB.m_Position = PhysWorld.MTP(m_physWheelB.Position);
                m_spriteWheelB.m_Rotation = m_physWheelB.Rotation;
            }

            if (m_spriteWheelRimB != null)
            {
                m_spriteWheelRimB.m_Position = PhysWorld.MTP(m_physWheelB.Position);
            }

            // Defaults that the wheel shadows use when no body shadow exists: scale 1, alpha 150
            // and a shadow line at -120.
            float scale = 1;
            int alpha = 150;
            float sVal = -120f;

            if (m_spriteTruckShadow != null)
            {
                // |sin(rotation)| narrows the body shadow as the truck tilts. At 90 degrees the
                // width factor is (0.9 - 1/3) × scale, about 0.567 × scale.
                float angle = (float)System.Math.Sin(m_physBody.Rotation);
                if (angle < 0)
                    angle *= -1f;

                // The scale follows the body's converted y as (y + 100) / 75, made positive and
                // clamped to 1..2. At y = 20 the scale is 1.6, giving alpha 93 and a shadow line
                // of -120 + 48 = -72, and the body shadow sits 20 lower in value at -92.
                scale = (PhysWorld.MTP(m_physBody.Position.Y) + 100f) / 75f;
                if (scale < 0f) scale = scale * -1f;
                if (scale < 1f) scale = 1f;
                if (scale > 2f) scale = 2f;
                alpha = (int)(150 / scale);
                sVal = sVal + (scale * 30);
                m_spriteTruckShadow.m_Position = new Vector2(PhysWorld.MTP(m_physBody.Position.X), sVal - 20);
                m_spriteTruckShadow.m_ScaleWH = new Vector2((0.9f - angle / 3f) * scale, 0.4f * scale);
                m_spriteTruckShadow.m_Color = new Color(0, 0, 0, alpha);
            }
            if (m_spriteWheelAShadow != null)
            {
                // Wheel shadows spread out with scale from the body's x: WHEELA_POSX × 2 × scale
                // is -59 at scale 1 and -118 at scale 2. Wheel B uses 25.5 the same way.
                m_spriteWheelAShadow.m_Position = new Vector2(PhysWorld.MTP(m_physBody.Position.X) + (WHEELA_POSX * 2 * scale), sVal);
                m_spriteWheelAShadow.m_ScaleWH = new Vector2(0.9f * scale, 0.4f * scale);
                m_spriteWheelAShadow.m_Color = new Color(0, 0, 0, alpha);
            }

            if (m_spriteWheelRimAShadow != null)
            {
                // Each rim shadow takes the same place, size and alpha as its wheel shadow.
                m_spriteWheelRimAShadow.m_Position = new Vector2(PhysWorld.MTP(m_physBody.Position.X) + (WHEELA_POSX * 2 * scale), sVal);
                m_spriteWheelRimAShadow.m_ScaleWH = new Vector2(0.9f * scale, 0.4f * scale);
                m_spriteWheelRimAShadow.m_Color = new Color(0, 0, 0, alpha);
            }

            if (m_spriteWheelBShadow != null)
            {
                m_spriteWheelBShadow.m_Position = new Vector2(PhysWorld.MTP(m_physBody.Position.X) + (WHEELB_POSX * 2 * scale), sVal);
                m_spriteWheelBShadow.m_ScaleWH = new Vector2(0.9f * scale, 0.4f * scale);
                m_spriteWheelBShadow.m_Color = new Color(0, 0, 0, alpha);
            }

            if (m_spriteWheelRimBShadow != null)
            {
                m_spriteWheelRimBShadow.m_Position = new Vector2(PhysWorld.MTP(m_physBody.Position.X) + (WHEELB_POSX * 2 * scale), sVal);
                m_spriteWheelRimBShadow.m_ScaleWH = new Vector2(0.9f * scale, 0.4f * scale);
                m_spriteWheelRimBShadow.m_Color = new Color(0, 0, 0, alpha);
            }


            // Smoke effects
            if (m_SmokeEffects && m_Emitter != null)
            {
                // Density is the truncated speed plus 1, so it is 1 at rest and 9 at 8.05.
                m_Emitter.Frequency = (int)(TopTruckObject.m_FrequencyMin / m_CurrentMotorSpeed);
                if (m_Emitter.Frequency < TopTruckObject.m_FrequencyMax)
                    m_Emitter.Frequency = TopTruckObject.m_FrequencyMax;
                m_Emitter.Density = (int)m_CurrentMotorSpeed + 1;
                // The emitter point is the body's sprite position offset by (-22, -35) plus a
                // jitter. The single-value Vector2 constructor puts the same jitter, within ±5,
                // into both x and y. The point is then passed with the body's sprite position and
                // rotation to Maths.RotatePoint.
                m_Emitter.m_Position = Maths.RotatePoint((PhysWorld.MTP(m_physBody.Position) + new Vector2(-22.0f, -35.0f)) + new Vector2(((float)rnd.NextDouble() - (float)rnd.NextDouble()) * 5.0f), 
                    (PhysWorld.MTP(m_physBody.Position)), m_physBody.Rotation);
                // Random drift for each call: x within ±0.125, y from -1.5 up to -0.5, and spin
                // within ±0.1.
                m_Emitter.PositionTransform = new Vector2(((float)rnd.NextDouble() - (float)rnd.NextDouble()) / 8.0f, (float)rnd.NextDouble() - 1.5f);
                m_Emitter.RotationTransform = ((float)rnd.NextDouble() - (float)rnd.NextDouble())/10.0f;
            }
        }

        /// <summary>
        /// Bodies, joints and sprites are left in place.
        /// </summary>
        public override void Destroy()
        {
        }

        /// <summary>
        /// The constructor's x and y are stored unconverted, so Teleport does the PTM conversion.
        /// </summary>
        public void Reset()
        {
            Teleport(m_XPos, m_YPos);
        }

        /// <summary>
        /// Puts the body back upright at its spawn position. The axles and wheels go to the
        /// slanted spots ConstructFlippedEltatorTruck built them at, and every velocity is zeroed
        /// so no speed or spin carries over after the reset.
        /// </summary>
        void Teleport(float x, float y)
        {
            // The body moves first because the axle spots read its new world centre. The wheels
            // move after the axles because their spots read the axles' new centres. Angle 0 on
            // each part puts the truck upright whatever its pose was.
            m_physBody.SetTransform(
                new Vector2(PhysWorld.PTM(x), PhysWorld.PTM(y)), 0);

            // These repeat the offsets of ConstructFlippedEltatorTruck, but they are measured from
            // the body's world centre after the move.
            m_physAxelA.SetTransform(m_physBody.GetWorldCenter() + new Vector2(PhysWorld.PTM(WHEELA_POSX) - PhysWorld.PTM(22.5f) *
                (float)Math.Cos(SPRING_ANGLE), -(PhysWorld.PTM(-ENGINE_HEIGHT) - PhysWorld.PTM(22.5f) * (float)Math.Sin(SPRING_ANGLE))), 0);
            m_physAxelB.SetTransform(m_physBody.GetWorldCenter() + new Vector2(PhysWorld.PTM(WHEELB_POSX) + PhysWorld.PTM(22.5f) *
                (float)Math.Cos(-SPRING_ANGLE), -(PhysWorld.PTM(-ENGINE_HEIGHT) + PhysWorld.PTM(22.5f) * (float)Math.Sin(-SPRING_ANGLE))), 0);
            m_physWheelA.SetTransform(m_physAxelA.GetWorldCenter() + new Vector2(-PhysWorld.PTM(10.0f) * (float)Math.Cos(SPRING_ANGLE),
                -PhysWorld.PTM(-10.0f) * (float)Math.Sin(SPRING_ANGLE)), 0);
            m_physWheelB.SetTransform(m_physAxelB.GetWorldCenter() + new Vector2(PhysWorld.PTM(10.0f) * (float)Math.Cos(-SPRING_ANGLE),
                PhysWorld.PTM(-10.0f) * (float)Math.Sin(-SPRING_ANGLE)), 0);

            // One zero vector serves all five SetLinearVelocity calls.
            Vector2 tmpVel = new Vector2(0, 0);
            m_physBody.SetLinearVelocity(tmpVel);
            m_physAxelA.SetLinearVelocity(tmpVel);
            m_physAxelB.SetLinearVelocity(tmpVel);
            m_physWheelA.SetLinearVelocity(tmpVel);
            m_physWheelB.SetLinearVelocity(tmpVel);

            m_physBody.SetAngularVelocity(0);
            m_physAxelA.SetAngularVelocity(0);
            m_physAxelB.SetAngularVelocity(0);
            m_physWheelA.SetAngularVelocity(0);
            m_physWheelB.SetAngularVelocity(0);
        }

        /// <summary>
        /// Builds the same five bodies and four joints as ConstructFlippedEltatorTruck. It differs
        /// in the sensor box, the mount angles, the axle and wheel y offsets, and the spring axes,
        /// which here come from the cosine and sine of SPRING_ANGLE.
        /// </summary>
        void ConstructTruck(int x, int y)
        {
            #region Main Body

            // Construct Body/Engine
            BodyDef bDef = new BodyDef();
            bDef.position = new Vector2(PhysWorld.PTM(x), PhysWorld.PTM(y));
            m_physBody = m_Box2DWorld.CreateBody(bDef);
            m_physBody.SetType(BodyType.Dynamic);
            m_physBody.SetUserData(this);

            // Give the engine some angular damping, so that change in angle is not constant
            m_physBody.SetAngularDamping(ENGINE_ANGULAR_DAMPING);

            // Read before any fixture is added, while the world centre still equals the body
            // position, so the axle positions below are offsets from the spawn point.
            Vector2 bodyPos = m_physBody.GetWorldCenter();

            PolygonShape engineBox = new PolygonShape();
            engineBox.SetAsBox(PhysWorld.PTM(ENGINE_WIDTH), PhysWorld.PTM(ENGINE_HEIGHT));

            FixtureDef bFix = new FixtureDef();
            bFix.shape = engineBox;
            bFix.density = ENGINE_DENSITY;
            bFix.friction = ENGINE_FRICTION;
            bFix.restitution = ENGINE_RESTITUTION;
            // The body and both wheels share group index -1. In Box2D, fixtures with the same
            // negative group never collide, so the wheels pass through the body's solid fixtures.
            bFix.filter.groupIndex = -1;
            m_physBody.CreateFixture(bFix);
            // Construct sensor 
            PolygonShape sensorBox = new PolygonShape();
            // Half-extents are ENGINE_WIDTH by ENGINE_HEIGHT + 20, offset PTM(40) in y. As a
            // sensor it reports overlaps without pushing anything.
            sensorBox.SetAsBox(PhysWorld.PTM(ENGINE_WIDTH), PhysWorld.PTM(ENGINE_HEIGHT + 20.0f), new Vector2(PhysWorld.PTM(0.0f), PhysWorld.PTM(40.0f)), 0.0f);

            FixtureDef sensorFix = new FixtureDef();
            sensorFix.shape = sensorBox;
            sensorFix.isSensor = true;
            m_physBody.CreateFixture(sensorFix);

            // Attach wheels so that they are slanted inwards
            // Right
            PolygonShape wANShape = new PolygonShape();
            // The mounts reuse bFix, so they keep the body's density, zero friction and group -1.
            // Box2D copies the shape into each fixture, so reshaping wANShape for the other side
            // leaves the first mount unchanged.
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT / 2), new Vector2(PhysWorld.PTM(WHEELA_POSX), -PhysWorld.PTM(ENGINE_HEIGHT)), (float)SPRING_ANGLE);
            bFix.shape = wANShape;
            m_physBody.CreateFixture(bFix);

            // Left
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT / 2), new Vector2(PhysWorld.PTM(WHEELB_POSX), -PhysWorld.PTM(ENGINE_HEIGHT)), -(float)SPRING_ANGLE);
            m_physBody.CreateFixture(bFix);

            #endregion

            #region Axels

            // Create axel
            BodyDef aANDef = new BodyDef();
            aANDef.type = BodyType.Dynamic;
            aANDef.position = new Vector2(PhysWorld.PTM(WHEELA_POSX) - PhysWorld.PTM(22.5f) *
                (float)Math.Cos(SPRING_ANGLE) + bodyPos.X, -(PhysWorld.PTM(ENGINE_HEIGHT) - PhysWorld.PTM(22.5f) *
                (float)Math.Sin(SPRING_ANGLE)) + bodyPos.Y);

            m_physAxelA = m_Box2DWorld.CreateBody(aANDef);

            PolygonShape aANShape = new PolygonShape();
            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), (float)SPRING_ANGLE);
            FixtureDef aFix = new FixtureDef();
            aFix.shape = aANShape;
            // As sensors, the axles get mass from AXEL_DENSITY but no contact response, so only
            // the joints hold them.
            aFix.isSensor = true;
            aFix.density = AXEL_DENSITY;
            aFix.friction = AXEL_FRICTION;
            aFix.restitution = TopTruckObject.AXEL_RESTITUTION;
            m_physAxelA.CreateFixture(aFix);

            aANDef.position = new Vector2(PhysWorld.PTM(WHEELB_POSX) + PhysWorld.PTM(22.5f) *
                (float)Math.Cos(SPRING_ANGLE) + bodyPos.X, -(PhysWorld.PTM(ENGINE_HEIGHT) - PhysWorld.PTM(22.5f) *
                (float)Math.Sin(SPRING_ANGLE)) + bodyPos.Y);
            m_physAxelB = m_Box2DWorld.CreateBody(aANDef);
            
            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), -(float)SPRING_ANGLE);
            m_physAxelB.CreateFixture(aFix);

            #endregion

            #region Springs

            // Create Prismatic (translation) Joints
            PrismaticJointDef springADef = new PrismaticJointDef();
            // The joint runs from the body to the axle, anchored at the axle's centre. The limits
            // and motor flags set on the def stay set when Initialize runs again for spring B, so
            // both springs share them.
            springADef.Initialize(m_physBody, m_physAxelA, m_physAxelA.GetWorldCenter(),
                new Vector2((float)Math.Cos(SPRING_ANGLE), (float)Math.Sin(SPRING_ANGLE)));
            springADef.lowerTranslation = PhysWorld.PTM(TopTruckObject.SPRING_LOWER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.upperTranslation = PhysWorld.PTM(TopTruckObject.SPRING_UPPER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.enableLimit = true;
            springADef.enableMotor = true;
            m_physSpringA = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            springADef.Initialize(m_physBody, m_physAxelB, m_physAxelB.GetWorldCenter(),
                new Vector2(-(float)Math.Cos(SPRING_ANGLE), (float)Math.Sin(SPRING_ANGLE)));
            m_physSpringB = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            #endregion

            #region Wheels

            // Wheels
            BodyDef wADef = new BodyDef();
            wADef.type = BodyType.Dynamic;
            wADef.position = new Vector2(m_physAxelA.GetWorldCenter().X - (PhysWorld.PTM(10.0f)) 
                * (float)Math.Cos(SPRING_ANGLE), m_physAxelA.GetWorldCenter().Y - (PhysWorld.PTM(10.0f)) 
                * -(float)Math.Sin(SPRING_ANGLE));
            wADef.allowSleep = false;
            m_physWheelA = m_Box2DWorld.CreateBody(wADef);
            
            CircleShape wCircle = new CircleShape();
            wCircle._radius = PhysWorld.PTM(WHEEL_RADIUS);
            FixtureDef wFix = new FixtureDef();
            // Density is read when the fixture is created, so changing wFix.density before wheel B
            // gives the two wheels different masses.
            wFix.density = TopTruckObject.WHEEL_FRONT_DENSITY;
            wFix.friction = TopTruckObject.WHEEL_FRICTION;
            wFix.restitution = 0.0f;
            wFix.shape = wCircle;
            wFix.filter.groupIndex = -1;
            m_physWheelA.CreateFixture(wFix);
            m_physWheelA.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            wADef.position = new Vector2(m_physAxelB.GetWorldCenter().X + (PhysWorld.PTM(10.0f)) 
                * (float)Math.Cos(-SPRING_ANGLE), m_physAxelB.GetWorldCenter().Y - (PhysWorld.PTM(10.0f)) 
                * -(float)Math.Sin(SPRING_ANGLE));
            wFix.density = TopTruckObject.WHEEL_BACK_DENSITY;
            m_physWheelB = m_Box2DWorld.CreateBody(wADef);
           
            m_physWheelB.CreateFixture(wFix);
            m_physWheelB.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            #endregion

            #region Motors

            // Motors
            RevoluteJointDef mDef = new RevoluteJointDef();
            // The joint anchors at the wheel centre with the motor on, speed 0 and torque capped
            // at MAX_MOTOR_TORQUE. Reusing mDef gives motor B the same settings.
            mDef.Initialize(m_physWheelA, m_physAxelA, m_physWheelA.GetWorldCenter());
            mDef.enableMotor = true;
            mDef.motorSpeed = 0.0f;
            mDef.maxMotorTorque = TopTruckObject.MAX_MOTOR_TORQUE;
            m_physMotorA = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;
            mDef.Initialize(m_physWheelB, m_physAxelB, m_physWheelB.GetWorldCenter());
            m_physMotorB = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;

            #endregion
        }

        /// <summary>
        /// This is the build the constructor uses. Steps run in dependency order: the body first,
        /// because bodyPos comes from it; the axles before the springs and wheels, which read axle
        /// centres; and the wheels before the motors, which anchor at wheel centres.
        /// </summary>
        void ConstructFlippedEltatorTruck(int x, int y)
        {
            #region Main Body

            // Construct Body/Engine
            BodyDef bDef = new BodyDef();
            bDef.position = new Vector2(PhysWorld.PTM(x), PhysWorld.PTM(y));
            m_physBody = m_Box2DWorld.CreateBody(bDef);
            m_physBody.SetType(BodyType.Dynamic);
            m_physBody.SetUserData(this);

            // Give the engine some angular damping, so that change in angle is not constant
            m_physBody.SetAngularDamping(ENGINE_ANGULAR_DAMPING);

            Vector2 bodyPos = m_physBody.GetWorldCenter();

            PolygonShape engineBox = new PolygonShape();
            engineBox.SetAsBox(PhysWorld.PTM(ENGINE_WIDTH), PhysWorld.PTM(ENGINE_HEIGHT));

            FixtureDef bFix = new FixtureDef();
            bFix.shape = engineBox;
            bFix.density = ENGINE_DENSITY;
            bFix.friction = ENGINE_FRICTION;
            bFix.restitution = ENGINE_RESTITUTION;
            bFix.filter.groupIndex = -1;
            m_physBody.CreateFixture(bFix);

            // Construct sensor 
            PolygonShape sensorBox = new PolygonShape();
            // The sensor's size and offset come from SetSensorBoxForTruck.
            SetSensorBoxForTruck(sensorBox);

            FixtureDef sensorFix = new FixtureDef();
            sensorFix.shape = sensorBox;
            sensorFix.isSensor = true;
            m_physBody.CreateFixture(sensorFix);
            
            // Attach wheels so that they are slanted inwards
            // Right
            PolygonShape wANShape = new PolygonShape();
            // The mount angles are the reverse of ConstructTruck's: -60 degrees at WHEELA_POSX and
            // +60 at WHEELB_POSX, both at y PTM(-ENGINE_HEIGHT).
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT / 2), new Vector2(PhysWorld.PTM(WHEELA_POSX), PhysWorld.PTM(-ENGINE_HEIGHT)), -(float)SPRING_ANGLE);
            bFix.shape = wANShape;
            m_physBody.CreateFixture(bFix);

            // Left
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT / 2), new Vector2(PhysWorld.PTM(WHEELB_POSX), PhysWorld.PTM(-ENGINE_HEIGHT)), (float)SPRING_ANGLE);
            m_physBody.CreateFixture(bFix);

            #endregion

            #region Axels

            // Create axel
            BodyDef aANDef = new BodyDef();
            aANDef.type = BodyType.Dynamic;
            // Axle A's x is PTM(-29.5) - PTM(22.5) × 0.5 from the spawn point, and its y is the
            // negation of PTM(-10) - PTM(22.5) × 0.866. Teleport repeats these formulas from the
            // body's centre.
            aANDef.position = new Vector2(PhysWorld.PTM(WHEELA_POSX) - PhysWorld.PTM(22.5f) *
                (float)Math.Cos(SPRING_ANGLE) + bodyPos.X, -(PhysWorld.PTM(-ENGINE_HEIGHT) - PhysWorld.PTM(22.5f) *
                (float)Math.Sin(SPRING_ANGLE)) + bodyPos.Y);

            m_physAxelA = m_Box2DWorld.CreateBody(aANDef);

            PolygonShape aANShape = new PolygonShape();
            // The axle boxes slant opposite ways, -60 degrees on A and +60 on B, matching the
            // mounts. aFix is reused after aANShape is reshaped, relying on the shape copy
            // CreateFixture makes.
            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), -(float)SPRING_ANGLE);
            FixtureDef aFix = new FixtureDef();
            aFix.shape = aANShape;
            aFix.isSensor = true;
            aFix.density = AXEL_DENSITY;
            aFix.friction = AXEL_FRICTION;
            aFix.restitution = TopTruckObject.AXEL_RESTITUTION;
            m_physAxelA.CreateFixture(aFix);

            aANDef.position = new Vector2(PhysWorld.PTM(WHEELB_POSX) + PhysWorld.PTM(22.5f) *
                (float)Math.Cos(-SPRING_ANGLE) + bodyPos.X, -(PhysWorld.PTM(-ENGINE_HEIGHT) + PhysWorld.PTM(22.5f) *
                (float)Math.Sin(-SPRING_ANGLE)) + bodyPos.Y);
            m_physAxelB = m_Box2DWorld.CreateBody(aANDef);

            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), (float)SPRING_ANGLE);
            m_physAxelB.CreateFixture(aFix);

            #endregion

            #region Springs

            // Create Prismatic (translation) Joints
            PrismaticJointDef springADef = new PrismaticJointDef();
            // The translation limits set below apply to spring B too because the def is reused.
            springADef.Initialize(m_physBody, m_physAxelA, m_physAxelA.GetWorldCenter(), SPRING_AXIS_A);
            springADef.lowerTranslation = PhysWorld.PTM(TopTruckObject.SPRING_LOWER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.upperTranslation = PhysWorld.PTM(TopTruckObject.SPRING_UPPER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.enableLimit = true;
            springADef.enableMotor = true;
            m_physSpringA = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            springADef.Initialize(m_physBody, m_physAxelB, m_physAxelB.GetWorldCenter(), SPRING_AXIS_B);
            m_physSpringB = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            #endregion

            #region Wheels

            // Wheels
            BodyDef wADef = new BodyDef();
            wADef.type = BodyType.Dynamic;
            // Wheel A is offset from axle A by -PTM(10) × 0.5 in x and -PTM(-10) × 0.866 in y.
            // Wheel B mirrors the x part.
            wADef.position = new Vector2(m_physAxelA.GetWorldCenter().X - (PhysWorld.PTM(10.0f))
                * (float)Math.Cos(SPRING_ANGLE), m_physAxelA.GetWorldCenter().Y - (PhysWorld.PTM(-10.0f))
                * (float)Math.Sin(SPRING_ANGLE));
            wADef.allowSleep = false;
            m_physWheelA = m_Box2DWorld.CreateBody(wADef);

            CircleShape wCircle = new CircleShape();
            wCircle._radius = PhysWorld.PTM(WHEEL_RADIUS);
            FixtureDef wFix = new FixtureDef();
            // The wheel circle uses WHEEL_RADIUS and group -1, and the density switches to
            // WHEEL_BACK_DENSITY before wheel B is made.
            wFix.density = TopTruckObject.WHEEL_FRONT_DENSITY;
            wFix.friction = TopTruckObject.WHEEL_FRICTION;
            wFix.restitution = 0.0f;
            wFix.shape = wCircle;
            wFix.filter.groupIndex = -1;
            m_physWheelA.CreateFixture(wFix);
            m_physWheelA.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            wADef.position = new Vector2(m_physAxelB.GetWorldCenter().X + (PhysWorld.PTM(10.0f))
                * (float)Math.Cos(-SPRING_ANGLE), m_physAxelB.GetWorldCenter().Y + (PhysWorld.PTM(-10.0f))
                * (float)Math.Sin(-SPRING_ANGLE));
            wFix.density = TopTruckObject.WHEEL_BACK_DENSITY;
            m_physWheelB = m_Box2DWorld.CreateBody(wADef);

            m_physWheelB.CreateFixture(wFix);
            m_physWheelB.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            #endregion

            #region Motors

            // Motors
            RevoluteJointDef mDef = new RevoluteJointDef();
            // The motors start enabled at speed 0, so each wheel is held against its axle, up to
            // the torque cap, until the first Update sets the direction.
            mDef.Initialize(m_physWheelA, m_physAxelA, m_physWheelA.GetWorldCenter());
            mDef.enableMotor = true;
            mDef.motorSpeed = 0.0f;
            mDef.maxMotorTorque = TopTruckObject.MAX_MOTOR_TORQUE;
            m_physMotorA = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;
            mDef.Initialize(m_physWheelB, m_physAxelB, m_physWheelB.GetWorldCenter());
            m_physMotorB = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;

            #endregion
        }
        /// <summary>
        /// Another build variant, with spring axes from SPRING_ANGLE like ConstructTruck. Its
        /// mounts sit at fixed x offsets of -37.5 and 17.5 on the +ENGINE_HEIGHT side, and its axle
        /// y offsets carry the opposite sign to the flipped build's.
        /// </summary>
        void ConstructEltatorTruck(int x, int y)
        {
            #region Main Body

            // Construct Body/Engine
            BodyDef bDef = new BodyDef();
            bDef.position = new Vector2(PhysWorld.PTM(x), PhysWorld.PTM(y));
            m_physBody = m_Box2DWorld.CreateBody(bDef);
            m_physBody.SetType(BodyType.Dynamic);
            m_physBody.SetUserData(this);

            // Give the engine some angular damping, so that change in angle is not constant
            m_physBody.SetAngularDamping(ENGINE_ANGULAR_DAMPING);

            Vector2 bodyPos = m_physBody.GetWorldCenter();

            PolygonShape engineBox = new PolygonShape();
            engineBox.SetAsBox(PhysWorld.PTM(ENGINE_WIDTH), PhysWorld.PTM(ENGINE_HEIGHT));

            FixtureDef bFix = new FixtureDef();
            bFix.shape = engineBox;
            bFix.density = ENGINE_DENSITY;
            bFix.friction = ENGINE_FRICTION;
            bFix.restitution = ENGINE_RESTITUTION;
            bFix.filter.groupIndex = -1;
            m_physBody.CreateFixture(bFix);

            // Construct sensor 
            PolygonShape sensorBox = new PolygonShape();
            // A smaller sensor: half-extents ENGINE_WIDTH - 20 by ENGINE_HEIGHT - 8, that is 30 by
            // 2, centred at (-4, ENGINE_HEIGHT + 1).
            sensorBox.SetAsBox(PhysWorld.PTM(ENGINE_WIDTH - 20.0f), PhysWorld.PTM(ENGINE_HEIGHT-8.0f), new Vector2(PhysWorld.PTM(-4.0f), PhysWorld.PTM(ENGINE_HEIGHT + 1.0f)), 0.0f);

            FixtureDef sensorFix = new FixtureDef();
            sensorFix.shape = sensorBox;
            sensorFix.isSensor = true;
            m_physBody.CreateFixture(sensorFix);

            // Attach wheels so that they are slanted inwards
            // Right
            PolygonShape wANShape = new PolygonShape();
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT/2), new Vector2(PhysWorld.PTM(-37.5f), PhysWorld.PTM(ENGINE_HEIGHT)), (float)SPRING_ANGLE);
            bFix.shape = wANShape;
            m_physBody.CreateFixture(bFix);

            // Left
            wANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(ENGINE_HEIGHT/2), new Vector2(PhysWorld.PTM(17.5f), PhysWorld.PTM(ENGINE_HEIGHT)), -(float)SPRING_ANGLE);
            m_physBody.CreateFixture(bFix);

            #endregion

            #region Axels

            // Create axel
            BodyDef aANDef = new BodyDef();
            aANDef.type = BodyType.Dynamic;
            // Axle A is offset by PTM(-37.5) - PTM(22.5) × 0.5 in x and PTM(-10) - PTM(22.5) ×
            // 0.866 in y, without the negation the flipped build applies.
            aANDef.position = new Vector2(PhysWorld.PTM(-37.5f) - PhysWorld.PTM(22.5f) *
                (float)Math.Cos(SPRING_ANGLE) + bodyPos.X, PhysWorld.PTM(-ENGINE_HEIGHT) - PhysWorld.PTM(22.5f) *
                (float)Math.Sin(SPRING_ANGLE) + bodyPos.Y);
            
            m_physAxelA = m_Box2DWorld.CreateBody(aANDef);

            PolygonShape aANShape = new PolygonShape();
            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), (float)SPRING_ANGLE);
            FixtureDef aFix = new FixtureDef();
            aFix.shape = aANShape;
            aFix.isSensor = true;
            aFix.density = AXEL_DENSITY;
            aFix.friction = AXEL_FRICTION;
            aFix.restitution = TopTruckObject.AXEL_RESTITUTION;
            m_physAxelA.CreateFixture(aFix);

            aANDef.position = new Vector2(PhysWorld.PTM(17.5f) + PhysWorld.PTM(22.5f) *
                (float)Math.Cos(-SPRING_ANGLE) + bodyPos.X, PhysWorld.PTM(-ENGINE_HEIGHT) + PhysWorld.PTM(22.5f) *
                (float)Math.Sin(-SPRING_ANGLE) + bodyPos.Y);
            m_physAxelB = m_Box2DWorld.CreateBody(aANDef);

            aANShape.SetAsBox(PhysWorld.PTM(ENGINE_HEIGHT + 3.3f), PhysWorld.PTM(3.35f), new Vector2(0f, 0f), -(float)SPRING_ANGLE);
            m_physAxelB.CreateFixture(aFix);

            #endregion

            #region Springs

            // Create Prismatic (translation) Joints
            PrismaticJointDef springADef = new PrismaticJointDef();
            springADef.Initialize(m_physBody, m_physAxelA, m_physAxelA.GetWorldCenter(),
                new Vector2((float)Math.Cos(SPRING_ANGLE), (float)Math.Sin(SPRING_ANGLE)));
            springADef.lowerTranslation = PhysWorld.PTM(TopTruckObject.SPRING_LOWER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.upperTranslation = PhysWorld.PTM(TopTruckObject.SPRING_UPPER_TRANSLATION) * TopTruckObject.SPRING_STIFFNESS_MULTIPLIER;
            springADef.enableLimit = true;
            springADef.enableMotor = true;
            m_physSpringA = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            springADef.Initialize(m_physBody, m_physAxelB, m_physAxelB.GetWorldCenter(),
                new Vector2(-(float)Math.Cos(SPRING_ANGLE), (float)Math.Sin(SPRING_ANGLE)));
            m_physSpringB = m_Box2DWorld.CreateJoint(springADef) as PrismaticJoint;

            #endregion

            #region Wheels

            // Wheels
            BodyDef wADef = new BodyDef();
            wADef.type = BodyType.Dynamic;
            // Each wheel sits PTM(10) further along its axle's slant, with a negative y offset of
            // PTM(10) × 0.866 on both sides.
            wADef.position = new Vector2(m_physAxelA.GetWorldCenter().X - (PhysWorld.PTM(10.0f)) * (float)Math.Cos(SPRING_ANGLE),
                m_physAxelA.GetWorldCenter().Y - (PhysWorld.PTM(10.0f)) * (float)Math.Sin(SPRING_ANGLE));
            wADef.allowSleep = false;
            m_physWheelA = m_Box2DWorld.CreateBody(wADef);

            CircleShape wCircle = new CircleShape();
            wCircle._radius = PhysWorld.PTM(WHEEL_RADIUS);
            FixtureDef wFix = new FixtureDef();
            wFix.density = TopTruckObject.WHEEL_FRONT_DENSITY;
            wFix.friction = TopTruckObject.WHEEL_FRICTION;
            wFix.restitution = 0.0f;
            wFix.shape = wCircle;
            wFix.filter.groupIndex = -1;
            m_physWheelA.CreateFixture(wFix);
            m_physWheelA.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            wADef.position = new Vector2(m_physAxelB.GetWorldCenter().X + (PhysWorld.PTM(10.0f))
                * (float)Math.Cos(-SPRING_ANGLE), m_physAxelB.GetWorldCenter().Y + (PhysWorld.PTM(10.0f))
                * (float)Math.Sin(-SPRING_ANGLE));

            wFix.density = TopTruckObject.WHEEL_BACK_DENSITY;
            m_physWheelB = m_Box2DWorld.CreateBody(wADef);

            m_physWheelB.CreateFixture(wFix);
            m_physWheelB.SetAngularDamping(TopTruckObject.WHEEL_DAMPING);

            #endregion

            #region Motors

            // Motors
            RevoluteJointDef mDef = new RevoluteJointDef();
            mDef.Initialize(m_physWheelA, m_physAxelA, m_physWheelA.GetWorldCenter());
            mDef.enableMotor = true;
            mDef.motorSpeed = 0.0f;
            mDef.maxMotorTorque = TopTruckObject.MAX_MOTOR_TORQUE;
            m_physMotorA = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;
            mDef.Initialize(m_physWheelB, m_physAxelB, m_physWheelB.GetWorldCenter());
            m_physMotorB = m_Box2DWorld.CreateJoint(mDef) as RevoluteJoint;

            #endregion
        }

        /// <summary>
        /// Gives the sensor half-extents of 60 by 45 before PTM, centred 20 along y from the body
        /// origin.
        /// </summary>
        void SetSensorBoxForTruck(PolygonShape box)
        {
            // For some reason offsetting the sensor box has effects on the handling....
            box.SetAsBox(PhysWorld.PTM(60.0f), PhysWorld.PTM(45.0f), new Vector2(PhysWorld.PTM(0.0f), PhysWorld.PTM(85.0f - 65.0f)), 0.0f);
        }
    }
}
