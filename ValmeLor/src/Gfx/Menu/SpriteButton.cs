/*
 * Menu button whose visual is a sprite created from an image name and placed at pos. One
 * constructor binds a plain callback, the other a selection callback plus an index, and both use
 * the default bounds variance.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Menu
{
    public class SpriteButton : Button
    {
        public SpriteButton(string image, Vector2 pos, ButtonFunction function)
        {
            m_Node = GraphicsManager.Manager.CreateSprite(image);
            // CreateSprite may return null; the position is then left unset, but the callback is
            // still stored.
            if (m_Node != null)
            {
                m_Node.m_Position = pos;
            }
            m_Function = function;

            m_BoundsVariance = BOUNDS_VARIANCE_DEFAULT;
        }

        public SpriteButton(string image, Vector2 pos, ButtonFunctionSelect function, int index)
        {
            m_Node = GraphicsManager.Manager.CreateSprite(image);
            if (m_Node != null)
            {
                m_Node.m_Position = pos;
            }
            m_FunctionSelect = function;
            m_Index = index;

            m_BoundsVariance = BOUNDS_VARIANCE_DEFAULT;
        }
    }
}
