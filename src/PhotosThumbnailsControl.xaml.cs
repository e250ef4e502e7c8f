/*
 * Lays out a list of image URLs as rows of two in a scrolling viewer and reports which URL index
 * the user tapped. Setting ItemsSource clears the old rows and images, pairs the URLs into Pair
 * rows and binds them. A row selection records the row, and the next mouse-up decides left or
 * right and raises SelectionChanged with the index. Unloading or Dispose releases the image
 * sources and empties the rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using CyreZo.Controls;
using CyreZo.Pages;

namespace CyreZo
{
  public partial class PhotosThumbnailsControl : UserControl, IDisposable
  {
    /// <summary>
    /// One row: the left and right URLs, with a change notice raised only when a value really
    /// changes.
    /// </summary>
    public class Pair : NotifyPropertyChange
    {
      private string _photoLeft;
      public string PhotoLeft 
      {
        get { return _photoLeft; }
        set
        {
            if (_photoLeft != value)
            {
                _photoLeft = value;
                NotifyPropertyChanged("PhotoLeft");
            }
        }
      }
      private string _photoRight;
      public string PhotoRight 
      {
        get { return _photoRight; }
        set
        {
            if (_photoRight != value)
            {
                _photoRight = value;
                NotifyPropertyChanged("PhotoRight");
            }
        }
      }
    }
    public ObservableCollection<Pair> Photos = new ObservableCollection<Pair>();

    #region Settings
    /// <summary>
    /// The width setter accepts only values between 0 and 210, both excluded, and otherwise keeps
    /// the previous width.
    /// </summary>
    const double MAX_IMAGE_WIDTH = 210;

    Collection<string> _itemsSource;
    double _imageWidth = 200;
    double _imageHeight = 200;

    /// <summary>
    /// Row picked by the last scroller selection; it is set before mouse-up and cleared after the
    /// event is raised.
    /// </summary>
    Pair _pressedPair;

    int _selectedIndex;
    #endregion

    #region Events & Properties
    public event SelectionChangedEventHandler SelectionChanged;
    public int SelectedIndex
    {
      get { return _selectedIndex; }
    }
    public Collection<string> ItemsSource
    {
        get { return _itemsSource; }
        set
        {
            _itemsSource = value;
            if (_itemsSource != null)
            {
                updateImages();
            }
        }
    }
    public double ItemWidth
    {
      get { return _imageWidth; }
      set { _imageWidth = value > 0 && value < MAX_IMAGE_WIDTH ? value : _imageWidth; }
    }
    public double ItemHeight
    {
      get { return _imageHeight; }
      set { _imageHeight = value > 0 ? value : _imageHeight; }
    }
    #endregion

    #region Class constructor & destructor
    public PhotosThumbnailsControl()
    {
        InitializeComponent();

        this.Unloaded += PhotosThumbnailsControl_Unloaded;
    }

    /// <summary>
    /// Unsubscribes first, so disposal through unloading runs only once.
    /// </summary>
    void PhotosThumbnailsControl_Unloaded(object sender, RoutedEventArgs e)
    {
        this.Unloaded -= PhotosThumbnailsControl_Unloaded;
        Dispose();
    }
    public void Dispose()
    {
        clearLayoutRoot();
    }
    /// <summary>
    /// Clears UriSource and then Source on every Image among the visual children, then removes the
    /// rows.
    /// </summary>
    private void clearImages(ObservableCollection<Pair> collection)
    {
        Image img;
        foreach (var child in this.GetVisualChildren())
        {
            if ((img = child as Image) != null)
            {
                if (img.Source != null)
                    (img.Source as BitmapImage).UriSource = null;
                img.Source = null;
            }
        }

        collection.Clear();
    }
    private void clearLayoutRoot()
    {
        clearImages(Photos);
        // A full collection, waiting for finalizers, follows the release of the image sources.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
    #endregion

    #region Scrolable photo gallery
    /// <summary>
    /// Even positions start a pair and add it at once, and odd positions fill its right side and
    /// start a new pair; five URLs give rows (0,1), (2,3) and (4, none).
    /// </summary>
    private void updateImages()
    {
        // Dispose control.
        clearLayoutRoot();

        int count = 0;
        Pair pair = new Pair();
        foreach (var url in _itemsSource)
        {
            if (count % 2 == 0)
            {
                pair.PhotoLeft = url;
                Photos.Add(pair);
            }
            else
            {
                pair.PhotoRight = url;

                pair = new Pair();
            }
            count++;
        }

        // Show photos.
        LayoutRootScroller.ItemsSource = Photos;
        // Handlers are removed before they are added, so repeated ItemsSource assignments
        // subscribe only once.
        LayoutRootScroller.SelectionChanged -= LayoutRootScroller_SelectionChanged;
        LayoutRootScroller.SelectionChanged += LayoutRootScroller_SelectionChanged;

        LayoutRootScroller.MouseLeftButtonUp -= LayoutRootScroller_MouseLeftButtonUp;
        LayoutRootScroller.MouseLeftButtonUp += LayoutRootScroller_MouseLeftButtonUp;
    }

    /// <summary>
    /// Relies on LayoutRootScroller_SelectionChanged having run first; with no recorded row, or a
    /// source that is not an Image, nothing is raised.
    /// </summary>
    void LayoutRootScroller_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var pressedImage = e.OriginalSource as Image;

        if (pressedImage == null || _pressedPair == null)
            return;

        var pressedScrollableImage = pressedImage.Parent as ScrollableImage;
        // A match with PhotoRight adds one to the row's left index.
        if (_pressedPair.PhotoRight == pressedScrollableImage.Source)
        {
            // Clicked the image to the right
            _selectedIndex++;
        }
        if (SelectionChanged != null)
        {
            SelectionChangedEventArgs args = new SelectionChangedEventArgs(
                new List<int>(), new List<int>() { _selectedIndex });
            
            SelectionChanged(this, args);
        }

        _pressedPair = null;

    }

    void LayoutRootScroller_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _pressedPair = e.AddedItems[0] as PhotosThumbnailsControl.Pair;

        int pressedIndex = Photos.IndexOf(_pressedPair);

        // The left photo's index: row 2 gives 4, and a tap on its right image then makes it 5.
        _selectedIndex = pressedIndex * 2;
    }
    #endregion
  }
}
