/*
 * Holds the app's theme colors as ARGB hex strings and raises a change notification from each
 * setter, so one-way bindings made through Utils.CreateBinding repaint their controls when a color
 * is replaced. Setting the header background also derives a fully opaque twin of it. The
 * constructor seeds every color with starting values.
 */
using System.Linq;
using CyreZo.Pages;
using System.Windows;

namespace CyreZo {
  public class AppColors : NotifyPropertyChange {
    #region hex color values in ARGB format
    /// <summary>
    /// Expected in '#AARRGGBB' form, because the setter below assumes the first three characters
    /// are the hash and the alpha pair.
    /// </summary>
    private string _headerBackgroundColor;
    public string HeaderBackgroundColor {
      get {
        return _headerBackgroundColor;
      }
      set {
        _headerBackgroundColor = value;
        // Replaces the alpha pair with FF, so '#80336699' becomes '#FF336699'; a null value or one
        // shorter than three characters throws here, before any notification is raised.
        HeaderBackgroundOpaqueColor = "#FF" + _headerBackgroundColor.Substring(3);
        NotifyPropertyChanged("HeaderBackgroundColor");
      }
    }
    /// <summary>
    /// Kept in step by the HeaderBackgroundColor setter, but assigning it directly overrides the
    /// derived value until the background is set again.
    /// </summary>
    private string _headerBackgroundOpaqueColor;
    public string HeaderBackgroundOpaqueColor {
      get {
        return _headerBackgroundOpaqueColor;
      }
      set {
        _headerBackgroundOpaqueColor = value;
        NotifyPropertyChanged("HeaderBackgroundOpaqueColor");
      }
    }

    private string _headerTextColor;
    public string HeaderTextColor {
      get {
        return _headerTextColor;
      }
      set {
        _headerTextColor = value;
        NotifyPropertyChanged("HeaderTextColor");
      }
    }
    private string _tabTextColor;
    public string TabTextColor {
      get {
        return _tabTextColor;
      }
      set {
        _tabTextColor = value;
        NotifyPropertyChanged("TabTextColor");
      }
    }
    private string _pageTextColor;
    public string PageTextColor {
      get {
        return _pageTextColor;
      }
      set {
        _pageTextColor = value;
        NotifyPropertyChanged("PageTextColor");
      }
    }
    private string _itemTitleColor;
    public string ItemTitleColor {
      get {
        return _itemTitleColor;
      }
      set {
        _itemTitleColor = value;
        NotifyPropertyChanged("ItemTitleColor");
      }
    }
    private string _itemTextColor;
    public string ItemTextColor {
      get {
        return _itemTextColor;
      }
      set {
        _itemTextColor = value;
        NotifyPropertyChanged("ItemTextColor");
      }
    }
    private string _itemSecondaryTextColor;
    public string ItemSecondaryTextColor {
      get {
        return _itemSecondaryTextColor;
      }
      set {
        _itemSecondaryTextColor = value;
        NotifyPropertyChanged("ItemSecondaryTextColor");
      }
    }
    private string _itemLinkColor;
    public string ItemLinkColor {
      get {
        return _itemLinkColor;
      }
      set {
        _itemLinkColor = value;
        NotifyPropertyChanged("ItemLinkColor");
      }
    }
    #endregion
    public AppColors() {
      // Use constructor to resemble initial values from behaviour backend app.
      HeaderBackgroundColor = "#FFFFFFFF";
      HeaderBackgroundOpaqueColor = "#FFFFFFFF";
      HeaderTextColor = "#FFFFFFFF";
      TabTextColor = "#FFFFFFFF";
      PageTextColor = "#FFFFFFFF";
      ItemTitleColor = "#FFFFFFFF";
      ItemTextColor = "#FFFFFFFF";
      ItemSecondaryTextColor = "#FFFFFFFF";
      // Same blue that Utils.PrepareTextForRichTextLinks hard-codes as the hyperlink foreground.
      ItemLinkColor = "#FF337CBB"; // blue
    }
  }
}
