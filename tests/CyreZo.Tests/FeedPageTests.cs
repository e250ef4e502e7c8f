/*
 * Drives the feed pages and the share popup through the host and checks the screen dumps. Screens
 * starts an app with a single page labelled P and splits the output at each dump, so tests can
 * index dumps in order. Tests feed the page renderFeeds, renderTabs, renderComments and
 * showTabData commands as the web page would send them. They then tap items, press back and check
 * both the dumps and the script calls the page receives. Runs without "--fresh" keep what an
 * earlier run stored.
 */
using System;
using Xunit;

namespace CyreZo.Tests
{
    // The feed pages (generic, Blog, Twitter, Facebook) and the share popup, driven through the host.
    public class FeedPageTests
    {
        // Starts the app with one page of the given type and id, then runs input.
        static string[] Screens(string type, string id, string input, params string[] args)
        {
            string app = "notify createApp;{\"header\":{\"type\":0,\"content\":\"Hello\"},\"pages\":[{\"icon\":\"\",\"label\":\"P\",\"type\":\"" + type + "\",\"id\":\"" + id + "\"}]}\nwait 300\n";
            // Splitting at each dump header leaves the text before the first dump in element 0, so
            // s[n] is the nth dump.
            return AppTests.Run(app + input, args).Split(new[] { "PhoneApplicationFrame\n" }, StringSplitOptions.None);
        }

        const string Feed = "e79797c9-4de3-4967-a744-5e681a2bb081";
        /// <summary>
        /// Two feeds: the first has an image and share info with the text Look, and the second has
        /// neither.
        /// </summary>
        const string Two = "notify PageCommand;p1;renderFeeds;{\"feedsList\":[{\"id\":1,\"title\":\"First\",\"image\":\"http://localhost/i.png\",\"social\":{\"text\":\"Look\"}},{\"id\":2,\"title\":\"Second\"}]}\n";

        [Fact]
        public void TappingAFeedShowsItsDetailsAndBackReturns()
        {
            // One back is not enough here: the details are dumped after two backs.
            string[] s = Screens(Feed, "p1", "notify BrowserAcceptsCommands;\n" + Two + "screen\ntap First\nwait 1500\nscreen\nback\nback\nwait 1500\nscreen", "--fresh");

            // The image appears above the title, and a feed without an image gets a collapsed
            // image.
            Assert.Contains("Image \"http://localhost/i.png\"\n                        TextBlock \"First\"", s[1]);
            Assert.Contains("Image Collapsed\n                        TextBlock \"Second\"", s[1]);
            Assert.Contains("ScrollViewer Name=FeedDetailsPage", s[2]);
            Assert.Contains("TextBlock Name=DetailsTitle \"First\"", s[2]);
            // This event passes the page id before the event name, unlike pageModelCommand.
            Assert.Contains("conduit_fireEventForPage(\"p1\", \"native_feed_tap\", \"1\")", string.Concat(s));
            Assert.Contains("TextBlock \"Second\"", s[3]);
            Assert.DoesNotContain("FeedDetailsPage", s[3]);
        }

        [Fact]
        public void AMoreItemFollowsFourFeedsFromSixOnAndOpensThemAllInThePivot()
        {
            // Five feeds are rendered first, then the same five plus a sixth.
            string five = "{\"id\":1,\"title\":\"F1\"},{\"id\":2,\"title\":\"F2\"},{\"id\":3,\"title\":\"F3\"},{\"id\":4,\"title\":\"F4\"},{\"id\":5,\"title\":\"F5\"}";
            string[] s = Screens(Feed, "p1", "notify PageCommand;p1;renderFeeds;{\"feedsList\":[" + five + "]}\nscreen\nnotify PageCommand;p1;renderFeeds;{\"feedsList\":[" + five + ",{\"id\":6,\"title\":\"F6\"}]}\nscreen\ntap more\nwait 2500\nscreen", "--fresh");

            Assert.Contains("TextBlock \"F5\"", s[1]);
            // With five feeds every one is listed and there is no more item.
            Assert.DoesNotContain("more", s[1]);
            Assert.DoesNotContain("\"F5\"", s[2]);
            // With six feeds the fifth is hidden and a more item follows the fourth.
            Assert.Contains("ListBoxItem \"CyreZo.FeedItem\"\n                      TextBlock \"more\"", s[2]);
            Assert.Contains("Pivot Name=tabsPivot", s[3]);
            // Tapping more opens the pivot, where the sixth feed is listed.
            Assert.Contains("TextBlock \"F6\"", s[3]);
        }

