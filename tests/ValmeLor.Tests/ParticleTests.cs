/*
 * Drives emitters directly with millisecond update times and a plain list as their node list. The
 * tests check when particles are released, how they move under velocity and gravity, when they are
 * hidden, and where fired particles start. Smoke particles are read by reflection to check how
 * they fade and are removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using ValmeLor.Gfx;
using ValmeLor.Gfx.Particles;
using Xunit;

namespace ValmeLor.Tests
{
    [Collection("Engine")]
    public class ParticleTests
    {
        public ParticleTests(EngineFixture engine)
        {
        }

        [Fact]
        public void AnEmitterReleasesMovesAndHidesItsParticles()
        {
            var nodes = new List<IDrawableNode>();
            var emitter = new ParticleEmitter(new Vector2(100, 100), new Vector2(2, 0), Vector2.Zero, 50, 3, 100, "pixel");
            emitter.NodeList = nodes;
            emitter.SetGravity(new Vector2(0, 1));

            // 33 ms is under the 50 given to the constructor, so nothing is released; the second
            // update brings the total to 66 and releases 3 particles.
            emitter.Update(33);
            Assert.Empty(nodes);
            emitter.Update(33);
            Assert.Equal(3, nodes.Count);

            emitter.Update(33);
            emitter.Update(33);
            // Two updates of (2, 0) give x 104; gravity adding 1 to the vertical speed each update
            // moves y by 1 then 2, for 103.
            Assert.Equal(new Vector2(104, 103), nodes[0].m_Position);
            Assert.True(nodes[0].m_Active);

            emitter.Update(33);
            emitter.Update(33);
            // The particles were released 132 ms ago, past the 100 given to the constructor, while
            // at 66 ms they were still active.
            Assert.False(nodes[0].m_Active);
        }

        [Fact]
        public void AFiredParticleIsDrawnWhereItStarts()
        {
            var nodes = new List<IDrawableNode>();
            var emitter = new ParticleEmitter(new Vector2(100, 100), new Vector2(2, 0), Vector2.Zero, 50, 1, 100, "pixel");
            emitter.NodeList = nodes;
            emitter.FireParticles(2, false, 1);
            Assert.Equal(2, nodes.Count);
            Assert.All(nodes, node => Assert.Equal(new Vector2(100, 100), node.m_Position));
        }

        [Fact]
        public void SmokeRisesFadesAndIsDroppedWhenClear()
        {
            var smoke = new SmokeParticleEmitter(100, 100, "pixel");
            smoke.Frequency = 50;
            smoke.Density = 2;
            smoke.ParticleScale = 1;
            smoke.PositionTransform = new Vector2(0, -1);
            smoke.AlphaTransform = -100;
            var particles = (IList)typeof(SmokeParticleEmitter).GetField("m_Particles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(smoke);

            smoke.Update(60);
            Assert.Equal(2, particles.Count);
            var sprite = (Sprite)particles[0].GetType().GetField("m_Sprite").GetValue(particles[0]);
            Assert.Equal(new Vector2(100, 99), sprite.m_Position);
            // Starting from full alpha 255, one update applying -100 gives 155.
            Assert.Equal(155, sprite.m_Color.A);

            smoke.Update(0);
            smoke.Update(0);
            // Zero-time updates still apply the transforms: 155 falls to 55 and then past zero,
            // after which the particles are dropped.
            Assert.Empty(particles);
        }
    }
}
