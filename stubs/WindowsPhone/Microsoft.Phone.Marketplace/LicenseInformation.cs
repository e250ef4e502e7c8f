/*
 * Stands in for the Windows Phone platform (the phone SDK): the marketplace namespace. The app only
 * imports it, so its licence holds nothing.
 */
using System;

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
    }
}
