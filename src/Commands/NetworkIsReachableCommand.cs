/*
 * Checks whether a URL can be fetched and reports a code. It sends 0 when the network is off, the
 * URL is malformed or the download fails. It sends 2 when the download succeeds over Wi-Fi and 1
 * when it succeeds over any other interface. Execute starts the download, and DownloadCompleted
 * sends the code to the callback named in args[1].
 */
using System;
using System.Net.NetworkInformation;
using Microsoft.Phone.BackgroundTransfer;
using System.Net;
using System.Windows;


namespace CyreZo.Commands
{
	public class NetworkIsReachableCommand : PhoneGapCommand, IAsyncCommand
	{

		#region IAsyncCommand Members

		public event EventHandler<PhoneGapCommand> OnCommandCompleted;

		public void SendAsyncResponse(String cbFuncName = null)
		{
			if (cbFuncName != null)
				CallbackName = cbFuncName;

			if (OnCommandCompleted != null)
				OnCommandCompleted(null, this);
		}

		public override void Execute(params string[] args)
		{
			HasCallback = false;
			if (args.Length > 1)
			{
				CallbackName = args[1];
			}

			//Do a quick check to see if network is available
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				//Use the DownloadStringAsync since the file is small
				WebClient client = new WebClient();
				client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadCompleted);
				try
				{
					client.DownloadStringAsync(new Uri(args[0]));
				}
				catch (UriFormatException)
				{
					// The Uri constructor throws UriFormatException for a malformed address, which
					// is reported at once as 0.
					CallbackArgs = new String[1] { "0" };
					SendAsyncResponse();
				}
			}
			else
			{
				//Network is off
				CallbackArgs = new String[1] { "0" };
				SendAsyncResponse();

			}
		}

		void DownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			int reachable = 0;
			//This means that the request succeeded
			if (e.Error == null)
			{
				reachable = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ? 2 : 1;

			}

			CallbackArgs = new String[1] { reachable.ToString() };
			// No name is passed, so the CallbackName set from args[1] in Execute is used.
			SendAsyncResponse();
		}

		#endregion
	}
}
