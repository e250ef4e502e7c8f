/*
 * Extends the scrolling item control with tap selection and visibility refresh. Bind subscribes to
 * layout updates, to the scroller's ScrollStates visual state group, and to manipulation and
 * left-button-up events on ContentContainer; Unbind removes the same set. Item visibility is
 * refreshed once, after the first item has a visual child, and again whenever the scroll state
 * starts to change. A _mouseMove flag, set by manipulation deltas and cleared by small total
 * movements, decides whether a button release counts as a tap that sets SelectedIndex.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace CyreZo.Controls
{
    public class ScrollItemContentViewer : ScrollItemContentControl
    {
        #region Fields

        #region Constants
        /// <summary>
        /// Names looked up in the visual states of the scroller's first visual child.
        /// </summary>
        private const string ScrollingVisualStateName = "Scrolling";
        private const string ScrollingVisualStateGroupName = "ScrollStates";
        #endregion
        /// <summary>
        /// Kept so that UnhookScrollingEvents detaches from the same group it attached to.
        /// </summary>
        private VisualStateGroup scrollViewerVisualStateGroup;

        #endregion


        #region HookEvents
        /// <summary>
        /// Any exception from GetVisualChild is swallowed and treated like a missing child, which
        /// leaves the scroll-state hook unattached.
        /// </summary>
        private void HookScrollingEvents()
        {
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }

            FrameworkElement child = null;
            try
            {
                child = Extensions.GetVisualChild(ScrollerRoot, 0);
            }
            catch
            {
            }

            if (child == null)
            {
                return;
            }

            scrollViewerVisualStateGroup = Extensions.GetVisualStateGroup(child, ScrollingVisualStateGroupName);
            if (scrollViewerVisualStateGroup != null)
            {
                // CurrentStateChanging fires as the state begins to change, so visibility is
                // refreshed at the start of a scroll or a stop.
                scrollViewerVisualStateGroup.CurrentStateChanging += ScrollingStateChanging;
            }
        }
        //=========================================================================
        private void UnhookScrollingEvents()
        {
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }

            if (scrollViewerVisualStateGroup != null)
            {
                scrollViewerVisualStateGroup.CurrentStateChanging -= ScrollingStateChanging;
            }
        }

        #endregion

        private void ScrollingStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            _UpdateItemsVisibility();
        }
        /// <summary>
        /// Acts as a one-shot check: it runs on every layout pass until the first item has a visual
        /// child, then unsubscribes itself and performs the first visibility pass. With no items,
        /// it keeps waiting.
        /// </summary>
        private void ScrollerRoot_LayoutUpdated(object sender, EventArgs e)
        {
            if (ScrollerItems.Children.Count > 0)
            {
                FrameworkElement item = ScrollerItems.Children[0] as FrameworkElement;
                FrameworkElement child = Extensions.GetVisualChild(item, 0);
                if (child != null)
                {
                    ScrollerRoot.LayoutUpdated -= ScrollerRoot_LayoutUpdated;
                    _UpdateItemsVisibility();
                }
            }
        }
        //==========================================================================
        protected override void ScrollItemContentViewer_Bind()
        {
            // Unbinding first keeps repeated Bind calls from Loaded and Conent_Loaded at one
            // subscription per handler, and it also re-arms the one-shot LayoutUpdated check.
            ScrollItemContentViewer_Unbind();
            ScrollerRoot.LayoutUpdated += ScrollerRoot_LayoutUpdated;
            HookScrollingEvents();
            ContentContainer.ManipulationStarted += Content_ManipulationStarted;
            ContentContainer.ManipulationDelta += Content_ManipulationDelta;
            ContentContainer.ManipulationCompleted += Content_ManipulationCompleted;
            ContentContainer.MouseLeftButtonUp += Content_MouseLeftButtonUp;

        }
        //==========================================================================
        protected override void ScrollItemContentViewer_Unbind()
        {
            UnhookScrollingEvents();
            ScrollerRoot.LayoutUpdated -= ScrollerRoot_LayoutUpdated;
            ContentContainer.ManipulationStarted -= Content_ManipulationStarted;
            ContentContainer.ManipulationDelta -= Content_ManipulationDelta;
            ContentContainer.ManipulationCompleted -= Content_ManipulationCompleted;
            ContentContainer.MouseLeftButtonUp -= Content_MouseLeftButtonUp;
        }
        //==========================================================================
        protected override void ScrollItemContentViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            base.ScrollItemContentViewer_Unloaded(sender, e);
            // Reset so that a leftover drag flag does not swallow the first tap after the control
            // is reloaded.
            _mouseMove = false;
        }
        //=============================================================================
        bool _mouseMove = false;
        private void Content_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            _mouseMove = false;
        }
        private void Content_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            _mouseMove = true;
        }
        private void Content_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A total movement under 10 on both axes counts as a tap. For example, (4, -7) clears
            // the flag, while (4, 12) leaves it set, so the following release selects nothing.
            if (Math.Abs(e.TotalManipulation.Translation.X) < 10)
            {
                if (Math.Abs(e.TotalManipulation.Translation.Y) < 10)
                {
                    _mouseMove = false;
                }
            }
        }
        //=============================================================================
        private void Content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_mouseMove)
            {
                FrameworkElement srcElem = e.OriginalSource as FrameworkElement;
                // A non-null DataContext is required even in direct UIElement mode, where the
                // match is made by element rather than by data.
                if (_items != null && _items.Count > 0 && srcElem != null && srcElem.DataContext != null)
                {
                    // The fill mode is inferred from the first item: UIElements mean direct mode,
                    // anything else means template mode.
                    if (_items[0] is UIElement)
                    {
                        FrameworkElement clickElem = srcElem;
                        // Walks up with TreeHelpers.GetVisualParent until it reaches an element
                        // whose Parent is ScrollerItems, and selects that element's index in
                        // _items. IndexOf returns -1 when nothing matches, and the setter ignores
                        // it.
                        while (TreeHelpers.GetVisualParent(clickElem) != null)

                        { clickElem = TreeHelpers.GetVisualParent(clickElem);
                        if (clickElem.Parent == ScrollerItems)
                        {
                            SelectedIndex = _items.IndexOf(clickElem);
                            break;
                        }

                        }

                    }
                    else



                    {
                        // DataContext is the item that _CreateVisualItem assigned. IndexOf returns
                        // the first equal entry, so with items [a, b, a], tapping the third
                        // selects index 0.
                        SelectedIndex = _items.IndexOf(srcElem.DataContext);
                    }
                }
            }
            // Cleared after every release, so each gesture is judged on its own.
            _mouseMove = false;
        }

    }
}
