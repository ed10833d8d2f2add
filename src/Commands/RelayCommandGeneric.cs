/*
 * Adapts a typed action to RelayCommand by casting each Execute parameter to T.
 */
using System;

namespace Document_Viewer.Commands
{
    public class RelayCommandGeneric<T> : RelayCommand
    {
        public RelayCommandGeneric(Action<T> execute)
            : base(parameter => execute((T)parameter))
        {
        }
    }
}
