/*
 * Accepts any arguments and does nothing except mark that no callback follows.
 */
using System.Windows;
using Microsoft.Phone.BackgroundTransfer;




namespace CyreZo.Commands
{
	public class DebugConsoleDebugCommand : PhoneGapCommand
	{
		public override void Execute(params string[] args)
		{
			HasCallback = false;
		}
	}
}
