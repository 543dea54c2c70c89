using System;
using Microsoft.Xna.Framework.Input;

namespace ValmeLor.Input
{
	/// <summary>
	/// One step of a drag: where the touch was last frame and where it is now.
	/// </summary>
	public class DragEventArgs : EventArgs
	{
		public float startX, startY, endX, endY;
	}

	public static class ControlButton
	{
		public const Buttons BACK = Buttons.Back;
	}
}
