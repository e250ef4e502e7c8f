/*
 * Quits the app only when given exactly one argument, "closeApp", by queuing App.Quit on the UI
 * dispatcher.
 */
using System.Windows;

namespace CyreZo.Commands
{
	public class ConduitAppCommand : PhoneGapCommand
	{
		public override void Execute(params string[] args)
		{ 
			if (args.Length != 1) return; 
			HasCallback = false;
			switch (args[0])
			{
				case "closeApp":
					Deployment.Current.Dispatcher.BeginInvoke(() => { App.Quit(); });
					break;
			}
		}
	}
}
