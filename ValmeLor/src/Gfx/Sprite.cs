/*
 * Draws one texture region as a node that may sit under a parent node and a camera, with an
 * optional simple on-screen cull and horizontal tiling. Draw adds the parent's position and
 * subtracts the camera's, then tests the result against an 800 by 480 area when the shared static
 * CullMethod is BASIC. It then issues one batch call, or, once SetTiled has set a repeat width, a
 * row of copies plus an end slice. The static DrawCount totals texture draws across all sprites.
 * EnableMotionBlur keeps one snapshot of the transform per repetition, all taken when it is
 * called.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ValmeLor.Utility;
#endregion

namespace ValmeLor.Gfx
{
	public class Sprite : IDrawableNode
	{
		#region --Properties--

		public static CullingMethod CullMethod = CullingMethod.BASIC;
		/// <summary>
		/// Static counter shared by every sprite and raised once per texture draw call; the debug
		/// box is not counted.
		/// </summary>
		public static int DrawCount = 0;
		
		public Vector2 m_Position { get; set; }
		public float m_Rotation { get; set; }
		public float m_Scale { get; set; }
		public Vector2 m_ScaleWH { get; set; }
		public Color m_Color { get; set; }
		public bool m_Active { get; set; }
		public SpriteEffects m_SpriteEffect { get; set; }
		public bool m_VerticalTiling { get; set; }
		public Vector2 m_Origin { get; set; }
		
		public float m_LayerDepth { get; set; }
		
		public AceCamera SpriteCamera { get; set; }
		
		private readonly SubTexture m_Texture;
		public bool DrawingBox;
		private readonly Color m_DebugBoxColour;
		
		private bool m_Tiled = false;
		
		private int m_RepeatWidth = 0;

		//Motion blur
		private int m_MotionBlurRepetitions = 0;
		private int m_MotionBlurTimer = 0;
		private int m_MotionBlurTimeBetweenFrames = 100;
		private int m_MotionBlurBaseAlpha = 10;
		private bool m_MotionBlurTrackingCamera = false;
		private MotionTransform[] m_MotionBlurTransforms;

		private Vector2 m_FinalPosition = new Vector2();
		
		private static readonly Random rnd = new Random();
		
		#endregion

		#region --Methods--

		public Sprite(SubTexture texture, Vector2 position, float rotation,	float scale, float layerDepth)
		{
			m_Texture = texture;
			
			m_Position = position;
			m_Rotation = rotation;
			m_Scale = scale;
			m_LayerDepth = layerDepth;
			
			// Origin is the region's centre using integer division, so a 65-pixel-wide region gets
			// 32, not 32.5.
			m_Origin = new Vector2(texture.Dimensions.Width/2, texture.Dimensions.Height/2);
			
			m_Active = true;
			
			m_SpriteEffect = SpriteEffects.None;
			m_ScaleWH = new Vector2(1, 1);
			m_Color = Color.White;

			// Each channel is 0 to 99 out of 255 with alpha 50, so every sprite gets its own
			// faint, dark debug box colour.
			m_DebugBoxColour = new Color(rnd.Next(100), rnd.Next(100), rnd.Next(100), 50);
		}
		
		public void SetVisible(bool flag)
		{
			m_Active = flag;
		}
		
		/// <summary>
		/// A zero or negative width both hides the sprite and leaves tiling off; any positive width
		/// turns visibility back on, even after SetVisible(false).
		/// </summary>
		public void SetTiled(int width)
		{
			m_RepeatWidth = width;
			
			if (width < 1)
				SetVisible(false);
			else
				SetVisible(true);
			
		}
		
		/// <summary>
		/// Top-left is the local position minus the unscaled origin, while the size is scaled;
		/// parent and camera offsets are not applied here.
		/// </summary>
		public Rectangle GetBounds()
		{
			return (new Rectangle((int)(m_Position.X - m_Origin.X),
			                      (int)(m_Position.Y - m_Origin.Y),
			                      (int)(m_Texture.Dimensions.Width*m_Scale),
			                      (int)(m_Texture.Dimensions.Height*m_Scale)));
			
		}
		
		public void Draw(SpriteBatch sb)
		{
			
			m_FinalPosition = m_ParentNode != null ? m_Position + m_ParentNode.m_Position : m_Position;

			if (SpriteCamera != null)
				m_FinalPosition -= SpriteCamera.Position;

			bool visible = true;
			if (CullMethod == CullingMethod.BASIC)
			{
				//If we're drawing it in a tiled fashion we don't want to cull it because it'll do complex calculations, this is relatively simple. 
				//This hack works, but if we ever stretch or shrink the texture along the X axis it'll get shitty.
				var bounds = GetBounds();
				// Sprites larger than these sizes skip the intersect test and are always drawn,
				// and no debug box is drawn for them.
				if (bounds.Width > 600 || bounds.Height > 240)
					visible = true;
				else
				{
					//I only wanted to do this if it's drawing in relation to a camera (menu stuff draws normally as it is..)
					if (SpriteCamera != null)
					{
						// Camera-relative sprites are tested at their screen position; without a
						// camera the local-position bounds from GetBounds are tested.
						bounds.X = (int)this.m_FinalPosition.X - (int)m_Origin.X;
						bounds.Y = (int)this.m_FinalPosition.Y - (int)m_Origin.Y;
					}

					if (bounds.ExpandRectangle(200).Intersects(new Rectangle(0, 0, 800, 480).ExpandRectangle(200)))
						visible = true;
					else
						visible = false;

					if (DrawingBox)
						sb.Draw(GraphicsManager.Manager.GetPixelTexture(), bounds, new Rectangle(0, 0, 1, 1),
						        m_DebugBoxColour, 0.0f, Vector2.Zero, SpriteEffects.None, 1);
				}
			}
			
			if (visible && m_Active)
			{
				if (m_RepeatWidth > 0)
				{
					int i = 0;
					
					//The remainder is less than the texture width so it won't pop out the back of it when drawing (should draw a slice of the end)
					if ((m_RepeatWidth / m_Texture.Dimensions.Width) <= 0)
					{
						sb.Draw(m_Texture.Texture, m_FinalPosition,
						        new Rectangle(m_Texture.Dimensions.X, m_Texture.Dimensions.Y, m_RepeatWidth, m_Texture.Dimensions.Height),
						        m_Color, m_Rotation,
						        m_Origin + new Vector2((m_RepeatWidth / 2) - (m_Texture.Dimensions.Width / 2), 0),
						        m_ScaleWH * m_Scale, m_SpriteEffect, m_LayerDepth);
						DrawCount++;
					}
					else
					{
						// Full copies come first, each with origin X stepped by one texture width.
						// Width 64 and repeat 150 give 2 copies, with offsets 75 - 0 - 32 = 43 and
						// 75 - 64 - 32 = -21.
						for (i = 0; i < (m_RepeatWidth / m_Texture.Dimensions.Width); i++)
						{
							sb.Draw(m_Texture.Texture, m_FinalPosition, m_Texture.Dimensions, m_Color, m_Rotation,
							        m_Origin + new Vector2(((m_RepeatWidth / 2) - (i * m_Texture.Dimensions.Width) - m_Texture.Dimensions.Width / 2), 0), m_ScaleWH * m_Scale,
							        m_SpriteEffect, m_LayerDepth);
							DrawCount++;
						}
						// The loop leaves i at the copy count, so the end slice of repeat % width
						// pixels (22 in that example) comes next, at offset 75 - 128 - 32 = -85.
						sb.Draw(m_Texture.Texture, m_FinalPosition, new Rectangle(m_Texture.Dimensions.X, m_Texture.Dimensions.Y, m_RepeatWidth % m_Texture.Dimensions.Width, m_Texture.Dimensions.Height), m_Color, m_Rotation,
						         m_Origin + new Vector2(((m_RepeatWidth / 2) - (i * m_Texture.Dimensions.Width) - m_Texture.Dimensions.Width / 2), 0), m_ScaleWH * m_Scale,
						         m_SpriteEffect, m_LayerDepth);
						DrawCount++;
					}
					
				}
				else
				{
					sb.Draw(m_Texture.Texture, m_FinalPosition, m_Texture.Dimensions, m_Color, m_Rotation, m_Origin, m_ScaleWH * m_Scale, m_SpriteEffect, m_LayerDepth);
					DrawCount++;
				}
			}
		}
		
		public override string ToString()
		{
			return m_Texture.Name;
		}

		public void Destroy()
		{
		}

		public IDrawableNode m_ParentNode { get; set; }

		public void SetParentNode(IDrawableNode node)
		{
			m_ParentNode = node;
		}

		public void Update(float dTime)
		{
		}

		/// <summary>
		/// Stores one snapshot per repetition, each starting from the current position, rotation
		/// and scale. A negative count makes the array allocation throw.
		/// </summary>
		public void EnableMotionBlur(int repetitions, int frameDelay, bool trackingCam)
		{
			m_MotionBlurRepetitions = repetitions;
			
			m_MotionBlurTransforms = new MotionTransform[repetitions];
			
			for (int i = 0; i < m_MotionBlurRepetitions; i++)
			{
				m_MotionBlurTransforms[i] = new MotionTransform(m_Position, m_Rotation, m_Scale);
			}

			m_MotionBlurTimeBetweenFrames = frameDelay;
			m_MotionBlurTrackingCamera = trackingCam;
		}

		/// <summary>
		/// Clears the snapshots and resets the count, so the loop bound matches the null array.
		/// </summary>
		public void DisableMotionBlur()
		{
			for (int i = 0; i < m_MotionBlurRepetitions; i++)
			{
				m_MotionBlurTransforms[i] = null;
			}
			
			m_MotionBlurTransforms = null;
			m_MotionBlurRepetitions = 0;
		}

		private class MotionTransform
		{
			public Vector2 pos;
			public float rot;
			public float scale;
			
			public MotionTransform(Vector2 _pos, float _rot, float _scale)
			{
				pos = _pos;
				rot = _rot;
				scale = _scale;
			}
		}
		
		#endregion
	}
}
