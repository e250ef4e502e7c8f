/*
 * Declares a callback that is invoked when a page slides to the right.
 */
namespace CyreZo
{
    public interface ISlideRightWatcher
    {
        void PageSlidRight();
    }
}
