/*
 * Stands in for the Windows Phone platform (the phone SDK): the accelerometer. It is present and
 * ready but yields no readings.
 */
using System;

namespace Microsoft.Devices.Sensors
{
    public enum SensorState
    {
        Initialized
    }

    public class Accelerometer
    {
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public SensorState State
        {
            get { return SensorState.Initialized; }
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }
}
