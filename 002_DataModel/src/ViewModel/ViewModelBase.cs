/*
 * Base class for renderer view models. It holds the renderer state and provides bindable Label,
 * Help and Tag properties, layout updates that refresh them and raise LayoutUpdated, and disposal
 * that raises Disposed. It also offers tracing through the host trace, guarded wrappers around
 * asynchronous initialization and uninitialization, localized string lookup with formatting,
 * variant-to-double conversion, and mapping of layout content to a ContentType. Culture, country,
 * resources, layout settings and the owner dispatcher are read from the shared renderer state on
 * each access rather than stored.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Xml;

using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel
{
    public abstract class ViewModelBase
        : IViewModelBase
    {
        #region Construction

        // By design ViewModels should only be created from ViewModels.
        internal ViewModelBase(IUidRendererState rendererState)
        {
            // Every culture, resource, trace and dispatcher member reads through this shared
            // state.
            _rendererState = rendererState;
        }

        #endregion

        #region IDisposable methods

        public void Dispose()
        {
            try
            {
                // An exception from a derived Dispose is traced, not rethrown, so finalization is
                // still suppressed and Disposed is still raised.
                Dispose(true);
            }
            catch(Exception exc)
            {
                Trace(TraceEventTypes.Error, "Failed to dispose view model {0}. Exception {1}", this, exc);
            }
            GC.SuppressFinalize(this);

            var disposed = Disposed;
            if (disposed != null)
                disposed(this, EventArgs.Empty);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Once set, UpdateLayoutAndRaiseLayoutUpdatedEvent ignores further layouts. An
            // override that doesn't call the base leaves it false.
            _isDisposed = true;
        }

        public event EventHandler Disposed;
        
        #endregion        

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy guards against the last handler unsubscribing between the check and
            // the call.
            var temp = this.PropertyChanged;
            if (temp != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                temp(this, e);
            }
        }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        void VerifyPropertyName(string propertyName)
        {
            // verify that the property name matches a real, public, instance property on this object
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                Debug.Fail("Invalid propertyName specified in call to OnStatusCodePropertyChanged: " + propertyName);
        }
        #endregion        
        
        #region Public and Internal members

        public string Label
        {
            get { return _label; }
            set
            {
                // Unlike Help there is no normalisation, so null and empty are different labels
                // and switching between them raises a notification.
                if (_label == value)
                    return;

                _label = value;
                OnPropertyChanged("Label");
            }
        }

        public string Help
        {
            get { return _help; }
            set
            {
                // Empty is stored as null, so null and empty compare equal. For example, with
                // _help at its initial empty string, setting empty stores null and notifies once;
                // setting empty again raises nothing.
                if (string.IsNullOrEmpty(value))
                    value = null;

                if (_help != value)
                {
                    _help = value;
                    OnPropertyChanged("Help");
                }
            }
        }
        public CultureInfo CurrentCulture { get { return _rendererState.CurrentCulture; } }
        public RegionInfo  CurrentCountry { get { return _rendererState.CurrentCountry; } }
        public LocalizedResources LocalizedResources { get { return _rendererState.LocalizedResources; } }
        #endregion

        #region Layout Management

        public UidLayoutSettings LayoutSettings { get { return _rendererState.LayoutSettings; } }

        // Subscribing component must access the ViewModel UI thread if they need to invoke any property in this ViewModel.
        public event EventHandler LayoutUpdated;
        /// <summary>
        /// Called on the UI thread only.
        /// </summary>
        public void UpdateLayoutAndRaiseLayoutUpdatedEvent(object updatedLayout)
        {
            // A disposed view model neither updates nor raises LayoutUpdated.
            if (_isDisposed)
                return;

            Update(updatedLayout);
            RaiseLayoutUpdatedEvent();
        }

        protected virtual void RaiseLayoutUpdatedEvent()
        {
            if (LayoutUpdated != null)
                LayoutUpdated(this, EventArgs.Empty);
        }

        // Called on the UI thread only.
        internal virtual void Update(object updatedLayout)
        {
            // This method should only update layout related values, not view-related values.
            // View related values are updated by the database timer.
            // Note: If a subclass inherits from another subclass, only the top-level subclass needs to define this method.

            var labelT = updatedLayout as Fdi.Ui.DataModel.LabelT;
            // A layout object that isn't a LabelT clears the label to empty.
            this.Label = labelT == null ? string.Empty : labelT.Label;

            var labelHelpT = updatedLayout as Fdi.Ui.DataModel.LabelHelpT;
            // Likewise, help is cleared when the object isn't a LabelHelpT, and the Help setter
            // then stores it as null.
            this.Help = labelHelpT == null ? string.Empty : labelHelpT.Help;
        }

        // This should only be executed on the _ownerThread.
        public Dispatcher OwnerThread { get { return _rendererState.Dispatcher; } }
        #endregion

        #region Trace methods
        public void Trace(TraceEventTypes eventType, string formatString, params object[] args)
        {
            if (_rendererState.Trace == null)
                return;

            // Without arguments the text is passed unformatted, so braces in it need no escaping.
            // With arguments, a malformed format string makes string.Format throw to the caller.
            if (args == null || args.Length == 0)
            {
                _rendererState.Trace.TraceEvent(eventType, string.Empty, formatString);
                return;
            }

            string message = string.Format(formatString, args);
            _rendererState.Trace.TraceEvent(eventType, string.Empty, message);
        }

        public void DisposeObject(object objectToDispose)
        {
            // Objects that aren't IDisposable, including null, are ignored.
            var disposable = objectToDispose as IDisposable;
            if (disposable == null)
                return;

            try
            {
                disposable.Dispose();
            }
            catch(Exception exc)
            {
                // Dispose failures are traced and swallowed so the caller continues.
                Trace(TraceEventTypes.Error, "Failed to dispose object {0}. Exception {1}", disposable, exc);
            }
        }

        public object Tag
        {
            get { return _tag; }
            set
            {
                // Raises Tag on every assignment, even when the value is unchanged.
                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        #endregion

        #region Asynchronous Initialization and Uninitialization helper methods
        internal void AsyncInitializeObject(IAsyncInitialization asyncInitialization, Action<Exception> continuation)
        {
            try
            {
                // Completion goes through AsyncInitializeCompleted, which traces an exception
                // thrown by the continuation instead of letting it escape into the initializer's
                // callback.
                asyncInitialization.Initialize(exception => this.AsyncInitializeCompleted(asyncInitialization, exception, continuation));
            }
            catch(Exception exception)
            {
                // A synchronous throw from Initialize is passed to the continuation directly; in
                // this path an exception from the continuation is not caught here.
                Trace(TraceEventTypes.Error, "Exception in async initializion of object {0}. Exception {1}", asyncInitialization, exception);
                continuation(exception);
            }
        }

        void AsyncInitializeCompleted(object objectToDispose, Exception exception, Action<Exception> continuation)
        {
            try
            {
                continuation(exception);
            }
            catch (Exception e)
            {
                Trace(TraceEventTypes.Error, "Exception in contiuation for async initialization of object {0}. Exception {1}", objectToDispose, e);
            }
        }

        internal void AsyncUninitializeObject(IAsyncUninitialization asyncUninitialization, Action<Exception> continuation)
        {
            try
            {
                // Same pattern as AsyncInitializeObject, applied to teardown.
                asyncUninitialization.Uninitialize(exception => this.AsyncUninitializeCompleted(asyncUninitialization, exception, continuation));
            }
            catch (Exception exception)
            {
                Trace(TraceEventTypes.Error, "Exception in async Uninitialize call of object {0}. Exception {1}", asyncUninitialization, exception);
                continuation(exception);
            }
        }

        void AsyncUninitializeCompleted(object objectToDispose, Exception exception, Action<Exception> continuation)
        {
            try
            {
                continuation(exception);
            }
            catch (Exception e)
            {
                Trace(TraceEventTypes.Error, "Exception in contiuation for async uninitialization of object {0}. Exception {1}", objectToDispose, e);
            }
        }

        #endregion

        #region Methods used by derived classes
        protected double Variant2Double(VariantT variant)
        {
            try
            {
                // A null variant or any conversion failure yields 0.
                if (variant == null)
                    return 0d;

                // The item becomes invariant-culture text that is parsed as an XML Schema double.
                // For example, the double 1.5 becomes "1.5" and then 1.5 whatever the UI culture,
                // while text such as "abc" throws and yields 0.
                return XmlConvert.ToDouble(Convert.ToString(variant.Item, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Warning, "Failed to convert variant to double" + ex.Message);
                return 0d;
            }
        }
        #endregion
        #region Protected fields
        // LocalizedResources has not been given all the resources it potentially could.
        internal static string GetLocalizedString(LocalizedResources localizedResources, IUidRendererState rendererState, ResourceKey resourceKey, params object[] args)
        {
            string resourceString = localizedResources[resourceKey] as string; // Perf can be improved while getting the resource string each time

            // A missing or empty resource falls back to the key's name, so the key is shown rather
            // than nothing.
            if (string.IsNullOrEmpty(resourceString))
                return resourceKey.ToString();

            if (args == null || args.Length == 0)
                return resourceString;

            try
            {
                // For example, resource "Value {0}" with argument 5 gives "Value 5". "Value {1}"
                // with one argument throws FormatException, and the unformatted text is returned
                // after tracing.
                return string.Format(resourceString, args);
            }
            catch (Exception ex)
            {
                if (rendererState.Trace != null)
                    rendererState.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, string.Format("Failed to format resource string. Key={0}, Exception={1}", resourceKey, ex));

                return resourceString;
            }
        }

        internal string GetLocalizedString(ResourceKey resourceKey, params object[] args)
        {
            return GetLocalizedString(this.LocalizedResources, this._rendererState, resourceKey, args);
        }

        /// <summary>
        /// Maps content by runtime type, checked in this order with the first match winning; null
        /// or an unlisted type returns null.
        /// </summary>
        internal static ContentType? GetContentType(object content)
        {
            if (content is ParameterT)
                return ContentType.Variable;

            if (content is ChartT)
                return ContentType.Chart;

            if (content is GraphT)
                return ContentType.Graph;

            if (content is GridT)
                return ContentType.Grid;

            if (content is ImageT)
                return ContentType.Image;

            if (content is ActionT)
                return ContentType.Method;

            if (content is PluginT)
                return ContentType.Plugin;

            // Plain strings in the layout are treated as static text.
            if (content is string)
                return ContentType.StaticText;

            if (content is RowBreakT)
                return ContentType.Rowbreak;

            if (content is ColumnBreakT)
                return ContentType.Columnbreak;

            return null;
        }
        #endregion        

        #region Private fields

        private readonly IUidRendererState _rendererState;

        private object _tag;
        /// <summary>
        /// Both start as empty strings, so the first Update that clears Help stores null and raises
        /// a Help notification.
        /// </summary>
        private string _label = string.Empty;
        private string _help = string.Empty; 
        
        private bool _isDisposed;
        #endregion                
    }
}
