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
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
