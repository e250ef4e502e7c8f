/*
 * Carries the index of the tapped photo, fixed at construction and read-only.
 */
using System;

namespace CyreZo.PhotoGallery
{	
	public class PhotoClickedEventArgs
	{
        public PhotoClickedEventArgs(int index)
		{
            _index = index;
		}
        private int _index;
        public int Index { get { return _index; } }
	}
}
