namespace CyreZo.Commands
{
    /// <summary>
    /// Base interface for commands that depends on watching system changes (like network reachability) or repeating system data.
    /// </summary>
    /// <remarks>
    /// Commands that need watch over some system object must implement this interface and if that are asynccroneus related (that have calls to SendAsyncResponse)
    /// must also implement <see cref="IAsyncCommand"/> to SendAsyncResponse response for events for first time.
    /// </remarks>
    internal interface IWatcherCommand
    {
        /// <summary>
        /// Executes Watcher events loop (for repeating events and return, use SendAsyncResponse)  
        /// </summary>
        /// <param name="watchers">Reference to watcher object </param>
        /// <param name="args">Command arguments</param>
        void WatcherExecute(ref Watchers watchers, params string[] args);
    }
}
