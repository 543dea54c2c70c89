/*
 * Event data with left and right pad values and a controller number.
 */
using System;

namespace ValmeLor.Input
{
    public class ShoulderPadEventArgs : EventArgs
    {
        public float LeftPad { get; set; }
        public float RightPad { get; set; }
        public Int32 Controller { get; set; }
    }
}
