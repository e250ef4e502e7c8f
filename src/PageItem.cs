using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace CyreZo
{
  /// <summary>
  /// Describes a tab item of MainPage.
  /// </summary>
  public class PageItem
  {
    /// <summary>
    /// Background image of the tab item.
    /// </summary>
    public string PageImage { get; set; }
    /// <summary>
    /// Title of the tab item.
    /// </summary>
    public string PageTitle { get; set; }
    /// <summary>
    /// Identifier of the view.
    /// </summary>
    public string PageId { get; set; }
    /// <summary>
    /// Type of information to be displayed.
    /// </summary>
    public string PageType { get; set; }
    /// <summary>
    /// Determines whether this tab contains more items to the right. Tabs like photos and videos are usually accessed via tabbed pivots.
    /// </summary>
    public bool HasTabs { get; set; }
    /// <summary>
    /// Reference to the panorama item.
    /// </summary>
    public PanoramaItem PanoramaItem { get; set; }
    /// <summary>
    /// Reference to the layout used to display the tab information.
    /// </summary>
    public Pages.PageBase PageController { get; set; }
  }
}
