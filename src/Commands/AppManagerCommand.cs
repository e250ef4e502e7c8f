/*
 * Switches the host app into and out of a sign-in screen that collects an email and an app code.
 * Execute reads the action and the two callback names. showExperience opens the page, wires the
 * focus and click handlers, and fills both boxes from isolated storage settings. A sign-in click
 * sends the email and the upper-cased code to the success callback. hideExperience goes back,
 * saves both values, reports success with no arguments and clears the owner's mode flag. It reads
 * the text boxes that showExperience loaded, so a show must come first.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace CyreZo.Commands
{
	public class AppManagerCommand : PhoneGapCommand, IAsyncCommand
	{
		private const string EXPERIENCE_PAGE_NAME = "Experience/Experience"; // The experience page name
		private const string EXPERIENCE_EMAIL_KEY = "EXPERIENCE_EMAIL_KEY";  // The key of experience email isolated storage
		private const string EXPERIENCE_APPCODE_KEY = "EXPERIENCE_APPCODE_KEY"; // The key of experience application code isolated storage
		public event EventHandler<PhoneGapCommand> OnCommandCompleted;
		private MainPage _owner;
		private TextBox _txtEmail;
		private TextBox _txtAppCode;
		private Button _btnSignIn;
		private SolidColorBrush borderBrush;

		public AppManagerCommand(MainPage Owner)
		{
			_owner = Owner;
		}

		/// <summary>
		/// Expects args[0] as the action, args[1] as the success callback and args[2] as the error
		/// callback, so it needs at least three entries. An unknown action does nothing.
		/// HasCallback is false because replies go out only through OnCommandCompleted.
		/// </summary>
		public override void Execute(params string[] args)
		{
			HasCallback = false;

			successCallback = args[1];
			errorCallback = args[2];

			switch (args[0])
			{
				case "showExperience":
					showExperience();
					break;
				case "hideExperience":
					hideExperience();
					break;
			}
		}

		//Activate the exeprince mode
		private void showExperience()
		{

			// The owner's ExperienceMode flag turns a repeated show into a no-op until
			// hideExperience or a failed show clears it.
			if (_owner.ExperienceMode)
				return;
			_owner.ExperienceMode = true;

			//for debug only: 
			CallbackArgs = new String[2] { "tester@mail.example", "DS-PRMM" };
			try
			{
				//Go to the experience page
				FrameworkElement page = MainPage.PagesNavigator.GoTo(EXPERIENCE_PAGE_NAME, null);

				//Load controls from the experience page
				_txtEmail = (TextBox)page.FindName("txtEmail");
				_txtAppCode = (TextBox)page.FindName("txtAppCode");
				_btnSignIn = (Button)page.FindName("btnSignIn");

				//keep the default border brush for the textboxes
				borderBrush = (SolidColorBrush)_txtEmail.BorderBrush;

				// Each handler is removed before it is added. If a later show returns the same
				// controls, each event still has one subscription, so a focus change or click is
				// not handled twice.
				_txtEmail.GotFocus -= new RoutedEventHandler(txtBox_GotFocus);
				_txtEmail.GotFocus += new RoutedEventHandler(txtBox_GotFocus);
				_txtEmail.LostFocus -= new RoutedEventHandler(txtBox_LostFocus);
				_txtEmail.LostFocus += new RoutedEventHandler(txtBox_LostFocus);
				
				_txtAppCode.GotFocus -= new RoutedEventHandler(txtBox_GotFocus);
				_txtAppCode.GotFocus += new RoutedEventHandler(txtBox_GotFocus);
				_txtAppCode.LostFocus -= new RoutedEventHandler(txtBox_LostFocus);
				_txtAppCode.LostFocus += new RoutedEventHandler(txtBox_LostFocus);

				_btnSignIn.Click -= new RoutedEventHandler(btnSignIn_Click);
				_btnSignIn.Click += new RoutedEventHandler(btnSignIn_Click);

				string email;
				// TryGetValue leaves email null when the key is absent. The IsNullOrEmpty check
				// then keeps whatever text the page already shows.
				IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(EXPERIENCE_EMAIL_KEY, out email);
				if (!string.IsNullOrEmpty(email))
					_txtEmail.Text = email;

				string appcode;
				IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(EXPERIENCE_APPCODE_KEY, out appcode);
				if (!string.IsNullOrEmpty(appcode))
					_txtAppCode.Text = appcode;

			}
			catch (Exception)
			{
				// Any failure while opening the page, finding the controls or casting them leaves the
				// mode and is reported to the error callback, with no arguments, on the UI dispatcher.
				CallbackArgs = new String[0];
				_owner.ExperienceMode = false;
				Deployment.Current.Dispatcher.BeginInvoke(() => { SendAsyncResponse(errorCallback); });
			}



		}


		private void txtBox_GotFocus(object sender, RoutedEventArgs e)
		{
			TextBox box = sender as TextBox;

			//use the stored borderBrush
			box.BorderBrush = borderBrush;

			// The text colour follows the theme. On a pure white phone background (ARGB
			// 255,255,255,255) focused text turns white, and on any other background it turns
			// black.
			SolidColorBrush background = (Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush);
			if (background.Color == Colors.White)  // WHITE BACKGROUND FOR DEVICE 
			{
				box.Foreground = new SolidColorBrush(Colors.White);
			}
			else
			{
				box.Foreground = new SolidColorBrush(Colors.Black);
			}

		}

		/// <summary>
		/// On losing focus the stored border comes back, and the text is always set to white,
		/// whatever the theme.
		/// </summary>
		private void txtBox_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox box = sender as TextBox;

			//use the stored borderBrush
			box.BorderBrush = borderBrush;
			box.Foreground = new SolidColorBrush(Colors.White);
		}


		// on Sign in , catch user email and app code, send then to javascript server: AppsManager with callback function, then hide the experience 
		private void btnSignIn_Click(object sender, RoutedEventArgs e)
		{

			// Only the code is upper-cased, so "ab-12" is sent as "AB-12" and the email passes
			// unchanged. Signing in does not leave the mode; that happens only through
			// hideExperience.
			CallbackArgs = new String[2] { _txtEmail.Text, _txtAppCode.Text.ToUpper() };

			Deployment.Current.Dispatcher.BeginInvoke(() => { SendAsyncResponse(successCallback); });

		}


		/// <summary>
		/// Goes back only when the experience page is the current page, so a hide after the user
		/// has already left does not pop some other page.
		/// </summary>
		private void hideExperience()
		{
			// Hide the experience UI
			if (MainPage.PagesNavigator.CurrentPage.Name == EXPERIENCE_PAGE_NAME)
			{
				MainPage.PagesNavigator.GoBack();
			}

			//Store user email and app code in the isolated storage
			IsolatedStorageSettings.ApplicationSettings.Remove(EXPERIENCE_EMAIL_KEY);
			IsolatedStorageSettings.ApplicationSettings.Add(EXPERIENCE_EMAIL_KEY, _txtEmail.Text);
			IsolatedStorageSettings.ApplicationSettings.Remove(EXPERIENCE_APPCODE_KEY);
			IsolatedStorageSettings.ApplicationSettings.Add(EXPERIENCE_APPCODE_KEY, _txtAppCode.Text.ToUpper());

			// Success is reported with an empty argument list.
			CallbackArgs = new String[0];
			Deployment.Current.Dispatcher.BeginInvoke(() => { SendAsyncResponse(successCallback); });

			_owner.ExperienceMode = false;
		}



		#region IAsyncCommand Members

		/// <summary>
		/// A null name keeps the CallbackName from before. The event is raised with a null sender
		/// and this command as its argument.
		/// </summary>
		public void SendAsyncResponse(String cbFuncName)
		{
			if (cbFuncName != null)
				CallbackName = cbFuncName;

			if (OnCommandCompleted != null)
				OnCommandCompleted(null, this);

		}

		#endregion
	}
}
