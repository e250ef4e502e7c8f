/*
 * Stands in for the Windows Phone platform (the phone SDK): the background transfer namespace. The
 * app only imports it, so it holds no transfers.
 */
using System;

namespace Microsoft.Phone.BackgroundTransfer
{
    public static class BackgroundTransferService
    {
    }
}
