/*
 * Vibrates for args[0] milliseconds, so "300" gives 0.3 s. It is skipped on the emulator, and
 * int.Parse throws on text that is not a number.
 */
using System;
using Microsoft.Devices; 

namespace CyreZo.Commands
{
    class NotificationVibrateCommand : PhoneGapCommand
    {
        public override void Execute(params String[] args)
        {
            HasCallback = false;
            if (!NativeExecution.IsRunningOnEmulator())
            {
                VibrateController vibrator = VibrateController.Default;
                vibrator.Start(new TimeSpan(0, 0, 0, 0, int.Parse(args[0])));
            }
        }

    }
}
