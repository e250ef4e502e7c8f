/*
 * Sends the web page's native commands through the host as "notify" lines, which hold a command
 * name followed by semicolon-separated arguments, usually callback names first. Each test asserts
 * on the callbacks invoked in web_appbase, the tasks launched and the screen dumps. Count tallies
 * matching output lines, so a test can check how often a callback or element appeared.
 */
using System.Linq;
using Xunit;

namespace CyreZo.Tests
{
    // The page's native commands, sent through the host as the page sends them.
    public class CommandTests
    {
        /// <summary>
        /// Counts output lines holding text anywhere. For example, two dumps that both show the
        /// indicator give 2.
        /// </summary>
        static int Count(string output, string text)
        {
            return output.Split('\n').Count(l => l.Contains(text));
        }

        [Fact]
        public void AlertShowsTheDialogAndAnswersWithTheTappedButton()
        {
            // Alert arguments are the callback, the message, the title and a comma-separated
            // button list. Tapping Cancel answers "2", the second button counting from 1.
            string output = AppTests.Run("notify Notification.Alert;cb;Hello;Title;OK,Cancel\nscreen\ntap Cancel\nscreen", "--fresh");

            Assert.Contains("TextBlock Name=AlertTitle \"Title\"", output);
            Assert.Contains("RichTextBoxBindable Name=AlertMessage \"Hello", output);
            Assert.Contains("Button \"OK\"", output);
            Assert.Contains("InvokeScript web_appbase cb(\"2\")", output);
            // Only the first dump has the title, so the dialog closes after the tap.
            Assert.Equal(1, Count(output, "Name=AlertTitle"));
        }

        [Fact]
        public void ActivityStartsAndStopsTheProgressIndicator()
        {
            string output = AppTests.Run("notify Notification.Activity;Start;Working\nscreen\nnotify Notification.Activity;Stop\nscreen", "--fresh");

            Assert.Equal(2, Count(output, "Name=ActivityIndicator"));
            // Both dumps show the indicator, but only the one after Start shows it busy.
            Assert.Equal(1, Count(output, "Name=ActivityIndicator Busy"));
        }

        [Fact]
        public void ExperienceOpensSignsInAndGoesBack()
        {
            // Opens the experience screen, taps sign-in and hides the screen, then opens it once
            // more.
            string output = AppTests.Run("notify AppManager;showExperience;ok;err\nscreen\ntap btnSignIn\nwait 100\nnotify AppManager;hideExperience;ok;err\nwait 100\nscreen\nnotify AppManager;showExperience;ok;err\nscreen", "--fresh");

            Assert.Contains("TextBox Name=txtAppCode", output);
            Assert.Contains("InvokeScript web_appbase ok(\"\", \"\")", output);
            Assert.Contains("InvokeScript web_appbase ok()", output);
            // Only the dump after hideExperience shows the main panorama. The experience page
            // appears in the first and the last dump.
            Assert.Equal(1, Count(output, "Panorama Name=panorama"));
            Assert.Equal(2, Count(output, "Name=Experience/Experience"));
        }

        [Fact]
        public void ShareOpensTheFilledPageAndStaysOnAFailedPost()
        {
            // The share argument is URL-encoded JSON with the title Hi and the comment Nice.
            // Posting passes the comment to share_post, and the failed post shows a message box.
            string output = AppTests.Run("notify Social;Share;%7B%22title%22%3A%22Hi%22%2C%22comment%22%3A%22Nice%22%7D\ntap post\nnotify Social;FBPostFail\nscreen", "--fresh");

            Assert.Contains("TextBlock Name=ShareHeaderTitle \"Share on Facebook\"", output);
            Assert.Contains("TextBlock Name=ShareInfoTitle \"Hi\"", output);
            Assert.Contains("InvokeScript web_appbase share_post(\"0\", \"Nice\")", output);
            Assert.Contains("MessageBox : Failed to post", output);
        }

