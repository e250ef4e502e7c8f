/*
 * Stands in for the Windows Phone platform (the phone SDK): the accelerometer. It is present and
 * ready but yields no readings; a test gives one through RaiseReading while it is started.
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
        bool _started;

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public SensorState State
        {
            get { return SensorState.Initialized; }
        }

        public void Start()
        {
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        internal void RaiseReading(double x, double y, double z)
        {
            if (_started && ReadingChanged != null)
            {
                ReadingChanged(this, new AccelerometerReadingEventArgs(x, y, z));
            }
        }
    }

    public class AccelerometerReadingEventArgs : EventArgs
    {
        internal AccelerometerReadingEventArgs(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }
}
