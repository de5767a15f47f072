/*
 * Wraps another implementation of the UIP service callback contract, passing every call and its
 * arguments straight through to it. Any exception from the inner call is turned into a
 * UiEngineException. Each public method hands a lambda to InvokeFunc, or to InvokeAction when it
 * returns nothing. A FaultException that carries a UipServiceErrorCode detail is rebuilt into the
 * matching engine exception, and any other exception becomes UnknownUipServiceError. Begin and End
 * calls are wrapped separately, so a failure is converted whether it is raised when an operation
 * starts or when its result is collected.
 */
using System;
using System.ServiceModel;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame; 
#pragma warning disable 1587
/// <summary>
/// See UipService.cs for all documentation
/// </summary>
#pragma warning restore 1587
namespace Fdi.Ui.DefaultUipManager
{
    internal class FaultHandledUipServiceCallbackProxy : IUipServiceCallbackContract
    {
        private readonly IUipServiceCallbackContract _uipServiceCallbackProxy;

        /// <summary>
        /// The inner proxy is not checked for null here. A null value fails on the first forwarded
        /// call, and InvokeFunc's general catch then reports it as UnknownUipServiceError.
        /// </summary>
        public FaultHandledUipServiceCallbackProxy(IUipServiceCallbackContract uipServiceCallbackProxy)
        {
            _uipServiceCallbackProxy = uipServiceCallbackProxy;
        }
       
        #region IUipServiceCallbackContract interface implementation.

        #region Asynchronous communication methods.
        public IAsyncResult BeginCreateUipHostWindow(string uipHtmlOrAssemblyPath, string title, bool isModal, string currentCountryName, string currentCultureName, string fdiRuntimeIdentifier, AsyncCallback asyncCallback, object asyncState)
        {
            // The callback and state are passed through unchanged, so the caller's callback
            // receives the inner proxy's IAsyncResult. The caller then hands that result back to
            // the matching End method of this wrapper.
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginCreateUipHostWindow(uipHtmlOrAssemblyPath, title, isModal, currentCountryName, currentCultureName, fdiRuntimeIdentifier, asyncCallback, asyncState));
        }
        public IntPtr EndCreateUipHostWindow(IAsyncResult asyncResult)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.EndCreateUipHostWindow(asyncResult));
        }
        public IAsyncResult BeginShowUip(string systemLabel, Context context, TraceEventTypes initialTraceLevel, AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginShowUip(systemLabel, context, initialTraceLevel, asyncCallback, asyncState));
        }
        public void EndShowUip(IAsyncResult asyncResult)
        {
            InvokeAction(() => _uipServiceCallbackProxy.EndShowUip(asyncResult));
        }
        public IAsyncResult BeginActivate(AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginActivate(asyncCallback, asyncState));
        }
        public void EndActivate(IAsyncResult asyncResult)
        {
            InvokeAction(() => _uipServiceCallbackProxy.EndActivate(asyncResult));
        }
        public IAsyncResult BeginSetTraceLevel(TraceEventTypes traceLevel, AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginSetTraceLevel(traceLevel, asyncCallback, asyncState));
        }
        public void EndSetTraceLevel(IAsyncResult asyncResult)
        {
            InvokeAction(() => _uipServiceCallbackProxy.EndSetTraceLevel(asyncResult));
        }
        public IAsyncResult BeginRequestClose(AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginRequestClose(asyncCallback, asyncState));
        }
        public bool EndRequestClose(IAsyncResult asyncResult)
        {
            // The bool from the inner EndRequestClose comes back through InvokeFunc unchanged when
            // no exception occurs.
            return InvokeFunc(() => _uipServiceCallbackProxy.EndRequestClose(asyncResult));
        }
        public IAsyncResult BeginShutdown(AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginShutdown(asyncCallback, asyncState));
        }
        public void EndShutdown(IAsyncResult asyncResult)
        {
            InvokeAction(() => _uipServiceCallbackProxy.EndShutdown(asyncResult));
        }
        public IAsyncResult BeginDataChangeNotification(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> changeNotificationData, AsyncCallback asyncCallback, object asyncState)
        {
            return InvokeFunc(() => _uipServiceCallbackProxy.BeginDataChangeNotification(subscriptionId, changeNotificationData, asyncCallback, asyncState));
        }
        public void EndDataChangeNotification(IAsyncResult asyncResult)
        {
            InvokeAction(() => _uipServiceCallbackProxy.EndDataChangeNotification(asyncResult));
        }
        #endregion

        #region Synchronous communication methods.
            
        public void SetWindowOwner(IntPtr childWindowHandle, IntPtr ownerWindowHandle)
        {
            // This synchronous call goes through the same exception conversion as the asynchronous
            // pairs.
            InvokeAction(()=>_uipServiceCallbackProxy.SetWindowOwner(childWindowHandle, ownerWindowHandle));
        }
        #endregion
        private static T InvokeFunc<T>(Func<T> method)
        {
            try
            {
                return method();
            }
            catch (FaultException<UipServiceErrorCode> exception)
            {
                // A new exception is thrown in place of the fault, so the fault's message and
                // stack trace do not travel with it. Only the error code in Detail is kept.
                throw exception.Detail.ToUiEngineException();
            }
            catch (Exception )
            {
                // Every other exception ends up here, such as a timeout or a FaultException
                // without a UipServiceErrorCode detail.
                throw UipServiceErrorCode.UnknownUipServiceError.ToUiEngineException();
            }
        }

        private static void InvokeAction(Action method)
        {
            // Wrapping the action in a function that returns a dummy true lets void calls share
            // InvokeFunc's catch blocks, and the returned value is discarded.
            InvokeFunc(() => { method(); return true;});
        }
        #endregion
       
    }
}
