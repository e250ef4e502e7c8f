/*
 * Shows a contact page on the panorama from a JSON string holding a header, text, website, email,
 * phone, fax, address and optional coordinates. Data arrives either through ProcessCommand's
 * "renderData" command or from a saved file that GetPanoramaContent loads while the page has focus
 * with no content yet. processData saves the string to that file, builds or reuses the content
 * element, and fills each field. It also records the values in fields that the click handlers and
 * the application bar buttons read later. Focus changes add or remove the bar buttons, and opening
 * the map drops focus until the back animation restores it.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace CyreZo.Pages
{
    /// <summary>
    /// Keeps the most recently rendered contact values so the tap handlers and the application bar
    /// can act on them after processData returns.
    /// </summary>
    public class ContactUs : PageBase
    {
        private String _url;
        private String _email;
        private Boolean _hasGeoCoordinates;
        private Decimal _addressLat;
        private Decimal _addressLng;
        private String _address;
        private String _phoneNumber;
        private Object _content;
        /// <summary>
        /// Starts empty, so when no "text_header" was rendered the map label begins with a bare
        /// newline and the call gets an empty title.
        /// </summary>
        private String _addressTitle = "";

        // Constructors
        public ContactUs(PageItem PageItem, MainPage Owner) : base(PageItem, Owner)
        {
        }

        void ContactUsSite_Clicked(object sender, EventArgs e)
        {
            // Ignores taps that happen while the panorama is being swiped, so a swipe does not
            // open the site.
            if (_mainPage.IsPanoramaManipulating)
                return;

            if (_url != null)
                _mainPage.ShowURL(_url, (s, es) => { PageGotFocus(); });
        }


        void ContactUsEMail_Clicked(object sender, EventArgs e)
        {
            if (_mainPage.IsPanoramaManipulating)
                return;

            Utils.SendMail(_email);
        }

        void ContactUsPhone_Clicked(object sender, EventArgs e)
        {
            if (_mainPage.IsPanoramaManipulating)
                return;

            Utils.MakeCall(_phoneNumber, _addressTitle);
        }

        void ContactUsAddress_Clicked(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one checks page focus rather than panorama
            // manipulation, because it hands the screen to the map page.
            if (!_hasFocus)
                return;

            // Dropping focus first hides and clears the application bar while the map is shown;
            // the overridden animatePagesGoBack gives focus back when returning.
            PageLostFocus();
            _mainPage.ShowProgress(true, "Loading map ...", true);
            // The projection, a -180 degree Y rotation around X = 0, is handed to the map page
            // together with the back-animation callback.
            var pageState = new PageState
            {
                Projection = new PlaneProjection
                {
                    CenterOfRotationX = 0,
                    RotationY = -180
                }
            };
            // For example, header "Head Office" and address "1 Main St" give the two-line label
            // "Head Office\n1 Main St".
            string address = _addressTitle + "\n" + _address;

            MapPage.ShowMap(address,
                            (double)_addressLat,
                            (double)_addressLng,
                            _mainPage.LayoutRoot.ActualWidth,
                            _mainPage.LayoutRoot.ActualHeight,
                            animatePagesGoTo,
                            pageState);
        }

        /// <summary>
        /// Renders one contact JSON string, resetting every optional field to hidden or null first,
        /// so values from an earlier render never linger.
        /// </summary>
        private void processData(string dataStr)
        {
            // Save contact us file
            string pageFileName = _pagesFolder + this._pageItem.PageId + "contact_us.dat";
            // The file name matches the one GetPanoramaContent reads, so a later load with no
            // content can render this same data again.
            ResourcesManager.SaveStringToFile(pageFileName, dataStr);

            // Creat page
            if (_pageItem.PanoramaItem.Content == null || Utils.IsLoadingContent(_pageItem.PanoramaItem.Content))
            {
                // Builds the content element only when none exists or only the loading placeholder
                // is showing; later renders reuse the element and update its text blocks.
                var contactUsElement = Utils.LoadElementFromFile("ContactUs/ContactUsContent");
                if (contactUsElement == null)
                    return;

                _content = _pageItem.PanoramaItem.Content = contactUsElement;
                contactUsElement.DataContext = this;
            }

            var contactUsContent = _pageItem.PanoramaItem.Content as FrameworkElement;
            var pageContent = contactUsContent.FindName("PageContent") as FrameworkElement;
            // Falls back to the root element when the template has no "PageContent" part, so the
            // named lookups below search the whole content.
            if (pageContent == null)
                pageContent = contactUsContent;

            // render contact us data
            var item = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<string, object>;

            // Header, Text and PageWrapper is fixed
            var cuHeaderTextBlock = pageContent.FindName("ContactUsHeader") as TextBlock;
            var cuTextTextBlock = pageContent.FindName("ContactUsText") as TextBlock;

            if (item.ContainsKey("text_header") && cuHeaderTextBlock != null)
                cuHeaderTextBlock.Text = _addressTitle = (string)item["text_header"];

            // Only a string "text" value is shown; any other JSON type leaves the previous text in
            // place.
            if (item.ContainsKey("text") && cuTextTextBlock != null && item["text"] is string)
                cuTextTextBlock.Text = (string)item["text"];

            // Wedsite
            var CUwebsiteTitle = pageContent.FindName("ContactUsSiteTitle") as TextBlock;
            var CUwebsite = pageContent.FindName("ContactUsSite") as TextBlock;

            CUwebsiteTitle.Visibility = Visibility.Collapsed;
            CUwebsite.Visibility = Visibility.Collapsed;
            String url = null;
            // Cleared before parsing so an update without "url" also removes the home page button
            // from the bar.
            _url = null;
            if (item.ContainsKey("url"))
                url = (string)item["url"];

            if (!String.IsNullOrEmpty(url) && CUwebsite != null)
            {
                CUwebsite.Text = _url = url;
                CUwebsiteTitle.Visibility = Visibility.Visible;
                CUwebsite.Visibility = Visibility.Visible;

                // Removing before adding keeps exactly one subscription even when processData runs
                // several times on the same element.
                CUwebsite.MouseLeftButtonUp -= ContactUsSite_Clicked;
                CUwebsite.MouseLeftButtonUp += ContactUsSite_Clicked;
            }

            // email
            var CUEMailTitle = pageContent.FindName("ContactUsEMailTitle") as TextBlock;
            var CUEMail = pageContent.FindName("ContactUsEMail") as TextBlock;

            CUEMailTitle.Visibility = Visibility.Collapsed;
            CUEMail.Visibility = Visibility.Collapsed;
            _email = null;

            if (item.ContainsKey("email"))
                _email = (string)item["email"];

            if (!String.IsNullOrEmpty(_email) && CUEMail != null)
            {
                CUEMailTitle.Visibility = Visibility.Visible;
                CUEMail.Visibility = Visibility.Visible;
                CUEMail.Text = _email;

                CUEMail.MouseLeftButtonUp -= ContactUsEMail_Clicked;
                CUEMail.MouseLeftButtonUp += ContactUsEMail_Clicked;
            }

            // phone number
            var CUPhoneTitle = pageContent.FindName("ContactUsPhoneTitle") as TextBlock;
            var CUPhone = pageContent.FindName("ContactUsPhone") as TextBlock;

            CUPhoneTitle.Visibility = Visibility.Collapsed;
            CUPhone.Visibility = Visibility.Collapsed;
            _phoneNumber = null;

            if (item.ContainsKey("phone_number"))
                _phoneNumber = (string)item["phone_number"];

            if (!String.IsNullOrEmpty(_phoneNumber) && CUPhone != null)
            {
                CUPhoneTitle.Visibility = Visibility.Visible;
                CUPhone.Visibility = Visibility.Visible;
                CUPhone.Text = _phoneNumber;

                CUPhone.MouseLeftButtonUp -= ContactUsPhone_Clicked;
                CUPhone.MouseLeftButtonUp += ContactUsPhone_Clicked;
            }


            // fax number
            var CUFaxTitle = pageContent.FindName("ContactUsFaxTitle") as TextBlock;
            var CUFax = pageContent.FindName("ContactUsFax") as TextBlock;

            CUFaxTitle.Visibility = Visibility.Collapsed;
            CUFax.Visibility = Visibility.Collapsed;
            String faxNumber = null;

            if (item.ContainsKey("fax_number"))
                faxNumber = (string)item["fax_number"];

            // Fax is display only: no handler, field or bar button uses it.
            if (!String.IsNullOrEmpty(faxNumber) && CUFax != null)
            {
                CUFax.Text = faxNumber;
                CUFaxTitle.Visibility = Visibility.Visible;
                CUFax.Visibility = Visibility.Visible;
            }

            // address
            var CUAddressTitle = pageContent.FindName("ContactUsAddressTitle") as TextBlock;
            var CUAddress = pageContent.FindName("ContactUsAddress") as TextBlock;

            CUAddressTitle.Visibility = Visibility.Collapsed;
            CUAddress.Visibility = Visibility.Collapsed;
            // Unsubscribed unconditionally, so an address without both coordinates is shown but
            // cannot be tapped.
            CUAddress.MouseLeftButtonUp -= ContactUsAddress_Clicked;
            _address = null;
            _hasGeoCoordinates = false;

            if (item.ContainsKey("address"))
                _address = (string)item["address"];

            if (!String.IsNullOrEmpty(_address) && CUAddress != null)
            {
                CUAddress.Text = _address;
                CUAddressTitle.Visibility = Visibility.Visible;
                CUAddress.Visibility = Visibility.Visible;

                // Both coordinates must be present to enable the map; the values are parsed to
                // decimal here and cast to double when the map is opened.
                if (item.ContainsKey("address_lat") && item.ContainsKey("address_lng"))
                {
                    _addressLat = Convert.ToDecimal(item["address_lat"]);
                    _addressLng = Convert.ToDecimal(item["address_lng"]);
                    _hasGeoCoordinates = true;

                    CUAddress.MouseLeftButtonUp -= ContactUsAddress_Clicked;
                    CUAddress.MouseLeftButtonUp += ContactUsAddress_Clicked;
                }
            }
            // Rebuilds the bar from the values just parsed.
            showApplicationBar();
        }

        private void hideApplicationBar()
        {
            _mainPage.ApplicationBar.Buttons.Clear();
            _mainPage.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Clears the bar and adds one button for each contact value that is present; the map
        /// button also needs coordinates. With no buttons, IsVisible is left unchanged, and
        /// hideApplicationBar is what hides it.
        /// </summary>
        private void showApplicationBar()
        {
            _mainPage.ApplicationBar.Buttons.Clear();

            if (!String.IsNullOrEmpty(_url))
            {
                var homePageIcon = new ApplicationBarIconButton();
                homePageIcon.Text = "Goto home page";
                homePageIcon.IconUri = new Uri("Images/HomePage.png", UriKind.Relative);
                homePageIcon.Click += ContactUsSite_Clicked;
                _mainPage.ApplicationBar.Buttons.Add(homePageIcon);
            }

            if (!String.IsNullOrEmpty(_email))
            {
                var emailIcon = new ApplicationBarIconButton();
                emailIcon.Text = "email";
                emailIcon.IconUri = new Uri("Images/EmailCont.png", UriKind.Relative);
                emailIcon.Click += ContactUsEMail_Clicked;
                _mainPage.ApplicationBar.Buttons.Add(emailIcon);
            }

            if (!String.IsNullOrEmpty(_phoneNumber))
            {
                var phoneIcon = new ApplicationBarIconButton();
                phoneIcon.Text = "phone call";
                phoneIcon.IconUri = new Uri("Images/Phone.png", UriKind.Relative);
                phoneIcon.Click += ContactUsPhone_Clicked;
                _mainPage.ApplicationBar.Buttons.Add(phoneIcon);
            }

            if (!String.IsNullOrEmpty(_address) && _hasGeoCoordinates)
            {
                var mapIcon = new ApplicationBarIconButton();
                mapIcon.Text = "show map";
                mapIcon.IconUri = new Uri("Images/Geo.png", UriKind.Relative);
                mapIcon.Click += ContactUsAddress_Clicked;
                _mainPage.ApplicationBar.Buttons.Add(mapIcon);
            }

            if (_mainPage.ApplicationBar.Buttons.Count > 0)
                _mainPage.ApplicationBar.IsVisible = true;
        }

        public override void GetPanoramaContent()
        {
            // Content is fetched from the saved file only when none was built yet and the page has
            // focus; otherwise the existing element, possibly null, is shown.
            if (_content == null && _hasFocus)
            {
                _pageItem.PanoramaItem.Content = Utils.CreateLoadingContent();

                System.ComponentModel.RunWorkerCompletedEventHandler cb = (s, e) =>
                {
                    // A null result, such as no saved file, leaves the loading placeholder in
                    // place.
                    if (e.Result != null)
                        processData((string)e.Result);
                };

                string filename = _pagesFolder + this._pageItem.PageId + "contact_us.dat";
                ResourcesManager.LoadStringFile(filename, cb);

            }
            else
            {
                _pageItem.PanoramaItem.Content = _content;
            }
        }

        /// <summary>
        /// Splits a "name;payload" string at the first semicolon. For example,
        /// "renderData;{\"url\":\"x\"}" gives command "renderData" and payload "{\"url\":\"x\"}".
        /// Only "renderData" is handled; anything else returns false.
        /// </summary>
        public override bool ProcessCommand(string command)
        {
            int p = command.IndexOf(';');
            string dataStr = command.Substring(p + 1);
            command = command.Substring(0, p);

            bool processed = false;
            switch (command)
            {
                case "renderData":
                    processData(dataStr);
                    processed = true;
                    break;
            }

            return processed;
        }

        /// <summary>
        /// Returns true only when the page navigator consumed the back press by going back inside
        /// this page's stack; false leaves the back press to the caller.
        /// </summary>
        public override Boolean CanGoBack()
        {
            Boolean result = false;
            if (MainPage.PagesNavigator.CanGoBack())
            {
                MainPage.PagesNavigator.GoBack(animatePagesGoBack);
                result = true;
            }
            return result;
        }

        public override void PageGotFocus()
        {
            base.PageGotFocus();
            showApplicationBar();
        }

        public override void PageLostFocus()
        {
            base.PageLostFocus();
            hideApplicationBar();
        }

        protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
        {
            // Wraps the caller's callback so focus, and with it the application bar, returns
            // before that callback runs, for example when coming back from the map page.
            EventHandler _cbCompleted = (s, e) =>
            {
                PageGotFocus();
                if (cbCompleted != null)
                    cbCompleted(s, e);
            };

            base.animatePagesGoBack(fromPage, toPage, _cbCompleted);
        }

    } //public class ContactUs : PageBase

} //namespace CyreZo.Pages
