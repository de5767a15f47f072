/*
 * Menu item for a plug-in. It mirrors the plug-in's label, help and visibility, and when selected
 * it opens the plug-in's UI through the UIP manager as an asynchronous begin/end pair. Errors from
 * reading the identifier, starting the open or ending it are reported through the renderer's
 * unhandled exception event instead of being thrown. The initialization hooks do nothing, and
 * enablement follows DisplayOptions alone.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Dtm.Ui;

namespace Fdi.Ui.ViewModel.Layout
{
    internal class PlugInMenuItemViewModel : ViewModelBase, IMenuItemViewModel
    {
        private readonly IUidRendererState _rendererState;
        private readonly IUipManager _uipManager;
        private readonly ICommand _itemSelectedCommand;
        private PluginT _plugin;
        private bool _isVisible;
        private DisplayOptions _displayOptions;

        public PlugInMenuItemViewModel(IUidRendererState rendererState, PluginT plugin)
            : base(rendererState)
        {
            _rendererState = rendererState;
            _uipManager = rendererState.DeviceInstanceUiManager.UipManager;
            _itemSelectedCommand = new DelegateCommand(parameter => ItemSelected());
            Update(plugin);
        }

        /// <summary>
        /// Plug-in fields are refreshed before the base update runs; other layout types only reach
        /// the base.
        /// </summary>
        internal override void Update(object updatedLayout)
        {
            if (updatedLayout is PluginT updatedPlugIn)
            {
                Update(updatedPlugIn);
            }

            base.Update(updatedLayout);
        }

        private void Update(PluginT plugIn)
        {
            _plugin = plugIn;
            Label = plugIn.Label;
            Help = plugIn.Help;
            IsVisible = !plugIn.VisibilitySpecified || plugIn.Visibility;
        }

        public MenuItemKind MenuItemKind
        {
            get { return MenuItemKind.Action; }
        }

        public ICommand ItemSelectedCommand
        {
            get { return _itemSelectedCommand; }
        }

        public bool IsEnabled
        {
            // Disabled only while DisplayOptions includes DisableUi.
            get{ return !_displayOptions.HasFlag(DisplayOptions.DisableUi); }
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
            // Hidden keeps the item's layout space, unlike Collapsed.
            get { return IsVisible ? Visibility.Visible : Visibility.Hidden; }
        }

        public DisplayOptions DisplayOptions
        {
            get { return _displayOptions; }
            set
            {
                // The owner thread is checked before any state changes; IsEnabled is announced
                // because it depends on this value.
                OwnerThread.VerifyAccess();
                _displayOptions = value;
                OnPropertyChanged("DisplayOptions");
                OnPropertyChanged("IsEnabled");
            }
        }

        public void InitializeUsage(Action<bool> continuation)
        {
            // Do nothing.  There's no need to subscribe to attribute updates.
        }

        public void UninitializeUsage(Action continuation)
        {
            // Do nothing.  There's no need to subscribe to attribute updates.
        }

        public void ItemSelected()
        {
            try
            {
                // The identifier must be in a Guid format; otherwise the Guid constructor throws,
                // and the exception is reported below.
                Guid guid = new Guid(_plugin.Identifier);
                _uipManager.BeginOpenDtmUi(guid, _rendererState.Context, _rendererState.TraceLevel, _rendererState.CurrentCountry, _rendererState.CurrentCulture, LaunchUipFinished, null);
            }
            catch (Exception error)
            {
                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(error, false));
            }
        }

        /// <summary>
        /// Completion callback for BeginOpenDtmUi; EndOpenDtmUi finishes the call, so any failure
        /// of the open shows up here.
        /// </summary>
        private void LaunchUipFinished(IAsyncResult asyncResult)
        {
            try
            {
                _uipManager.EndOpenDtmUi(asyncResult);
            }
            catch (Exception error)
            {
                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(error, false));
            }
        }
    }
}
