/*
 * Wraps a delegate as a WPF ICommand that can always execute.
 */
using System;
using System.Windows.Input;

namespace Document_Viewer.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_execute;

        /// <summary>
        /// Adapts a parameterless action by discarding the parameter passed to Execute.
        /// </summary>
        public RelayCommand(Action execute)
            : this(parameter => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            m_execute = execute;
        }

        /// <summary>
        /// These commands can always run, so this never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Passes the binding's parameter straight to the wrapped delegate, with no CanExecute
            // check first.
            m_execute(parameter);
        }
    }
}
