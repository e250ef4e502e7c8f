/*
 * Shows a native share page for content passed from the web page and relays the result back to
 * script. "Share" unescapes and deserializes a key/value description, picks service 0 or 1, and
 * fills the SharePage template through showSharePage, which also puts a send button on the
 * application bar. That button calls the script function share_post with the service number and
 * the typed text. Script later reports success or failure back through Execute, which hides
 * progress and either navigates back or shows a message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows.Shapes;


namespace CyreZo.Commands
{
	public class SocialCommand : PhoneGapCommand
	{
		private MainPage _owner;
		/// <summary>
		/// Service chosen by the last Share call; sent to script along with the post.
		/// </summary>
		private int _serviceNumber;
		/// <summary>
		/// Dictionary from the last Share call; postButton_Click stores the typed text in it under
		/// "input".
		/// </summary>
		private IDictionary<string, object> _shareInfo;
		/// <summary>
		/// Path on the share page whose opacity follows the input box's focus; null if the page
		/// lacks it.
		/// </summary>
		private System.Windows.Shapes.Path _chupchick;

		public SocialCommand(MainPage Owner)
		{
			_owner = Owner;
		}

		/// <summary>
		/// Fills each named element only when both the element and the value exist, so a null value
		/// keeps the template's own text. Throws when the page cannot be loaded. sharePage_Unloaded
		/// removes the handlers attached here.
		/// </summary>
		private void showSharePage(string HeaderTitle, string Title, string Time, string Text, string ImageUrl, string Comment, string PostButtonText)
		{
			FrameworkElement share = MainPage.PagesNavigator.GoTo("SharePage", null);
			if (share == null)
				throw new Exception("Unable to load share page");

			share.Unloaded += sharePage_Unloaded;
			Canvas PostButtonBackground = share.FindName("PostButtonBackground") as Canvas;

			#region Header
			TextBlock headerTitle = share.FindName("ShareHeaderTitle") as TextBlock;
			if (headerTitle != null && HeaderTitle != null)
				headerTitle.Text = HeaderTitle;
			#endregion

			#region Share Info
			TextBlock infoTitle = share.FindName("ShareInfoTitle") as TextBlock;
			if (infoTitle != null && Title != null)
				infoTitle.Text = Title;

			TextBlock infoTime = share.FindName("ShareInfoTime") as TextBlock;
			if (infoTime != null && Time != null)
				infoTime.Text = Time;
			
			TextBlock infoText = share.FindName("ShareInfoText") as TextBlock;
			if (infoText != null && Text != null)
				infoText.Text = Text;
			
			Image image = share.FindName("ShareImage") as Image;
			if (image != null && !String.IsNullOrEmpty(ImageUrl))
			{
				var uri = new Uri(ImageUrl);
				image.Source = new BitmapImage(uri);
			}
			
			TextBox box = share.FindName("ShareInputBox") as TextBox;
			if (box != null && Comment != null)
			{
				box.Text = Comment;
				box.GotFocus += inputBox_GotFocus;
				box.LostFocus += inputBox_LostFocus;
			}
			#endregion

			_chupchick = share.FindName("Chupchick") as Path;

			#region Application Bar
			// Cleared first so the send button is the only button; sharePage_Unloaded clears it
			// again.
			_owner.ApplicationBar.Buttons.Clear();
			ApplicationBarIconButton sendBtn = new ApplicationBarIconButton();
			sendBtn.Text = PostButtonText;
			sendBtn.IconUri = new Uri("Images/SendText.png", UriKind.Relative);
			sendBtn.Click += new EventHandler(postButton_Click);
			_owner.ApplicationBar.Buttons.Add(sendBtn);
			_owner.ApplicationBar.IsVisible = true;
			#endregion
		}

		/// <summary>
		/// The path is at full opacity while the input box has focus and at 0.75 otherwise.
		/// </summary>
		private void inputBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (_chupchick != null)
				_chupchick.Opacity = 0.75;
		}

		private void inputBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (_chupchick != null)
				_chupchick.Opacity = 1.0;
		}

		/// <summary>
		/// Handlers come off the same page instance they were added to, so a later share page
		/// starts with fresh subscriptions. Progress is then hidden and the regular application bar
		/// restored.
		/// </summary>
		private void sharePage_Unloaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement share = sender as FrameworkElement;
			share.Unloaded -= sharePage_Unloaded;
			TextBox box = share.FindName("ShareInputBox") as TextBox;
			if (box != null)
			{
				box.GotFocus -= inputBox_GotFocus;
				box.LostFocus -= inputBox_LostFocus;
			}
			_owner.ShowProgress(false, null, true);
			_owner.ApplicationBar.Buttons.Clear();
			_owner.ShowApplicationBar(true);
		}

		/// <summary>
		/// Detaches itself after one click, then asks the page script to change the user.
		/// </summary>
		private void changeUserButton(object sender, RoutedEventArgs e)
		{
			//hide button
			Button btn = sender as Button;
			btn.Click -= changeUserButton;
			_owner.MainBrowser.InvokeScript("share_changeUser");
		}

		private void postButton_Click(object sender, EventArgs e)
		{
			// The old "input" entry is removed first because Add throws on a duplicate key.
			_shareInfo.Remove("input");
			FrameworkElement share = MainPage.PagesNavigator.CurrentPage;
			TextBox box = share.FindName("ShareInputBox") as TextBox;
			if (box != null)
				_shareInfo.Add("input", box.Text);

			string[] parms = new string[] { _serviceNumber.ToString(), box.Text };
			_owner.MainBrowser.InvokeScript("share_post", parms);
			_owner.ShowProgress(true, "sending...", true);
		}

		/// <summary>
		/// Every key is optional and defaults to an empty string. In the title, "&lt;br /&gt;"
		/// becomes a newline; the description is URL-unescaped with a few HTML fragments replaced,
		/// so "a&amp;nbsp;b" becomes "a\r\nb".
		/// </summary>
		private void showFacebookSharePage(IDictionary<string, object> ShareInfo)
		{
			string comment = "";
			if (ShareInfo.ContainsKey("comment"))
				comment = (string)ShareInfo["comment"];
			string facebookTitle = "";
			if (ShareInfo.ContainsKey("title"))
				facebookTitle = (ShareInfo["title"] as string).Replace("<br />", "\n");
			string facebookTime = "";
			if (ShareInfo.ContainsKey("time"))
				facebookTime = (string)ShareInfo["time"];
			string facebookImageUrl = "";
			if (ShareInfo.ContainsKey("imageUrl"))
				facebookImageUrl = (string)ShareInfo["imageUrl"];
			string facebookBody = "";
			if (ShareInfo.ContainsKey("fbDesc"))
			{
				facebookBody = Uri.UnescapeDataString((string)ShareInfo["fbDesc"]);
				facebookBody = facebookBody.Replace("<center></center>", "");
				facebookBody = facebookBody.Replace("&nbsp;", "\r\n");
				facebookBody = facebookBody.Replace("&ndash;", "-");
			}
			string facebookUid = "";
			if (ShareInfo.ContainsKey("fbId"))
				facebookUid = (string)ShareInfo["fbId"];

			this.showSharePage("Share on Facebook", facebookTitle, facebookTime, facebookBody, facebookImageUrl, comment, "post");
		}

		/// <summary>
		/// Same optional-key handling as service 0, but reading twitterTitle and twitterBody, and
		/// the body is only URL-unescaped.
		/// </summary>
		private void showTwitterSharePage(IDictionary<string, object> ShareInfo)
		{
			string comment = "";
			if (ShareInfo.ContainsKey("comment"))
				comment = (string)ShareInfo["comment"];
			string twitterTitle = "";
			if (ShareInfo.ContainsKey("twitterTitle"))
				twitterTitle = (ShareInfo["twitterTitle"] as string).Replace("<br />", "\n");
			string twitterTime = "";
			if (ShareInfo.ContainsKey("time"))
				twitterTime = (string)ShareInfo["time"];
			string twitterImageUrl = "";
			if (ShareInfo.ContainsKey("imageUrl"))
				twitterImageUrl = (string)ShareInfo["imageUrl"];
			string twitterBody = "";
			if (ShareInfo.ContainsKey("twitterBody"))
			{
				twitterBody = Uri.UnescapeDataString((string)ShareInfo["twitterBody"]);
			}
			string twitterName = "";
			if (ShareInfo.ContainsKey("name"))
				twitterName = (string)ShareInfo["name"];

			this.showSharePage("Share on Twitter", twitterTitle, twitterTime, twitterBody, twitterImageUrl, comment, "tweet");
		}

		/// <summary>
		/// Subject and body arrive URL-escaped and are unescaped before the mail composer is shown.
		/// </summary>
		private void SendMail(string Subject, string Body)
		{
			//send mail
			EmailComposeTask emailcomposer = new EmailComposeTask
			{
				Subject = Uri.UnescapeDataString(Subject),
				Body = Uri.UnescapeDataString(Body)
			};
			emailcomposer.Show();
		}

		private void Share(string dataStr)
		{
			dataStr = Uri.UnescapeDataString(dataStr);
			_shareInfo = MainPage.jSer.DeserializeObject(dataStr) as IDictionary<string, object>;

			/* services:
			 * 0 = facebook
			 * 1 = twitter
			 */

			_serviceNumber = 0;

			// A missing "service" key means service 0; numbers other than 0 and 1 show no page.
			if (_shareInfo.ContainsKey("service"))
				_serviceNumber = (int)_shareInfo["service"];

			switch (_serviceNumber)
			{
				case 0:
					this.showFacebookSharePage(_shareInfo);
					break;
				case 1:
					this.showTwitterSharePage(_shareInfo);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Success on either service hides progress and navigates back from the share page; failure
		/// hides progress and shows a message instead.
		/// </summary>
		private void FBPostSuccess()
		{
			_owner.ShowProgress(false, null, true);
			MainPage.PagesNavigator.GoBack();
		}

		private void FBPostFail()
		{
			_owner.ShowProgress(false, null, true);
			MessageBox.Show("Failed to post");
		}

		private void TweetSuccess()
		{
			_owner.ShowProgress(false, null, true);
			MainPage.PagesNavigator.GoBack();
		}

		private void TweetFail()
		{
			_owner.ShowProgress(false, null, true);
			MessageBox.Show("Failed to tweet");
		}

		/// <summary>
		/// Dispatches on args[0], and no action sends a callback. SendMail with fewer than three
		/// args is ignored, as are unknown actions.
		/// </summary>
		public override void Execute(params string[] args)
		{
			HasCallback = false;
			switch (args[0])
			{
				case "Share":
					//args[1] is the dataStr send as a parameter to the share page
					this.Share(args[1]);
					break;
				case "DismissShare":
					MainPage.PagesNavigator.GoBack();
					break;
				case "SendMail":
					if (args.Length < 3) return;
					this.SendMail(args[1], args[2]);
					break;
				case "FBPostSuccess":
					this.FBPostSuccess();
					break;
				case "FBPostFail":
					this.FBPostFail();
					break;
				case "TweetSuccess":
					this.TweetSuccess();
					break;
				case "TweetFail":
					this.TweetFail();
					break;
				default:
					break;
			}
		}
	}
}
