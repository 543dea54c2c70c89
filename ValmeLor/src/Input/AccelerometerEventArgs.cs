/*
 * Holds three float components X, Y and Z and formats them as a braced string.
 */
using System;

namespace ValmeLor.Input
{
	public class AccelerometerEventArgs : EventArgs 
    {
		public float X;
		public float Y;
		public float Z;

		public string ToString() 
        {
			return "{X: " + X + ", Y: " + Y + " Z: " + Z + "}";
		}

	}
}
