// Stand-ins for the phone's Microsoft.Devices (vibration motor) and Microsoft.Devices.Sensors
// (accelerometer). This machine has neither: vibration does nothing, and the accelerometer starts
// and never reports a reading.
using System;

namespace Microsoft.Devices
{
    public class VibrateController
    {
        public static readonly VibrateController Default = new VibrateController();

        public void Start(TimeSpan duration) { }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class AccelerometerFailedException : Exception
    {
    }

    public class Accelerometer
    {
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start() { }

        public void Stop() { }
    }
}
