/*
 * Stands in for the Windows Phone platform (the phone SDK): the accelerometer. It is present and
 * ready but yields no readings of its own; the host hands one to every started accelerometer
 * through RaiseReading.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Devices.Sensors
{
    public enum SensorState
    {
        Initialized
    }

    public class Accelerometer
    {
        internal static readonly List<Accelerometer> Started = new List<Accelerometer>();

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public SensorState State
        {
            get { return SensorState.Initialized; }
        }

        public void Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
        }

        public void Stop()
        {
            Started.Remove(this);
        }

        internal void RaiseReading(double x, double y, double z)
        {
            if (ReadingChanged != null)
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
