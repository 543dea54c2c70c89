/*
 * Event data naming a controller index, a gamepad button, and whether it is pressed.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace ValmeLor.Input {
	public class ButtonPressArgs : EventArgs 
    {
		public int Controller { get; set; }
		public Buttons Button { get; set; }
		public bool Pressed { get; set; }
	}
}
