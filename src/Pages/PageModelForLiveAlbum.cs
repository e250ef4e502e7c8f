/*
 * Provides bindable view models: a base class that raises PropertyChanged, and a photo item model
 * whose string properties notify bindings only when a set changes the value.
 */
using System.ComponentModel;
using System.Windows;


namespace CyreZo.Pages
{
    public class NotifyPropertyChange : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class LiveAlbumItemModel : NotifyPropertyChange
    {

        public string Image
        {
            get
            {
                return _itemImage;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises no event; each
                // setter below follows the same rule.
                if (value != _itemImage)
                {
                    _itemImage = value;
                    NotifyPropertyChanged("Image");
                }
            }
        }

        public string UserImage
        {
            get
            {
                return _userImage;
            }
            set
            {
                if (value != _userImage)
                {
                    _userImage = value;
                    NotifyPropertyChanged("UserImage");
                }
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public string ImageTime
        {
            get
            {
                return _imageTime;
            }
            set
            {
                if (value != _imageTime)
                {
                    _imageTime = value;
                    NotifyPropertyChanged("ImageTime");
                }
            }
        }

        public string UserComment
        {
            get
            {
                return _userComment;
            }
            set
            {
                if (value != _userComment)
                {
                    _userComment = value;
                    NotifyPropertyChanged("UserComment");
                }
            }
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no notification.
        /// </summary>
        public AppColors AppColors { get; set; }

        /// <summary>
        /// Backing fields start as empty strings, so bindings see "" rather than null until a value
        /// is set.
        /// </summary>
        string _itemImage = string.Empty;
        string _userImage = string.Empty;
        string _userName = string.Empty;
        string _imageTime = string.Empty;
        string _userComment = string.Empty;

        public LiveAlbumItemModel()
        {
            // MainPage.AppCreator.AppColors is read once, when the item is created.
            AppColors = MainPage.AppCreator.AppColors;
        }

    }

}
