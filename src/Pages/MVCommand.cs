/*
 * Wraps a delegate as an ICommand for bindings. The command can execute whenever a delegate is
 * set, and replacing the delegate raises CanExecuteChanged so bound controls query it again.
 */
using System.Windows.Input;

namespace CyreZo.Pages
{
    public class MVCommand : ICommand
    {
        private System.Action<object> _command;

        public System.Action<object> Command
        {
            get
            {
                return _command; 
            }
            set
            {
                if (value != _command)
                {
                    _command = value; 
                    if (CanExecuteChanged != null)
                        CanExecuteChanged(this, new System.EventArgs());
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return (_command != null);
        }

        public event System.EventHandler CanExecuteChanged;
        
        public void Execute(object parameter)
        {
            _command(parameter); 
        }

        /// <summary>
        /// Setting the field directly raises no CanExecuteChanged at construction.
        /// </summary>
        public MVCommand(System.Action<object> Command)
        {
            _command = Command; 
        }
    }
 }
