/*
 * Event data carrying left and right stick X and Y values for one controller index.
 */
using System;

namespace ValmeLor.Input 
{
	public class StickEventArgs : EventArgs 
    {
		public float LeftX { get; set; }
		public float LeftY { get; set; }
		public float RightX { get; set; }
		public float RightY { get; set; }
        public int Controller { get; set; }
	}
}
