using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Frame;
using Context = uFDI.Infrastructure.Dtm.Ui.Context;

namespace Fdi.Ui.ViewModel.Content
{
    using ResourceKey = Fdi.Ui.View.ResourceKey;
    /// <summary>
    /// View-model for Action
    /// </summary>
    internal sealed class ActionViewModel : ViewModelBase, IActionViewModel
    {
        #region Private Fields

        /// <summary>
        /// Event subscriptions made in the constructor hold a reference to this instance from the
        /// renderer state and the parent; Dispose removes them.
        /// </summary>
        private readonly DeviceContext _deviceContext;
        private readonly Presentation.IUidRendererState _rendererState;
        private readonly ActionT _actionItem;
        private readonly LayoutViewModelBase _parentLayoutViewModel;
        private readonly ICommand _executeActionCommand;
        private bool _isVisible;
        private DisplayOptions _displayOptions;
        private readonly ImageSource _actionIcon;
        private bool _disposed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionViewModel" /> class.
        /// </summary>
        /// <param name="rendererState">The rendererState.</param>
        /// <param name="deviceContext">Device specific context information</param>
        /// <param name="action">Instance of uidAction which holds information like 'Access','Help','Label' etc to 
        /// decide the state of the ActionLink</param>
        /// <param name="parentLayoutViewModel">View-Model of the parent layout</param>
        internal ActionViewModel(Presentation.IUidRendererState rendererState,
                                DeviceContext deviceContext,
                                ActionT action, 
                                LayoutViewModelBase parentLayoutViewModel) : base(rendererState)
        {
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            _actionItem = action;
            _parentLayoutViewModel = parentLayoutViewModel;
            _rendererState.PropertyChanged += OnRenderStatePropertyChanged;

            _parentLayoutViewModel.PropertyChanged += OnParentPropertyChanged;
            _actionIcon = LocalizedResources[ResourceKey.MethodIconKey] as ImageSource;
            // Visible unless the layout explicitly specifies Visibility; an unspecified value
            // counts as visible.
            _isVisible = !action.VisibilitySpecified || action.Visibility;

            _executeActionCommand = new DelegateCommand(ExecuteAction, CanExecuteAction);

            Help = action.Help;
            Label = action.Label;
        }

        #region Overrides of ViewModelBase

        /// <summary>
        /// Runs only once. _disposed is set and base.Dispose is called even for finalizer calls
        /// (disposing false), where the handlers are not touched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                if (!disposing)
                {
                    return;
                }

                _rendererState.PropertyChanged -= OnRenderStatePropertyChanged;

                if (_parentLayoutViewModel != null)
                {
                    _parentLayoutViewModel.PropertyChanged -= OnParentPropertyChanged;
                }
            }
            finally
            {
                _disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Update the view-model with the latest updated layout.
        /// </summary>
        /// <param name="updatedLayout">The updated layout.</param>
        internal override void Update(object updatedLayout)
        {
            var action = updatedLayout as ActionT;
            if (action == null)
            {
                Trace(TraceEventTypes.Error,
                    "Layout update for action is of unexpected type {0}.", updatedLayout.GetType());
                return;
            }

            // Raise IsEnabled so bindings re-query it after every layout update, even when
            // IsVisible is unchanged.
            IsVisible = !action.VisibilitySpecified || action.Visibility;
            OnPropertyChanged(nameof(IsEnabled));
            base.Update(updatedLayout);
        }

        #endregion

        #region IActionViewModel Members

        /// <summary>
        /// Gets the parent layout view model.
        /// </summary>
        public ILayoutViewModelBase ParentViewModel => _parentLayoutViewModel;

        /// <summary>
        /// Gets the action icon.
        /// </summary>
        public ImageSource ActionIcon => _actionIcon;

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return IsActionEnabled(_actionItem, _parentLayoutViewModel, _displayOptions, _rendererState); }
        }

        /// <summary>
        /// Gets whether an action can be executed: the UI is not disabled, the action and its parent are not
        /// disabled in the operational context, and a specialist action is executed only by a specialist.
        /// </summary>
        internal static bool IsActionEnabled(ActionT action, LayoutViewModelBase parentLayoutViewModel, DisplayOptions displayOptions, Presentation.IUidRendererState rendererState)
        {
            // Ui is disabled
            if (displayOptions.HasFlag(DisplayOptions.DisableUi))
            {
                return false;
            }

            if (rendererState.Context == Context.Operational)
            {
                // Check if parent access is disabled
                if (parentLayoutViewModel != null && parentLayoutViewModel.Access == AccessT.disable)
                {
                    return false;
                }

                // Check its own access state
                if ((action.AccessSpecified && action.Access == AccessT.disable))
                {
                    return false;
                }
            }

            // Check permissions
            if (action.ClassSpecified && action.Class == ActionClassT.SPECIALIST && rendererState.Specialist == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Gets the visibility.
        /// </summary>
        public System.Windows.Visibility Visibility => IsVisible ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// Gets the display options.
        /// </summary>
        /// <value>
        /// The display options.
        /// </value>
        public DisplayOptions DisplayOptions
        {
            get => _displayOptions;
            set
            {
                // Must be set on the owning thread. IsEnabled is raised too because it depends on
                // the DisableUi flag.
                OwnerThread.VerifyAccess();
                _displayOptions = value;
                OnPropertyChanged(nameof(DisplayOptions));
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        /// <summary>
        /// Gets the execute action command.
        /// </summary>
        public ICommand ExecuteActionCommand => _executeActionCommand;

        /// <summary>
        /// Always allows execution; the enable rules are exposed through IsEnabled, not through the
        /// command.
        /// </summary>
        private bool CanExecuteAction(object parameter)
        {
            return true;
        }

        private void ExecuteAction(object parameter)
        {
            //First Disable the methods UI
            bool wasUiEnabled = _rendererState.IsUiEnabled;
            _rendererState.IsUiEnabled = false;

            _deviceContext.ExecuteAction(_actionItem.Label, _actionItem.Help, new[] { _actionItem }, Presentation.ActionType.UserAction, (invocationSucceeded) =>
            {
                // Restored whether or not the invocation succeeded.
                _rendererState.IsUiEnabled = wasUiEnabled;

                return null;
            });
        }

        /// <summary>
        /// Called when the state of the object that contains this action (e.g. Menu) changes.
        /// 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments (containing the property name).</param>
        private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Access changes of the parent affect IsEnabled; other parent properties are
            // ignored.
            if (args.PropertyName != nameof(LayoutViewModelBase.Access))
            {
                return;
            }

            OnPropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Called when the state of the Renderer object changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnRenderStatePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Specialist changes are forwarded, since IsActionEnabled reads that flag.
            if (args.PropertyName == nameof(Presentation.IUidRendererState.Specialist))
            {
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        #endregion
    }
}
