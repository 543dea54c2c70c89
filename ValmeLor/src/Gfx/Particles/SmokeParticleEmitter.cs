using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
///   Class describing the creation and alteration of smoke particles 
/// </summary>
namespace ValmeLor.Gfx.Particles
{
    //Type of node in scene graph
    //Uses inheritance from parent transformation to transform all particles
    //Uses individual transformation to transform and age each particle with
    //random age
    public class SmokeParticleEmitter : IDrawableNode
    {
        private readonly string m_ParticleName = "";
        private readonly List<SmokeParticle> m_Particles = new List<SmokeParticle>();
        private int m_Timer;

        /// <summary>
        ///   Method to construct the particle and assign the given values. 
        /// </summary>
        public SmokeParticleEmitter(int x, int y, string particleName)
        {
            m_Position = new Vector2(x, y);
            m_ParticleName = particleName;
            Frequency = 1;
        }

        #region Properties

        /// <summary>
        ///   The attached viewport or camera controlling the node 
        /// </summary>
        public AceCamera Camera { get; set; }

        /// <summary>
        ///   Value that controls the movement of each particle over time
        /// </summary>
        public Vector2 PositionTransform { get; set; }

        /// <summary>
        ///   Value that controls the rotation of each particle over time 
        /// </summary>
        public float RotationTransform { get; set; }

        /// <summary>
        ///   Value that controls the scale of each particle over time 
        /// </summary>
        public float ScaleTransform { get; set; }

        /// <summary>
        ///   The drawn and sized value of each particle 
        /// </summary>
        public float ParticleScale { get; set; }

        /// <summary>
        ///   The number of particles created each time particle creation is triggered 
        /// </summary>
        public int Density { get; set; }

        /// <summary>
        ///   The speed at which the particle creation is triggered 
        /// </summary>
        public int Frequency { get; set; }

        /// <summary>
        ///   The change in alpha for each particle over time
        /// </summary>
        public int AlphaTransform { get; set; }

        public float m_Rotation { get; set; }
        public float m_Scale { get; set; }
        public Vector2 m_ScaleWH { get; set; }
        public bool m_Active { get; set; }
        public float m_LayerDepth { get; set; }
        public Color m_Color { get; set; }
        public SpriteEffects m_SpriteEffect { get; set; }
        public Vector2 m_Position { get; set; }
        public IDrawableNode m_ParentNode { get; set; }

        #endregion

        /// <summary>
        ///   Method to iterate through the list of particles and draw them according to their transformation values 
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            // The emitter takes its parent's position each draw, so particles created in the next
            // Update spawn there; particles already alive keep their own positions.
            if (m_ParentNode != null)
            {
                m_Position = m_ParentNode.m_Position;
            }
            foreach (SmokeParticle particle in m_Particles)
            {
                particle.Draw(sb);
            }
        }

        /// <summary>
        ///   Method to assign the parent node property and inherit the parents transformation 
        /// </summary>
        public void SetParentNode(IDrawableNode node)
        {
            m_ParentNode = node;
        }

        /// <summary>
        ///   Method to return a rectangle bounding the entire particle emitter 
        /// </summary>
        public Rectangle GetBounds()
        {
            // The bounds are always empty, so anything hit-testing this node never matches it.
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        ///   Method to clean itself up and remove itself from scene graph 
        /// </summary>
        public void Destroy()
        {
        }

        /// <summary>
        ///   Method to update all child particles over the change in time 
        /// </summary>
        public void Update(float dTime)
        {
            // The elapsed time is truncated to a whole number before it is added, so any
            // fractional part of dTime is dropped each frame; a dTime below 1 adds nothing and
            // never triggers creation.
            m_Timer += (int)dTime;
            // The comparison is strict, so with Frequency 1 a burst is only created once the timer
            // reaches 2. A zero Frequency would never lower the timer and loops forever, and a
            // negative one grows it without end.
            while (m_Timer > Frequency)
            {
                // Each burst adds Density particles; a Density of zero or less creates none but
                // still consumes the timer.
                for (int i = 0; i < Density; i++)
                    CreateParticle();
                m_Timer -= Frequency;
            }
            foreach (SmokeParticle particle in m_Particles)
            {
                particle.Update();
            }
            // Dead particles are removed walking backwards so RemoveAt does not shift the entries
            // still to be checked. This must happen after the foreach above, since removing inside
            // it would throw on the changed list.
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                if (m_Particles[i].Dead)
                {
                    m_Particles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        ///   Method to create a new particle at the given position using the transformation values stored as properties
        /// </summary>
        public void CreateParticle()
        {
            // Each particle gets its own sprite from the graphics manager, which is not destroyed
            // here when the particle dies.
            Sprite particle = GraphicsManager.Manager.CreateSprite(m_ParticleName);
            particle.SpriteCamera = Camera;
            particle.m_Scale = ParticleScale;

            // The transform values are copied into the particle at creation, so later changes to
            // the emitter properties affect only new particles.
            var newParticle = new SmokeParticle(m_Position, particle, PositionTransform, RotationTransform,
                                                ScaleTransform, AlphaTransform);
            m_Particles.Add(newParticle);
        }

        /// <summary>
        ///   Class describing each individual smoke particle and its transformation values and methods
        /// </summary>
        private class SmokeParticle
        {
            private readonly int m_AlphaTransform;
            private readonly Vector2 m_PositionTransform;
            private readonly float m_RotationTransform;
            private readonly float m_ScaleTransform;
            public readonly Sprite m_Sprite;
            public bool Dead;

            /// <summary>
            ///   Method to create the single particle and assign the transformation values to it 
            /// </summary>
            public SmokeParticle(Vector2 pos, Sprite particle, Vector2 posTrans, float rotTrans, float scaleTrans,
                                 int alphaTrans)
            {
                m_Sprite = particle;
                if (m_Sprite != null)
                    m_Sprite.m_Position = pos;

                m_PositionTransform = posTrans;
                m_RotationTransform = rotTrans;
                m_ScaleTransform = scaleTrans;
                m_AlphaTransform = alphaTrans;
                // Every particle starts fully opaque white, whatever the sprite's colour was.
                m_Sprite.m_Color = Color.White;
            }

            /// <summary>
            ///   Method to update each particle over the change in game time
            /// </summary>
            public void Update()
            {
                // spawn at location, change over time;
                m_Sprite.m_Position += m_PositionTransform;
                m_Sprite.m_Rotation += m_RotationTransform;
                m_Sprite.m_Scale += m_ScaleTransform;
                // The alpha step is added to all four channels, so a negative AlphaTransform
                // darkens the colour as it fades. Color's integer constructor clamps each channel
                // to 0..255, so A reaches exactly 0 and stays there.
                m_Sprite.m_Color = (new Color(m_Sprite.m_Color.R + m_AlphaTransform, m_Sprite.m_Color.G + m_AlphaTransform,
                                              m_Sprite.m_Color.B + m_AlphaTransform, m_Sprite.m_Color.A + m_AlphaTransform));
                // A particle only dies when alpha reaches 0, so an AlphaTransform of zero or above
                // keeps it alive and drawn forever.
                if (m_Sprite.m_Color.A == 0)
                {
                    Dead = true;
                }
            }

            /// <summary>
            ///   Method to draw each particle 
            /// </summary>
            public void Draw(SpriteBatch sb)
            {
                m_Sprite.Draw(sb);
            }
        }
    }
}
