/*
 * Loading popup whose progress bar runs indeterminate from construction; Message only sets
 * txtMessage's text and cannot be read back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CyreZo
{
    public partial class PopupLoadingControl : UserControl
    {
        public PopupLoadingControl()
        {
            InitializeComponent();
            progressBar.IsIndeterminate = true;
        }

        public string Message
        {
            set { txtMessage.Text = value; }
        }
    }
}
