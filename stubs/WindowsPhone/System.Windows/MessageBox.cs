/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): MessageBox. Showing one
 * writes it to the phone log; it is answered with OK at once.
 */
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public static class MessageBox
    {
        // The app only shows captionless boxes.
        public static MessageBoxResult Show(string messageBoxText)
        {
            PhoneLog.WriteLine("MessageBox : " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
