/*
 * Shows a plugin reference in a layout as a launch button with a localized plugin icon, the
 * plugin's label and help, and a visibility refreshed by layout updates. The launch command parses
 * the plugin identifier as a GUID and opens the plugin's UI through the renderer's UIP manager.
 * Inside a modal layout it uses the modal begin and end pair, otherwise the non-modal pair. The
 * completion is marshalled to the renderer dispatcher, and failures at either step go to the
 * renderer's unhandled-exception event. Setting DisplayOptions with DisableUi turns IsEnabled off.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Content
{
    using Fdi.Ui.Common;
    using Fdi.Ui.DataModel;
    using Fdi.Ui.ViewModel.Layout;
    using Fdi.Ui.View;

    internal sealed class PluginViewModel : ViewModelBase, IPluginViewModel
    {
        /// <summary>
        /// backing field for UiPlugin
        /// </summary>
        private readonly PluginT _uidPlugin;

        /// <summary>
        /// Parent Groupbox layout
        /// </summary>
        private readonly LayoutViewModelBase _parentViewModel;

        /// <summary>
        /// instance of UIP manager
        /// </summary>
        private readonly IUipManager _uipManager;

        /// <summary>
        /// Renderer state context
        /// </summary>
        private readonly IUidRendererState _rendererState;

        /// <summary>
        /// A delegate command that executes to load UIP.
        /// </summary>
        private readonly ICommand _launchUipCommand;

        /// <summary>
        /// Backing field for public properties
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// Backing field for public properties
        /// </summary>
        private ImageSource _pluginIcon;

        /// <summary>
        /// Display options
        /// </summary>
        private DisplayOptions _displayOptions;

        #region Constructor

        /// <summary>
        /// The plugin reference is fixed at construction; later layout updates change only
        /// visibility.
        /// </summary>
        internal PluginViewModel(IUidRendererState rendererState, PluginT plugin, LayoutViewModelBase parentViewModel)
            : base(rendererState)
        {
            _uidPlugin = plugin;
            _parentViewModel = parentViewModel;
            // The UIP manager is taken once from the renderer state and used for every launch.
            _uipManager = rendererState.DeviceInstanceUiManager.UipManager;
            _rendererState = rendererState;

            // Add label and help
            Label = plugin.Label;
            Help = plugin.Help;
            
            // Initialize fields
            _isVisible = (!plugin.VisibilitySpecified) || plugin.Visibility;

            // Create commands
            _launchUipCommand = new DelegateCommand(this.ExecuteLaunchUip, this.CanExecuteLaunchUip);

            // Install the plugin icon.
            _pluginIcon = LocalizedResources[ResourceKey.PluginIconKey] as ImageSource;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Channel update handler
        /// </summary>
        /// <param name="updatedLayout">
        /// The updated layout.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// when parameter is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// on accessing after dispose
        /// </exception>
        internal override void Update(object updatedLayout)
        {
            // Only the visibility of the updated plugin is applied. Its identifier, label and help
            // stay as they were at construction.
            var uidPlugin = updatedLayout as PluginT;
            if (uidPlugin == null)
            {
                Trace(TraceEventTypes.Warning, "Layout update for action is of unexpected type {0}. ", updatedLayout.GetType());
                return;
            }

            IsVisible = (!uidPlugin.VisibilitySpecified) || uidPlugin.Visibility;

            base.Update(updatedLayout);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the ParentViewModel
        /// </summary>
        public ILayoutViewModelBase ParentViewModel
        {
            get
            {
                return _parentViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsEnabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // The button is enabled unless DisplayOptions contains DisableUi. The
                // DisplayOptions setter raises IsEnabled for that reason.
                return !_displayOptions.HasFlag(DisplayOptions.DisableUi);
            }
        }

        /// <summary>
        /// IsVisible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Visibility.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _isVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Plugin Icon.
        /// </summary>
        public ImageSource PluginIcon
        {
            get
            {
                return _pluginIcon;
            }

            set
            {
                // The equality check skips the notification when the same icon is assigned again.
                if (_pluginIcon != value)
                {
                    _pluginIcon = value;
                    OnPropertyChanged("PluginIcon");
                }
            }
        }

        /// <summary>
        /// Display options
        /// </summary>
        public DisplayOptions DisplayOptions
        {
            get
            {
                return _displayOptions;
            }

            set
            {
                // The setter must be called on the owner thread; VerifyAccess rejects calls from
                // any other thread.
                this.OwnerThread.VerifyAccess();

                _displayOptions = value;
                OnPropertyChanged("DisplayOptions");
                OnPropertyChanged("IsEnabled");
            }
        }

        #endregion

        #region Delegate Command interactions

        /// <summary>
        /// A Delegate Command that launches plugin.
        /// </summary>
        public ICommand LaunchUipCommand
        {
            get
            {
                return _launchUipCommand;
            }
        }

        /// <summary>
        /// CanExecuteLaunchUip
        /// </summary>
        /// <param name="parameter">
        /// </param>
        /// <returns>
        /// </returns>
        private bool CanExecuteLaunchUip(object parameter)
        {
            // The command is always enabled; IsEnabled is the separate property that reflects
            // DisableUi.
            return true;
        }

        /// <summary>
        /// ExecuteLaunchUip
        /// </summary>
        /// <param name="parameter">
        /// </param>
        private void ExecuteLaunchUip(object parameter)
        {
            try
            {
                // new Guid throws on a null or non-GUID identifier. The catch reports it as a
                // non-terminating unhandled exception.
                var dtmInstanceId = new Guid(_uidPlugin.Identifier);
                // A null parent, or one whose layout context is not modal, uses the non-modal
                // open.
                if (this._parentViewModel != null && this._parentViewModel.LayoutContext.IsModal)
                {
                    // Each lambda passes its own isModal flag, so the End call always matches the
                    // Begin call that was made.
                    _uipManager.BeginOpenDtmUiModal(dtmInstanceId, this._rendererState.Context, this._rendererState.TraceLevel, this._rendererState.CurrentCountry, this._rendererState.CurrentCulture, asyncResult => LaunchUipFinished(asyncResult, true), null);
                }
                else
                {
                    _uipManager.BeginOpenDtmUi(dtmInstanceId, this._rendererState.Context, this._rendererState.TraceLevel, this._rendererState.CurrentCountry, this._rendererState.CurrentCulture, asyncResult => LaunchUipFinished(asyncResult, false), null);
                }
            }
            catch (Exception ex)
            {
                _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        /// <summary>
        /// LaunchUipFinished
        /// </summary>
        /// <param name="asyncResult">
        /// </param>
        private void LaunchUipFinished(IAsyncResult asyncResult, bool isModal)
        {
            // The completion can arrive off the UI thread, so the matching End call runs on the
            // renderer dispatcher, where its errors are reported.
            this._rendererState.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        try
                        {
                            if (isModal)
                            {
                                this._uipManager.EndOpenDtmUiModal(asyncResult);
                            }
                            else
                            {
                                this._uipManager.EndOpenDtmUi(asyncResult);
                            }
                        }
                        catch (Exception ex)
                        {
                            this._rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(ex, false));
                        }
                    }));
        }

        #endregion
    }
}
