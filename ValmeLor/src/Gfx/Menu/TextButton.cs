/*
 * A Button whose visual is a text node made by the graphics manager. The two constructors differ
 * only in wiring either a parameterless callback or a select callback together with its index.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Menu
{
	public class TextButton : Button
	{
		public TextButton(string text, Color color, Vector2 pos, ButtonFunction function, float scale)
		{
			m_Node = GraphicsManager.Manager.CreateText(text);

			// If CreateText returns null, no placement is applied, but the callback is still
			// stored.
			if (m_Node != null)
			{
				m_Node.m_Position = pos;
				m_Node.m_Color = color;
				m_Node.m_Active = true;
				m_Node.m_LayerDepth = 1.0f;
				m_Node.m_Scale = scale;
			}

			m_Function = function;
			m_BoundsVariance = BOUNDS_VARIANCE_DEFAULT;
		}

		public TextButton(string text, Color color, Vector2 pos, ButtonFunctionSelect function, int index, float scale)
		{
			m_Node = GraphicsManager.Manager.CreateText(text);

			if (m_Node != null)
			{
				m_Node.m_Position = pos;
				m_Node.m_Color = color;
				m_Node.m_Active = true;
				m_Node.m_LayerDepth = 1.0f;
				m_Node.m_Scale = scale;
			}

			m_FunctionSelect = function;
			m_Index = index;
			m_BoundsVariance = BOUNDS_VARIANCE_DEFAULT;
		}
	}
}
