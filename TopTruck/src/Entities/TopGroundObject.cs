/*
 * Turns level outline data into static Box2D line bodies. TopGroundObject splits a ground vertex
 * chain into bodies of at most 251 vertices. TopCrushableObject places a prop's three sprite
 * states and a particle animation, then receives edge bodies through AddPhysics. When CollidedWith
 * reports a fast enough contact, a crushable counts up to two crushes, swaps the visible sprite,
 * plays the particle burst and sounds, raises the score and pushes its bodies along Y through
 * UpdatePosition; Reset restores sprites, body Y values and the crush count. Two static fields,
 * TOTAL_CRUSH_COUNT and CAN_PLAY_SOUND, are shared by every crushable instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValmeLor.Physics;
using ValmeLor.Audio;
using ValmeLor.Gfx;

using Box2D.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace TopTruck.Entities
{
    class TopGroundObject : Entity
    {
        /// <summary>
        /// Vertex budget per ground body; the constructor cuts longer chains into pieces of this
        /// size, and each full piece also takes the first vertex of the next one so the pieces
        /// join.
        /// </summary>
        const int MAX_BODY_VERTICES = 250;
        public static int DeathSensorCount;
        public TopGroundObject(List<Vector2> vectorList, TruckWorld parent)
        { 
            // The caller's list is modified in place: it is reversed, then only the first vertex
            // equal to the origin is removed, since List.Remove stops at the first match.
            vectorList.Reverse();

            vectorList.Remove(new Vector2(0, 0));

            // Worked example for 600 vertices: numSets is 2 and numLeftOver is 100, giving ranges
            // 0-250, 250-500 and 500-599, so adjacent bodies share vertices 250 and 500 and the
            // chain has no gaps. Below 250 vertices numSets is 0 and the whole chain goes to the
            // leftover body.
            int numSets = vectorList.Count / MAX_BODY_VERTICES;
            int numLeftOver = vectorList.Count % MAX_BODY_VERTICES;

            for(int i = 0; i < numSets; i++)
            {
                // Each full set takes one extra vertex to join the next piece; Math.Min drops that
                // extra vertex when nothing follows, e.g. with exactly 500 vertices the second set
                // takes 250 (indices 250-499) instead of reading past the end.
                int count = Math.Min(MAX_BODY_VERTICES + 1, vectorList.Count - i * MAX_BODY_VERTICES);
                Body b = parent.ConstructStaticLineBodyList(vectorList.GetRange(i * MAX_BODY_VERTICES, count).ToArray());
                // Tags the body with this entity, so code reading the body's user data gets back
                // to the ground object.
                b.SetUserData(this);
            }

            if(numLeftOver > 0)
            {
                // The leftover piece starts at the vertex the last full set already ended on,
                // which joins the two pieces.
                parent.ConstructStaticLineBodyList(vectorList.GetRange(MAX_BODY_VERTICES * numSets, numLeftOver).ToArray());
                return;
            }
        }

        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }

        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }

        public override void Update(float dTime)
        {
        }

        public override void Destroy()
        {
        }
    }

    /// <summary>
    /// A prop that can be crushed twice: the first qualifying contact shows the crush1 sprite, the
    /// second the crush2 sprite, and each pushes its edge bodies further along Y.
    /// </summary>
    class TopCrushableObject : Entity
    {
        /// <summary>
        /// Edge bodies built by AddPhysics, index-aligned with m_BodyYVals, which holds each body's
        /// world-centre Y at creation for Reset to restore.
        /// </summary>
        List<Body> m_CrushableBodies = new List<Body>();

        /// <summary>
        /// Counts crushes across all instances; this class only increments it and never resets it.
        /// </summary>
        public static int TOTAL_CRUSH_COUNT = 0;

        /// <summary>
        /// Shared gate for the crush sound: the first crush sound from any instance sets it to
        /// false, and this class never sets it back to true.
        /// </summary>
        public static bool CAN_PLAY_SOUND = true;

        public Vector2 m_Position;

        public Sprite m_DamagedSprite;

        public Sprite m_DestroyedSprite;

        TruckWorld m_ParentWorld;

        AnimatedSprite m_Particles;

        /// <summary>
        /// Ranges from 0 to 2; CollidedWith ignores contacts once it reaches 2, and Reset sets it
        /// back to 0.
        /// </summary>
        int m_NumTimesCrushed;

        public int ID = -1;

        List<float> m_BodyYVals = new List<float>();
        int m_DestroyTimer = -1;

        string m_SoundForCrushableType = "";

        private string m_SpriteName = "car1";

        public TopCrushableObject(int x, int y, string sprite, float zDepth, int scaleX, int id, AceCamera cam, TruckWorld parentWorld)
        {
            ID = id;

            m_ParentWorld = parentWorld;
            m_Position = new Vector2(x, y);

            // Each of the three sprites is anchored at its bottom-left corner, or bottom-right
            // when flipped, so the given point marks the image's bottom edge; position and scale
            // both use PhysWorld.m_Scale.
            m_Sprite = GraphicsManager.Manager.CreateSprite(sprite);
            if (m_Sprite != null)
            {
                m_Sprite.m_LayerDepth = zDepth;
                m_Sprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                m_Sprite.m_Origin = new Vector2(0, m_Sprite.GetBounds().Height);
                m_Sprite.SpriteCamera = cam;

                if (scaleX == -1)
                {
                    m_Sprite.m_SpriteEffect = SpriteEffects.FlipHorizontally;
                    m_Sprite.m_Origin = new Vector2(m_Sprite.GetBounds().Width, m_Sprite.GetBounds().Height);
                }

                m_Sprite.m_Scale = PhysWorld.m_Scale;

                if (parentWorld.m_ScreenNodeList != null)
                {
                    parentWorld.m_ScreenNodeList.Add(m_Sprite);
                }
            }

            // Damaged and destroyed states use the sprite name plus the suffixes crush1 and crush2
            // and start hidden; CollidedWith toggles their visibility.
            m_DamagedSprite = GraphicsManager.Manager.CreateSprite(sprite + "crush1");
            if (m_DamagedSprite != null)
            {
                m_DamagedSprite.m_LayerDepth = zDepth;
                m_DamagedSprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                m_DamagedSprite.m_Origin = new Vector2(0, m_DamagedSprite.GetBounds().Height);
                m_DamagedSprite.SetVisible(false);
                m_DamagedSprite.SpriteCamera = cam;

                if (scaleX == -1)
                {
                    m_DamagedSprite.m_SpriteEffect = SpriteEffects.FlipHorizontally;
                    m_DamagedSprite.m_Origin = new Vector2(m_DamagedSprite.GetBounds().Width, m_DamagedSprite.GetBounds().Height);
                }

                m_DamagedSprite.m_Scale = PhysWorld.m_Scale;

                if (parentWorld.m_ScreenNodeList != null)
                {
                    parentWorld.m_ScreenNodeList.Add(m_DamagedSprite);
                }
            }

            m_DestroyedSprite = GraphicsManager.Manager.CreateSprite(sprite + "crush2");
            if (m_DestroyedSprite != null)
            {
                m_DestroyedSprite.m_LayerDepth = zDepth;
                m_DestroyedSprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                m_DestroyedSprite.m_Origin = new Vector2(0, m_DestroyedSprite.GetBounds().Height);
                m_DestroyedSprite.SetVisible(false);
                m_DestroyedSprite.SpriteCamera = cam;

                if (scaleX == -1)
                {
                    m_DestroyedSprite.m_SpriteEffect = SpriteEffects.FlipHorizontally;
                    m_DestroyedSprite.m_Origin = new Vector2(m_DestroyedSprite.GetBounds().Width, m_DestroyedSprite.GetBounds().Height);
                }

                m_DestroyedSprite.m_Scale = PhysWorld.m_Scale;

                if (parentWorld.m_ScreenNodeList != null)
                {
                    parentWorld.m_ScreenNodeList.Add(m_DestroyedSprite);
                }
            }

            m_SpriteName = sprite;
            // The sprite name is the only thing that selects the particle animation and the crush
            // sound: cars and limos share the smoke effect, j_hut1 and i_ice-igloo1 get their own,
            // and any other name assigns neither.
            switch (sprite)
            {
                case "car1": MakeSmokeAnimation(); break;
                case "car2": MakeSmokeAnimation(); break;
                case "car3": MakeSmokeAnimation(); break;
                case "car4": MakeSmokeAnimation(); break;
                case "car5": MakeSmokeAnimation(); break;
                case "j_car1": MakeSmokeAnimation(); break;
                case "j_car2": MakeSmokeAnimation(); break;
                case "j_car3": MakeSmokeAnimation(); break;
                case "j_car4": MakeSmokeAnimation(); break;
                case "j_car5": MakeSmokeAnimation(); break;
                case "i_car1": MakeSmokeAnimation(); break;
                case "i_car2": MakeSmokeAnimation(); break;
                case "i_car3": MakeSmokeAnimation(); break;
                case "i_car4": MakeSmokeAnimation(); break;
                case "i_car5": MakeSmokeAnimation(); break;
                case "j_hut1": MakeHutAnimation(); break;
                case "limo1": MakeSmokeAnimation(); break;
                case "limo2": MakeSmokeAnimation(); break;
                case "i_ice-igloo1": MakeIceAnimation(); break;
            }

            // The burst is offset by 50 in X and -20 in Y from the sprite position (both times
            // m_Scale), drawn at layer depth 1 and 1.25 times the scale, and stays hidden until a
            // crush.
            m_Particles.SetVisible(false);
            m_Particles.m_Position = m_Sprite.m_Position + new Vector2(50 * PhysWorld.m_Scale, -20 * PhysWorld.m_Scale);
            m_Particles.m_LayerDepth = 1;
            m_Particles.m_Scale = 1.25f * PhysWorld.m_Scale;
            m_Particles.SpriteCamera = cam;

            if (parentWorld.m_ScreenNodeList != null)
            {
                parentWorld.m_ScreenNodeList.Add(m_Particles);
            }
        }

        public void AddPhysics(List<Vector2> vectorList, TruckWorld parent)
        {
            // Each consecutive pair of outline points, offset by the prop's position, becomes one
            // static line body. Equal neighbours are skipped so no zero-length edge is built, e.g.
            // points A, A, B yield a single body from A to B.
            for (int i = 1; i < vectorList.Count; ++i)
            {
                if (vectorList[i - 1] != vectorList[i])
                {
                    Body b = parent.ConstructStaticLineBody(vectorList[i - 1].X + m_Position.X, vectorList[i - 1].Y + m_Position.Y, vectorList[i].X + m_Position.X, vectorList[i].Y + m_Position.Y);
                    b.SetUserData(this);

                    // Both lists are appended together, so the same index in each refers to one
                    // edge.
                    m_BodyYVals.Add(b.GetWorldCenter().Y);
                    m_CrushableBodies.Add(b);
                }
            }
        }

        public void Reset()
        {
            m_Sprite.SetVisible(true);
            m_DamagedSprite.SetVisible(false);
            m_DestroyedSprite.SetVisible(false);

            // Only Y is restored to the value recorded in AddPhysics; X stays as it is and
            // rotation is set to 0, undoing the Y offsets applied by UpdatePosition.
            for (int i = 0; i < m_CrushableBodies.Count; ++i)
            {
                Body b = m_CrushableBodies[i];
                Vector2 pos = b.Position;
                if (m_SpriteName == "j_hut1")
                {
                    pos.Y = m_BodyYVals[i];
                }
                else if (m_SpriteName == "i_ice-igloo1")
                {
                    pos.Y = m_BodyYVals[i];
                } 
                else
                {
                    pos.Y = m_BodyYVals[i];
                }
                b.SetTransform(pos, 0);
            }

            m_NumTimesCrushed = 0;
        }

        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
            if (m_NumTimesCrushed < 2)
            {
                // A contact counts as a crush only when either body's Y velocity exceeds 0.5;
                // slower touches leave the prop unchanged.
                if (fixtureA.GetBody().GetLinearVelocity().Y > 0.5f || fixtureB.GetBody().GetLinearVelocity().Y > 0.5f)
                {
                    m_NumTimesCrushed++;
                    m_Sprite.SetVisible(false);
                    m_DamagedSprite.SetVisible(true);

                    m_DestroyTimer = 0;

                    m_ParentWorld.AdjustScore(1);

                    // Because CAN_PLAY_SOUND is static, one crush sound silences the crush sounds
                    // of every other instance for as long as the flag stays false.
                    if (CAN_PLAY_SOUND)
                    {
                        AudioManager.Manager.PlaySoundEffect(m_SoundForCrushableType);
                        CAN_PLAY_SOUND = false;
                    }

                    // The second crush switches to the destroyed sprite, while the first shows the
                    // damaged one; both restart the particle burst.
                    if(m_NumTimesCrushed == 2)
                    {
                        m_Particles.SetVisible(true);
                        m_Particles.PlayOnce();
                        m_DamagedSprite.SetVisible(false);
                        m_DestroyedSprite.SetVisible(true);
                    }
                    else
                    {
                        m_Particles.SetVisible(true);
                        m_Particles.PlayOnce();
                        m_DamagedSprite.SetVisible(true);
                        m_DestroyedSprite.SetVisible(false);
                    }
                    TOTAL_CRUSH_COUNT += 1;
                    // Every sixth crush across all props, e.g. totals 6, 12 and 18, plays an extra
                    // sound.
                    if (TOTAL_CRUSH_COUNT % 6 == 0)
                    {
                        AudioManager.Manager.PlaySoundEffect("sfx/yeah_2");
                    }
                    // Runs after the count is raised, so the offset uses the new crush number.
                    UpdatePosition();
                }
            }
        }

        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }

        public override void Update(float dTime)
        {
            if (m_Particles != null)
            {
                // Hides the burst once it reaches its last frame index; CollidedWith shows it
                // again and calls PlayOnce.
                if (m_Particles.m_Frame == m_Particles.GetNumFrames() - 1)
                {
                    m_Particles.SetVisible(false);
                }
            }
        }

        private void UpdatePosition()
        {
            // Moves bodies from their current Y, not from the recorded one, so the offsets add up:
            // for a car the first crush passes 7 / m_Scale to PhysWorld.PTM and the second passes
            // 14 / m_Scale.
            foreach(Body b in m_CrushableBodies)
            {
                Vector2 destination = b.Position;
                // Huts use 15, igloos 11 and all other props 7 per crush count as the base step
                // given to PhysWorld.PTM.
                if (m_SpriteName == "j_hut1")
                {
                    destination.Y += PhysWorld.PTM((15.0f / PhysWorld.m_Scale) * m_NumTimesCrushed);
                }
                else if (m_SpriteName == "i_ice-igloo1")
                {
                    destination.Y += PhysWorld.PTM((11.0f / PhysWorld.m_Scale) * m_NumTimesCrushed);
                }
                else
                {
                    destination.Y += PhysWorld.PTM((7.0f / PhysWorld.m_Scale) * m_NumTimesCrushed);
                }
                b.SetTransform(destination, 0);
            }
        }

        public override void Destroy()
        {
        }

        private void MakeSmokeAnimation()
        {
            // Car and limo effect: ten frame names, with the first and last repeated, plus the
            // crush sound key that CollidedWith plays.
            m_Particles = GraphicsManager.Manager.CreateAnimatedSprite(new string[]
                             {
                                 "smokeEffect0001",
                                 "smokeEffect0001",
                                 "smokeEffect0002",
                                 "smokeEffect0003",
                                 "smokeEffect0004",
                                 "smokeEffect0005",
                                 "smokeEffect0006",
                                 "smokeEffect0007",
                                 "smokeEffect0008",
                                 "smokeEffect0008"
                             });
            m_SoundForCrushableType = "sfx/carCrush";
        }

        private void MakeHutAnimation()
        {
            // Hut effect: fifteen frame names, with the first and last repeated, plus the hut
            // crush sound key.
            m_Particles = GraphicsManager.Manager.CreateAnimatedSprite(new string[]
                             {
                                 "j_hut_anims_effect0001",
                                 "j_hut_anims_effect0001",
                                 "j_hut_anims_effect0002",
                                 "j_hut_anims_effect0003",
                                 "j_hut_anims_effect0004",
                                 "j_hut_anims_effect0005",
                                 "j_hut_anims_effect0006",
                                 "j_hut_anims_effect0007",
                                 "j_hut_anims_effect0008",
                                 "j_hut_anims_effect0009",
                                 "j_hut_anims_effect0010",
                                 "j_hut_anims_effect0011",
                                 "j_hut_anims_effect0012",
                                 "j_hut_anims_effect0013",
                                 "j_hut_anims_effect0013"
                             });
            m_SoundForCrushableType = "sfx/hutCrush";
        }

        private void MakeIceAnimation()
        {
            // Igloo effect: fifteen frame names, with the first and last repeated, plus the ice
            // crush sound key.
            m_Particles = GraphicsManager.Manager.CreateAnimatedSprite(new string[]
                             {
                                 "i_igloo_effect0001",
                                 "i_igloo_effect0001",
                                 "i_igloo_effect0002",
                                 "i_igloo_effect0003",
                                 "i_igloo_effect0004",
                                 "i_igloo_effect0005",
                                 "i_igloo_effect0006",
                                 "i_igloo_effect0007",
                                 "i_igloo_effect0008",
                                 "i_igloo_effect0009",
                                 "i_igloo_effect0010",
                                 "i_igloo_effect0011",
                                 "i_igloo_effect0012",
                                 "i_igloo_effect0013",
                                 "i_igloo_effect0013"
                             });
            m_SoundForCrushableType = "sfx/iceCrush";
        }
    }
}
