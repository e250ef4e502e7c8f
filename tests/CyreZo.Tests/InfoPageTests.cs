using Xunit;

namespace CyreZo.Tests
{
    // The About us, Contact us and static HTML pages, driven through the host.
    public class InfoPageTests
    {
        const string CreateApp = "notify createApp;{\"header\":{\"type\":0,\"content\":\"Hello\"},\"pages\":[{\"icon\":\"\",\"label\":\"P\",\"type\":\"TYPE\",\"id\":\"p1\"}]}\nwait 2000\n";
        const string AboutUs = "5a8368df-6ebd-c0f2-2d82-e173c1f33d40";
        const string ContactUs = "083e52df-721d-4ca4-efa3-25161d344f40";
        const string StaticHtml = "27f91d0a-42c0-48fa-90a8-7138641ddecf";

        static string Page(string type, string input, params string[] args)
        {
            return AppTests.Run(CreateApp.Replace("TYPE", type) + input, args);
        }

        static string AboutUsData(string buttons)
        {
            return "notify PageCommand;p1;renderFeeds;{\"item\":{\"aboutUsName\":\"Acme\",\"about\":\"We make everything you could ever need, and more.\",\"description\":\"Founded long ago.\","
                + "\"list\":[{\"title\":\"Story\",\"dataType\":\"text\",\"text\":\"Read it at http://example.com/story and more, far past what fits in the panorama item, on and on and on and on and on until it is long.\"},"
                + "{\"title\":\"Open\",\"dataType\":\"hours\",\"data\":{\"hours\":[{\"daysStr\":\"Mon-Fri\",\"hoursStr\":\"9-17\"}]}}],"
                + "\"info\":{\"appLabel\":\"Acme App\",\"appVersion\":\"1.2\"},\"buttons\":{" + buttons + "}}}\n";
        }

        [Fact]
        public void AboutUsShowsItsEntriesAndButtonsAndOpensTheirPages()
        {
            string output = Page(AboutUs, AboutUsData("\"email\":\"a@b.com\",\"webSite\":\"http://acme.example\",\"info\":\"\"")
                + "screen\ntap email\ntap webSite\nback\ntap more about us\nwait 1300\nscreen\nback\nwait 1300\n"
                + "tap more\nwait 1300\ntap http://example.com/story\nback\nback\nwait 1300\ntap info\nwait 1300\nscreen", "--fresh");

            Assert.Contains("TextBlock \"Acme\"", output);
            Assert.Contains("TextBlock \"Mon-Fri\"", output);
            Assert.Contains("TextBlock \"9-17\"", output);
            Assert.Contains("EmailComposeTask.Show To=a@b.com", output);
            Assert.Contains("Navigate externalBrowser http://acme.example", output);
            Assert.Contains("TextBlock \"Founded long ago.\"", output);
            Assert.Contains("Navigate externalBrowser http://example.com/story", output);
            Assert.Contains("TextBlock \"Acme App\"", output);
            Assert.DoesNotContain("Nothing to tap", output);
        }

        [Fact]
        public void AboutUsPutsTheButtonsAfterTheFifthInTheSecondRow()
        {
            string output = Page(AboutUs, AboutUsData("\"email\":\"a\",\"facebook\":\"b\",\"twitter\":\"c\",\"linkedin\":\"d\",\"mySpace\":\"e\",\"webSite\":\"f\",\"info\":\"g\"") + "screen", "--fresh");

            int first = output.IndexOf("Name=ButtonsContainer\n");
            int second = output.IndexOf("Name=ButtonsContainer1\n");
            Assert.True(first > 0 && second > first);
            Assert.Contains("TextBlock \"mySpace\"", output.Substring(first, second - first));
            Assert.Contains("TextBlock \"webSite\"", output.Substring(second));
            Assert.DoesNotContain("TextBlock \"webSite\"", output.Substring(first, second - first));
        }

        [Fact]
        public void AboutUsWithoutEntriesShowsItsText()
        {
            string output = Page(AboutUs, "notify PageCommand;p1;renderFeeds;{\"item\":{\"aboutUsName\":\"Acme\",\"about\":\"We make things.\"}}\nscreen", "--fresh");

            Assert.Contains("TextBlock \"We make things.\"", output);
        }

