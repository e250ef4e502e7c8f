/*
 * Declares an item that exposes a settable flag saying whether it is currently visible, so
 * scrolling containers can update it.
 */
namespace CyreZo.Controls
{
    /// <summary>
    /// Represents an item which need to know wheter the item is visible or hide.
    /// </summary>
    /// <exclude />
    internal interface IScrollableItem
    {
        /// <summary>
        /// Set or get a boolean value indicating wheter the item is visible.
        /// </summary>
        bool IsVisible { 
            get; 
            set;
        }
    }
}
