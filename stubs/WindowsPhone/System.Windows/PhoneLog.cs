/*
 * Stands in for the Windows Phone platform: the phone's screen and speaker as text. Everything the
 * phone shows or does is written as one line here.
 */
using System;
using System.IO;

namespace System.Windows
{
    internal static class PhoneLog
    {
        // Where lines go; null means Console.Out as it is at the time of writing.
        internal static TextWriter Writer { get; set; }

        internal static void WriteLine(string line)
        {
            TextWriter w = Writer ?? Console.Out;
            lock (w)
            {
                w.WriteLine(line);
            }
        }
    }
}
