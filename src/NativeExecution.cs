/*
 * Runs the commands the page sends through window.external.notify. A command string is
 * "Name;arg0;arg1;...": the name picks the class CyreZo.Commands.<Name without dots>Command, made
 * once (with the main page when its constructor takes one) and kept, so later calls reach the same
 * instance. Results go back to the page by calling the command's callback in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyreZo.Commands;
using Microsoft.Devices;
using Microsoft.Phone.Controls;

namespace CyreZo
{
    public class NativeExecution
    {
        private readonly WebBrowser browser;
        private readonly MainPage page;
        private readonly Dictionary<string, PhoneGapCommand> commands = new Dictionary<string, PhoneGapCommand>();

        public NativeExecution(ref WebBrowser browser, MainPage page)
        {
            this.browser = browser;
            this.page = page;
        }

        public static bool IsRunningOnEmulator()
        {
            return Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator;
        }

        /// <summary>
        /// Runs one command string; a name with no command class does nothing.
        /// </summary>
        public void ProcessJavascriptCommand(string commandStr)
        {
            string[] parts = commandStr.Split(';');
            PhoneGapCommand command = GetCommand(parts[0]);
            if (command == null)
            {
                return;
            }
            string[] args = parts.Skip(1).ToArray();

            // Subscribed before Execute, which may complete at once, and again on every call, since
            // some commands drop their listeners when they unregister.
            IAsyncCommand asyncCommand = command as IAsyncCommand;
            if (asyncCommand != null)
            {
                asyncCommand.OnCommandCompleted -= OnCommandCompleted;
                asyncCommand.OnCommandCompleted += OnCommandCompleted;
            }

            command.Execute(args);

            if (asyncCommand == null && command.HasCallback)
            {
                OnCommandCompleted(null, command);
            }
        }

        private PhoneGapCommand GetCommand(string name)
        {
            PhoneGapCommand command;
            if (commands.TryGetValue(name, out command))
            {
                return command;
            }
            Type type = typeof(PhoneGapCommand).Assembly.GetType("CyreZo.Commands." + name.Replace(".", "") + "Command");
            if (type == null || type.IsAbstract || !typeof(PhoneGapCommand).IsAssignableFrom(type))
            {
                return null;
            }
            ConstructorInfo withPage = type.GetConstructor(new Type[] { typeof(MainPage) });
            command = (PhoneGapCommand)(withPage != null ? withPage.Invoke(new object[] { page }) : Activator.CreateInstance(type));
            commands[name] = command;
            return command;
        }

        private void OnCommandCompleted(object sender, PhoneGapCommand command)
        {
            browser.InvokeScript(command.CallbackName, command.CallbackArgs);
        }
    }
}