        [Fact]
        public void FailureShowsAMessageAndTheSavedFeedsComeBackOnTheNextStart()
        {
            // The page shows Loading before any data and the web view after NoChange. After
            // Failure it shows a failure message.
            string[] s = Screens(Feed, "p1", "wait 1500\nscreen\nnotify PageCommand;p1;renderFeeds;NoChange\nscreen\n" + Two + "notify PageCommand;p1;renderFeeds;Failure\nscreen", "--fresh");
            // No "--fresh" here, so the two feeds rendered before the failure are read back from
            // storage.
            string[] next = Screens(Feed, "p1", "wait 1500\nscreen");

            Assert.Contains("TextBlock \"P\"\n            TextBlock \"Loading ...\"", s[1]);
            Assert.Contains("TextBlock \"P\"\n        WebBrowser", s[2]);
            Assert.Contains("TextBlock \"P\"\n            TextBlock \"Failed to retrieve data\"", s[3]);
            Assert.Contains("TextBlock \"First\"", next[1]);
        }

        [Fact]
        public void TabsListTheirNamesAndATabOpensThePivotAtItAndAsksForItsFeeds()
        {
            // Two tabs are listed. Tapping World asks only for tab 1, and feeds sent with tabIndex
            // 1 fill that tab's pivot item.
            string[] s = Screens(Feed, "p1", "notify BrowserAcceptsCommands;\nnotify PageCommand;p1;renderTabs;{\"tabsList\":[\"Local\",\"World\"]}\nscreen\ntap World\nwait 2500\nnotify PageCommand;p1;renderFeeds;{\"tabIndex\":1,\"feedsList\":[{\"id\":7,\"title\":\"Near\"}]}\nwait 1000\nscreen", "--fresh");

            Assert.Contains("ListBox Name=TabsList\n              ListBoxItem\n                TextBlock \"Local\"\n              ListBoxItem\n                TextBlock \"World\"", s[1]);
            Assert.Contains("conduit_fireEventForPage(\"pageTabSelected\", \"p1\", \"1\")", string.Concat(s));
            // Opening the pivot at World must not ask for the first tab.
            Assert.DoesNotContain("conduit_fireEventForPage(\"pageTabSelected\", \"p1\", \"0\")", string.Concat(s));
            Assert.Contains("PivotItem \"World\"\n              ScrollItemContentViewer", s[2]);
            Assert.Contains("TextBlock \"Near\"", s[2]);
        }

        [Fact]
        public void ShowTabDataWithoutParametersBringsBackTheOnlyTabsSavedFeeds()
        {
            // The feeds are rendered without a tabIndex, then a failure arrives. showTabData with
            // no parameters is expected to bring back the saved feeds of the only tab.
            string[] s = Screens(Feed, "p1", "notify BrowserAcceptsCommands;\nnotify PageCommand;p1;renderTabs;{\"tabsList\":[\"Only\"]}\n" + Two + "tap Only\nwait 2500\nnotify PageCommand;p1;renderFeeds;Failure\nnotify PageCommand;p1;showTabData\nwait 1000\nscreen", "--fresh");

            Assert.Contains("PivotItem \"Only\"", s[1]);
            Assert.Contains("TextBlock \"First\"", s[1]);
        }

        [Fact]
        public void ShareFromDetailsQueuesTheServiceAndTheItemsShareInfoAndBackClosesIt()
        {
            // Opens the first feed's details and its share popup, chooses Twitter and presses
            // back. It then taps share again and dumps the screen.
            string[] s = Screens(Feed, "p1", Two + "tap First\nwait 1500\ntap share\nscreen\ntap Twitter\nnotify BrowserAcceptsCommands;\nwait 3000\nback\ntap share\nscreen", "--fresh");

            Assert.Contains("StackPanel Name=SharePopup Background", s[1]);
            // The service index "1" goes with the item's share info, passed on as escaped JSON
            // text.
            Assert.Contains("InvokeScript web_appbase socialShare(\"1\", \"{\\\"text\\\":\\\"Look\\\"}\")", string.Concat(s));
            // The second share tap finds nothing to tap, and the last dump shows the details
            // without the popup.
            Assert.Contains("Nothing to tap: share", string.Concat(s));
            Assert.DoesNotContain("SharePopup", s[2]);
            Assert.Contains("FeedDetailsPage", s[2]);
        }

        [Fact]
        public void ABlogPostWithAPlaceShowsItOnTheMap()
        {
            // The blog page gets two posts, where only Trip has coordinates. Home's details are
            // checked first, then Trip's, then the map opened from Trip.
            string[] s = Screens("51a61af7-1e90-4d68-88db-b1e69a0cca59", "b1", "notify PageCommand;b1;renderFeeds;{\"feedsList\":[{\"id\":1,\"title\":\"Trip\",\"geo_lat\":32.1,\"geo_long\":34.8},{\"id\":2,\"title\":\"Home\"}]}\ntap Home\nwait 1500\nscreen\nback\nback\nwait 1500\ntap Trip\nwait 1500\nscreen\ntap ShowOnMapButton\nwait 1500\nscreen", "--fresh");

            Assert.Contains("Button Name=ShowOnMapButton Collapsed", s[1]);
            Assert.Contains("TextBlock Name=DetailsTitle \"Trip\"", s[2]);
            // The newline right after the name means no Collapsed flag follows, so the button is
            // visible for the post with coordinates.
            Assert.Contains("Button Name=ShowOnMapButton\n", s[2]);
            // The map is centred on the post's coordinates, with a pin labelled by its title.
            Assert.Contains("Map Name=BingMap Center=32.1,34.8\n            Pushpin\n              TextBox \"Trip\"", s[3]);
        }

