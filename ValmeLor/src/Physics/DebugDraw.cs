using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;

namespace ValmeLor.Physics
{
	/// <summary>
	/// Collects what the physics world draws, in meters, and draws it as outlines over the screen:
	/// MTP turns meters into world pixels and the camera position is taken off.
	/// </summary>
	public class DebugDraw : Box2D.XNA.DebugDraw
	{
		public static GraphicsDevice _device;
		public static SpriteBatch _batch;
		public static AceCamera _camera;

		private const int CIRCLE_SEGMENTS = 16;

		private readonly List<KeyValuePair<Vector2[], Color>> m_Lines = new List<KeyValuePair<Vector2[], Color>>();
		private readonly List<KeyValuePair<Vector2, string>> m_Strings = new List<KeyValuePair<Vector2, string>>();

		public override void DrawSolidPolygon( Vector2[] vertices, int count, Color color )
		{
			for ( int i = 0; i < count; i++ )
				DrawSegment( vertices[i], vertices[( i + 1 ) % count], color );
		}

		public override void DrawSolidCircle( Vector2 center, float radius, Vector2 axis, Color color )
		{
			Vector2 last = center + new Vector2( radius, 0 );
			for ( int i = 1; i <= CIRCLE_SEGMENTS; i++ )
			{
				float angle = MathHelper.TwoPi * i / CIRCLE_SEGMENTS;
				Vector2 next = center + radius * new Vector2( (float)Math.Cos( angle ), (float)Math.Sin( angle ) );
				DrawSegment( last, next, color );
				last = next;
			}
			DrawSegment( center, center + radius * axis, color );
		}

		public override void DrawSegment( Vector2 p1, Vector2 p2, Color color )
		{
			m_Lines.Add( new KeyValuePair<Vector2[], Color>( new[] { p1, p2 }, color ) );
		}

		public override void DrawString( int x, int y, string text )
		{
			m_Strings.Add( new KeyValuePair<Vector2, string>( new Vector2( x, y ), text ) );
		}

		private static Vector2 ToScreen( Vector2 meters )
		{
			Vector2 pixels = PhysWorld.MTP( meters );
			return _camera != null ? pixels - _camera.Position : pixels;
		}

		/// <summary>
		/// Draws the collected shapes as one-pixel lines into the running sprite batch, then forgets them.
		/// </summary>
		public void FinishDrawShapes()
		{
			Texture2D pixel = GraphicsManager.Manager.GetPixelTexture();
			foreach ( var line in m_Lines )
			{
				Vector2 a = ToScreen( line.Key[0] ), b = ToScreen( line.Key[1] );
				Vector2 d = b - a;
				_batch.Draw( pixel, a, null, line.Value, (float)Math.Atan2( d.Y, d.X ), Vector2.Zero,
				             new Vector2( d.Length(), 1f ), SpriteEffects.None, 1.0f );
			}
			m_Lines.Clear();
		}

		/// <summary>
		/// Draws the collected strings with the first font, then forgets them.
		/// </summary>
		public void FinishDrawString()
		{
			foreach ( var text in m_Strings )
				_batch.DrawString( GraphicsManager.Manager.GetFont( 0 ), text.Value, text.Key, Color.White, 0f, Vector2.Zero,
				                   0.5f, SpriteEffects.None, 1.0f );
			m_Strings.Clear();
		}
	}
}
