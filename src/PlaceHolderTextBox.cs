/*
 * TextBox that shows DefaultText as a placeholder. Gaining focus clears text equal to the
 * placeholder, and losing focus refills blank or whitespace-only text. Setting DefaultText also
 * fills an empty box immediately. Text a user types that matches the placeholder exactly is
 * cleared on focus too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CyreZo
{
    public class PlaceHolderTextBox : TextBox
    {
        private string _defaultText = null;
        
        public string DefaultText
        {
            get { return _defaultText; }
            set
            {
                _defaultText = value;
                SetDefaultText();
            }
        }

        public PlaceHolderTextBox()
            : base()
        {
            _defaultText = string.Empty;
            GotFocus += (sender, e) =>
            {
                if (Text.Equals(DefaultText))
                {
                    Text = string.Empty;
                }
            };
            LostFocus += (sender, e) =>
            {
                SetDefaultText();
            };
        }

        /// <summary>
        /// Whitespace-only text such as "   " counts as empty and is replaced by DefaultText.
        /// </summary>
        void SetDefaultText()
        {
            if (Text.Trim().Length == 0)
            {
                Text = DefaultText;
            }
        }
    }
}