        [Fact]
        public void TwitterShowsTheAccountAndEachTweetsLinksAskThePageOrOpenTheBrowser()
        {
            // The rich description links to a user, a hashtag and a web address.
            string tweet = "{\"id\":1,\"name\":\"Acme Co\",\"user\":\"acme\",\"totalFollowers\":\"120\",\"feedRichDescription\":\"Hi <Hyperlink TargetName='@bob'>@bob</Hyperlink> <Hyperlink TargetName='#news'>#news</Hyperlink> <Hyperlink TargetName='http://localhost/x'>x</Hyperlink>\"}";
            // After the list dump the script opens the first tweet. It taps each link and the
            // follow button, then returns to the list and taps the second tweet's user link.
            string[] s = Screens("a77583ef-758f-45f3-9ad1-9704d82a2154", "t1", "notify BrowserAcceptsCommands;\nnotify PageCommand;t1;renderFeeds;{\"user\":\"acme\",\"totalFollowers\":\"120\",\"totalStatuses\":\"3400\",\"feedsList\":[" + tweet + ",{\"id\":2,\"name\":\"Beta\",\"feedRichDescription\":\"Yo <Hyperlink TargetName='@ann'>@ann</Hyperlink>\"}]}\nscreen\ntap Acme Co\nwait 1500\nscreen\ntap @bob\ntap #news\nwait 2500\ntap x\nback\nwait 500\ntap FollowButton\nback\nwait 500\nback\nback\nwait 1500\ntap Beta\nwait 1500\ntap @ann", "--fresh");

            // The list header shows the account from the renderFeeds root, with its followers and
            // tweet count.
            Assert.Contains("TextBlock Name=TwitterAuthor \"@acme\"\n                        TextBlock Name=TwitterNumOfFollowers \"120\"\n                        TextBlock Name=TwitterNumOfTweets \"3400\"", s[1]);
            // The details header shows the tweet's name instead, and the tweet count is collapsed.
            Assert.Contains("TextBlock Name=TwitterAuthor \"Acme Co\"\n                TextBlock Name=TwitterNumOfFollowers \"120\"\n                TextBlock Name=TwitterNumOfTweets Collapsed", s[2]);
            // User and hashtag links drop their @ and # before asking the page.
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"t1\", \"getTweetsForUser\", \"bob\")", string.Concat(s));
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"t1\", \"getTweetsForQuery\", \"news\")", string.Concat(s));
            Assert.Contains("Navigate externalBrowser http://localhost/x", string.Concat(s));
            // The follow button opens the account on twitter.com.
            Assert.Contains("Navigate externalBrowser http://www.twitter.com/@acme", string.Concat(s));
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"t1\", \"getTweetsForUser\", \"ann\")", string.Concat(s));
        }

        [Fact]
        public void FacebookDetailsAskForTheCommentsAndShowThemUnderThePost()
        {
            // One post with two comments is rendered on the Facebook page, whose details are then
            // opened. Its comments arrive afterwards for tab 0, item 0.
            string[] s = Screens("df7d11f3-233c-4d49-8f2a-d1886e07c641", "f1", "notify BrowserAcceptsCommands;\nnotify PageCommand;f1;renderFeeds;{\"name\":\"Acme\",\"likes\":\"77\",\"feedsList\":[{\"id\":1,\"title\":\"Sale\",\"commentsNumber\":2}]}\nscreen\ntap Sale\nwait 3000\nscreen\nnotify PageCommand;f1;renderComments;{\"tabIndex\":0,\"itemIndex\":0,\"items\":[{\"fromName\":\"Ann\",\"message\":\"Nice\"},{\"fromName\":\"Bob\",\"message\":\"Great\"}]}\nscreen", "--fresh");

            Assert.Contains("TextBlock Name=FacebookTitle \"Acme\"", s[1]);
            Assert.Contains("TextBlock Name=FacebookNumOfLikes \"77\"", s[1]);
            Assert.Contains("TextBlock \"2 comments\"", s[1]);
            // Until the comments arrive, the details footer shows Loading.
            Assert.Contains("StackPanel Name=ScrollerFooter\n                  TextBlock \"Loading ...\"", s[2]);
            Assert.Contains("conduit_fireEventForPage(\"pageModelCommand\", \"f1\", \"getCommentsForItem\", \"0\", \"0\")", string.Concat(s));
            Assert.Contains("TextBlock \"Bob\"\n                      TextBlock \"Great\"", s[3]);
            Assert.Contains("TextBlock \"Ann\"\n                      TextBlock \"Nice\"", s[3]);
            // Once renderComments fills the list, the footer's Loading is gone.
            Assert.DoesNotContain("Loading", s[3]);
        }
    }
}
