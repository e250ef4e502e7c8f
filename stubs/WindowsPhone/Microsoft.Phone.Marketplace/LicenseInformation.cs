/*
 * Stands in for the Windows Phone platform (the phone SDK): the marketplace licence. Like any
 * app-store stand-in it answers "not bought": the app runs as a trial.
 */
using System;

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
