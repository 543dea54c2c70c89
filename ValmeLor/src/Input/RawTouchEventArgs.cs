/*
 * Event data for a raw touch: pressed state and X and Y coordinates.
 */
using System;

namespace ValmeLor.Input
{
    public class RawTouchEventArgs : EventArgs
    {
        public bool Pressed;
        public float X;
        public float Y;
    }
}
