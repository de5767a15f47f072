using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Layout
{
    /// <summary>
    /// A menu item of a root menu, an in-layout menu or a table that executes an EDD action when it is selected.
    /// </summary>
    internal sealed class ActionMenuItemViewModel : ViewModelBase, IMenuItemViewModel
    {
        private readonly IUidRendererState _rendererState;
        private readonly DeviceContext _deviceContext;
        private readonly MenuLayoutViewModelBase _parentViewModel;
        /// <summary>
        /// Selects ActionType.Method when true and ActionType.UserAction when false in
        /// ItemSelected.
        /// </summary>
        private readonly bool _executeAsMethod;
        private readonly ICommand _itemSelectedCommand;
        private ActionT _action;
        private bool _isVisible;
        private DisplayOptions _displayOptions;
        /// <summary>
        /// Lets Dispose run its body only once and makes ItemSelected do nothing after disposal.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Creates a menu item view model for an action.
        /// </summary>
        /// <param name="rendererState">The UID renderer state.</param>
        /// <param name="deviceContext">The device context the action is executed in.</param>
        /// <param name="parentViewModel">The menu containing the action.</param>
        /// <param name="action">The UID action.</param>
        /// <param name="executeAsMethod">
        /// true to execute the action as a method, whose pending action window is shown from its start (items of tables);
        /// false to execute it as a user action, whose window is shown only when the action requests the user.
        /// </param>
        internal ActionMenuItemViewModel(IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, ActionT action, bool executeAsMethod)
            : base(rendererState)
        {
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _parentViewModel = parentViewModel;
            _executeAsMethod = executeAsMethod;
            _itemSelectedCommand = new DelegateCommand(parameter => ItemSelected());

            // These handlers refresh IsEnabled when Specialist or the parent's Access changes.
            // Dispose removes them; otherwise the renderer state and the parent would keep this
            // instance alive.
            _rendererState.PropertyChanged += OnRendererStatePropertyChanged;
            _parentViewModel.PropertyChanged += OnParentPropertyChanged;

            // Runs after the fields and handlers are set, so the first IsVisible and IsEnabled
            // notifications see a complete instance.
            Update(action);
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns here, so handlers are not removed twice and base.Dispose
            // runs only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _rendererState.PropertyChanged -= OnRendererStatePropertyChanged;
            _parentViewModel.PropertyChanged -= OnParentPropertyChanged;

            base.Dispose(disposing);
        }

        internal override void Update(object updatedLayout)
        {
            // Any other type, including null, is traced and ignored, and the previous action
            // stays.
            var action = updatedLayout as ActionT;
            if (action == null)
            {
                Trace(TraceEventTypes.Error, "Layout update for action menu item is of unexpected type {0}.", updatedLayout?.GetType());
                return;
            }

            Update(action);
        }

        private void Update(ActionT action)
        {
            _action = action;
            // The Visibility flag counts only when VisibilitySpecified is set. For example, an
            // unspecified flag means the item is visible.
            IsVisible = !action.VisibilitySpecified || action.Visibility;
            // IsEnabled reads _action, so it is raised after the action is replaced.
            OnPropertyChanged("IsEnabled");
            base.Update(action);
        }

        public MenuItemKind MenuItemKind
        {
            get { return MenuItemKind.Action; }
        }

        public ICommand ItemSelectedCommand
        {
            get { return _itemSelectedCommand; }
        }

        /// <summary>
        /// Gets whether the action can be executed: the UI is not disabled, the action and its menu are not
        /// disabled in the operational context, and a specialist action is executed only by a specialist.
        /// </summary>
        public bool IsEnabled
        {
            get { return ActionViewModel.IsActionEnabled(_action, _parentViewModel, _displayOptions, _rendererState); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                OnPropertyChanged("Visibility");
            }
        }

        public Visibility Visibility
        {
            get { return IsVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public DisplayOptions DisplayOptions
        {
            get { return _displayOptions; }
            set
            {
                // Must be set on the owner thread, which VerifyAccess checks before any state
                // changes.
                OwnerThread.VerifyAccess();
                _displayOptions = value;
                OnPropertyChanged("DisplayOptions");
                // IsEnabled reads _displayOptions, so it is raised as well.
                OnPropertyChanged("IsEnabled");
            }
        }

        public void InitializeUsage(Action<bool> continuation)
        {
            // An action needs no subscription: it is only executed when selected.
            continuation(true);
        }

        public void UninitializeUsage(Action continuation)
        {
            continuation();
        }

        /// <summary>
        /// Executes the action. The user interface stays disabled until the action has completed.
        /// </summary>
        public void ItemSelected()
        {
            // Selection on a disposed or disabled item is ignored without tracing.
            if (_disposed || !IsEnabled)
            {
                return;
            }

            // Saves the prior state so the callback restores it instead of forcing the UI on. For
            // example, if the UI was already disabled, it stays disabled after the action.
            bool wasUiEnabled = _rendererState.IsUiEnabled;
            _rendererState.IsUiEnabled = false;

            ActionType actionType = _executeAsMethod ? ActionType.Method : ActionType.UserAction;
            // The callback ignores invocationSucceeded, so the UI state is restored whatever the
            // outcome.
            _deviceContext.ExecuteAction(_action.Label, _action.Help, new[] { _action }, actionType, invocationSucceeded =>
            {
                _rendererState.IsUiEnabled = wasUiEnabled;
                return null;
            });
        }

        private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Matches on a string literal, so renaming the parent's Access property would silently
            // stop IsEnabled updates.
            if (args.PropertyName == "Access")
            {
                OnPropertyChanged("IsEnabled");
            }
        }

        private void OnRendererStatePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Matches on a string literal, so renaming Specialist would silently stop IsEnabled
            // updates.
            if (args.PropertyName == "Specialist")
            {
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
