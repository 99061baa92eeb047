// Stand-in for Prism 6's Prism.Commands (not served here): commands that run an action.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Commands given to this stub are discarded, so it never raises CanExecuteChanged, unlike
    /// Prism, whose RaiseCanExecuteChanged raises it.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(parameter => executeMethod()) { }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod(parameter is T typed ? typed : default);
    }
}
