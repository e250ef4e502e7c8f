/*
 * Base type for commands. Subclasses implement Execute over string arguments, and the caller sets
 * whether a callback is wanted, along with its name and arguments. The successCallback and
 * errorCallback fields are left for subclasses to assign.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;

namespace CyreZo.Commands
{
    /// <summary>
    /// Derives from EventArgs, so a command instance can itself be passed as an event's arguments.
    /// </summary>
    public abstract class PhoneGapCommand : System.EventArgs
    {
        /// <summary>
        /// The name of the success callback.
        /// </summary>
        protected string successCallback;

        /// <summary>
        /// The name of the error callback.
        /// </summary>
        protected string errorCallback;
        /// <summary>
        /// Executes the specified args.
        /// </summary>
        /// <param name="args">The args.</param>
        public abstract void Execute(params string[] args);
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PhoneGapCommand"/> has callback.
        /// </summary>
        /// <value><c>true</c> if has callback; otherwise, <c>false</c>.</value>
        public bool HasCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the callback.
        /// </summary>
        /// <value>The name of the callback.</value>
        public string CallbackName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the callback args.
        /// </summary>
        /// <value>The callback args.</value>
        public string[] CallbackArgs
        {
            get;
            set;
        }

    }


}