        [Fact]
        public void SmsSendShowsTheComposerAndReportsOnlyAFailedSend()
        {
            // The first send has no body and the second has the body hi. Exactly one err call is
            // expected across both, with the composer shown for the second.
            string output = AppTests.Run("notify Sms.Send;err;123\nnotify Sms.Send;err;123;hi", "--fresh");

            Assert.Contains("SmsComposeTask.Show To=123 Body=hi", output);
            Assert.Equal(1, Count(output, "InvokeScript web_appbase err("));
        }

        [Fact]
        public void TelephonyCallDialsTheNumber()
        {
            string output = AppTests.Run("notify Telephony.Call;555", "--fresh");

            Assert.Contains("PhoneCallTask.Show PhoneNumber=555", output);
        }

        [Fact]
        public void PushRegisterAnswersWithTheChannelUriThenTheLaunchToastAndReopensAfterUnregister()
        {
            // The launch query holds a toast text and id. After registering, the channel address,
            // the launch message box and the msg callback must follow one another in that order.
            string output = AppTests.Run("notify PushNotification;register;ok;err;msg\nwait 5000\nnotify PushNotification;unregister;ok;err;msg\nnotify PushNotification;register;ok;err;msg", "--fresh", "--query", "text2=Hi&id=7");

            Assert.Contains("InvokeScript web_appbase ok(\"http://localhost/Conduit_Notification\")\nMessageBox : _SendNotificationLaunchData: 7\nInvokeScript web_appbase msg(\"Hi\", \"7\", \"\")", output);
            // Unregister closes the channel, so the second register opens it again.
            Assert.Equal(2, Count(output, "HttpNotificationChannel.Open"));
        }

        [Fact]
        public void SendMailOpensTheComposerUnescaped()
        {
            // Both arguments are unescaped before the composer is shown: %20 becomes a space and
            // %3B a semicolon.
            string output = AppTests.Run("notify Social;SendMail;A%20b;C%3Bd", "--fresh");

            Assert.Contains("EmailComposeTask.Show Subject=A b Body=C;d", output);
        }

        [Fact]
        public void CommandsThatCannotRunAnswerNothingAndBreakNothing()
        {
            // An unknown command, a getItem with no key, and a debug line all come first. The last
            // command proves the host still answers afterwards.
            string output = AppTests.Run("notify No.Such;cb\nnotify Storage;getItem;ok;err\nnotify DebugConsole.Debug;text\nwait 300\nnotify Device.GetAll;dev", "--fresh");

            Assert.DoesNotContain("cb(", output);
            Assert.DoesNotContain("ok(", output);
            Assert.DoesNotContain("err(", output);
            Assert.Contains("InvokeScript web_appbase dev(", output);
        }

        [Fact]
        public void ShakeReachesThePageUntilUnregisteredAndAnswersAgainOnANewRegister()
        {
            // Four accelerometer readings that alternate between rest and (1,1,0), followed by a
            // pause.
            string shake = "accel 0 0 0\naccel 1 1 0\naccel 0 0 0\naccel 1 1 0\nwait 100\n";
            // The shake runs once while registered and once after unregister, and then the app
            // registers again.
            string output = AppTests.Run("notify Shake;register;on;off;shaken\nwait 100\n" + shake + "notify Shake;unregister\n" + shake + "notify Shake;register;on;off;shaken\nwait 100", "--fresh");

            // Only the first shake reaches the page, while each of the two registers answers on.
            Assert.Equal(1, Count(output, "InvokeScript web_appbase shaken("));
            Assert.Equal(2, Count(output, "InvokeScript web_appbase on("));
        }

        [Fact]
        public void ReachabilityAnswersZeroForAMalformedAddressAtOnceAndForAClosedPort()
        {
            // The port 9 request on localhost is expected to answer closed("0") within the 500
            // wait.
            string output = AppTests.Run("notify Network.IsReachable;not an address;malformed\nnotify Network.IsReachable;not an address\nnotify Network.IsReachable;http://localhost:9/;closed\nwait 500", "--fresh");

            Assert.Equal(2, Count(output, "InvokeScript web_appbase malformed(\"0\")"));
            Assert.Contains("InvokeScript web_appbase closed(\"0\")", output);
        }

