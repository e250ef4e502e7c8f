/*
 * Runs the whole app through PhoneHost.Phone with a script as standard input and returns
 * everything it wrote, for every test class here. ReadStored reads back what the app wrote to the
 * application's isolated user store. The tests here cover the first copy of the web front end into
 * that store, a restart that uses the stored copy, a first copy that fails partway, a toast launch
 * query, and leaving the app with back.
 */
using System.IO;
using System.IO.IsolatedStorage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreZo.Tests
{
    // Starts and drives the app through the phone host, one app at a time.
    public class AppTests
    {
        /// <summary>
        /// Fails the test unless the host returns exit code 0. The args are passed to the host
        /// unchanged, for example "--fresh" or "--query" with a query string.
        /// </summary>
        internal static string Run(string input, params string[] args)
        {
            StringWriter output = new StringWriter();
            Assert.Equal(0, PhoneHost.Phone.Run(args, new StringReader(input), output));
            return output.ToString();
        }

        /// <summary>
        /// FileMode.Open throws when the file does not exist, so a missing file fails the calling
        /// test.
        /// </summary>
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
            // The stored root page loads the bridge script, followed by the inject marker.
            Assert.Contains("<script type=\"text/javascript\" src=\"nativecom.js\"></script><!-- {WP7_INJECT_POINT} -->", index);
            Assert.Contains("function deviceReady", ReadStored("www/nativecom.js"));
            Assert.Contains("Navigate web_appbase www/index.html", output);
            Assert.Contains("InvokeScript web_appbase deviceReady(\"\")", output);
        }

        [Fact]
        public void RestartUsesTheStoredFrontEnd()
        {
            Run("", "--fresh");
            // No "--fresh" here, so this start has to find the files copied by the run above.
            string output = Run("");

            Assert.Contains("Navigate web_appbase www/index.html", output);
            Assert.Contains("InvokeScript web_appbase deviceReady(\"\")", output);
        }

        [Fact]
        public void AFirstCopyThatFailsPartwayIsDoneAgainOnTheNextStart()
        {
            // Removes the store so the next start without "--fresh" has to do the first copy
            // itself.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A folder where the bridge script goes fails its write, after the root page's.
                store.CreateDirectory("www/nativecom.js");
                // This start meets the blocking folder. Once it is deleted, the following start is
                // expected to copy the bridge script.
                Run("");
                store.DeleteDirectory("www/nativecom.js");
            }
            Run("");

            Assert.Contains("function deviceReady", ReadStored("www/nativecom.js"));
        }

        [Fact]
        public void ToastQueryIsShownOnStart()
        {
            // The launch query from=toast is expected to appear in a message box as "from: toast".
            string output = Run("", "--fresh", "--query", "from=toast");

            Assert.Contains("MessageBox", output);
            Assert.Contains("from: toast", output);
        }

        [Fact]
        public void BackOnTheFirstPageEndsTheApp()
        {
            string output = Run("back\nscreen", "--fresh");

            // After back on the first page the last dump no longer has the web view.
            Assert.DoesNotContain("WebBrowser Name=web_appbase", output);
        }

    }
}
