/*
 * Builds the main panorama screen from a JSON configuration. The constructor asks ResourcesManager
 * for the stored configuration file and passes the loaded string to CreateApp, which clears the
 * screen, parses the JSON and hands the dictionary to _CreateAppFromData. That method applies
 * colours and the header through applyLayout, adds one PanoramaItem for each recognised page, and
 * loads the background image. It then marks the app as created and raises the creation callback.
 * The last applied string is kept so the same configuration is not rebuilt twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using Microsoft.Phone.Controls;

using CyreZo.Pages;

namespace CyreZo
{
    public class AppCreator
    {
        /// <summary>
        /// Name of the stored configuration that the constructor reads and ClearAppData deletes.
        /// </summary>
        public static readonly String AppDataFileName = "createApp.dat";
        /// <summary>
        /// The last JSON string applied; CreateApp(String) returns early when it gets the same text
        /// again.
        /// </summary>
        String _savedDataStr;
        /// <summary>
        /// Set only at the end of _CreateAppFromData. It stops the constructor's late file load
        /// from rebuilding a screen that was already created.
        /// </summary>
        bool _isAppCreated = false;
        private FrameworkElement _headerElement;
        private String _bgImage;
        private AppColors _appColors = new AppColors();
        public String BackgroundImageURL { get { return _bgImage; } }
        public FrameworkElement HeaderElement { get { return _headerElement; } }
        public AppColors AppColors {get {return _appColors;}}

        public EventHandler<NotifyEventArgs> WebScriptNotify { get; set; }
        public bool IsAppCreated { get { return _isAppCreated; } }

        //MainPage Reference
        private MainPage _mainPage;
        //EventHandler
        private EventHandler _cbAppCreated;

        public AppCreator(MainPage Owner, EventHandler<NotifyEventArgs> WebScriptNotifyHandler, EventHandler AppCreatedHandler)
        {

            _mainPage = Owner;
            WebScriptNotify = WebScriptNotifyHandler;
            _cbAppCreated = AppCreatedHandler;

            _isAppCreated = false;
            //load in memory
            ResourcesManager.LoadStringFile(AppDataFileName, (s, e) =>
                                                             {
                                                                 // The load finishes later. If CreateApp has already
                                                                 // run by then, the stored file is ignored and does
                                                                 // not replace the newer screen.
                                                                 if (e.Result != null && ! _isAppCreated)
                                                                 {
                                                                     CreateApp((string)e.Result);
                                                                 }
                                                             });
        }
        /*
         * Internals
         * */

        //Main Availables Pages
        private void createPage(IDictionary<String, Object> pageData)
        {
            if (pageData == null || pageData.Count == 0)
                return;



            // A missing icon, label, type or id key makes the indexer throw KeyNotFoundException.
            // The empty catch then drops this page silently, and the other pages still build.
            try
            {
                PageItem page = new PageItem();
                page.PageImage = pageData["icon"] as String;
                page.PageTitle = pageData["label"] as String;
                page.PageType = pageData["type"] as String;
                page.PageId = pageData["id"] as String;
                page.HasTabs = false;

                //Prepare Page Controller
                switch (page.PageType)
                {
                    // Each type identifier picks a controller class. Two identifiers share Video
                    // and two share PageButton; any other type falls to the default case and gets
                    // no PanoramaItem.
                    case "30be1358-8b36-4d22-b6d2-50c38f4246c4":
                        page.PageController = new Audio(page, _mainPage);
                        break;
                    case "df7d11f3-233c-4d49-8f2a-d1886e07c641":
                        page.PageController = new Facebook(page, _mainPage);
                        break;
                    case "3b11bcdf-ba5e-4eaa-9059-ea580b3f1681":
                        page.PageController = new Photos(page, _mainPage);
                        break;
                    case "51a61af7-1e90-4d68-88db-b1e69a0cca59":
                        page.PageController = new Blog(page, _mainPage);
                        break;
                    case "a77583ef-758f-45f3-9ad1-9704d82a2154":
                        page.PageController = new Twitter(page, _mainPage);
                        break;
                    case "a7bf6078-3f92-4b90-acf2-b122903bc846":
                    case "4680c3f3-e767-4ebf-b112-9ba769c3ff2a":
                        page.PageController = new Video(page, _mainPage);
                        break;
                    case "083e52df-721d-4ca4-efa3-25161d344f40":
                        page.PageController = new ContactUs(page, _mainPage);
                        break;
                    case "27f91d0a-42c0-48fa-90a8-7138641ddecf":
                        page.PageController = new StaticHtml(page, _mainPage);
                        break;
                    case "e79797c9-4de3-4967-a744-5e681a2bb081":
                        page.PageController = new Pages.PageController(page, _mainPage);
                        break;
                    case "4d365620-d00a-266d-ca8c-6cf6d762a7fc":
                        page.PageController = new LiveAlbum(page, _mainPage);
                        break;
                    case "5a8368df-6ebd-c0f2-2d82-e173c1f33d40":
                        page.PageController = new AboutUs(page, _mainPage);
                        break;
                    case "ec79d314-f6aa-f396-a651-3f9b3344dd99":
                    case "308af5fa-e91b-d7e7-1926-acfea8f266dc":
                        page.PageController = new PageButton(page, _mainPage);
                        break;
                    case "1002937d-8b19-40de-9df5-ba0d1ea2fbb2":
                        page.PageController = new Events(page, _mainPage);
                        break;
                    case "7a2641b0-ceb2-48d6-b715-344198c73dd3":
                        page.PageController = new Reviews(page, _mainPage);
                        break;
                    case "aca2f190-b22b-920d-f12a-998101ad4b70":
                        page.PageController = new Map(page, _mainPage);
                        break;
                    default:
                        page.PageController = null;
                        break;
                }

                if (page.PageController != null)
                {
                    // Tag and page.PanoramaItem link the item and its PageItem both ways. Items
                    // are added in the order the pages appear in the configuration.
                    PanoramaItem pItem = new PanoramaItem();
                    pItem.MaxWidth = 480;
                    pItem.Tag = page;
                    pItem.Header = new TextBlock() { Text = page.PageTitle, TextTrimming = TextTrimming.WordEllipsis, FontSize = 70 };
                    Utils.BindForegroundAppColors("PageTextColor", pItem.Header as TextBlock);
                    Utils.BindForegroundAppColors("ItemTitleColor", pItem);
                    _mainPage.panorama.Items.Add(pItem);
                    page.PanoramaItem = pItem;
                }
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Reads colors[key].meta.color, which may be a string or an array whose first entry has
        /// its own color value; for example, an array whose first entry has color "#ff112233"
        /// yields "#ff112233". A missing key returns defaultColor, and any other value type also
        /// keeps the default. An unexpected shape throws InvalidCastException or
        /// KeyNotFoundException to the caller.
        /// </summary>
        private string getColorString(IDictionary<String, Object> colors, String key, String defaultColor = "#FFFFFFFF")
        {
            if (!colors.ContainsKey(key))
                return defaultColor;

            IDictionary<String, Object> item = (IDictionary<String, Object>)colors[key];
            IDictionary<String, Object> meta = (IDictionary<String, Object>)item["meta"];

            String retColor = defaultColor;
            object colorData = meta["color"];
            if (colorData is Object[])
            {
                Object[] colorArray = (Object[])meta["color"];
                IDictionary<String, Object> data = (IDictionary<String, Object>)colorArray[0];
                retColor = data["color"] as String;
            }
            else if (colorData is String)
            {
                retColor = (String)colorData;
            }

            return retColor;
        }
        //Update Main UI Colors
        private void updateAppColors(IDictionary<String, Object> colors)
        {
            try
            {
                // The colour is taken to be #AARRGGBB. Substring(3) drops the hash and the two
                // alpha digits, and a fixed 90 alpha goes in their place, so #ff909090 becomes
                // #90909090.
                String background = getColorString(colors, "infobar_background", "#ff909090");
                background = "#90" + background.Substring(3);//Add some transparency

                _appColors.HeaderBackgroundColor = background;
            }
            catch
            {
                // Any failure falls back to the opaque grey, including a null colour from a
                // non-string array entry or a cast error in getColorString.
                _appColors.HeaderBackgroundColor = "#ff909090";
            }
        }
        private void createAppHeader(IDictionary<String, Object> headerData)
        {
            try
            {
                // The header sits in the panel named HeaderTitlePanel inside the panorama. The
                // catch at the end of this method swallows every failure and leaves whatever was
                // already built.
                StackPanel headerPanel = _mainPage.panorama.FindVisualChild<StackPanel>(p => p.Name == "HeaderTitlePanel");

                headerPanel.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));

                // Type 0 takes text from content, 1 takes an image URL from content, and 2 takes
                // text and imageUrl separately; any other value leaves the header empty.
                int type = Convert.ToInt32(headerData["type"]);
                String text = String.Empty;
                String imageUrl = String.Empty;
                switch (type)
                {
                    case 0:
                        text = (String)headerData["content"];
                        break;
                    case 1:
                        imageUrl = (String)headerData["content"];
                        break;
                    case 2:
                        text = (String)headerData["text"];
                        imageUrl = (String)headerData["imageUrl"];
                        break;
                    default:
                        //Clear Header, again
                        headerPanel.Children.Clear();
                        _headerElement = null;
                        break;
                }
                headerPanel.Children.Clear();

                // The large image goes into the panorama header. A 45-pixel-high copy that shares
                // the same source becomes HeaderElement for the header bar.
                if (!String.IsNullOrEmpty(imageUrl))
                {
                    Image backImage = new Image();
                    backImage.Source = new BitmapImage(new Uri(imageUrl, UriKind.RelativeOrAbsolute));
                    backImage.Margin = new Thickness(8, 18, 8, 8);
                    backImage.MaxHeight = 130;
                    backImage.MinWidth = 480;
                    backImage.Stretch = Stretch.UniformToFill;
                    headerPanel.Children.Add(backImage);
                    //Header bar
                    _headerElement = new Image() { Source = backImage.Source, MaxHeight = 45, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };

                }
                // For type 2 this runs after the image branch, so HeaderElement ends up as the
                // small text block and the image copy is dropped.
                if (!String.IsNullOrEmpty(text))
                {
                    var txtBlock = new System.Windows.Controls.TextBlock();
                    txtBlock.Text = text;
                    txtBlock.Margin = new Thickness(20, -60, 0, 10);
                    txtBlock.FontSize = 170;
                    txtBlock.Style = Application.Current.Resources["PhoneFontFamilyLight"] as Style;
                    txtBlock.MinWidth = 480;
                    // A black brush is set first and then bound to HeaderTextColor. The small copy
                    // below reuses whatever brush txtBlock.Foreground holds at that point.
                    txtBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
                    Utils.BindForegroundAppColors("HeaderTextColor", txtBlock);

                    headerPanel.Children.Add(txtBlock);

                    //Header bar
                    _headerElement = new TextBlock() { Text = txtBlock.Text, Foreground = txtBlock.Foreground, FontSize = 32, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(8, 4, 0, 0) };
                }
                // Replaces the black background set above with a binding to the header colour,
                // which updateAppColors has already filled in, since applyLayout runs it first.
                Utils.CreateBinding(_appColors, "HeaderBackgroundColor", Panel.BackgroundProperty, headerPanel);
            }
            catch (Exception e)
            {

            }

        }
        private void applyLayout(IDictionary<String, Object> data)
        {
            //Update Background Colors and Header
            if (data.ContainsKey("colors"))
            {
                var colors = (IDictionary<String, Object>)data["colors"];
                updateAppColors(colors);
            }
            // The header entry is required. A missing key throws KeyNotFoundException, which
            // _CreateAppFromData catches before any page is built, while ApplyLayout passes it on
            // to its caller.
            createAppHeader((IDictionary<String, Object>)data["header"]);
            _mainPage.LayoutRoot.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
        }


        /*
         * Externals
         * */
        public void ClearApp()
        {
            StackPanel headerPanel = _mainPage.panorama.FindVisualChild<StackPanel>(p => p.Name == "HeaderTitlePanel");

            headerPanel.Children.Clear();
            _mainPage.panorama.Items.Clear();

            // Releases the background image by detaching the brush and clearing both its
            // ImageSource and the bitmap's UriSource before GC.Collect, so neither the panorama
            // nor the brush still points at the bitmap.
            ImageBrush bgImage = _mainPage.panorama.Background as ImageBrush;
            if (bgImage != null)
            {
                var bitmap = bgImage.ImageSource as BitmapImage;

                _mainPage.panorama.Background = null;
                bgImage.ImageSource = null;
                if (bitmap != null)
                    bitmap.UriSource = null;
            }
            _mainPage.panorama.Background = null;

            GC.Collect();
        }
        public void ClearAppData()
        {
            // Deletes the stored configuration and the pages directory that CreateApp(String)
            // creates. Resetting _savedDataStr means the previous JSON is no longer skipped as a
            // duplicate.
            ResourcesManager.RemoveFile(AppDataFileName);
            ResourcesManager.RemoveDirectory("pages");
            _savedDataStr = "";
            GC.Collect();
        }
        public void CreateApp(IDictionary<String, Object> data)
        {
            // Unlike the string overload, this skips the duplicate check, ClearApp and directory
            // creation and does not record the data. Existing panorama items therefore stay, and
            // the new pages are added after them.
            _CreateAppFromData(data);
        }
        public void CreateApp(String dataStr)
        {
            try
            {
                // Because the string is compared with the last one applied, a repeat of the same
                // configuration does nothing, for example the constructor's load after an earlier
                // call.
                if (_savedDataStr == dataStr)
                    return;

                ClearApp();
                ResourcesManager.CreateDirectory("pages");


                var data = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<String, Object>;

                _CreateAppFromData(data);
                // Recorded only after _CreateAppFromData returns. If that throws because the UI is
                // not ready, the catch below logs it and the same string can be tried again.
                _savedDataStr = dataStr;
            }
            catch (Exception e)
            {
                MainPage.Log("CreateApp from JSON string exception: " + e.Message);
            }
        }

        private void _CreateAppFromData(IDictionary<String, Object> data)
        {
            // Thrown outside the try below, so it reaches the caller; CreateApp(String) logs it.
            if(_mainPage.LayoutRoot == null || _mainPage.Resources == null || _mainPage.panorama == null)
            {
                throw new Exception("UI elements not initialized properly");
            }
            try
            {
                applyLayout(data);

                // OfType skips entries that are not dictionaries. A missing pages key or a
                // non-array value ends the build here, after the layout has been applied.
                Object[] pages = data["pages"] as Object[];

                pages.OfType<IDictionary<String, Object>>().Do(p => { createPage(p); });

                _bgImage = String.Empty;
                if (data.ContainsKey("background_image_url"))
                {
                    _bgImage = Utils.GenerateURL( data["background_image_url"] as String );
                    Uri bgUrl = new Uri(_bgImage, UriKind.RelativeOrAbsolute);
                }


                //Background Image
                try
                {

                    Image theImage = new Image();

                    // The callback given to ImageLoader copies theImage.Source into a 0.6-opacity
                    // ImageBrush on the panorama, then clears theImage so only the brush holds the
                    // source.
                    var cbImageLoaded = new EventHandler((s, e) =>
                                                  {
                                                      _mainPage.panorama.Background = new ImageBrush() { ImageSource = theImage.Source, Opacity = 0.6 };
                                                      theImage.Source = null;
                                                  });
                    using (var loader = new ImageLoader(theImage, _bgImage, 1000, 800, cbImageLoaded))
                    {
                    }
                }
                catch (Exception e)
                {
                    // A background image failure is only logged; the app is still marked as
                    // created below.
                    MainPage.Log("CreateApp background image exception: " + e.Message);
                }


                // Reached even when some pages were skipped, because createPage swallows its own
                // errors. The callback receives null EventArgs.
                _isAppCreated = true;
                if (_cbAppCreated != null)
                {
                    _cbAppCreated(this, null);
                }
            }
            catch (Exception e)
            {
                MainPage.Log("CreateApp exception: " + e.Message);
            }
        }
        public void ApplyLayout(String layoutStr)
        {
            // If the string is not a JSON object, layout is null and applyLayout throws
            // NullReferenceException, which nothing here catches.
            var layout = MainPage.jSer.DeserializeObject(layoutStr) as IDictionary<String, Object>;

            applyLayout(layout);
        }

    }
}
