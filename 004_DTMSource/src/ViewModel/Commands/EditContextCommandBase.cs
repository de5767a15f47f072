/*
 * Follows the edit context manager's active context: on each switch it moves its Changed
 * subscription from the old context to the new one and raises CanExecuteChanged, so bound buttons
 * requery whether the context has changes. CanExecuteChanged is always raised on the dispatcher's
 * thread, since the events that trigger it may arrive on another thread. Subclasses supply only
 * the action on the context, and Dispose undoes the subscriptions.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using uDTM.Common;
using uFdiDtm.DeviceUI.Model;

namespace CALVELIX.Ui.ViewModel.Commands
{
    /// <summary>
    /// A command on the changes of the active edit context: it can run while the context has changes,
    /// and tells its buttons on the dispatcher's thread when that changes.
    /// </summary>
    public abstract class EditContextCommandBase : ICommand, IDisposable
    {
        protected ILogger _Log;
        private Dispatcher _Dispatcher;
        private EditContextManager _EditContextManager;
        private EditContext _ActiveEditContext;

        protected EditContextCommandBase(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
        {
            _Dispatcher = dispatcher;
            _EditContextManager = editContextManager;
            _Log = log;

            if (_EditContextManager != null)
            {
                _EditContextManager.ActiveEditContextChanged += ActiveEditContextChanged;
                // Calling the handler with the current context hooks its Changed event and sets
                // the initial enabled state, which the manager's event alone would only do on the
                // next switch.
                ActiveEditContextChanged(null, _EditContextManager.ActiveEditContext);
            }
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _ActiveEditContext != null && _ActiveEditContext.HasChanges;
        }

        public void Execute(object parameter)
        {
            // A button may still fire after the changes are gone, so the check is repeated before
            // running.
            if (!CanExecute(parameter))
            {
                return;
            }

            Execute(_ActiveEditContext);
        }

        protected abstract void Execute(EditContext editContext);

        private void ActiveEditContextChanged(EditContext oldContext, EditContext newContext)
        {
            if (oldContext != null)
            {
                oldContext.Changed -= OnCanExecuteChanged;
            }

            if (newContext != null)
            {
                newContext.Changed += OnCanExecuteChanged;
            }

            _ActiveEditContext = newContext;
            OnCanExecuteChanged();
        }

        private void OnCanExecuteChanged()
        {
            if (_Dispatcher.CheckAccess())
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Off the dispatcher's thread the call is queued and runs again there, where
                // CheckAccess is then true.
                _Dispatcher.BeginInvoke(new InvokeDelegate(delegate
                {
                    OnCanExecuteChanged();
                }));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_EditContextManager != null)
                {
                    _EditContextManager.ActiveEditContextChanged -= ActiveEditContextChanged;
                    _EditContextManager = null;
                }

                if (_ActiveEditContext != null)
                {
                    _ActiveEditContext.Changed -= OnCanExecuteChanged;
                    _ActiveEditContext = null;
                }

                // Clearing CanExecuteChanged drops the buttons' handlers along with the context
                // subscriptions.
                CanExecuteChanged = null;
                _Dispatcher = null;
            }
        }
    }
}
