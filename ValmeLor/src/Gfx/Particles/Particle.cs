using System;
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Particles
{
	internal class Particle
	{
		readonly Vector2 m_Gravity;
		private readonly long m_Timeout = 1000;
		private readonly Sprite m_Sprite;

		private Boolean m_Expired;
		private Vector2 m_Position;
		private long m_TimeAlive;
		private Vector2 m_Velocity;
		public float Rotation;

		public Particle(Vector2 position, Vector2 velocity, Vector2 gravity, long timeAlive, Sprite sprite)
		{
			m_Position = position;
			m_Velocity = velocity;
			m_Timeout = timeAlive;
			m_Sprite = sprite;
			m_Sprite.m_Position = position;
			m_Gravity = gravity;
		}

		public Boolean IsDead()
		{
			return m_Expired;
		}

		public void Update(float dTime)
		{
			if (!m_Expired)
			{
				// dTime is truncated to whole units before it is added.
				m_TimeAlive += (long) dTime;

				// The frame on which a particle expires does not move it, and hides its sprite: the
				// emitter drops the particle straight after this call.
				if (m_TimeAlive > m_Timeout)
				{
					m_Expired = true;
					m_Sprite.SetVisible(false);
					return;
				}

				// Gravity and velocity are applied once per call and are not scaled by dTime.
				m_Velocity += m_Gravity;
				m_Position += m_Velocity;

				m_Sprite.m_Position = m_Position;
				// Rotation is a spin added to the sprite on every update.
				m_Sprite.m_Rotation += Rotation;
			}
			else
			{
				m_Sprite.SetVisible(false);
			}
		}

		public void Draw()
		{
		}
	}
}
