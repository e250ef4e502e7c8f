/*
 * Opens the phone's SMS composer with the recipient in args[1] and the body in args[2]. The error
 * callback named in args[0] is used only if showing the composer throws, with the exception
 * message as its argument.
 */
using System;
using System.Windows;
using Microsoft.Phone.Tasks;


namespace CyreZo.Commands
{
	public class SmsSendCommand : PhoneGapCommand
	{
		public override void Execute(params string[] args)
		{
			HasCallback = false;
			errorCallback = args[0];
			CallbackArgs = new string[] { String.Empty };

			//launch text message..

			try
			{
				SmsComposeTask smsComposeTask = new SmsComposeTask()
				{
					To = args[1],
					Body = args[2]
				};

				smsComposeTask.Show();
			}
			catch (Exception e)
			{
				HasCallback = true;
				CallbackName = errorCallback;
				CallbackArgs = new String[] { e.Message };

			}
		}
	}
}
