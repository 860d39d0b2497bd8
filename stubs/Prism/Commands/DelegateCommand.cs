// Stand-in for Prism 4's commands (Microsoft.Practices.Prism.Commands), written from the calls of this tree.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand that calls delegates.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Handlers are held strongly here, unlike Prism 4, whose DelegateCommand keeps
        /// CanExecuteChanged subscribers through weak references.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter == null ? default(T) : (T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            _executeMethod(parameter == null ? default(T) : (T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A parameterless ICommand that calls delegates.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : o => canExecuteMethod())
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
        }
    }
}
