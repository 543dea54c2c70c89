/*
 * Holds a 2D camera position, starting at the zero vector.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx
{
    public class AceCamera
    {
        public AceCamera()
        {
            Position = new Vector2();
        }

        public Vector2 Position { get; set; }
    }
}
