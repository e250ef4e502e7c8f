/*
 * Shows an alert dialog built from the page's "AlertDialog" template and reports which button was
 * pressed. Execute takes the callback name, the message, the title and a comma-separated button
 * list. _UpdateDialog fills a fresh copy of the template, and the owner shows it. Words containing
 * "://" become links that open through the owner's ShowURL. A button click sends its 1-based
 * position and then removes the dialog.
 */
using System;
using System.Linq;

using CyreZo.Controls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace CyreZo.Commands
{
	public class NotificationAlertCommand : PhoneGapCommand, IAsyncCommand
	{
		#region Members
		public event EventHandler<PhoneGapCommand> OnCommandCompleted;
		private MainPage _owner;
		private FrameworkElement _dialog = null;
		#endregion

		public NotificationAlertCommand(MainPage Owner)
		{
			_owner = Owner;
		}

		/**
		 * Called when command is executed
		 */
		public override void Execute(params String[] args)
		{
			string message = string.Empty;
			string title = string.Empty;
			try
			{
				CallbackName = args[0];
				// An empty name, or the strings "null" and "undefined" from script, means no reply
				// is wanted.
				HasCallback = CallbackName != "" && CallbackName != "null" && CallbackName != "undefined";

				message = args[1];
				title = args[2];
				// Labels are split on commas, so "OK,Cancel" gives two buttons. Any exception,
				// such as missing arguments or template parts, is swallowed and no dialog appears.
				string[] buttonLabels = args[3].Split(',');
				DataTemplate resource = _owner.Resources["AlertDialog"] as DataTemplate;
				_dialog = resource.LoadContent() as FrameworkElement;
				_UpdateDialog(_dialog, title, message, buttonLabels);
				_owner.ShowDialog(_dialog);
			}
			catch
			{

			}
		}

		#region IAsyncCommand Members
		public void SendAsyncResponse(String cbFuncName)
		{
			if (cbFuncName != null)
				CallbackName = cbFuncName;

			if (OnCommandCompleted != null)
				OnCommandCompleted(null, this);
		}

		#endregion

		#region Private Functions

		private void _UpdateDialog(FrameworkElement Dialog, string Title, string Message, string[] Buttons)
		{
			//1. Set the title
			(Dialog.FindName("AlertTitle") as TextBlock).Text = Title;

			//2. Set the text
			string[] parts = Message.Split(new char[] { ' ' });
			string MessageRich = "";
			foreach (string p in parts)
			{
				if (p.Contains(@"://"))
				{
					// the string is url
					MessageRich += "<Hyperlink TextDecorations='Underline' TargetName='" + p + "'>" + p + "</Hyperlink>";
				}
				else
				{
					//Standard text
					MessageRich += p;
				}
				MessageRich += " ";
			}

			//Replace chars to be compatible with XAML
			MessageRich = Utils.PrepareTextForRichTextXaml(MessageRich);

			// Set the message
			RichTextBoxBindable element = Dialog.FindName("AlertMessage") as RichTextBoxBindable;
			element.Xaml = MessageRich;
			element.LinkForeground = MainPage.AppCreator.AppColors.ItemLinkColor;
			element.LinkHandler = new RoutedEventHandler(link_Click);


			// set buttons
			StackPanel btnpanel = (StackPanel)Dialog.FindName("ButtonsContainer");
			{

				//3. Create the buttons
				for (int i = 0; i < Buttons.Length; i++)
				{
					Button btn = new Button();
					btn.Content = Buttons[i];
					// Tags start at 1, so with "OK,Cancel" a click on Cancel reports "2".
					// btn_Click unboxes this int from the Tag.
					btn.Tag = (i + 1);
					btn.Click += new RoutedEventHandler(btn_Click);
					btnpanel.Children.Add(btn);
				}
			}

		}
		#endregion

		#region Event Handlers
		private void btn_Click(object sender, RoutedEventArgs e)
		{
			Button b = sender as Button;
			int buttonIndex = (int)(b.Tag);
			CallbackArgs = new string[1] { buttonIndex.ToString() };
			// The callback gets the index before the owner removes the dialog held in _dialog.
			SendAsyncResponse(CallbackName);
			_owner.RemoveDialog(_dialog);

		}

		private void link_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink link = sender as Hyperlink;
			string refName = link.TargetName;

			_owner.ShowURL(refName, null);

		}
		#endregion
	}
}
