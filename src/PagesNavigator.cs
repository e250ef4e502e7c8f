/*
 * Keeps a stack of earlier pages and swaps pages in and out of one Panel, either at once or
 * through an animation callback supplied by the caller. GoTo pushes the current page, stores a
 * PageState in the target's Tag and runs one of the two changeInnerPage overloads; GoBack pops the
 * stack and does the same without pushing. The instant path swaps the children and raises
 * OnPageChanged straight away. The animated path inserts the target, waits for its Loaded event
 * and hands both pages to the callback, and it raises OnPageChanged only when that callback
 * reports completion. Nothing changes until a container has been set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CyreZo
{
  /// <summary>
  /// This class creates a page stack and simulates a page browser to help with the in-place animations that occur in the application.
  /// </summary>
  public class PagesNavigator
  {
    // Delegates with callback mehods.
    public delegate void PageChangedHandler(FrameworkElement fromPage, FrameworkElement toPage);
    /// <summary>
    /// The third argument is the completion handler the animation must invoke; the navigator passes
    /// pageAnimationCompleted there.
    /// </summary>
    public delegate void PageReadyForAnimationHandler(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbAnimationCompleted);

    /// <summary>
    /// Only GoTo pushes and only GoBack pops, so there is no forward history: after A, GoTo(B),
    /// GoTo(C) the stack holds B over A, and GoBack shows B and leaves A.
    /// </summary>
    private Stack<FrameworkElement> _history = new Stack<FrameworkElement>();

    // Holds pages alredy visited.
    Dictionary<string, FrameworkElement> _pages = new Dictionary<string, FrameworkElement>();

    /// <summary>
    /// Panel object that holds the pages for animation purposes.
    /// </summary>
    private Panel _panelContainer;
    /// <summary>
    /// Reference to the page that is being left.
    /// </summary>
    private FrameworkElement _prevPage;
    private FrameworkElement _curPage;
    /// <summary>
    /// Saved because toPage_Loaded receives only the sender, and so completion knows which element
    /// to remove.
    /// </summary>
    private FrameworkElement _fromPageAnimation;
    private FrameworkElement _toPageAnimation;

    private PageReadyForAnimationHandler _pageReadyForAnimationHandler;

    // Event placeholder.
    event PageChangedHandler _OnPageChanged;

    /// <summary>
    /// Constructor.
    /// </summary>
    public PagesNavigator() {}
    public PagesNavigator(Panel PanelContainer, FrameworkElement CurrentPage)
    {
      setPagesContainer(PanelContainer);
      setCurrentPage(CurrentPage);
    }

    public void setPagesContainer(Panel PanelContainer)
    {
      _panelContainer = PanelContainer;
    }

    public void setCurrentPage(FrameworkElement currentPage)
    {
      _curPage = currentPage;
    }

    private void changeInnerPage(FrameworkElement fromPage, FrameworkElement toPage)
    {
      if (_panelContainer == null)
        return;

      // In Silverlight an element can have only one parent, so the page is detached from any panel
      // holding it before it is added.
      if (toPage.Parent != null)
        (toPage.Parent as Panel).Children.Remove(toPage);

      _panelContainer.Children.Add(toPage);
      _panelContainer.Children.Remove(fromPage);

      _prevPage = fromPage;
      _curPage = toPage;

      // Fire callback event
      if (_OnPageChanged != null)
        _OnPageChanged(_prevPage, _curPage);
    }

    /// <summary>
    /// Removes the leaving page unless it is the current page at that moment, clears IsAnimating
    /// and only then raises OnPageChanged.
    /// </summary>
    private void pageAnimationCompleted(object sender, EventArgs e)
    {
      // Let's make sure it hasn't been removed already.
      if (_curPage != _fromPageAnimation)
        _panelContainer.Children.Remove(_fromPageAnimation);

      MainPage.IsAnimating = false;

      // Fire callback event
      if (_OnPageChanged != null)
        _OnPageChanged(_prevPage, _curPage);
    }
    /// <summary>
    /// Fires animations if animations engine initializes
    /// </summary>
    private void toPage_Loaded(object sender, RoutedEventArgs e)
    {
      (sender as FrameworkElement).Loaded -= toPage_Loaded;

      // "To Page" is loaded, so we can start animating.
      _pageReadyForAnimationHandler(_fromPageAnimation, _toPageAnimation, pageAnimationCompleted);
    }

    /// <summary>
    /// Animates the transition from one page to another.
    /// </summary>
    private void changeInnerPage(FrameworkElement fromPage, FrameworkElement toPage, PageReadyForAnimationHandler cbPageReadyForAnimation)
    {
      if (_panelContainer == null)
        return;

      MainPage.IsAnimating = true;

      // Register on "to Page" Loaded event.
      toPage.Loaded += toPage_Loaded;
      // The callback and both pages are stored before insertion because toPage_Loaded reads them,
      // and the direct call below needs them right away.
      _pageReadyForAnimationHandler = cbPageReadyForAnimation;

      _fromPageAnimation = fromPage;
      _toPageAnimation = toPage;
      // A page without a parent goes in at index 0, beneath the existing children, and animates
      // from its Loaded event; a page that already has a parent calls the handler directly, which
      // also unsubscribes it.
      if (toPage.Parent == null)
        _panelContainer.Children.Insert(0, toPage);
      else
        toPage_Loaded(toPage, null);

      // Updated before the animation ends, so CurrentPage already returns the target while it
      // runs.
      _prevPage = fromPage;
      _curPage = toPage;
    }

    /// <summary>
    /// Returns the cached element for a name, or the result of Utils.LoadElementFromFile, which is
    /// then cached, so every GoTo with the same name reuses one instance.
    /// </summary>
    private FrameworkElement getElement(string ElementName)
    {
      FrameworkElement obj = null;
      if (_pages.ContainsKey(ElementName))
        obj = _pages[ElementName];
      if (obj == null)
        obj = Utils.LoadElementFromFile(ElementName);

      _pages[ElementName] = obj; // Cache it.

      return obj;
    }

    /// <summary>
    /// Event handler fired when the page has changed.
    /// </summary>
    public event PageChangedHandler OnPageChanged
    {
      add { _OnPageChanged += value; }
      remove { _OnPageChanged -= value; }
    }

    /// <summary>
    /// Current page.
    /// </summary>
    public FrameworkElement CurrentPage
    {
      get { return _curPage; }
    }

    /// <summary>
    /// Determines whether there are past pages in the queue.
    /// </summary>
    public bool CanGoBack()
    {
      return _history.Count > 0;
    }

    /// <summary>
    /// Navigate to the previous page.
    /// </summary>
    public void GoBack()
    {
      if (!CanGoBack()) return;

      FrameworkElement toPage = _history.Pop();

      changeInnerPage(_curPage, toPage);
    }
    public void GoBack(PageReadyForAnimationHandler cbPageReadyForAnimation)
    {
      if (!CanGoBack()) return;

      FrameworkElement toPage = _history.Pop();

      changeInnerPage(_curPage, toPage, cbPageReadyForAnimation);
    }

    /// <summary>
    /// Stores a default PageState with ApplicationBarVisible false when none is given, and pushes
    /// the current page before the swap so GoBack returns to it; a null target changes nothing and
    /// returns null.
    /// </summary>
    public FrameworkElement GoTo(FrameworkElement toPage, PageState PageState = null)
    {
      if (toPage != null)
      {
        if (PageState == null)
          PageState = new PageState() { ApplicationBarVisible = false };

        toPage.Tag = PageState;

        _history.Push(_curPage);
        changeInnerPage(_curPage, toPage);
      }
      return toPage;
    }
    public FrameworkElement GoTo(string pageName, PageState PageState = null)
    {
      FrameworkElement toPage = getElement(pageName);

      return GoTo(toPage, PageState);
    }
    public FrameworkElement GoTo(FrameworkElement toPage, PageReadyForAnimationHandler cbPageReadyForAnimation, PageState PageState = null)
    {
      if (toPage != null)
      {
        if (PageState == null)
          PageState = new PageState() { ApplicationBarVisible = false };

        toPage.Tag = PageState;

        // Only the animated path applies the state's Projection, before the page is inserted.
        if (PageState.Projection != null)
          toPage.Projection = PageState.Projection;

        _history.Push(_curPage);
        changeInnerPage(_curPage, toPage, cbPageReadyForAnimation);
      }
      return toPage;
    }
    public FrameworkElement GoTo(string pageName, PageReadyForAnimationHandler cbPageReadyForAnimation, PageState PageState = null)
    {
      FrameworkElement toPage = getElement(pageName);

      return GoTo(toPage, cbPageReadyForAnimation, PageState);
    }

    /// <summary>
    /// Clears history and resets the current reference without touching the container's children.
    /// </summary>
    public void Reset(FrameworkElement CurrentPage)
    {
      _history.Clear();

      setCurrentPage(CurrentPage);
    }
  }
}
