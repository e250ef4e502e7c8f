/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): NavigationContext, the
 * query string of the address a page was navigated to.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Navigation
{
    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}
