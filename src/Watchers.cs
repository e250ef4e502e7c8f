/*
 * Maps watch IDs to callback function names for orientation-change watchers.
 */
using System.Collections.Generic;

namespace CyreZo 
{
    public class Watchers 
    {
        private readonly Dictionary<string, string> orientationChangedWatchers; 

        public Watchers()
        {
            orientationChangedWatchers = new Dictionary<string, string>();
        }

        public Dictionary<string, string> OrientationChangedWatchers
        {
            get { return orientationChangedWatchers; }
        }

        public void AddOrientationWatcher(string watchId, string callbackFunctionName)
        {
            // Throws on a null or duplicate ID, as Dictionary.Add does.
            orientationChangedWatchers.Add(watchId, callbackFunctionName);
        }

        public void ClearOrientationWatch(string watchId)
        {
            // Removing an unknown ID does nothing.
            orientationChangedWatchers.Remove(watchId);
        }
    }
}
