/*
 * Declares commands that finish asynchronously and report through the OnCommandCompleted event.
 */
using System;

namespace CyreZo.Commands
{
    public interface IAsyncCommand
    {
        event EventHandler<PhoneGapCommand> OnCommandCompleted;

        void SendAsyncResponse(string cbFuncName);
    }
}
