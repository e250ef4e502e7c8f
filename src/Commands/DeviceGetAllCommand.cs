/*
 * Sends device details to the callback named in args[0] as five strings: a fixed platform name,
 * the firmware version, the device name, the unique ID, and a fixed language code.
 */
using System;

using System.Windows;
using Microsoft.Phone.Info;



namespace CyreZo.Commands
{
    public class DeviceGetAllCommand: PhoneGapCommand
    {
        public override void Execute(params string[] args)
        {
            HasCallback = true;
            CallbackName = args[0];

            // BitConverter.ToString turns the ID bytes into hyphen-joined hex pairs, so {0x0A,
            // 0xFF} becomes "0A-FF".
            var deviceIdBytes = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            CallbackArgs = new string[5]
                        {
                            "Windows Phone 7",
                            DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString(),
                            DeviceExtendedProperties.GetValue("DeviceName").ToString(),
                            BitConverter.ToString(deviceIdBytes),
                            "en"
                        };
        }
    }
}
