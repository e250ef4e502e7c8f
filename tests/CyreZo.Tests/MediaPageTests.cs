/*
 * Drives the app host with scripted input and checks its printed output for the photo, audio,
 * video, events and reviews pages. Each test calls Run, which puts a createApp notification with
 * page p1 of the given type ahead of the test's script of notify, tap, swipe, select, back, wait
 * and screen lines, then hands it to AppTests.Run with "--fresh". Screens cuts the output at each
 * "PhoneApplicationFrame", so that assertions can target one screen dump. One audio test also
 * starts a local HttpListener whose thread answers two track requests in reverse order.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CyreZo.Tests
{
    // The Photos, Audio, Video, Events and Reviews pages, driven through the host; JSON is written
    // with ' for ".
    public class MediaPageTests
    {
        const string Photos = "3b11bcdf-ba5e-4eaa-9059-ea580b3f1681";
        const string Audio = "30be1358-8b36-4d22-b6d2-50c38f4246c4";
        const string Video = "a7bf6078-3f92-4b90-acf2-b122903bc846";
        const string Events = "1002937d-8b19-40de-9df5-ba0d1ea2fbb2";
        const string Reviews = "7a2641b0-ceb2-48d6-b715-344198c73dd3";

        /// <summary>
        /// Song A and Song C have URLs and Song B has none, which the skip test relies on; Song B's
        /// lyricist is an explicit null.
        /// </summary>
        const string Songs = "notify PageCommand;p1;renderFeeds;{'albumTitle':'Album','feedsList':[{'id':1,'title':'Song A','url':'http://127.0.0.1:9/a.mp3','composer':'Bach'},{'id':2,'title':'Song B','lyricist':null},{'id':3,'title':'Song C','url':'http://127.0.0.1:9/c.mp3'}]}\n";
        /// <summary>
        /// The tabs arrive before tab 0's feeds, and only Gig has a venue, so the details and
        /// no-venue tests can each pick one event.
        /// </summary>
        const string EventTabs = "notify PageCommand;p1;renderTabs;{'tabsList':['Concerts','Talks','Films']}\nnotify PageCommand;p1;renderFeeds;{'tabIndex':0,'feedsList':[{'id':1,'title':'Gig','location':'Hall','venue':{'location':'Main St','lat':32.1,'long':34.8}},{'id':2,'title':'Gig 2'},{'id':3,'title':'Gig 3'}]}\n";
        /// <summary>
        /// These feeds go to tab 1; only the first review carries a link, so only it gets a Read
        /// More.
        /// </summary>
        const string ReviewFeeds = "notify PageCommand;p1;renderFeeds;{'tabIndex':1,'layoutType':'ReviewsTemplate','item':{'reviewsText':'12 reviews','rating':3.5,'items':[{'description':'Good','link':'http://example.com/r1','reviewer':{'name':'Ann'}},{'description':'Plain','reviewer':{'name':'Bob'}}]}}\n";

        // Starts the app with page p1 of that type (and more pages), then runs input.
        static string Run(string type, string input, string morePages = "")
        {
            // Any morePages text is placed straight after p1's object inside the pages array, so
            // it must start with a comma. The "wait 300" line follows createApp, before any line
            // of the test's own input.
            string app = "notify createApp;{'header':{'type':0,'content':'Hello'},'pages':[{'icon':'','label':'Page','type':'" + type + "','id':'p1'}" + morePages + "]}\nwait 300\n";
            // Every apostrophe becomes a double quote, so no payload or tap text here can hold a
            // literal apostrophe.
            return AppTests.Run((app + input).Replace('\'', '"'), "--fresh");
        }

        // What each screen line printed, from [1] on.
        static string[] Screens(string output)
        {
            // With StringSplitOptions.None, element [0] is the text before the first frame name,
            // so a test's first screen dump is [1], its second is [2], and so on.
            return output.Split(new[] { "PhoneApplicationFrame" }, System.StringSplitOptions.None);
        }

        [Fact]
        public void PhotoTapOpensTheGalleryAtThatPhotoAndASwipeMovesToTheNext()
        {
            // Tapping Geo.png opens the second of three items, so the gallery reads "2/3". The
            // -200 swipe moves it to "3/3", and after back the third screen shows Phone.png.
            string output = Run(Photos, "notify PageCommand;p1;renderFeeds;{'feedsList':[{'title':'One','smallImage':'/Images/Camera.png'},{'title':'Two','date':'2 May','smallImage':'/Images/Geo.png'},{'title':'Three','smallImage':'/Images/Phone.png'}]}\ntap /Images/Geo.png\nwait 1200\nscreen\nswipe PhotoGalleryControl -200\nwait 600\nscreen\nback\nwait 1000\nscreen");

            string[] screens = Screens(output);
            Assert.Contains("ImageName \"Two\"", screens[1]);
            Assert.Contains("ImageDate \"2 May\"", screens[1]);
            Assert.Contains("ImageOfTotal \"2/3\"", screens[1]);
            Assert.Contains("ImageName \"Three\"", screens[2]);
            Assert.Contains("ImageOfTotal \"3/3\"", screens[2]);
            Assert.Contains("ScrollableImage \"/Images/Phone.png\"", screens[3]);
        }

        [Fact]
        public void SongTapShowsItsDetailsAndPlaysIt()
        {
            // The tap both starts playback, which prints the MediaElement line anywhere in the
            // output, and opens the details page caught by the screen.
            string output = Run(Audio, Songs + "tap Song A\nwait 1200\nscreen");

            Assert.Contains("MediaElement MediaPlay Play http://127.0.0.1:9/a.mp3", output);
            string screen = Screens(output)[1];
            Assert.Contains("AlbumName \"Album\"", screen);
            Assert.Contains("SongName \"Song A\"", screen);
            Assert.Contains("Composer \"Composer: Bach\"", screen);
        }

        [Fact]
        public void SongsWithoutUrlAreSkippedAndTheDetailsFollowThePlayer()
        {
            // Song C is tapped first, and the small bar shows it. After back, Song A is tapped and
            // then Next is pressed. Song B has no URL, so Next lands on Song C, and the details
            // screen follows it.
            string output = Run(Audio, Songs + "tap Song C\nwait 1200\nscreen\nback\nwait 1000\ntap Song A\nwait 1200\ntap MediaNextButton\nwait 300\nscreen");

            string[] screens = Screens(output);
            Assert.Contains("MediaSmallBarSongName \"Song C\"", screens[1]);
            Assert.Contains("SongName \"Song C\"", screens[2]);
        }

        [Fact]
        public void ALookupThatEndsAfterTheNextSongStartedDoesNotReplaceIt()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped straight
            // away so that the HttpListener can bind that port number.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            bool slowAnswered = false;
            HttpListener server = new HttpListener();
            server.Prefixes.Add(address);
            server.Start();
            // Answers the slow song's lookup only after the fast one's, each with an empty 200.
            new Thread(delegate()
            {
                // Slow is tapped before Fast, so the first request taken is treated as the slow
                // one. Once server.Close runs in the finally block, any exception from a pending
                // GetContext ends the thread quietly.
                try
                {
                    HttpListenerContext slow = server.GetContext();
                    server.GetContext().Response.Close();
                    // The fast response is closed first. The slow one follows 300 ms later, inside
                    // the 2000 ms wait after Next.
                    Thread.Sleep(300);
                    slow.Response.Close();
                    // This flag is set only after the slow response has been sent, so the
                    // assertion below proves that the late answer did arrive.
                    slowAnswered = true;
                }
                catch (System.Exception)
                {
                }
            }).Start();
            string output;
            try
            {
                output = Run(Audio, "notify PageCommand;p1;renderFeeds;{'feedsList':[{'id':1,'title':'Slow','url':'" + address + "slow.mp3'},{'id':2,'title':'Fast','url':'" + address + "fast.mp3'}]}\ntap Slow\nwait 1200\ntap MediaNextButton\nwait 2000\nscreen");
            }
            finally
            {
                // Closing here, whatever Run does, frees the port and unblocks the helper thread.
                server.Close();
            }

            Assert.True(slowAnswered);
            // Fast must be the track that plays and that the small bar shows, and the slow
            // lookup's late answer must never start slow.mp3.
            Assert.Contains("MediaElement MediaPlay Play " + address + "fast.mp3", output);
            Assert.DoesNotContain("Play " + address + "slow.mp3", output);
            Assert.Contains("MediaSmallBarSongName \"Fast\"", output);
        }

        [Fact]
        public void APhotoThatFailsToLoadSaysSoEachTimeTheGalleryOpens()
        {
            // The large image points at a loopback URL that the test expects to fail, and the
            // gallery is opened twice to check that the failure message appears again.
            string output = Run(Photos, "notify PageCommand;p1;renderFeeds;{'feedsList':[{'title':'One','smallImage':'/Images/Camera.png','largeImage':'http://127.0.0.1:9/one.png'}]}\ntap /Images/Camera.png\nwait 1500\nscreen\nback\nwait 1000\ntap /Images/Camera.png\nwait 1500\nscreen");

            string[] screens = Screens(output);
            Assert.Contains("TextBlock \"Failed to load image\"", screens[1]);
            Assert.Contains("TextBlock \"Failed to load image\"", screens[2]);
        }

        [Fact]
        public void VideoDetailsPlayTheVideoInTheYouTubeApp()
        {
            string output = Run(Video, "notify PageCommand;p1;renderFeeds;{'feedsList':[{'id':7,'title':'Clip','description':'A clip','embedContent':'http://www.youtube.com/watch?v=abc123'}]}\ntap Clip\nwait 1200\nscreen\ntap PlayVideoButton");

            Assert.Contains("DetailsDescription \"A clip\"", output);
            // The v parameter of the watch URL, abc123, is the one that appears in the vnd.youtube
            // URI passed to WebBrowserTask.
            Assert.Contains("WebBrowserTask.Show URL=vnd.youtube:abc123?vndapp=youtube_mobile", output);
        }

        [Fact]
        public void EventsShowTabsWithTheirFirstEventsAndATabOpensItsEvents()
        {
            // Tab 1 gets one event and tab 2 gets an empty list, so the first screen can show both
            // tab 0's events and the "No events" text. Tapping and then selecting Talks brings its
            // pivot item up for the second screen.
            string output = Run(Events, EventTabs + "notify PageCommand;p1;renderFeeds;{'tabIndex':1,'feedsList':[{'id':4,'title':'Talk'}]}\nnotify PageCommand;p1;renderFeeds;{'tabIndex':2,'feedsList':[]}\nscreen\ntap Talks\nwait 1200\nselect Talks\nwait 600\nscreen");

            string[] screens = Screens(output);
            Assert.Contains("TextBlock \"Gig 2\"", screens[1]);
            // Gig 2 shows on the first screen and Gig 3 does not.
            Assert.DoesNotContain("Gig 3", screens[1]);
            Assert.Contains("TextBlock \"No events\"", screens[1]);
            Assert.Contains("PivotItem \"Talks\"", screens[2]);
            Assert.Contains("ListBoxItem \"CyreZo.EventsItem\"", screens[2]);
        }

        [Fact]
        public void EventDetailsShowThePlaceAndTheMap()
        {
            string output = Run(Events, EventTabs + "tap Gig\nwait 1200\nscreen\ntap show map\nwait 1200\nscreen");

            string[] screens = Screens(output);
            Assert.Contains("TextBlock \"Main St\"", screens[1]);
            // The map's text box joins the event's location and the venue's location with a
            // newline, giving "Hall\nMain St".
            Assert.Contains("TextBox \"Hall\nMain St\"", screens[2]);
        }

        [Fact]
        public void EventWithoutVenueHasNoPlaceAndNoMap()
        {
            string output = Run(Events, EventTabs + "tap Gig 2\nwait 1200\nscreen\ntap show map");

            Assert.Contains("LocationStack Collapsed", output);
            // Gig 2 has no venue, so the location stack is collapsed and the host reports that
            // nothing matches "show map".
            Assert.Contains("Nothing to tap: show map", output);
        }

        [Fact]
        public void ReviewsRowOpensItsTabAndReadMoreOpensTheBrowser()
        {
            // Zagat is tab index 1, the tab the review feeds target, so its reviews appear only
            // after that tab is selected. Read More then opens the first review's link in the
            // external browser.
            string output = Run(Reviews, "notify PageCommand;p1;renderTabs;{'tabsList':['Yelp','Zagat']}\n" + ReviewFeeds + "screen\ntap Zagat\nwait 1200\nselect Zagat\nwait 1000\nscreen\ntap  Read More");

            string[] screens = Screens(output);
            Assert.Contains("TextBlock \"Yelp\"", screens[1]);
            Assert.Contains("TextBlock \"12 reviews\"", screens[1]);
            Assert.Contains("PivotItem \"Zagat\"", screens[2]);
            Assert.Contains("TextBlock \"by Ann\"", screens[2]);
            Assert.Contains("Navigate externalBrowser http://example.com/r1", output);
        }

        [Fact]
        public void ReviewsWithoutTabsShowTheirListInThePanorama()
        {
            string output = Run(Reviews, ReviewFeeds + "screen");

            Assert.Contains("TextBlock \"12 reviews\"", output);
            Assert.Contains("TextBlock \"by Ann\"", output);
            // Only the linked review gets " Read More" added to its description; "Plain" has no
            // link and is shown as is.
            Assert.Contains("RichTextBoxBindable \"Good Read More\"", output);
            Assert.Contains("RichTextBoxBindable \"Plain\"", output);
        }

        [Fact]
        public void EmptyPhotoAndVideoListsSaySo()
        {
            // The extra page p2 is of the video type. Selecting it before sending p2's empty feeds
            // lets one screen dump show both empty-list messages.
            string output = Run(Photos, "notify PageCommand;p1;renderFeeds;{'feedsList':[]}\nselect Videos\nnotify PageCommand;p2;renderFeeds;{'feedsList':[]}\nscreen", ",{'icon':'','label':'Videos','type':'" + Video + "','id':'p2'}");

            Assert.Contains("TextBlock \"There are no photos to display\"", output);
            Assert.Contains("TextBlock \"Data for this device is not available\"", output);
        }
    }
}
