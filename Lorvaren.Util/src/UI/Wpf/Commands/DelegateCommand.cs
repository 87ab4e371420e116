using System;
using System.Windows.Input;

namespace Lorvaren.Util.UI.Wpf.Commands
{
    /// <summary>
    /// A command that calls a delegate with its parameter cast to T.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : base(_ => execute())
        {
        }

        public void Execute() => Execute(null);
    }

    /// <summary>
    /// A command whose parameter is a double, converted from whatever the binding passes (e.g. a string).
    /// </summary>
    public class DoubleDelegateCommand : DelegateCommand<object>
    {
        public DoubleDelegateCommand(Action<double> execute)
            : base(i => execute(Convert.ToDouble(i, System.Globalization.CultureInfo.InvariantCulture)))
        {
        }
    }
}
