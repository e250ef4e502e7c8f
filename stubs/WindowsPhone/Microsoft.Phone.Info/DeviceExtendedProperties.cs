/*
 * Stands in for the Windows Phone platform (the phone SDK): DeviceExtendedProperties, the facts
 * about the phone the app reads. The stand-in device has a fixed 20-byte unique ID.
 */
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    byte[] id = new byte[20];
                    for (int i = 0; i < id.Length; i++)
                    {
                        id[i] = (byte)(i + 1);
                    }
                    return id;
                case "DeviceFirmwareVersion":
                    return "1.0.0.0";
                case "DeviceName":
                    return "StandInPhone";
                default:
                    throw new ArgumentOutOfRangeException("propertyName");
            }
        }
    }
}
