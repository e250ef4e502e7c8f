/*
 * Registers the app for push notifications on a named HttpNotificationChannel and reports results
 * back through the callback names given to Execute. A "register" call runs Execute, then
 * LoadChannel, which finds or creates and opens the channel, then bindOpenedChannel, which binds
 * toasts and waits on a worker thread for the channel URI. The URI goes to the success callback,
 * followed by any stored launch data. Toasts received later are flattened into a string dictionary
 * and sent to the notification callback. Every response is marshalled to the UI dispatcher and
 * raised through OnCommandCompleted, with CallbackName and CallbackArgs as shared state set just
 * before each send.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using System.Threading;


namespace CyreZo.Commands {
	public class PushNotificationCommand : PhoneGapCommand, IAsyncCommand {

		/// <summary>
		/// Used both to find an existing channel and to create a new one, so a channel left open
		/// from an earlier run is reused rather than duplicated.
		/// </summary>
		private string channelName = "Conduit_Notification";
		/// <summary>
		/// Last known channel URI; empty until bindOpenedChannel or channel_ChannelUriUpdated sets
		/// it, and returned as-is to repeated register calls.
		/// </summary>
		private string url = "";
		/// <summary>
		/// Lets registerChannelhandlers attach handlers once per registration; unregister and the
		/// payload-format error path set it back to true before handlers are attached again.
		/// </summary>
		private bool isFirstLoad = true;

		/// <summary>
		/// Toast payload keys; the first three also fix the order of CallbackArgs sent to the
		/// notification callback.
		/// </summary>
		private const string PUSH_DATA_TITLE = "text2";
		private const string PUSH_DATA_MSG_ID = "id";
		private const string PUSH_DATA_HAS_DATA = "isExtraData";
		/// <summary>
		/// Toast key whose value is a URI-like string; its query part is split into extra key/value
		/// entries.
		/// </summary>
		private const string PUSH_DATA_PARAM = "wp:Param";
		public event EventHandler<PhoneGapCommand> OnCommandCompleted;

		/// <summary>
		/// Builds a three-element CallbackArgs of title, message id and extra-data flag, using an
		/// empty string for any missing key, so {text2:"Hi", id:"7"} gives ["Hi","7",""]. Null or
		/// empty data sends nothing, and exceptions are swallowed.
		/// </summary>
		private void _SendNotificationData(IDictionary<string, string> data)
		{
			if ((data == null)||(data.Count==0))
				return;

			try
			{
				CallbackArgs = new string[] 
				{
					(data.ContainsKey(PUSH_DATA_TITLE) ? data[PUSH_DATA_TITLE] : ""),
					(data.ContainsKey(PUSH_DATA_MSG_ID) ? data[PUSH_DATA_MSG_ID] : ""),
					(data.ContainsKey(PUSH_DATA_HAS_DATA) ? data[PUSH_DATA_HAS_DATA] : "")
				};
                string message = "_SendNotificationLaunchData: " + CallbackArgs[1];
 
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					MessageBox.Show(message);
					SendAsyncResponse(this.notificationReceivedCallback);
				});
			}
			catch { }
		}

		/// <summary>
		/// Treats data held in MainPage.PushNotificationData like a received toast;
		/// bindOpenedChannel calls this only after queuing the success callback.
		/// </summary>
		private void _SendNotificationLaunchData()
		{
			_SendNotificationData(MainPage.PushNotificationData);
		}

		/// <summary>
		/// Acts only once the channel counts as connected and handlers are not yet attached. Each
		/// handler is removed before it is added, so repeated calls leave a single subscription;
		/// removing a delegate that is not attached does nothing.
		/// </summary>
		private void registerChannelhandlers()
		{
			if ((isConnected) && (isFirstLoad))
			{
				this.channel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(channel_ChannelUriUpdated);
				this.channel.ShellToastNotificationReceived -= new EventHandler<NotificationEventArgs>(channel_ShellToastNotificationReceived);
				this.channel.HttpNotificationReceived -= new EventHandler<HttpNotificationEventArgs>(channel_HttpNotificationReceived);
				this.channel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(channel_ErrorOccurred);
				this.channel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(channel_ChannelUriUpdated);
				this.channel.ShellToastNotificationReceived += new EventHandler<NotificationEventArgs>(channel_ShellToastNotificationReceived);
				this.channel.HttpNotificationReceived += new EventHandler<HttpNotificationEventArgs>(channel_HttpNotificationReceived);
				this.channel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(channel_ErrorOccurred);

				this.isFirstLoad = false;
			}
		}

		private void bindOpenedChannel()
		{
			//register toast..
			if (!this.channel.IsShellToastBound)
				this.channel.BindToShellToast();

			//wait to receive the channel uri
			DoWorkEventHandler work = delegate(object s, DoWorkEventArgs e)
			{
				// On a background worker, after a fixed five-second sleep, a present URI is
				// reported to the success callback followed by launch data. Both branches mark the
				// channel connected.
				try
				{
					//wait till channel openned..
					System.Threading.Thread.Sleep(5000);
					if (this.channel.ChannelUri == null)
					{
						//not open yet: channel_ChannelUriUpdated reports the uri when it comes
						this.isConnected = true;
						registerChannelhandlers();
						return;
					}
					//worked
					this.url = this.channel.ChannelUri.ToString();
					this.isConnected = true;
					// Handlers are attached only after isConnected is set, because
					// registerChannelhandlers checks it.
					registerChannelhandlers();

					this.CallbackArgs = new string[]
					{
						this.url						
					};

					// Both calls run in one dispatched action, so the URI response goes out first
					// with CallbackArgs [url]; _SendNotificationLaunchData then replaces
					// CallbackArgs and queues its own send.
					System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						SendAsyncResponse(this.successCallback);
						_SendNotificationLaunchData();
					});
				}
				catch (Exception) 
				{
					// Any failure in the worker, including reading the URI, is reported to the
					// error callback.
					System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						SendAsyncResponse(this.errorCallback);
					});
				}
			};

			Utils.RunWorker(work);
		}

		/// <summary>
		/// Opens a newly created channel. If Open throws, it falls back to a channel found under
		/// the same name and reports an error only when none exists.
		/// </summary>
		private void channelOpen()
		{
			try
			{
				this.channel.Open();
				bindOpenedChannel();
			}
			catch (Exception)
			{
				this.channel = HttpNotificationChannel.Find(channelName);

				if (this.channel != null)
				{
					bindOpenedChannel();
				}
				else
				{
					isConnected = false;

					System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						SendAsyncResponse(this.errorCallback);
					});
				}
			}
		}

		/// <summary>
		/// Registration entry point: reuses a channel found by name, otherwise creates and opens a
		/// new one. A failing Find is ignored so creation is tried instead; a failure while binding
		/// or creating goes to the error callback.
		/// </summary>
		private void LoadChannel()
		{
			try
			{
				this.channel = HttpNotificationChannel.Find(channelName);
			}
			catch { }

			try
			{
				if (channel != null)
				{
					bindOpenedChannel();
				}
				else
				{
					this.channel = new HttpNotificationChannel(channelName);
					channelOpen();
				}
			}
			catch
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					SendAsyncResponse(this.errorCallback);
				});
			}
		}

		/// <summary>
		/// Copies the title plus every query parameter from wp:Param into a new dictionary.
		/// Example: "/MainPage.xaml?id=42&amp;isExtraData=1" yields id "42" and isExtraData "1". A
		/// pair with no "=" maps to an empty string, and a repeated key keeps its last value.
		/// </summary>
		void channel_ShellToastNotificationReceived(object sender, NotificationEventArgs e)
		{

			//rather than giving you some xml.. it should give you something more like a dictionary
			if (e.Collection != null)
			{
				Dictionary<string, string> c = (Dictionary<string,string>)(e.Collection);
				Dictionary<string, string> data = new Dictionary<string, string>();

				//title
				data[PUSH_DATA_TITLE] = (c.ContainsKey(PUSH_DATA_TITLE) ? c[PUSH_DATA_TITLE] : "");

				if (c.ContainsKey(PUSH_DATA_PARAM))
				{
					string s = c[PUSH_DATA_PARAM];
					string[] uriParts = s.Split('?');

					if (uriParts.Length >= 2)
					{

						string[] pairs = uriParts[1].Split('&');

						foreach (string pair in pairs)
						{
							string[] keyValue = pair.Split('=');
							data[keyValue[0]] = (keyValue.Length > 1 ? keyValue[1] : "");
						}
					}
				}

				_SendNotificationData(data);
			}
		}

		void channel_HttpNotificationReceived(object sender, HttpNotificationEventArgs e)
		{
		}

		void channel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
		{
			switch (e.ErrorType)
			{
				// Only an open failure is reported; error types other than this one and payload
				// format errors are ignored.
				case Microsoft.Phone.Notification.ChannelErrorType.ChannelOpenFailed:
					System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						SendAsyncResponse(this.errorCallback);
					});
					break;
				// Handlers are detached and isFirstLoad is reset, so LoadChannel finds or
				// recreates the channel and registerChannelhandlers attaches handlers again from
				// scratch.
				case Microsoft.Phone.Notification.ChannelErrorType.PayloadFormatError:
					this.channel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(channel_ChannelUriUpdated);
					this.channel.ShellToastNotificationReceived -= new EventHandler<NotificationEventArgs>(channel_ShellToastNotificationReceived);
					this.channel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(channel_ErrorOccurred);
					isFirstLoad = true;
					LoadChannel();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Each new or changed URI is stored and sent to the success callback, so the page can
		/// receive more than one success response.
		/// </summary>
		void channel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
		{
			url = e.ChannelUri.ToString();
			this.CallbackArgs = new string[] { url };

			System.Windows.Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				SendAsyncResponse(this.successCallback);
			}));
		}

		/// <summary>
		/// Expects the action in args[0], then the success, error and notification callback names
		/// in args[1] to args[3]. CallbackName defaults to the error callback until a response
		/// overrides it.
		/// </summary>
		public override void Execute(params string[] args)
		{
			HasCallback = true;
			successCallback = args[1];
			errorCallback = args[2];
			notificationReceivedCallback = args[3];

			CallbackArgs = new string[] { "" };
			CallbackName = errorCallback;

			switch (args[0])
			{
				case "register":
					{
						// A repeat register leaves the channel alone. It answers with the stored
						// URI if connected, and with the error callback if registration is still
						// pending or has failed.
						if (isRegistering)
						{
							if (isConnected)
							{
								CallbackArgs = new string[] { url };
								System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
								{
									SendAsyncResponse(this.successCallback);
								});
							}
							else
							{
								System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
								{
									SendAsyncResponse(this.errorCallback);
								});
							}
						}
						else //only register once, otherwise we have issues with notifications..
						{
							this.isRegistering = true;
							LoadChannel();
						}
					}
					break;
				case "unregister":
					{
						// Closes the channel and clears every flag and the completion event, so a
						// later register starts over through LoadChannel.
						this.channel.Close();
						this.isRegistering = false;
						this.isConnected = false;
						this.isFirstLoad = true;
						this.OnCommandCompleted = null;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Set by the worker in bindOpenedChannel; cleared when opening fails with no channel to
		/// fall back on, and on unregister.
		/// </summary>
		private bool isConnected = false;
		/// <summary>
		/// True from the first register until unregister; it keeps a second register from calling
		/// LoadChannel again.
		/// </summary>
		private bool isRegistering = false;
		private HttpNotificationChannel channel;
		private string notificationReceivedCallback;

		/// <summary>
		/// A null name keeps the current CallbackName. The event carries this command with whatever
		/// CallbackArgs were set last, and nothing is sent if no listener is attached.
		/// </summary>
		public void SendAsyncResponse(string cbFuncName)
		{
			if (cbFuncName != null)
			{
				this.CallbackName = cbFuncName;
			}

			if (this.OnCommandCompleted != null)
				this.OnCommandCompleted(null, this);
		}
	}

}
