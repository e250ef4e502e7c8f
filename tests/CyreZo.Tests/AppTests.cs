using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreZo.Tests
{
    // Starts and drives the app through the phone host, one app at a time.
    public class AppTests
    {
        internal static string Run(string input, params string[] args)
        {
            StringWriter output = new StringWriter();
            Assert.Equal(0, PhoneHost.Phone.Run(args, new StringReader(input), output));
            return output.ToString();
        }

        internal static string ReadStored(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile(path, FileMode.Open)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void FreshStartCopiesTheWebFrontEndAndTellsThePageTheDeviceIsReady()
        {
            string output = Run("", "--fresh");

            string index = ReadStored("www/index.html");
            Assert.Contains("<script type=\"text/javascript\" src=\"nativecom.js\"></script><!-- {WP7_INJECT_POINT} -->", index);
            Assert.Contains("function deviceReady", ReadStored("www/nativecom.js"));
            Assert.Contains("Navigate web_appbase www/index.html", output);
            Assert.Contains("InvokeScript web_appbase deviceReady(\"\")", output);
        }

        [Fact]
        public void RestartUsesTheStoredFrontEnd()
        {
            Run("", "--fresh");
            string output = Run("");

            Assert.Contains("Navigate web_appbase www/index.html", output);
            Assert.Contains("InvokeScript web_appbase deviceReady(\"\")", output);
        }

        [Fact]
        public void ScreenPrintsTheMainPage()
        {
            string output = Run("screen", "--fresh");

            Assert.Contains("MainPage", output);
            Assert.Contains("WebBrowser Name=web_appbase", output);
            Assert.Contains("Panorama Name=panorama Collapsed", output);
        }

        [Fact]
        public void DeviceGetAllAnswersTheCallbackWithFiveValues()
        {
            string output = Run("notify Device.GetAll;cb", "--fresh");

            string line = output.Split('\n').Single(l => l.StartsWith("InvokeScript web_appbase cb("));
            Assert.StartsWith("InvokeScript web_appbase cb(\"Windows Phone 7\", ", line);
            Assert.Equal(5, line.Split(new[] { "\", \"" }, System.StringSplitOptions.None).Length);
            Assert.EndsWith("\"en\")", line.TrimEnd());
        }

        [Fact]
        public void StorageKeepsAnItemBetweenCommands()
        {
            string output = Run("notify Storage;setItem;saved;failed;colour;red&#semigreen\nwait 300\nnotify Storage;getItem;found;missing;colour\nwait 300", "--fresh");

            Assert.Contains("InvokeScript web_appbase saved(\"colour\", \"red;green\")", output);
            Assert.Contains("InvokeScript web_appbase found(\"red;green\")", output);
        }

        [Fact]
        public void StorageAnswersTheErrorCallbackForAMissingItem()
        {
            string output = Run("notify Storage;getItem;found;missing;nothing\nwait 300", "--fresh");

            Assert.Contains("InvokeScript web_appbase missing(\"\")", output);
            Assert.DoesNotContain("found(", output);
        }

        [Fact]
        public void VibrateRunsOnTheDevice()
        {
            string output = Run("notify Notification.Vibrate;300", "--fresh");

            Assert.Contains("Vibrate 300ms", output);
        }

        [Fact]
        public void ToastQueryIsShownOnStart()
        {
            string output = Run("", "--fresh", "--query", "from=toast");

            Assert.Contains("MessageBox", output);
            Assert.Contains("from: toast", output);
        }

        [Fact]
        public void BackOnTheFirstPageEndsTheApp()
        {
            string output = Run("back\nscreen", "--fresh");

            Assert.DoesNotContain("WebBrowser Name=web_appbase", output);
        }

        [Fact]
        public void ReachabilityAnswersAtOnceForAMalformedAddress()
        {
            string output = Run("notify Network.IsReachable;not an address;reach", "--fresh");

            Assert.Contains("InvokeScript web_appbase reach(\"0\")", output);
        }

        [Fact]
        public void ShakeAnswersAgainAfterUnregistering()
        {
            string output = Run("notify Shake;register;on;off;shaken\nwait 100\nnotify Shake;unregister\nnotify Shake;register;on;off;shaken\nwait 100", "--fresh");

            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("InvokeScript web_appbase on(")));
        }

        [Fact]
        public void ExternalBrowserOpensALinkAndReportsItsClosingOnBack()
        {
            string output = Run("notify ExternalBrowser;openLink;opened;failed;moved;closed;{\"url\":\"http://localhost/page\"}\nwait 100\nback\nwait 100\nscreen", "--fresh");

            Assert.Contains("Navigate externalBrowser http://localhost/page", output);
            Assert.Contains("InvokeScript web_appbase opened(\"\")", output);
            Assert.Contains("InvokeScript web_appbase moved(\"http://localhost/page\")", output);
            Assert.Contains("InvokeScript web_appbase closed(\"window_close\")", output);
            Assert.Contains("WebBrowser Name=web_appbase", output);
        }

        [Fact]
        public void CloseAppEndsTheApp()
        {
            string output = Run("notify ConduitApp;closeApp\nwait 100\nscreen", "--fresh");

            Assert.Contains("App ended: QuitException", output);
            Assert.DoesNotContain("WebBrowser Name=web_appbase", output);
        }
    }
}
