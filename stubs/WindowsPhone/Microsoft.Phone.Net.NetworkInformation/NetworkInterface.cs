/*
 * Stands in for the Windows Phone platform (the phone SDK): the phone's network type. The stand-in
 * device is connected through Wi-Fi.
 */
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Wireless80211
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}
