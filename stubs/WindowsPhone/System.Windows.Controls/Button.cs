/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Button.
 */
using System;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
    }
}
