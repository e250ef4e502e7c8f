/*
 * Drives the live album, map and page-buttons pages through the phone host and checks the text
 * trace it writes. Each test builds one input script of host steps (notify, tap, wait, screen,
 * back, select) and passes it to AppTests.Run. The assertions then look in the returned output for
 * script calls into the web_appbase view, browser navigations, task launches and screen dumps. Run
 * and the constants below build the app and the page data that the tests share.
 */
using Xunit;

namespace CyreZo.Tests
{
    // The live album, map and page buttons pages, driven through the host.
    public class AlbumMapButtonTests
    {
        // Starts an app of one page of the given type with id p1; the page accepts commands.
        static string Run(string type, string input)
        {
            // The app has one page, whose type is the given id and whose id is p1, under a header
            // of type 0. The page is then marked as accepting commands, and the test's own input
            // runs only after a wait of 1000.
            return AppTests.Run("notify createApp;{\"header\":{\"type\":0,\"content\":\"Hello\"},\"pages\":[{\"icon\":\"\",\"label\":\"Page\",\"type\":\"" + type + "\",\"id\":\"p1\"}]}\nnotify BrowserAcceptsCommands;\nwait 1000\n" + input, "--fresh");
        }

        /// <summary>
        /// Page type id that the album tests pass to Run. The map and buttons tests pass their own
        /// ids inline.
        /// </summary>
        const string Album = "4d365620-d00a-266d-ca8c-6cf6d762a7fc";
        /// <summary>
        /// Shows the home screen with one album and names album 0. Its description "Our party" is
        /// the text the album tests tap to open it.
        /// </summary>
        const string Party = "notify PageCommand;p1;ShowHomeScreen;{\"count\":1}\nnotify PageCommand;p1;UpdateAlbumData;{\"albumIndex\":0,\"name\":\"Party\",\"descr\":\"Our party\"}\n";

        /// <summary>
        /// Builds the payload for UpdateAlbumItems or UpdateAlbumDeltaItems on album 0, with one
        /// item per comment in the order given. Each item has a single image 500 wide whose source
        /// ends in the comment plus ".jpg", the same publisher, and the comment as its text. For
        /// example, Photos("Cake", "Dance") gives two items, and no arguments gives an empty items
        /// array.
        /// </summary>
        static string Photos(params string[] comments)
        {
            string items = "";
            foreach (string comment in comments)
            {
                // A comma goes before every item but the first, so the array stays valid JSON.
                items += (items == "" ? "" : ",") + "{\"images\":[{\"width\":500,\"source\":\"http://img.example/" + comment + ".jpg\"}],\"publishedBy\":{\"name\":\"Ann\",\"image\":\"https://img.example/ann.jpg\"},\"comment\":\"" + comment + "\",\"timeAgo\":\"1 hour ago\"}";
            }
            return "{\"albumIndex\":0,\"items\":[" + items + "]}";
        }

        [Fact]
        public void LoginAsksThePageToLogInAndOpensTermsOnlyWhenGiven()
        {
            // The first login screen has no eulaUrl, so tapping the terms link there must not
            // navigate. The second login screen gives one, so the same tap opens it. Tapping the
            // connect button in between must send Login to the page.
            string output = Run(Album, "notify PageCommand;p1;ShowLoginScreen;{}\ntap LiveAlbumTermsOfUse\ntap FacebookConnect\nnotify PageCommand;p1;ShowLoginScreen;{\"eulaUrl\":\"http://localhost/terms\"}\ntap LiveAlbumTermsOfUse");

            Assert.Contains("InvokeScript web_appbase conduit_fireEventForPage(\"pageModelCommand\", \"p1\", \"Login\")", output);
            // Single fails on zero or on two matches, so this proves the first terms tap opened
            // nothing.
            Assert.Single(output.Split('\n'), l => l.StartsWith("Navigate externalBrowser"));
            Assert.Contains("Navigate externalBrowser http://localhost/terms", output);
        }

