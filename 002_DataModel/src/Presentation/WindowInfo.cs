using System;
using System.Windows.Threading;
using Fdi.Ui.Common;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.Dtm.Ui;

namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// Provides complete information for presenting of a window.
    /// </summary>
    internal class WindowInfo : IDisposable
    {
        /// <summary>
        /// Binds a device window to its view model and mirrors the model's label and help into the
        /// window's title and tooltip.
        /// </summary>
        private ViewModelBase _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowInfo"/> class.
        /// </summary>
        /// <param name="nodePath">Path of rendered node</param>
        /// <param name="isModal">States as the window is modal</param>
        /// <param name="deviceWindow">Reference to device window - implementation of <see cref="IDeviceWindow"/> or <see cref="IDeviceDialog"/></param>
        /// <param name="hasDedicatedDeviceContext">Device context of the window is the same as device context of the entire renser session or not</param>
        internal WindowInfo(string nodePath, bool isModal, IDeviceWindowBase deviceWindow, bool hasDedicatedDeviceContext)
        {
            NodePath = nodePath;
            IsModal = isModal;
            DeviceWindow = deviceWindow;
            HasDedicatedDeviceContext = hasDedicatedDeviceContext;
        }

        /// <summary>Gets value of DD Command UID node path.</summary>
        public string NodePath { get; private set; }

        /// <summary>Gets value indicating whether the window is modal or not.</summary>
        public bool IsModal { get; private set; }

        /// <summary>Gets a reference of a device window.</summary>
        public IDeviceWindowBase DeviceWindow { get; private set; }

        /// <summary>.Gets value indicating if the window has a dedicated device context, which is not the same as the device context of the entire rendering session.</summary>
        public bool HasDedicatedDeviceContext { get; private set; }

        /// <summary>Gets or sets a reference to <see cref="ViewModelBase"/>.</summary>
        internal ViewModelBase ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Assigning a view model pushes its label and help to the window at once. Later
                // changes follow through PropertyChanged.
                _viewModel = value;

                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += ViewModelPropertyChanged;

                    //Send initial title and tooltip to dialog
                    UpdateWindowTitleAndTooltip();
                }
            }
        }

        /// <summary>Gets or sets a view presenter</summary>
        internal System.Windows.FrameworkElement View { get; set; }

        /// <summary>Gets or sets a device context of this rendering session</summary>
        internal DeviceContext DeviceContext { get; set; }

        //for grids there can be no associated single layout item view model
        internal SingleLayoutItemViewModel SingleLayoutItemViewModel { get; set; }

        internal EventHandler SingleLayoutItemViewModelDisposedEventHandler { get; set; }

        internal bool IsClosing { get; set; }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Label and Help are mirrored. Other property changes are ignored.
            if (e.PropertyName == "Label")
            {
                DeviceWindow.Title = _viewModel.Label;
            }
            if (e.PropertyName == "Help")
            {
                DeviceWindow.ToolTip = _viewModel.Help;
            }
        }

        /// <summary>
        /// Update window title and the tool tip text with the label and help text of the root view model
        /// </summary>
        private void UpdateWindowTitleAndTooltip()
        {
            DeviceWindow.Title = _viewModel.Label;
            DeviceWindow.ToolTip = _viewModel.Help;
        }

        /// <summary>
        /// Releases the references of this instance.
        /// </summary>
        public void Dispose()
        {
            // Only detaches from the view model. The window and the view model are not closed or
            // disposed here.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            }
        }
    }
}