        [Fact]
        public void ContactUsShowsItsRowsOpensTheirTargetsAndKeepsTheDataForTheNextStart()
        {
            string output = Page(ContactUs, "notify PageCommand;p1;renderData;{\"text_header\":\"Acme\",\"url\":\"http://acme.example\",\"email\":\"a@b.com\",\"phone_number\":\"555\",\"fax_number\":\"556\",\"address\":\"1 Main St\",\"address_lat\":32.5,\"address_lng\":34.75}\n"
                + "screen\ntap ContactUsSite\nback\ntap email\ntap ContactUsPhone\ntap show map\nscreen\nwait 1300\nback\nwait 1300\n"
                + "notify PageCommand;p1;renderData;{\"text_header\":\"Grid\",\"phone_number\":\"557\",\"address\":\"1 Grid Ave\",\"address_lat\":40,\"address_lng\":-74}\n"
                + "tap phone call\ntap show map\nscreen", "--fresh");

            Assert.Contains("TextBlock Name=ContactUsFax \"556\"\n", output);
            Assert.Contains("Navigate externalBrowser http://acme.example", output);
            Assert.Contains("EmailComposeTask.Show To=a@b.com", output);
            Assert.Contains("PhoneCallTask.Show PhoneNumber=555 DisplayName=Acme", output);
            Assert.Contains("TextBox \"Acme\n1 Main St\"", output);
            Assert.Contains("Map Name=BingMap Center=32.5,34.75\n", output);
            Assert.Contains("PhoneCallTask.Show PhoneNumber=557 DisplayName=Grid", output);
            Assert.Contains("Map Name=BingMap Center=40,-74\n", output);

            output = AppTests.Run("wait 2000\nscreen");
            Assert.Contains("TextBlock Name=ContactUsAddress \"1 Grid Ave\"\n", output);
        }

        [Fact]
        public void ContactUsLeavesOutTheRowsAndButtonsOfMissingFields()
        {
            string output = Page(ContactUs, "notify PageCommand;p1;renderData;{\"url\":\"http://acme.example\",\"phone_number\":\"555\",\"address\":\"1 Main St\"}\n"
                + "tap show map\nnotify PageCommand;p1;renderData;{\"email\":\"a@b.com\"}\nscreen\ntap phone call\ntap email", "--fresh");

            Assert.Contains("Nothing to tap: show map", output);
            Assert.Contains("TextBlock Name=ContactUsSite \"http://acme.example\" Collapsed", output);
            Assert.Contains("TextBlock Name=ContactUsPhoneTitle \"Phone\" Collapsed", output);
            Assert.Contains("TextBlock Name=ContactUsFax \"\" Collapsed", output);
            Assert.Contains("TextBlock Name=ContactUsAddress \"1 Main St\" Collapsed", output);
            Assert.Contains("TextBlock Name=ContactUsEMail \"a@b.com\"\n", output);
            Assert.Contains("Nothing to tap: phone call", output);
            Assert.Contains("EmailComposeTask.Show To=a@b.com", output);
        }

        [Fact]
        public void StaticHtmlSavesAndShowsThePageAndOpensAnAbsoluteLinkInTheBrowser()
        {
            string output = Page(StaticHtml, "notify PageCommand;p1;renderHTML;{\"html\":\"<p>Hi <a href='http://example.com/x'>there</a></p>\"}\nwait 300\ntap there", "--fresh");

            Assert.Contains("<body style='background:url(\"", AppTests.ReadStored("pages\\p1_staticHtml.html"));
            Assert.Contains("<p>Hi <a href='http://example.com/x'>there</a></p></body></HTML>", AppTests.ReadStored("pages\\p1_staticHtml.html"));
            Assert.Contains("Navigate  pages\\p1_staticHtml.html", output);
            Assert.Contains("Navigate externalBrowser http://example.com/x", output);
        }

        [Fact]
        public void StaticHtmlShowsTheFailureMessageAndIgnoresAnEmptyPage()
        {
            string output = Page(StaticHtml, "notify PageCommand;p1;renderHTML;Failure\nnotify PageCommand;p1;renderHTML;{\"html\":\"\"}\nwait 300", "--fresh");

            Assert.Contains("MessageBox : Failed to get data", output);
            Assert.DoesNotContain("staticHtml", output);
        }
    }
}