        [Fact]
        public void AlbumOpensItsPhotosShowMoreTheGalleryAndTakePicture()
        {
            // The album claims three photos but first gets two. The script then opens the album,
            // asks for more and receives a third photo, opens the second photo, goes back, takes a
            // picture and finally gets a delta holding Cake alone.
            string output = Run(Album, Party + "notify PageCommand;p1;UpdateAlbumPhotosCount;{\"albumIndex\":0,\"photosCount\":3}\nnotify PageCommand;p1;UpdateAlbumItems;" + Photos("Cake", "Dance") + "\ntap Our party\nwait 1500\ntap Show more\nnotify PageCommand;p1;UpdateAlbumDeltaItems;" + Photos("Cake", "Dance", "Song") + "\nscreen\ntap Dance\nwait 1500\nscreen\nback\nwait 1500\ntap Take picture\nnotify PageCommand;p1;UpdateAlbumDeltaItems;" + Photos("Cake") + "\ntap Cake\nwait 1500\nscreen");

            Assert.Contains("TextBlock \"by Ann\"", output);
            // The screen here follows the delta that brings the list to three items, equal to
            // photosCount 3, and the more button is expected collapsed there.
            Assert.Contains("ListBoxItem Name=MoreButton \"Show more\" Collapsed", output);
            Assert.Contains("TextBlock Name=ImageName \"Dance\"", output);
            // Dance is the second of the three loaded photos, hence 2/3.
            Assert.Contains("TextBlock Name=ImageOfTotal \"2/3\"", output);
            // ShowMore and TakePhoto each carry the album index, "0" here.
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"p1\", \"ShowMore\", \"0\")", output);
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"p1\", \"TakePhoto\", \"0\")", output);
            // After the last delta holds only Cake, the viewer is expected to show it as the first
            // of one.
            Assert.Contains("TextBlock Name=ImageOfTotal \"1/1\"", output);
        }

        [Fact]
        public void PostDialogCallsItsSuccessOrFailureCallback()
        {
            // The same dialog command is sent twice, naming posted as the success callback and
            // dropped as the failure callback.
            string dialog = "notify PageCommand;p1;ShowPostDialog;{\"cbSuccess\":\"posted\",\"cbFail\":\"dropped\"}\n";
            // The first dialog is posted and then shows the posting indicator. The second is
            // cancelled.
            string output = Run(Album, dialog + "tap PostButton\nnotify PageCommand;p1;ShowPostingIndicator;{}\nscreen\n" + dialog + "tap CancelButton\nscreen");

            Assert.Contains("TextBlock Name=txtMessage \"Sending ...\"", output);
            // Both callbacks are called with one empty string argument.
            Assert.Contains("InvokeScript web_appbase posted(\"\")", output);
            Assert.Contains("InvokeScript web_appbase dropped(\"\")", output);
            // The substring from the last PhoneApplicationFrame keeps only the final dump, taken
            // after the cancel, so the dialog must be gone there.
            Assert.DoesNotContain("Name=PostButton", output.Substring(output.LastIndexOf("PhoneApplicationFrame")));
        }

        [Fact]
        public void BackClosesThePostDialogWithNoCallbackAndStaysOnTheAlbum()
        {
            // Opens the album, shows the post dialog over it, then presses back once before
            // dumping the screen.
            string output = Run(Album, Party + "tap Our party\nwait 1500\nnotify PageCommand;p1;ShowPostDialog;{\"cbSuccess\":\"posted\",\"cbFail\":\"dropped\"}\nback\nscreen");

            Assert.DoesNotContain("Name=PostButton", output);
            // The album's pivot is still shown, so back closed only the dialog and called neither
            // callback.
            Assert.Contains("Pivot Name=tabsPivot", output);
            Assert.DoesNotContain("posted(", output);
            Assert.DoesNotContain("dropped(", output);
        }

        [Fact]
        public void MapShowsAPinnedTileAndTheFullMapUntilBack()
        {
            // The map page gets a header, text, address, location and zoom. It is dumped, opened
            // full screen and dumped, then dumped again after back.
            string output = Run("aca2f190-b22b-920d-f12a-998101ad4b70", "notify PageCommand;p1;renderData;{\"header\":\"Our shop\",\"text\":\"Open daily\",\"address\":{\"text\":\"1 Main St\"},\"location\":{\"lat\":32.08,\"lng\":34.78},\"zoom\":14}\nscreen\ntap FullScreenButton\nwait 1500\nscreen\nback\nwait 1500\nscreen");

            // Element 0 is the text before the first dump, so screens[n] is the nth dump.
            string[] screens = output.Split(new[] { "PhoneApplicationFrame" }, System.StringSplitOptions.None);
            Assert.Contains("Pushpin", screens[1]);
            // Carriage returns are dropped so the check holds whether the header-and-text line
            // break is written as \r\n or \n.
            Assert.Contains("TextBox \"Our shop\nOpen daily\"", screens[1].Replace("\r", ""));
            Assert.Contains("Button Name=FullScreenButton", screens[1]);
            Assert.Contains("\n        Grid Name=Map/Map.xaml", screens[2]);
            // The full map replaces the panorama, which returns after back with the map already
            // loaded.
            Assert.DoesNotContain("Panorama", screens[2]);
            Assert.Contains("Panorama", screens[3]);
            Assert.DoesNotContain("Loading map", screens[3]);
        }

        [Fact]
        public void PageButtonsComposeMailOrDialAndSkipOtherItems()
        {
            // Three items: one with an email, one with a phone number, and one whose only contact
            // is a fax.
            string output = Run("ec79d314-f6aa-f396-a651-3f9b3344dd99", "notify PageCommand;p1;render;{\"icon\":\"\",\"items\":[{\"label\":\"Write\",\"email\":\"shop@example.com\"},{\"label\":\"Ring\",\"phone\":\"555-0100\"},{\"label\":\"Fax\",\"fax\":\"555-0101\"}]}\nscreen\ntap Write\ntap Ring");

            Assert.Contains("EmailComposeTask.Show To=shop@example.com", output);
            Assert.Contains("PhoneCallTask.Show PhoneNumber=555-0100", output);
            // The quoted label form matches a shown text, so this means the fax item gets no
            // button.
            Assert.DoesNotContain("\"Fax\"", output);
        }

        [Fact]
        public void ButtonsAndHtmlPagesTakeACommandWithoutParametersAndAreNotAskedToLoadAgain()
        {
            // Two pages: p1 of the buttons type and p2 of the HTML type. Each gets a share command
            // with no parameters, then the user selects the HTML tab and back to the first page.
            string output = AppTests.Run("notify createApp;{\"header\":{\"type\":0,\"content\":\"Hello\"},\"pages\":[{\"icon\":\"\",\"label\":\"Page\",\"type\":\"ec79d314-f6aa-f396-a651-3f9b3344dd99\",\"id\":\"p1\"},"
                + "{\"icon\":\"\",\"label\":\"Html\",\"type\":\"27f91d0a-42c0-48fa-90a8-7138641ddecf\",\"id\":\"p2\"}]}\nnotify BrowserAcceptsCommands;\nwait 3000\n"
                + "notify PageCommand;p1;share\nnotify PageCommand;p2;share\nscreen\nselect Html\nwait 1600\nselect Page\nwait 1600", "--fresh");

            Assert.Contains("conduit_fireEventForPage(\"pageSelected\", \"p1\")", output);
            // Only the opening selection asks p1 to load. The text after the only screen dump
            // covers the tab switches, and no pageSelected may appear there.
            Assert.DoesNotContain("pageSelected", output.Substring(output.LastIndexOf("PhoneApplicationFrame")));
        }
    }
}
