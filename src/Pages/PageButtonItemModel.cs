/*
 * Bindable model for one page button: the icon path, the label, and the action text (a phone
 * number or email address), plus the app's colours. Each setter notifies only when the value
 * actually changes.
 */
using System.Windows;

using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace CyreZo.Pages
{
    public class PageButtonItemModel : NotifyPropertyChange
    {
        private string _itemLabel = string.Empty;
        public string ItemLabel
        {
            get
            {
                return _itemLabel;
            }
            set
            {
                if (value != _itemLabel)
                {
                    _itemLabel = value;
                    NotifyPropertyChanged("ItemLabel");
                }
            }
        }

        private string _itemData = string.Empty;
        public string ItemData
        {
            get
            {
                return _itemData;
            }
            set
            {
                if (value != _itemData)
                {
                    _itemData = value;
                    NotifyPropertyChanged("ItemData");
                }
            }
        }

        private string _itemIcon = string.Empty;
        public string ItemIcon
        {
            get
            {
                return _itemIcon;
            }
            set
            {
                if (value != _itemIcon)
                {
                    _itemIcon = value;
                    NotifyPropertyChanged("ItemIcon");
                }
            }
        }
 
        public AppColors AppColors
        {
            get;
            set;
        }

        /// <summary>
        /// The values go through the setters, so their notifications fire before any binding
        /// exists. AppColors is taken from MainPage.AppCreator at construction.
        /// </summary>
        public PageButtonItemModel(string Icon, string Label, string Data)
        {
            ItemIcon = Icon; 
            ItemLabel = Label; 
            ItemData = Data; 

            AppColors = MainPage.AppCreator.AppColors; 
        }
 
    }
}
