/*
 * Declares ScreenFunction, a parameterless delegate type with no return value.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor
{
	public delegate void ScreenFunction();
}
