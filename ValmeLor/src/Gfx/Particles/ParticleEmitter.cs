/*
 * Spawns and manages sprite-backed particles around a position. Update advances every live
 * particle, drops the dead ones, and while Running adds Density particles each time accumulated
 * time passes Frequency. FireParticles adds a burst on demand. Each new particle gets a sprite
 * from the graphics manager, placed at a random offset within Variance of the position; when
 * NodeList is set, the sprite is also added there. Draw draws the particles in list order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Particles
{
    // Particle emtiting object, can (and most likely, will) be multiple
    // client code emnvelops
    public class ParticleEmitter
    {
        /// <summary>
        /// These initial values are always replaced by the constructor arguments.
        /// </summary>
        private readonly short m_Density = 1;
        private readonly short m_Frequency = 1000;
        private readonly long m_ParticleTime;
        private readonly List<Particle> m_Particles;
        private readonly Random m_Randomizer;
        private readonly string m_Texture;
        private readonly Vector2 m_Velocity;
        private Vector2 m_Gravity;
        private Vector2 m_Position;
        /// <summary>
        /// Time accumulated since the last spawn; it is compared against m_Frequency.
        /// </summary>
        private long m_Time;
        private Vector2 m_Variance;

        public ParticleEmitter(Vector2 position, Vector2 velocity, Vector2 variance, short frequency, short density,
                               long particleAliveTime, string texture)
        {
            m_Position = position;
            m_Velocity = velocity;
            m_Frequency = frequency;
            m_Density = density;
            m_Variance = variance;
            m_ParticleTime = particleAliveTime;
            m_Texture = texture;

            Running = true;
            Scale = 1.0f;

            m_Randomizer = new Random();
            m_Particles = new List<Particle>();
        }

        public bool Running { get; set; }
        public float Scale { get; set; }
        public float LayerDepth { get; set; }
        public Color Colour { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// Null by default, in which case spawned sprites are held only by their particles.
        /// </summary>
        public List<IDrawableNode> NodeList { get; set; }

        public void SetGravity(Vector2 gravity)
        {
            m_Gravity = gravity;
        }

        public void SetPosition(Vector2 position)
        {
            m_Position = position;
        }

        public void Update(float dTime)
        {
            // Update all particles
            foreach (var particle in m_Particles)
            {
                particle.Update(dTime);
            }

            // Have the particles wander back and cleanup dead particles
            for (var i = m_Particles.Count - 1; i >= 0; i--)
            {
                if (m_Particles[i].IsDead())
                {
                    m_Particles.RemoveAt(i);
                }
            }

            // If Particle emitter is running, attempt to add particles to list
            if (Running)
            {
                // Existing particles keep updating even when Running is false; only spawning
                // stops. The cast drops fractions, e.g. 16.7 adds 16, and with frequency 1000 the
                // 63rd such update reaches 1008 and spawns, and the overshoot is discarded by the
                // reset to 0.
                m_Time += (long) dTime;
                if (m_Time > m_Frequency)
                {
                    m_Time = 0L;
                    // Density define how many particles at any given call to be added

                    for (var j = 0; j < m_Density; j++)
                    {
                        // Offset example: variance X of 5 gives Next(10), 0 to 9, minus 5, so -5
                        // to +4 around the position; a variance of 0 gives Next(0), which is 0.
                        var x = m_Position.X + m_Randomizer.Next((int) (m_Variance.X*2)) - (int) m_Variance.X;
                        var y = m_Position.Y + m_Randomizer.Next((int) (m_Variance.Y*2)) - (int) m_Variance.Y;
                        var sprite = GraphicsManager.Manager.CreateSprite(m_Texture);
                        sprite.m_Scale = Scale;
                        sprite.m_LayerDepth = LayerDepth;

                        if (NodeList != null)
                        {
                            NodeList.Add(sprite);
                        }

                        var part = new Particle(new Vector2(x, y), m_Velocity, m_Gravity, m_ParticleTime, sprite);
                        part.Rotation = Rotation;
                        m_Particles.Add(part);
                    }
                }
            }
        }

        public void FireParticles(int numParticles, bool random, float speed)
        {
            for (var j = 0; j < numParticles; j++)
            {
                var x = m_Position.X + m_Randomizer.Next((int) (m_Variance.X*2)) - (int) m_Variance.X;
                var y = m_Position.Y + m_Randomizer.Next((int) (m_Variance.Y*2)) - (int) m_Variance.Y;
                var sprite = GraphicsManager.Manager.CreateSprite(m_Texture);
                sprite.m_Scale = Scale;
                sprite.m_LayerDepth = LayerDepth;
                sprite.m_Color = Colour;

                if (NodeList != null)
                {
                    NodeList.Add(sprite);
                }

                // Random mode ignores m_Velocity: x is the difference of two values in [0,1), so
                // within (-1,1); y is in (-1,0] and never positive; both are then scaled by speed,
                // and rotation lies within (-10,10).
                if (random)
                {
                    var part = new Particle(new Vector2(x, y),
                                            new Vector2((float) (m_Randomizer.NextDouble() - m_Randomizer.NextDouble()),
                                                        (float) (-m_Randomizer.NextDouble()))*speed, m_Gravity, m_ParticleTime, sprite);
                    part.Rotation = ((float) (m_Randomizer.NextDouble() - m_Randomizer.NextDouble()))*10f;
                    m_Particles.Add(part);
                }
                else
                {
                    // Non-random mode scales the constructor velocity by speed and uses the shared
                    // Rotation.
                    var part = new Particle(new Vector2(x, y), m_Velocity*speed, m_Gravity, m_ParticleTime, sprite);
                    part.Rotation = Rotation;
                    m_Particles.Add(part);
                }
            }
        }

        public void Draw()
        {
            foreach (var particle in m_Particles)
            {
                particle.Draw();
            }
        }
    }
}
