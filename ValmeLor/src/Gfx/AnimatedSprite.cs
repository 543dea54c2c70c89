/*
 * Draws one frame of a strip of sub-textures through a SpriteBatch, and steps through the strip
 * once for each PlayOnce. Update adds elapsed time to a timer and advances m_Frame each time the
 * timer passes AnimationSpeed. Playback stops after the last texture. Draw and GetBounds both use
 * the texture at m_Frame minus m_AnimationDelay, and fall back to frame 0 while that index is
 * negative.
 */
using ValmeLor.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace ValmeLor.Gfx
{
	public class AnimatedSprite : IDrawableNode
	{
		/// <summary>
		/// Counts every Draw call that rendered, summed over all sprites; nothing here resets it.
		/// </summary>
		public static int DRAW_COUNT = 0;
		public Boolean m_VerticalTiling { get; set; }
		/// <summary>
		/// Time gathered since the last frame step, in the units of dTime, truncated to whole units
		/// on each Update.
		/// </summary>
		private int m_AnimationTimer;

		public Vector2 m_Origin { get; set; }
		public int m_Frame { get; set; }
		/// <summary>
		/// The drawn index is m_Frame minus this value, so it holds the first texture for that many
		/// steps before the strip starts to advance.
		/// </summary>
		public int m_AnimationDelay { get; set; }
		public int AnimationSpeed { get; set; }
		public AceCamera SpriteCamera { get; set; }
		private Boolean m_Playing;

		public Vector2 m_Position { get; set; }
		public float m_Rotation { get; set; }
		public float m_Scale { get; set; }
		public Vector2 m_ScaleWH { get; set; }
		public Color m_Color { get; set; }
		public Boolean m_Active { get; set; }
		public SpriteEffects m_SpriteEffect { get; set; }
		public float m_LayerDepth { get; set; }
		
		private SubTexture[] m_Texture;

		public AnimatedSprite(SubTexture[] textures, Vector2 position, float rotation, float scale, float layerDepth)
		{
			m_Texture = textures;

			m_Position = position;
			m_Rotation = rotation;
			m_Scale = scale;
			m_LayerDepth = layerDepth;

			// textures must hold at least one entry. The origin is the centre of frame 0 and is
			// never recomputed; integer division drops half a pixel, so a width of 33 gives 16.
			m_Origin = new Vector2(textures[0].Dimensions.Width / 2, textures[0].Dimensions.Height / 2);

			m_Active = true;
			m_SpriteEffect = SpriteEffects.None;

			m_ScaleWH = new Vector2(1.0f, 1.0f);
			m_Color = Color.White;
			AnimationSpeed = 66;
	}

		public void Draw(SpriteBatch sb)
		{
			// With a parent set, the sprite is drawn at the parent's position and its own
			// m_Position is ignored; the camera position is then subtracted.
			Vector2 parentPos = m_ParentNode != null ? m_ParentNode.m_Position : this.m_Position;
			if (SpriteCamera != null) parentPos -= SpriteCamera.Position;

			if (m_Active)
			{
				// Example: m_Frame 1 with m_AnimationDelay 3 gives -2, so frame 0 is drawn.
				if (m_Frame - m_AnimationDelay >= 0)
				{
					sb.Draw(	m_Texture[m_Frame - m_AnimationDelay].Texture, 
								parentPos, 
								m_Texture[m_Frame - m_AnimationDelay].Dimensions,
								m_Color, 
								m_Rotation, 
								m_Origin,
								m_ScaleWH * m_Scale, 
								m_SpriteEffect, 
								m_LayerDepth);
				}
				else
				{
					sb.Draw(m_Texture[0].Texture,
								parentPos,
								m_Texture[0].Dimensions,
								m_Color,
								m_Rotation,
								m_Origin,
								m_ScaleWH * m_Scale,
								m_SpriteEffect,
								m_LayerDepth);
				}

				DRAW_COUNT++;
			}
		}

		public Rectangle GetBounds()
		{
			if (m_Frame - m_AnimationDelay >= 0)
			{
				// Uses the sprite's own m_Position, not the parent's or the camera-shifted one,
				// and scales only by m_Scale, without m_ScaleWH or rotation.
				return new Rectangle((int) (m_Position.X - m_Origin.X), (int) (m_Position.Y - m_Origin.Y), (int) (m_Texture[m_Frame - m_AnimationDelay].Dimensions.Width * m_Scale), (int) (m_Texture[m_Frame - m_AnimationDelay].Dimensions.Height * m_Scale));
			}
			else
			{
				return new Rectangle((int) (m_Position.X - m_Origin.X), (int) (m_Position.Y - m_Origin.Y), (int) (m_Texture[0].Dimensions.Width * m_Scale), (int) (m_Texture[0].Dimensions.Height * m_Scale));
			}
		}

		public void Destroy()
		{
			// After this only GetNumFrames still works; the other members index m_Texture.
			m_Texture = null;
		}

		public IDrawableNode m_ParentNode { get; set; }

		public void SetParentNode(IDrawableNode node)
		{
			m_ParentNode = node;
		}

		public void Update(float dTime)
		{
			if (m_Playing)
			{
				// dTime is truncated before it is added, so a call with 0.9 adds nothing.
				m_AnimationTimer += (int) dTime;

				// The test is strictly greater: with AnimationSpeed 66 and steps of 16, the frame
				// advances on the fifth call (80), not the fourth (64).
				if (m_AnimationTimer > AnimationSpeed)
				{
					m_AnimationTimer = 0;
					m_Frame++;

					// Reaching one past the last texture index rewinds to frame 0 and stops, so
					// each texture is shown once per run.
					if (m_Frame - m_AnimationDelay == m_Texture.Length)
					{
						m_Frame = 0;
						m_Playing = false;
					}
				}
			}
		}

		public void SetVisible(Boolean flag)
		{
			m_Active = flag;
		}

		public void PlayOnce()
		{
			// A call during playback is ignored rather than restarting the animation.
			if (!m_Playing)
			{
				m_Frame = 0;
				m_Playing = true;
				m_AnimationTimer = 0;
			}
		}

		public int GetNumFrames()
		{
			return (m_Texture != null ? m_Texture.Length : 0);
		}

		public override String ToString()
		{
			// Names the sprite after its first texture.
			return m_Texture[0].Name;
		}
	}
}
