/*
 * Stands in for the Windows Phone platform (the phone SDK): the vibration motor, which writes
 * "Vibrate <ms>ms", and Environment.DeviceType: the stand-in is a device, not the emulator.
 */
using System;
using System.Windows;

namespace Microsoft.Devices
{
    public sealed class VibrateController
    {
        static readonly VibrateController _default = new VibrateController();

        VibrateController()
        {
        }

        public static VibrateController Default
        {
            get { return _default; }
        }

        public void Start(TimeSpan duration)
        {
            PhoneLog.WriteLine("Vibrate " + (long)duration.TotalMilliseconds + "ms");
        }
    }

    public enum DeviceType
    {
        Emulator,
        Device
    }

    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Device; }
        }
    }
}
