/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): StreamResourceInfo, a
 * resource file of the app package opened as a stream.
 */
using System;
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
