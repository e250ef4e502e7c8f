/*
 * Bindable model for an album: name, description, photo count, cover image URLs, album items, the
 * visibility of the loading and "show more" parts, the "show more" label, and the app's colours.
 * Each setter raises a change notification only when the value differs, so bindings refresh once
 * per real change.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace CyreZo.Pages
{
    public class LiveAlbumModel : NotifyPropertyChange
    {
        private string _albumName = string.Empty;
        public string AlbumName
        {
            get
            {
                return _albumName;
            }
            set
            {
                // Strings compare by value here, so assigning equal text raises nothing.
                if (value != _albumName)
                {
                    _albumName = value;
                    NotifyPropertyChanged("AlbumName");
                }
            }
        }

        private string _albumDescription = string.Empty;
        public string AlbumDescription
        {
            get
            {
                return _albumDescription;
            }
            set
            {
                if (value != _albumDescription)
                {
                    _albumDescription = value;
                    NotifyPropertyChanged("AlbumDescription");
                }
            }
        }

        private int _photosCount;
        public int PhotosCount
        {
            get
            {
                return _photosCount;
            }
            set
            {
                if (value != _photosCount)
                {
                    _photosCount = value;
                    NotifyPropertyChanged("PhotosCount");
                }
            }
        }

        /// <summary>
        /// != compares collection references, so changing the contents of the same collection
        /// raises no notification. Only assigning a new instance does.
        /// </summary>
        private Collection<string> _coverImagesURL;
        public Collection<string> CoverImagesURL
        {
            get
            {
                return _coverImagesURL;
            }
            set
            {
                if (value != _coverImagesURL)
                {
                    _coverImagesURL = value;
                    NotifyPropertyChanged("CoverImagesURL");
                }
            }
        }

        /// <summary>
        /// Thickness equality compares all four sides, and the model starts with a zero margin.
        /// </summary>
        private Thickness _imageMargin = new Thickness(0);
        public Thickness SmallImageMargin
        {
            get
            {
                return _imageMargin;
            }
            set
            {
                if (value != _imageMargin)
                {
                    _imageMargin = value;
                    NotifyPropertyChanged("SmallImageMargin");
                }
            }
        }

        private Collection<LiveAlbumItemModel> _albumItems;
        public Collection<LiveAlbumItemModel> AlbumItems
        {
            get
            {
                return _albumItems;
            }
            set
            {
                if (value != _albumItems)
                {
                    _albumItems = value;
                    NotifyPropertyChanged("AlbumItems");
                }
            }
        }

        /// <summary>
        /// An unset Visibility field is Visible, the enum's zero value.
        /// </summary>
        private Visibility _albumLoadingVisibility;
        public Visibility AlbumLoadingVisibility
        {
            get
            {
                return _albumLoadingVisibility;
            }
            set
            {
                if (value != _albumLoadingVisibility)
                {
                    _albumLoadingVisibility = value;
                    NotifyPropertyChanged("AlbumLoadingVisibility");
                }
            }
        }

        private Visibility _albumShowMoreVisibility;
        public Visibility AlbumShowMoreVisibility
        {
            get
            {
                return _albumShowMoreVisibility;
            }
            set
            {
                if (value != _albumShowMoreVisibility)
                {
                    _albumShowMoreVisibility = value;
                    NotifyPropertyChanged("AlbumShowMoreVisibility");
                }
            }
        }
 

        /// <summary>
        /// The label starts as "Show more" before any loading text is assigned.
        /// </summary>
        private string _albumMoreLoadingText = "Show more";
        public string AlbumMoreLoadingText
        {
            get
            {
                return _albumMoreLoadingText;
            }
            set
            {
                if (value != _albumMoreLoadingText)
                {
                    _albumMoreLoadingText = value;
                    NotifyPropertyChanged("AlbumMoreLoadingText");
                }
            }
        }

        public AppColors AppColors
        {
            get;
            set; 
        }

        /// <summary>
        /// AppColors is taken from MainPage.AppCreator at construction, and later assignments to it
        /// raise no change notification.
        /// </summary>
        public LiveAlbumModel() 
        {
            AppColors = MainPage.AppCreator.AppColors;
        }
    }
}
