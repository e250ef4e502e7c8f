/*
 * Panorama page that renders action buttons from JSON sent in a "render" command. The JSON has an
 * optional icon and an items list. Each item with "email" becomes a send-mail button and each with
 * "phone" a call button, built from a shared item template and added to one panel. Until
 * rendering, a loading placeholder is shown.
 */
using System.Collections.Generic;
using System;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace CyreZo.Pages
{
    public class PageButton : PageBase
    {
        private object _content;

        public PageButton(PageItem PageItem, MainPage Owner):
            base(PageItem, Owner)
        {
        }

        /// <summary>
        /// The label comes from the item's "label" key. The icon, label and action text are bound
        /// through a PageButtonItemModel, and the click handler is attached only if the template
        /// has an "ItemButton".
        /// </summary>
        private void CreateItem(Panel Container, Dictionary<string, object> ItemData, 
                                string Icon, string ActionData, RoutedEventHandler REH)
        {
            string Label = Utils.GetStringFromData(ItemData, "label"); 
            PageButtonItemModel m = new PageButtonItemModel(Icon, Label, ActionData);
            DataTemplate pageButtonItemTemplate = (DataTemplate)_mainPage.Resources["PageButtonItemTemplate"];
            FrameworkElement pageButtonItem = (FrameworkElement)pageButtonItemTemplate.LoadContent();
            pageButtonItem.DataContext = m;
            Button itembutton = (Button)pageButtonItem.FindName("ItemButton");
            if (itembutton != null)
            {
                itembutton.Click += new RoutedEventHandler(REH);
            }
            Container.Children.Add(pageButtonItem);
        }

        private void CreatePhoneCallItem(Panel Container, Dictionary<string, object> ItemData)
        {
            string Icon = @"/CyreZo;component/Images/PhoneBig.png";
            string PhoneNumber = Utils.GetStringFromData(ItemData, "phone");

            // The lambda captures this item's number, so each button calls its own number.
            RoutedEventHandler PhoneCall_Click = (object s, RoutedEventArgs e) =>
            {
                Utils.MakeCall(PhoneNumber);
            };

            CreateItem(Container, ItemData, Icon, PhoneNumber, PhoneCall_Click);
        }

        private void CreateEmailItem(Panel Container, Dictionary<string, object> ItemData)
        {
            string Icon = @"/CyreZo;component/Images/EmailBig.png";

            string Email = Utils.GetStringFromData(ItemData, "email");

            RoutedEventHandler Email_Click = (object s, RoutedEventArgs e) =>
            {
                Utils.SendMail(Email);
            };

            CreateItem(Container, ItemData, Icon, Email, Email_Click);
        }

        private void _UpdateContent(string dataStr)
        {
            Dictionary<string, object> pageButtonData = MainPage.jSer.DeserializeObject(dataStr) as Dictionary<string, object>;

            DataTemplate pageButtonTemplate = (DataTemplate)_mainPage.Resources["PageButtonTemplate"];
            Panel pageButtonContent = pageButtonTemplate.LoadContent() as Panel;
            string ImageURL = Utils.GetURLFromData(pageButtonData, "icon");
            if (!string.IsNullOrEmpty(ImageURL))
            {
                Image PageButtonImage = pageButtonContent.FindName("PageButtonImage") as Image;
                if (PageButtonImage != null)
                    PageButtonImage.Source = new BitmapImage(new Uri(ImageURL));
            }

            // Items are handled in order. Email wins when an item has both keys, and items with
            // neither are skipped. Each element must be a Dictionary<string, object> or the
            // foreach cast throws, and a missing "items" key makes the loop throw.
            object[] itemsList = pageButtonData["items"] as object[];
            foreach (Dictionary<string, object> itemData in itemsList)
            {
                if (itemData.ContainsKey("email"))
                    CreateEmailItem(pageButtonContent, itemData);
                else if (itemData.ContainsKey("phone"))
                    CreatePhoneCallItem(pageButtonContent, itemData);
            }

            _pageItem.PanoramaItem.Content = _content = pageButtonContent;
        }

        public override void GetPanoramaContent()
        {
            // The placeholder is cached in _content and reused until _UpdateContent replaces it
            // with the rendered panel.
            if (_content == null)
                _content = Utils.CreateLoadingContent(); 

            _pageItem.PanoramaItem.Content = _content;
        }

        public override bool ProcessCommand(String command)
        {
            // Splits "name;param" at the first ';' in the same way as Map, and returns true even
            // for unknown commands.
            int paramIndex = command.IndexOf(';');
            string param = command.Substring(paramIndex + 1);
            command = (command.Substring(0, paramIndex));

            switch (command)
            {
                case "render":
                    _UpdateContent(param);
                    break;
            }
            return true;
        }
    }
}
