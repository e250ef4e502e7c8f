using System.Windows.Media;

namespace CyreZo
{
    public class PageState
    {
        /// <summary>
        /// Indicates whether or not if application bar is visible when page gets restored
        /// </summary>
        public bool ApplicationBarVisible { get; set; }

        /// <summary>
        /// Projection that needs to be applied to page when it gets restored
        /// </summary>
        public Projection Projection { get; set; }
                
        public PageState()
        {
            ApplicationBarVisible = false; 
            Projection = null; 
        }               
    }
}