        [Fact]
        public void DeviceGetAllAnswersTheCallbackWithFiveValues()
        {
            string output = AppTests.Run("notify Device.GetAll;cb", "--fresh");

            // Exactly one cb line is expected.
            string line = output.Split('\n').Single(l => l.StartsWith("InvokeScript web_appbase cb("));
            Assert.StartsWith("InvokeScript web_appbase cb(\"Windows Phone 7\", ", line);
            // Splitting on the separator between quoted values gives five parts for five values.
            Assert.Equal(5, line.Split(new[] { "\", \"" }, System.StringSplitOptions.None).Length);
            Assert.EndsWith("\"en\")", line.TrimEnd());
        }

        [Fact]
        public void StorageKeepsAnItemBetweenCommands()
        {
            // The value red&#semigreen is expected to be saved and read back as red;green. The
            // setItem callback gets both the key and the value.
            string output = AppTests.Run("notify Storage;setItem;saved;failed;colour;red&#semigreen\nwait 300\nnotify Storage;getItem;found;missing;colour\nwait 300", "--fresh");

            Assert.Contains("InvokeScript web_appbase saved(\"colour\", \"red;green\")", output);
            Assert.Contains("InvokeScript web_appbase found(\"red;green\")", output);
        }

        [Fact]
        public void StorageAnswersTheErrorCallbackForAMissingItem()
        {
            string output = AppTests.Run("notify Storage;getItem;found;missing;nothing\nwait 300", "--fresh");

            // A missing key calls the error callback with an empty string and never the success
            // callback.
            Assert.Contains("InvokeScript web_appbase missing(\"\")", output);
            Assert.DoesNotContain("found(", output);
        }

        [Fact]
        public void VibrateRunsOnTheDevice()
        {
            string output = AppTests.Run("notify Notification.Vibrate;300", "--fresh");

            Assert.Contains("Vibrate 300ms", output);
        }

        [Fact]
        public void ExternalBrowserOpensALinkAndReportsItsClosingOnBack()
        {
            // openLink takes four callbacks (opened, failed, moved, closed) and then a JSON
            // argument holding the url.
            string output = AppTests.Run("notify ExternalBrowser;openLink;opened;failed;moved;closed;{\"url\":\"http://localhost/page\"}\nwait 100\nback\nwait 100\nscreen", "--fresh");

            Assert.Contains("Navigate externalBrowser http://localhost/page", output);
            Assert.Contains("InvokeScript web_appbase opened(\"\")", output);
            Assert.Contains("InvokeScript web_appbase moved(\"http://localhost/page\")", output);
            // Back from the external browser reports window_close and shows the web view again.
            Assert.Contains("InvokeScript web_appbase closed(\"window_close\")", output);
            Assert.Contains("WebBrowser Name=web_appbase", output);
        }

        [Fact]
        public void ExternalBrowserReportsAMalformedLinkWithoutOpening()
        {
            // A url that does not parse answers failed(""), and the later back reports no closing.
            string output = AppTests.Run("notify ExternalBrowser;openLink;opened;failed;moved;closed;{\"url\":\"not a url\"}\nwait 100\nback\nwait 100", "--fresh");

            Assert.Contains("InvokeScript web_appbase failed(\"\")", output);
            Assert.DoesNotContain("closed(", output);
        }

        [Fact]
        public void CloseAppEndsTheApp()
        {
            string output = AppTests.Run("notify ConduitApp;closeApp\nwait 100\nscreen", "--fresh");

            // The host reports that the app ended with QuitException, and the final dump no longer
            // has the web view.
            Assert.Contains("App ended: QuitException", output);
            Assert.DoesNotContain("WebBrowser Name=web_appbase", output);
        }
    }
}
