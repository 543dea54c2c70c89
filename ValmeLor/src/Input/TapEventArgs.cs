/*
 * Event data carrying the X and Y position of a tap.
 */
using System;

namespace ValmeLor.Input
{
    public class TapEventArgs : EventArgs
    {
        public float posX;
        public float posY;
    }
}
