/*
 * Opens URLs in the owner's in-app web browser and reports its navigation and closing back to
 * script. openLink reads "url" from a JSON argument, slides the browser in and navigates. Each
 * later navigation sends the new address to the URL-changed callback. closeLink or a right swipe
 * closes the browser once, and the close reason goes to the link-closed callback after the owner
 * finishes closing. While _linkClosed is set, browser events are ignored; OpenLink clears it.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;



namespace CyreZo.Commands
{
    public class ExternalBrowserCommand : PhoneGapCommand, IAsyncCommand, ISlideRightWatcher
    {
		#region Members
		public event EventHandler<PhoneGapCommand> OnCommandCompleted;
		private MainPage _owner;
		private string _URLChangedHandler = null;
		private string _linkClosedHandler = null;
		private bool _linkClosed = false;
		private WebBrowser _web;
		#endregion

		public ExternalBrowserCommand(MainPage ownerPage)
		{
			_owner = ownerPage;
			_web = _owner.ExternalWebBrowser;

			// The browser handlers are attached once, here, for the life of the command. No
			// handlers are attached when the owner has no browser.
			if (_web != null)
			{
				//Init handlers
				_web.Navigating += new EventHandler<NavigatingEventArgs>(web_Navigating);
				_web.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(web_LoadCompleted);
			}
		}
				
		#region Event Handlers

		void web_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			if (_linkClosed) return;
			_owner.ShowProgress(false, null, true);
		}

		void web_Navigating(object sender, NavigatingEventArgs e)
		{
			if (_linkClosed) return;
			if (e.Uri != null)
			{
				// Every navigation sends its absolute URI as the single callback argument.
				CallbackArgs = new string[1] { e.Uri.AbsoluteUri };
				SendAsyncResponse(_URLChangedHandler);
				_owner.ShowProgress(false, null, true);
			}
		}
		#endregion

		private void OpenLink(string arg)
		{
			IDictionary<string, object> args = MainPage.jSer.DeserializeObject(arg) as IDictionary<string, object>;
			Uri url = new Uri((string)args["url"]);
			_owner.SlideLeft(this);
			_web.Navigate(url);
			// Success is sent with one empty string as soon as navigation starts, not when the
			// page loads. The progress shown next is hidden by the Navigating or LoadCompleted
			// handler.
			CallbackArgs = new string[1] { "" };
			SendAsyncResponse(successCallback);
			_linkClosed = false;
			 _owner.ShowProgress(true, null, true);
		}

		private void CloseLink(string reason)
		{
			_owner.ShowProgress(false, null, true);

			// Do it only ones
			if (_linkClosed) return;
			_linkClosed = true;

		
			// Runs after the owner has closed the browser. The reason is "window_close" for a
			// swipe and an empty string for closeLink.
			EventHandler handler = (s, e) =>
			{
				CallbackArgs = new string[1] { reason };
				SendAsyncResponse(_linkClosedHandler);
			};

			_owner.CloseExternalBrowser(handler);
		}

		
		//Triggered when external browser is closed by swipe gestre
		public void PageSlidRight()
		{
			CloseLink("window_close");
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

		#region PhoneGapCommand
		/**
		 * Called when command is executed
		 */
		public override void Execute(params String[] args)
		{
			HasCallback = true;

			// Six arguments carry the action, success, error, URL-changed and link-closed
			// callbacks, plus the JSON link data at index 5. Two arguments carry the action and
			// the link-closed callback. Any other count leaves the stored names unchanged.
			if (args.Length == 6)
			{
				successCallback = args[1];
				errorCallback = args[2];
				_URLChangedHandler = args[3];
				_linkClosedHandler = args[4];
			}
			else if (args.Length == 2)
			{
				_linkClosedHandler = args[1];
			}

			// A failure, such as a malformed or missing url or openLink with fewer than six
			// arguments, goes to the last error callback given, if any.
			try
			{
				switch (args[0])
				{
					case "openLink": OpenLink(args[5]); break;
					case "closeLink": CloseLink(""); break;
				}
			}
			catch (System.Exception)
			{
				CallbackArgs = new string[1] { "" };
				if (errorCallback != null)
					SendAsyncResponse(errorCallback);
			}
		}
		#endregion

	}
}
