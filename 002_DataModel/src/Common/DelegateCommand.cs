/*
 * Wraps a pair of delegates as a WPF ICommand. Execute passes its parameter to the action, and
 * CanExecute asks the predicate, treating a missing predicate as always enabled. CanExecuteChanged
 * is raised only when the owner calls FireCanExecuteChanged, so bound controls query CanExecute
 * again only after that call.
 */
namespace Fdi.Ui.Common
{
    using System;
    using System.Windows.Input;

	/// <summary>
    /// Mediates relationship between a particular view and the actions 
    /// do when user's firing the event.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        #endregion

        #region Constructor

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
                
        }
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
            {
                return true;
            }

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion

        #region Public methods

        public void FireCanExecuteChanged()
        {
            // With no subscribers the event field is null, so this check keeps the raise from
            // throwing a NullReferenceException.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
