/*
 * Routes "Start", with its message in args[1], and "Stop" to the owner's progress indicator. Each
 * call acts only when the owner field is non-null, and no callback is sent.
 */
using System;

namespace CyreZo.Commands
{
	public class NotificationActivityCommand : PhoneGapCommand
	{
		private MainPage owner = null;

		public NotificationActivityCommand(MainPage ownerPage)
		{
			owner = ownerPage;
		}

		private void Start(String message)
		{
			if(owner != null)
				owner.ShowProgress(true, message, false);

		}

		private void Stop()
		{
			if( owner != null)
				owner.ShowProgress(false, null, false);
		}

		public override void Execute(params String[] args)
		{
			HasCallback = false;
			switch (args[0])
			{
				case "Start": Start(args[1]); break;

				case "Stop": Stop(); break;
			}
		}
	}
}
