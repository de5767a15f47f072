/*
 * WPF control that hosts an EDD inside a device window, with a title, a status bar and either
 * OK/Apply/Revert/Cancel buttons or a single Close button, labelled from a culture-specific
 * resource set. Commit and revert go to the injected IEditContext as asynchronous calls, and their
 * completions are moved back onto the window's Dispatcher before EndCommit or EndRevert runs. Each
 * closing path runs in the same order: raise Cancelled when edits must be discarded, remove the
 * popup overlay through the DeviceWindowFactory, then raise Closed. The flag
 * _okOrCancelOrCloseButtonClicked is shared by the button handlers and BeginClose. BeginClose
 * reads it to decide whether a close that no button started must still count as a cancel.
 */
namespace Fdi.Ui.DefaultDeviceWindowFactory
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Resources;
    using System.Globalization;
    using System.Reflection;
    using uFDI.Infrastructure.Frame;

    /// <summary>
    /// WPF form class to hold an EDD to display inside a device window.
    /// </summary>
    internal partial class EddWindowBase : IEddWindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Chosen once from the constructor's culture; GetLocalizedString reads every label through
        /// it.
        /// </summary>
        private readonly System.Resources.ResourceManager ResourceManager;
        private readonly DeviceWindowFactory _windowFactory;
        private readonly IEditContext _editContext;
        protected readonly string _revertText;
        protected readonly string _okText;
        protected readonly string _applyText;
        protected readonly string _cancelText;
        protected readonly string _closeText;
        /// <summary>
        /// A new Guid for each window. CloseOverlay passes it so the factory can tell which
        /// window's overlay to remove.
        /// </summary>
        protected Guid _invokeId;
        private string _Title = string.Empty;
        /// <summary>
        /// True shows OK/Apply/Cancel and hides Close; false does the reverse. BeginClose also
        /// checks it.
        /// </summary>
        private bool _showOkApplyCancel;
        /// <summary>
        /// Set by OK, Cancel and Close, and cleared again when a commit fails. While it is false in
        /// OK/Apply/Cancel mode, BeginClose raises Cancelled.
        /// </summary>
        private bool _okOrCancelOrCloseButtonClicked;
        /// <summary>
        /// Backing delegate for the explicit IStatusUi.ProgressCancelRequested event; the status
        /// bar's cancel button invokes it.
        /// </summary>
        private EventHandler _progressCancelRequested;
        private bool _IsActionEnabled;

        /// <summary>
        /// Initializes an instance of the <see cref="EddWindowBase"/> class.
        /// </summary>
        /// <param name="windowFactory">The <see cref="DeviceWindowFactory"/> object that wants to create the window hosting an EDD.</param>        
        /// <param name="editContext">The <see cref="IEditContext"/> interface for the window to commit/revert the EDD being hosted.</param>
        public EddWindowBase(
            DeviceWindowFactory windowFactory,
            IEditContext editContext,
            CultureInfo culture)
        {
            // Must run before the GetLocalizedString calls below, which read this field.
            this.ResourceManager = GetResourceManger(culture);
            _invokeId = Guid.NewGuid();
            _windowFactory = windowFactory;
            _editContext = editContext;
            _revertText = this.GetLocalizedString("RES_REVERT");
            _okText = this.GetLocalizedString("RES_OK");
            _applyText = this.GetLocalizedString("RES_APPLY");
            _cancelText = this.GetLocalizedString("RES_CANCEL");
            _closeText = this.GetLocalizedString("RES_CLOSE");
            _editContext.ActionEnabled += new ActionButtonDelegate(OnEditContext_ActionEnabled);

            // Set before InitializeComponent so the XAML bindings resolve against this instance's
            // properties as they are created.
            this.DataContext = this;

            InitializeComponent();
            // Wired after InitializeComponent, because StatusBar and its cancel button exist only
            // after that call.
            this.StatusBar.ProgressCancelButton.Click += (s, e) =>
                                             {
                                                 this.RaiseProgressCancelRequested();
                                             };
        }

        /// <summary>
        /// Matches exact culture names only, so "de-DE" gives Resources-DE while "de-AT" or "en-GB"
        /// fall through to Resources-EN.
        /// </summary>
        private ResourceManager GetResourceManger(CultureInfo culture)
        {
            if (culture.Name == "en-US")
            {
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-EN", typeof(EddWindowBase).Assembly);
            }
            
            if (culture.Name == "ru-RU")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-RU", typeof(EddWindowBase).Assembly);

            if (culture.Name == "zh-CN")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-ZH", typeof(EddWindowBase).Assembly);

            if (culture.Name == "fr-FR")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-FR", typeof(EddWindowBase).Assembly);

            if (culture.Name == "de-DE")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-DE", typeof(EddWindowBase).Assembly);

            if (culture.Name == "ja-JP")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-JA", typeof(EddWindowBase).Assembly);

            if (culture.Name == "es-ES")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-ES", typeof(EddWindowBase).Assembly);
            if (culture.Name == "it-IT")
                return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-IT", typeof(EddWindowBase).Assembly);
            return new System.Resources.ResourceManager("Fdi.Ui.Resources.Resources-EN", typeof(EddWindowBase).Assembly);
        }

        /// <summary>
        /// Forwards the edit context's enable state into IsActionEnabled, which raises
        /// PropertyChanged for bound buttons.
        /// </summary>
        void OnEditContext_ActionEnabled(bool value)
        {
            IsActionEnabled = value;
        }

        public bool IsActionEnabled
        {
            get
            {
                return this._IsActionEnabled;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                this._IsActionEnabled = value;
                OnPropertyChanged("IsActionEnabled");
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled only into DEBUG
        /// builds. It fails an assertion when TypeDescriptor finds no property of that name on this
        /// object.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                Debug.Fail(msg);
            }
        }
        #endregion

        #region IEddWindowBase Members
        IEditContext IEddWindowBase.EditContext
        {
            get { return _editContext; }
        }
        #endregion

        #region IStatusUi Members

        void IStatusUi.ShowStatus(StatusCode statusCode, params string[] arguments)
        {
            // NoStatus clears the text; any other code shows the enum member's name.
            this.StatusBar.StatusText.Text = statusCode == StatusCode.NoStatus ? string.Empty : statusCode.ToString();
        }

        void IStatusUi.ShowStatus(string statusText)
        {
            this.StatusBar.StatusText.Text = statusText;
        }

        void IStatusUi.UpdateProgress(bool isIndeteminante, int percentage)
        {
            this.StatusBar.ProgressBar.IsIndeterminate = isIndeteminante;
            this.StatusBar.ProgressBar.Value = percentage;
            // For example, (false, 0) collapses the bar, while (false, 40) or (true, 0) shows it.
            this.StatusBar.ProgressBar.Visibility = (isIndeteminante || percentage != 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Explicit accessors keep the handlers in _progressCancelRequested, where
        /// RaiseProgressCancelRequested can invoke them.
        /// </summary>
        event EventHandler IStatusUi.ProgressCancelRequested
        {
            add { _progressCancelRequested += value; }
            remove { _progressCancelRequested -= value; }
        }

        #endregion

        #region Public Properties

        public bool ShowOkApplyCancel
        {
            get
            {
                return this._showOkApplyCancel;
            }
            set
            {
                // Returns early so that setting the same value raises no notifications.
                if (this._showOkApplyCancel == value)
                {
                    return;
                }

                this._showOkApplyCancel = value;

                // Raises notifications for the two derived properties the buttons bind to, not for
                // ShowOkApplyCancel itself.
                this.OnPropertyChanged("OkApplyCancelButtonVisibility");
                this.OnPropertyChanged("CloseButtonVisibility");
            }
        }

        /// <summary>
        /// Always the opposite of CloseButtonVisibility, so exactly one button set is visible.
        /// </summary>
        public Visibility OkApplyCancelButtonVisibility
        {
            get
            {
                if (!this.ShowOkApplyCancel)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility CloseButtonVisibility
        {
            get
            {
                if (!this.ShowOkApplyCancel)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string RevertText
        {
            get { return _revertText; }
        }

        public string ApplyText
        {
            get { return _applyText; }
        }

        public string CancelText
        {
            get { return _cancelText; }
        }

        public string CloseText
        {
            get { return _closeText; }
        }

        #endregion

        #region IDeviceWindowBase

        /// <summary>
        /// Returns a ManualAsyncResult at once and queues the close on the Dispatcher. Completion
        /// is reported only after Closed has run. Any exception thrown while closing is passed to
        /// ReportFailure instead of escaping the dispatcher callback.
        /// </summary>
        public IAsyncResult BeginClose(System.AsyncCallback callback, object asyncState)
        {
            var asyncResult = new Fdi.Ui.Common.Utilities.ManualAsyncResult<bool>(callback, asyncState);

            this.Dispatcher.BeginInvoke(new Action(()=>
                {
                    try
                    {
                        // Windows in Close-button mode never raise Cancelled here. In
                        // OK/Apply/Cancel mode it is raised only when none of OK, Cancel or Close
                        // started the close.
                        if (!this._okOrCancelOrCloseButtonClicked && this._showOkApplyCancel)
                        {
                            // In case of non-read-only UIP, the UIP window is closed normally if the [X] close button or Close button is clicked.
                            // Cancel should be assumed and user modification should be discarded
                            this.RaiseCancelledEvent();
                        }

                        this.CloseOverlay();                        
                        // Raise Close event before reporting asychronous operation completion
                        // This sequence matches that of UIP Close operation where UIP close event is raised before the sending back
                        // the response of asynchronous close request.
                        this.Closed(this, null);
                        asyncResult.ReportCompletion(true);
                    }
                    catch(Exception ex)
                    {
                        asyncResult.ReportFailure(ex);
                    }
                }));             

            return asyncResult;
        }

        public void EndClose(System.IAsyncResult asyncResult)
        {
            var asyncCloseOperation = (Fdi.Ui.Common.Utilities.ManualAsyncResult<bool>)asyncResult;
            // The close work is queued on this same Dispatcher, so waiting for it on the UI thread
            // would never let it run. Calls on the UI thread after completion are allowed.
            if (!asyncCloseOperation.IsCompleted && this.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("It is illegal to wait for the completion of asynchronous window closing on UI thread.");
            }

            var result = asyncCloseOperation.Result;
        }

        public event EventHandler<EventArgs> Cancelled;
        public event EventHandler Closed; 
        #endregion

        #region Private/Protected Properties

        protected DeviceWindowFactory WindwoFactory
        {
            get { return this._windowFactory; }
        }

        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                // Updates both the backing field and the txtTitle text block directly; no
                // PropertyChanged is raised.
                this.txtTitle.Text = this._Title = value;
            }
        }

        #endregion

        #region Event Methods

        private void RaiseCancelledEvent()
        {
            if (this.Cancelled != null)
            {
                this.Cancelled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The flag is set before the commit starts, so a BeginClose that arrives mid-commit does
        /// not raise Cancelled. Passing true asks CommitCompletedOnUiThread to close the window on
        /// success.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this._okOrCancelOrCloseButtonClicked = true;            
            _editContext.BeginCommit(ar => this.CommitCompleted(ar, true), null);
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            // Turns the overlay popup on for the commit; CommitCompleted turns it off. The window
            // stays open and the flag is left unchanged.
            this._windowFactory.OverlayPopupHandlerCallback(true);
            _editContext.BeginCommit(ar => this.CommitCompleted(ar, false), null);
        }

        private void OnRevertClick(object sender, RoutedEventArgs e)
        {
            // Passing false means a revert never closes the window.
            _editContext.BeginRevert(ar => this.RevertCompleted(ar, false), null);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancelled is raised first so subscribers discard the edits before the overlay is
            // removed and Closed fires.
            this._okOrCancelOrCloseButtonClicked = true;
            this.RaiseCancelledEvent();
            this.CloseOverlay();
            this.Closed(this, null);
        }


        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this._okOrCancelOrCloseButtonClicked = true;
            this.RaiseCancelledEvent();
            this.CloseOverlay();
            // Unlike Cancel, Close also asks the factory to refresh the modality state of all
            // windows before raising Closed.
            this.WindwoFactory.UpdateModalityStateOfAllWindows();
            this.Closed(this, null);
        }

        protected virtual void CloseOverlay()
        {
            // Passes this window's _invokeId with PopupOverlay and false.
            this._windowFactory.OverlayEventHandlerCallback(this._invokeId, null, Overlay.PopupOverlay, false);
        }

        private void RevertCompleted(IAsyncResult ar, bool closeWindowWhenDone)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                               {
                                   this.RevertCompletedOnUiThread(ar, closeWindowWhenDone);
                               }));
        }

        /// <summary>
        /// Runs on whatever thread the edit context uses for its callback. It queues EndCommit for
        /// the UI thread but turns the overlay popup off right away, so the popup can go before the
        /// queued completion runs.
        /// </summary>
        private void CommitCompleted(IAsyncResult ar, bool closeWindowWhenDone)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.CommitCompletedOnUiThread(ar, closeWindowWhenDone);
                }));
             _windowFactory.OverlayPopupHandlerCallback(false);
        }

        private void CommitCompletedOnUiThread(IAsyncResult ar, bool closeWindowWhenDone)
        {
            try
            {
                _editContext.EndCommit(ar);
            }
            catch (System.Exception ex)
            {
                // On failure the flag is cleared and the window stays open, even after OK. A later
                // close then raises Cancelled.
                this._windowFactory.Trace(TraceEventTypes.Error, "Failed to commit edit context.\n" + ex);
                this._okOrCancelOrCloseButtonClicked = false;
                return;
            }
            // Only the OK path passes true, so Apply leaves the window open.
            if (closeWindowWhenDone)
            {
                this.CloseOverlay();                
                this.Closed(this, null);
            }
        }

        private void RevertCompletedOnUiThread(IAsyncResult ar, bool closeWindowWhenDone)
        {
            try
            {
                _editContext.EndRevert(ar);
            }
            catch (Exception ex)
            {
                // A failed revert is traced and the method continues. OnRevertClick passes false,
                // so no Closed event follows.
                this._windowFactory.Trace(TraceEventTypes.Error, "Failed to commit edit context.\n" + ex);
            }

            if (closeWindowWhenDone)
            {
                this.Closed(this, null);
            }
        }

        private string GetLocalizedString(string resourceKey)
        {
            // ResourceManager.GetString returns null when the key is missing, so a button label
            // can end up null.
            return this.ResourceManager.GetString(resourceKey);
        }

        private void RaiseProgressCancelRequested()
        {
            if (this._progressCancelRequested != null)
            {
                this._progressCancelRequested(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IDeviceWindowBase Members
        public bool Activate()
        {
            // Returns true without changing focus or z-order.
            return true;
        }

        object IDeviceWindowBase.ToolTip
        {
            // Maps the interface property onto the control's own FrameworkElement.ToolTip.
            get { return this.ToolTip; }
            set { this.ToolTip = value; }
        }

        #endregion
    }
}
