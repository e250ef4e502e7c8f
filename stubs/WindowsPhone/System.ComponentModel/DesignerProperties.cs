/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): DesignerProperties. The
 * app never runs inside a design tool here.
 */
using System;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
