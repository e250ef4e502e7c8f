/*
 * Stands in for the Windows Phone platform (the phone SDK): the launchers the app starts. Show
 * opens nothing; it writes one line, "<Task>.Show <Prop>=<value> ..." with the properties that
 * are set, in the order below.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneTask.Show(this);
        }
    }

    public sealed class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneTask.Show(this);
        }
    }

    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

        public void Show()
        {
            PhoneTask.Show(this);
        }
    }

    public sealed class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            PhoneTask.Show(this);
        }
    }

    internal static class PhoneTask
    {
        internal static void Show(object task)
        {
            StringBuilder line = new StringBuilder(task.GetType().Name).Append(".Show");
            foreach (PropertyInfo p in task.GetType().GetProperties())
            {
                object value = p.GetValue(task, null);
                if (value != null)
                {
                    line.Append(' ').Append(p.Name).Append('=').Append(value);
                }
            }
            PhoneLog.WriteLine(OneLine(line.ToString()));
        }

        // Keeps a log entry on one line: line breaks are written as \r and \n.
        internal static string OneLine(string text)
        {
            return text.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
