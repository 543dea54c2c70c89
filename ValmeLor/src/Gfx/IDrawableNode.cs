/*
 * Defines the contract shared by 2D nodes: transform, tint, visibility, layer and parent-link
 * properties, drawing through a SpriteBatch, bounds, per-frame update and teardown. CullingMethod
 * names three culling modes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValmeLor.Gfx
{
	public enum CullingMethod
	{
		NONE, BASIC, TREE
	}

	public interface IDrawableNode
	{
		Vector2 m_Position { get; set; }
		float m_Rotation { get; set; }
		float m_Scale { get; set; }
		Vector2 m_ScaleWH { get; set; }
		Color m_Color { get; set; }
		bool m_Active { get; set; }
		float m_LayerDepth { get; set; }
		SpriteEffects m_SpriteEffect { get; set; }
		IDrawableNode m_ParentNode { get; set; }

		void Draw(SpriteBatch sb);
		void SetParentNode(IDrawableNode node);
		Rectangle GetBounds();
		void Update(float dTime);
		void Destroy();
	}
}
