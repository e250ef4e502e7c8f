using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CyreZo.Tests
{
    // The main page's jobs: the panorama the page's createApp builds, page commands, messages,
    // selection and Back, driven through the phone host.
    public class MainPageTests
    {
        const string Feed = "e79797c9-4de3-4967-a744-5e681a2bb081";
        const string Shop = "\"header\":{\"type\":0,\"content\":\"Shop\"},";

        static string Page(string label, string type = Feed)
        {
            return "{\"icon\":\"i\",\"label\":\"" + label + "\",\"type\":\"" + type + "\",\"id\":\"" + label + "\"}";
        }

        static string CreateApp(string entries, params string[] pages)
        {
            return "notify createApp;{" + entries + "\"pages\":[" + string.Join(",", pages) + "]}\n";
        }

        // What the host printed, each line trimmed and followed by '|'.
        static string Run(string input, params string[] args)
        {
            return string.Concat(AppTests.Run(input, args).Split('\n').Select(l => l.Trim() + "|"));
        }

        static int Count(string output, string text)
        {
            return output.Split(new[] { text }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void CreateAppShowsThePanoramaWithItsHeaderAndKnownPagesAndSelectsTheFirst()
        {
            string app = CreateApp(Shop + "\"colors\":{\"infobar_background\":{\"meta\":{\"color\":\"#ff112233\"}}},\"background_image_url\":\"/SplashScreenImage.jpg\",", Page("News"), Page("Odd", "none"), Page("Offers"));
            string output = Run(app + "wait 1600\nscreen", "--fresh");

            Assert.Equal(app.Substring(17).TrimEnd(), AppTests.ReadStored("createApp.dat"));
            Assert.Contains("Panorama Name=panorama Background=image|StackPanel Name=HeaderTitlePanel Background=#90112233|TextBlock \"Shop\"|PanoramaItem|TextBlock \"News\"|TextBlock \"Loading ...\"|PanoramaItem|TextBlock \"Offers\"|WebBrowser Name=web_appbase Collapsed|", output);
        }

        [Fact]
        public void RestartRebuildsThePanoramaFromTheSavedApp()
        {
            AppTests.Run(CreateApp(Shop, Page("News")), "--fresh");
            string output = Run("wait 300\nscreen");

            Assert.Contains("TextBlock \"Shop\"|PanoramaItem|TextBlock \"News\"|", output);
        }

        [Fact]
        public void ABundledDataDumpShowsItsPanoramaAtAFirstStart()
        {
            string dump = Path.Combine(AppContext.BaseDirectory, "www", "data_dump.txt");
            File.WriteAllText(dump, "{\"result\":{\"layout\":{\"meta\":{\"bgImage\":\"\",\"header\":{\"type\":0,\"content\":\"Dumped\"}}},\"pages\":[" + Page("Stored") + "]}}");
            string output;
            try
            {
                output = Run("screen", "--fresh");
            }
            finally
            {
                File.Delete(dump);
            }

            Assert.Contains("Panorama Name=panorama|StackPanel Name=HeaderTitlePanel Background=#FFFFFFFF|TextBlock \"Dumped\"|PanoramaItem|TextBlock \"Stored\"|WebBrowser Name=web_appbase Collapsed|", output);
        }

        [Fact]
        public void PageCommandReachesThePageWithItsIdAndStopsTheActivityIndicatorForAnyId()
        {
            string start = "notify Notification.Activity;Start;wait\n";
            string output = Run(CreateApp(Shop, Page("News"), Page("Offers")) + start + "notify PageCommand;nobody;renderFeeds;Failure\nscreen\n" + start + "notify PageCommand;Offers;renderFeeds;Failure\nscreen", "--fresh");

            Assert.DoesNotContain("ActivityIndicator Busy", output);
            Assert.Contains("TextBlock \"News\"|PanoramaItem|TextBlock \"Offers\"|WebBrowser", output);
            Assert.Contains("TextBlock \"News\"|PanoramaItem|TextBlock \"Offers\"|TextBlock \"Failed to retrieve data\"|WebBrowser", output);
        }

        [Fact]
        public void SendMessageReachesTheReceiverWithTheSender()
        {
            string output = Run("notify sendMessage;appbase:hi:there", "--fresh");

            Assert.Contains("InvokeScript web_appbase msgReceiverEventListener(\"hi:there\", \"appbase\")|", output);
        }

        [Fact]
        public void QueuedPageCommandsWaitForTheBrowserAndThenGoOneASecond()
        {
            string output = Run(CreateApp(Shop, Page("News"), Page("Offers")) + "wait 1600\nselect Offers\nwait 1600\nnotify sendMessage;appbase:accepts\nnotify BrowserAcceptsCommands\nwait 1500\nnotify sendMessage;appbase:later", "--fresh");

            Assert.Contains("(\"accepts\", \"appbase\")|InvokeScript web_appbase conduit_fireEventForPage(\"pageSelected\", \"News\")|InvokeScript web_appbase msgReceiverEventListener(\"later\", \"appbase\")|InvokeScript web_appbase conduit_fireEventForPage(\"pageSelected\", \"Offers\")|", output);
        }

        [Fact]
        public void SelectionFillsTheItemAndItsNeighboursAroundTheEndsAndTellsThePageUnlessLoaded()
        {
            string output = Run("notify BrowserAcceptsCommands;\n" + CreateApp(Shop, Page("A"), Page("B"), Page("C"), Page("D"), Page("E")) + "notify PageCommand;A;renderFeeds;Failure\nnotify PageCommand;E;renderFeeds;Failure\nselect C\nwait 1600\nselect E\nwait 1600\nscreen", "--fresh");

            Assert.Contains("TextBlock \"A\"|TextBlock \"Failed to retrieve data\"|PanoramaItem|TextBlock \"B\"|TextBlock \"Loading ...\"|PanoramaItem|TextBlock \"C\"|TextBlock \"Loading ...\"|PanoramaItem|TextBlock \"D\"|PanoramaItem|TextBlock \"E\"|TextBlock \"Failed to retrieve data\"|", output);
            Assert.Contains("conduit_fireEventForPage(\"pageSelected\", \"C\")", output);
            Assert.Equal(1, Count(output, "pageSelected"));
        }

        [Fact]
        public void BackClosesTheApplicationBarThenLeavesTheSharePage()
        {
            string output = Run(CreateApp(Shop, Page("News")) + "notify Social;Share;%7B%22title%22%3A%22Hi%22%7D\nwait 1500\nscreen\nback\nscreen\nback\nwait 1500\nscreen", "--fresh");

            Assert.Equal(1, Count(output, "ApplicationBar \"post\"|"));
            Assert.Equal(2, Count(output, "StackPanel Name=SharePage"));
            Assert.Equal(3, Count(output, "MainPage|"));
            Assert.Contains("Panorama Name=panorama|", output);
        }

        [Fact]
        public void HeaderTypesAndColoursShowInTheHeaderPanel()
        {
            string output = Run(CreateApp("\"header\":{\"type\":0,\"content\":\"Zero\"},\"colors\":{\"infobar_background\":{\"meta\":{\"color\":[{\"color\":\"#ff445566\"}]}}},") + "screen\n"
                + CreateApp("\"header\":{\"type\":1,\"content\":\"/h.png\"},\"colors\":{},") + "screen\n"
                + CreateApp("\"header\":{\"type\":2,\"text\":\"Two\",\"imageUrl\":\"/h.png\"},") + "screen", "--fresh");

            Assert.Contains("HeaderTitlePanel Background=#90445566|TextBlock \"Zero\"|WebBrowser", output);
            Assert.Contains("HeaderTitlePanel Background=#90909090|Image \"/h.png\"|WebBrowser", output);
            Assert.Contains("HeaderTitlePanel Background=#90909090|Image \"/h.png\"|TextBlock \"Two\"|WebBrowser", output);
        }

        [Fact]
        public void CreateAppSkipsARepeatedTextAndBuildsNothingWithoutAHeader()
        {
            string app = CreateApp(Shop, Page("Offers"));
            string output = Run(app + "notify PageCommand;Offers;renderFeeds;Failure\n" + app + "screen\n" + CreateApp("", Page("Lost")) + "screen", "--fresh");

            Assert.Contains("TextBlock \"Offers\"|TextBlock \"Failed to retrieve data\"|WebBrowser", output);
            Assert.Contains("HeaderTitlePanel Background=#FFFFFFFF|WebBrowser", output);
            Assert.DoesNotContain("Lost", output);
        }
    }
}
