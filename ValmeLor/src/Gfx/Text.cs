/*
 * Draws a string as a drawable node, splitting it on '/' into lines stacked downward and giving
 * each line an optional outline made of offset copies. Position is the local position plus the
 * parent's, minus the camera's, as for sprites. The font is looked up by FontIndex through the
 * graphics manager each time it is measured or drawn. Draw recomputes the origin for each line
 * from Alignment. DRAW_COUNT totals drawn lines across all text nodes.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace ValmeLor.Gfx
{
	public class Text : IDrawableNode
	{
		#region --Properties--

		/// <summary>
		/// Counts lines drawn, not DrawString calls, so an outlined line still adds only one.
		/// </summary>
		public static int DRAW_COUNT = 0;
		
		public int FontIndex { get; set; }
		public String m_Text = "";
		public Vector2 m_Origin { get; set; }
		
		public AceCamera SpriteCamera { get; set; }

		public int Alignment { get; set; }
		
		public int m_OutlineDetail { get; set; }
		public Color m_OutlineColor { get; set; }
		
		
		public Vector2 m_Position { get; set; }
		public float m_Rotation { get; set; }
		public float m_Scale { get; set; }
		public Vector2 m_ScaleWH { get; set; }
		public Color m_Color { get; set; }
		public bool m_Active { get; set; }
		
		public float m_LayerDepth { get; set; }
		public SpriteEffects m_SpriteEffect { get; set; }
		
		#endregion

		#region --Methods--

		public Text(String text, Vector2 position, float rotation, float scale, float layerDepth)
		{
			m_Text = text;
			
			m_Position = position;
			m_Rotation = rotation;
			m_Scale = scale;
			
			m_LayerDepth = layerDepth;
			
			FontIndex = 0;
			
			// The origin is centred on the whole string using font 0, with a fixed Y of 10. Draw
			// recomputes it per line for alignments 0 to 2.
			m_Origin = new Vector2(GraphicsManager.Manager.GetFont(FontIndex).MeasureString(m_Text).X/2, 10);
			
			m_OutlineColor = Color.Black;
			
			m_ScaleWH = new Vector2(1, 1);
			m_Color = Color.White;
			
			m_Active = true;
		}
		
		/// <summary>
		/// The box is centred on the local position using the scaled size of the entire string,
		/// slashes included. No parent, camera, alignment or line layout is applied.
		/// </summary>
		public Rectangle GetBounds()
		{
			Vector2 size = GraphicsManager.Manager.GetFont(FontIndex).MeasureString(m_Text);
			return (new Rectangle((int)(m_Position.X) - (int)(size.X * m_Scale) / 2,
			                      (int)(m_Position.Y) - (int)(size.Y * m_Scale) / 2,
			                      (int)(size.X * m_Scale),
			                      (int)(size.Y * m_Scale)));
		}

		public void Draw(SpriteBatch sb)
		{
			if (m_Active)
			{
				//Calculate Final Position
				Vector2 n_Pos = this.m_ParentNode != null ? this.m_ParentNode.m_Position + this.m_Position : this.m_Position;

				if (this.SpriteCamera != null)
					n_Pos -= this.SpriteCamera.Position;
				
				// Each '/' starts a new line; text with no '/' gives a single line.
				string[] lines = m_Text.Split('/');
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i];
					
					float yPos = n_Pos.Y;
					
					yPos += i*(50 * (this.m_Scale * 2));
					
					// 0 centres, 1 left-aligns and 2 right-aligns on the position; any other value
					// keeps the last origin. Draw overwrites m_Origin, so afterwards it holds the
					// last line's value.
					switch (this.Alignment)
					{
						case 0:
							m_Origin = new Vector2(GraphicsManager.Manager.GetFont(FontIndex).MeasureString(line).X/2, 10);
							break;
						case 1:
							m_Origin = new Vector2(0, 10);
							break;
						case 2:
							m_Origin = new Vector2(GraphicsManager.Manager.GetFont(FontIndex).MeasureString(line).X, 10);
							break;
					}

					SpriteFont tFont = GraphicsManager.Manager.GetFont(FontIndex);
					// Outline copies sit 2 unscaled pixels off the text in each direction, each at
					// a layer depth 0.00001 below the text's.
					float amt = 2;
					
					// Detail 1 adds four diagonal copies and detail 2 or more adds four straight
					// ones as well, in m_OutlineColor and turned like the text.
					if (this.m_OutlineDetail > 0)
					{
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(-amt, -amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(amt, -amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(-amt, amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(amt, amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
					}

					if (this.m_OutlineDetail > 1)
					{
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(-amt, 0),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(0, -amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(amt, 0),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
						sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos) + new Vector2(0, amt),
					              this.m_OutlineColor, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
					              SpriteEffects.None, this.m_LayerDepth - 0.00001f);
					}
					
					// The text itself is drawn last, at the node's own depth.
					sb.DrawString(tFont, line, new Vector2(n_Pos.X, yPos),
				              this.m_Color, this.m_Rotation, this.m_Origin, this.m_ScaleWH * this.m_Scale,
				              SpriteEffects.None, this.m_LayerDepth);
					
					DRAW_COUNT++;
				}
			}	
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

		public override string ToString()
		{
			return m_Text;
		}

		#endregion
	}
}
