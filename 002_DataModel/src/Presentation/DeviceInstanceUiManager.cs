using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Schema;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.View;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.DeviceAccess;   
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// Implementation that is responsible for FDI Client UI Manager (UIP-Manager).[CrossCuttingConcerns]
    /// </summary>
    public class DeviceInstanceUiManager : IDeviceInstanceUiManager
    {
        private readonly IDeviceInstanceUiManagerClientSite _clientSite;
        private readonly RegionInfo _currentCountry;
        private readonly CultureInfo _currentCulture;
        private readonly UidSettings _uidSettings;
        /// <summary>
        /// Taken from the window manager. Every public entry point calls VerifyAccess on it, and
        /// all deferred work is posted to it, so the pending-action fields below are changed on
        /// this thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        
        /// <summary>
        /// At most one pending action at a time. These three fields are set together during
        /// BeginCreatePendingAction and cleared together only in CloseUidRenderer. While any of
        /// them is non-null, BeginCreatePendingAction throws.
        /// </summary>
        private PendingAction _pendingAction;
        private UidRenderer _uidRendererOfPendingAction;
        private IUidRendererState _rendererStateOfPendingAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInstanceUiManager"/> class.
        /// </summary>
        /// <param name="clientSite">
        /// Provides UIP Manager with callback interfaces. 
        /// Those callback interfaces provide access to UI windows and their common services, 
        /// access to tracing services and to a Comm server running session (to manage action triggers of device variables).
        /// </param>
        /// <param name="currentCountry">Current country</param>
        /// <param name="currentCulture">Current culture</param>
        /// <param name="uidSettings">Specify default traces status</param>
        public DeviceInstanceUiManager(IDeviceInstanceUiManagerClientSite clientSite,
                                       RegionInfo currentCountry = null,
                                       CultureInfo currentCulture = null,
                                       UidSettings uidSettings = null)
        {
            if (clientSite == null)
            {
                throw new ArgumentNullException("clientSite");
            }
            // UipManager and WindowManager are forwarded later without null checks, so both are
            // required here. Country, culture and settings may be null; they are handed as given
            // to every UidRenderer.
            if (clientSite.UipManager == null)
            {
                throw new ArgumentException("ClientSite object must have a valid UIP Manager");
            }
            if (clientSite.WindowManager == null)
            {
                throw new ArgumentException("ClientSite object must have a valid WindowManager");
            }

            // Throws InvalidOperationException when called off the window manager's dispatcher
            // thread. This check runs before any field is assigned.
            clientSite.WindowManager.Dispatcher.VerifyAccess();
            _clientSite = clientSite;
            _currentCountry = currentCountry;
            _currentCulture = currentCulture;
            _uidSettings = uidSettings;

            // A missing schema resource makes construction fail. The stream is then null, and
            // XmlSchema.Read throws.
            LoadUIDSchemaSet();
            // Used whenever a caller passes a null views factory.
            DefaultViewFactory = ViewsFactory.GetDefaultViewFactory();
            _dispatcher = _clientSite.WindowManager.Dispatcher;
        }

        /// <summary>Gets a reference for a platform specific window factory implementation.</summary>
        public IDeviceWindowFactory WindowFactory
        {
            get { return _clientSite.WindowManager; }
        }

        /// <summary>
        /// Gets a reference for a UIP-Manager implementation.
        /// Manages WPF pages, holds Action trigger data model consumer and provides a method to start a UI render session.
        /// </summary>
        public IUipManager UipManager
        {
            get { return _clientSite.UipManager; }
        }

        /// <summary>Provides an instance of a class that creates default views for various types of layout items.</summary>
        public ViewsFactory DefaultViewFactory { get; private set; }
        

        /// <summary>
        /// Set once, during construction, from the embedded schema resource.
        /// </summary>
        public XmlSchemaSet UidSchemaSet { get; private set; }


        #region Initiate an Action

        /// <summary>
        /// Starts an operation for creation of a UI renderer on UIM thread.
        /// See <see cref="IUidRenderer"/> for more information.
        /// </summary>
        /// <param name="editContext">
        /// Data Model that provides to UIP-Manager a context of a device and/or a communication link, 
        /// In which the render session should be running. It also provides service points and ambient data for user commands.
        /// Give empty string '' for entire device context
        /// </param>
  
       /// <param name="nodePath">>Node path of Device</param> 
        /// <param name="traceLevel">
        /// Gets or sets a bitmask indicating the diagnostic tracing level that is active 
        /// for trace sources in FDI Client User Interface Platform-Manager
        /// </param>
        /// <param name="context">Specify the render context for DD Label and Help resolution</param>
        /// <param name="customViewFactory">
        /// Specifies custom implementation of <see cref="Fdi.Ui.View.ViewsFactory"/>. 
        /// When value == null then instance of <see cref="ViewsFactory"/> will be created based on $ann$ uda content.
        /// </param>
        /// <param name="asyncCallback">Callback function for the asynchronous operation</param>
        /// <param name="asyncState">Object reference as a context of the asynchronous state</param>
        /// <returns>Asynchronous result of the outstanding request for renderer</returns>
        public IAsyncResult BeginCreateUidRenderer(IEditContext editContext, string nodePath, TraceEventTypes traceLevel, Context context, ViewsFactory customViewFactory, AsyncCallback asyncCallback, object asyncState)
        {
            // Creation is queued with BeginInvoke rather than done inline. The async callback
            // therefore cannot run before this method has returned the token.
            _dispatcher.VerifyAccess();

            //Argument validation
            if (editContext == null)
            {
                throw new ArgumentNullException("editContext");
            }
            if (editContext.DeviceModel == null)
            {
                throw new ArgumentException("Argument 'editContext' must have a valid DeviceModel property.");
            }
            
            // Completed either by ReportFailure, when the renderer constructor throws, or by
            // InitializationCompletedEvent. If that event is never raised, the token never
            // completes.
            var uidRendererAsyncResult = new ManualAsyncResult<IUidRenderer>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    UidRenderer uidRenderer;
                    try
                    {
                        // Uses the caller's node path. The pending-action renderer uses
                        // String.Empty and true for the final flag instead.
                        uidRenderer = new UidRenderer(
                            nodePath,
                            editContext,
                            this,
                            _clientSite.Trace,
                            false,
                            traceLevel,
                            context,
                            _currentCountry,
                            _currentCulture,
                            customViewFactory ?? DefaultViewFactory, _uidSettings,
                            false);
                    }
                    catch (Exception e)
                    {
                        TraceError("Error occured while creating UidRenderer instance. Exception: " + e.Message);
                        uidRendererAsyncResult.ReportFailure(e);
                        return;
                    }

                    // The handler is attached only after the constructor returns. The renderer
                    // must raise this event later, not during its own construction, or completion
                    // is never reported.
                    uidRenderer.InitializationCompletedEvent +=
                        ((sender, eventArgs) =>
                            {
                                // An initialization error fails the token, so the renderer is not
                                // handed to the caller.
                                if (eventArgs.Exception != null)
                                {
                                    uidRendererAsyncResult.ReportFailure(eventArgs.Exception);
                                }
                                else
                                {
                                    uidRendererAsyncResult.ReportCompletion(uidRenderer);
                                }
                            });
                }));
            return uidRendererAsyncResult;
        }

        /// <summary>
        /// Ends an operation for creation of a UI renderer on UIM thread.
        /// See <see cref="IUidRenderer"/> for more information.
        /// </summary>
        /// <param name="asyncResult">An <see cref="IAsyncResult"/> that stores state information and any user defined data for this asynchronous operation.</param>
        /// <returns>New renderer object</returns>
        public IUidRenderer EndCreateUidRenderer(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();
            var uidRendererAsyncResult = (ManualAsyncResult<IUidRenderer>)asyncResult;
            // End never blocks. Completion is delivered through work on this same dispatcher, so
            // waiting here would never finish. Call End only after the callback has run or
            // IsCompleted is true. The cast throws for tokens not produced by
            // BeginCreateUidRenderer.
            if (!uidRendererAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException
                    ("It is illegal to wait for the completion of a UidRenderer instance creation on UI thread.");
            }
            return uidRendererAsyncResult.Result;
        }

        /// <summary>
        /// Cancels an outstanding request for a renderer.
        /// See <see cref="IUidRenderer"/> for more information.
        /// </summary>
        /// <param name="asyncOperation">A <see cref="IAsyncResult"/> that indicates asynchronous operation to cancel.</param>
        public void CancelCreateUidRenderer(IAsyncResult asyncOperation)
        {
        }

        #endregion

        #region Pending action

        /// <summary>
        /// Starts an operation for creation of pending action object on UIM thread.
        /// See <see cref="IPendingAction"/> for more information.
        /// </summary>
        /// <param name="actionTitle">Specify GUI Action label</param>
        /// <param name="actionHelp">Specify GUI Action help label</param>
        /// <param name="editContext">
        /// Data Model that provides to UIP-Manager a context of a device and/or a communication link, 
        /// In which the render session should be running. It also provides service points and ambient data for user commands.
        /// Give empty string '' for entire device context
        /// </param>
        /// <param name="traceLevel">
        /// Gets or sets a bitmask indicating the diagnostic tracing level that is active 
        /// for trace sources in FDI Client User Interface Platform-Manager
        /// </param>
        /// <param name="context">Specify the render context for DD Label and Help resolution</param>
        /// <param name="viewsFactory">
        /// Specifies custom implementation of <see cref="Fdi.Ui.View.ViewsFactory"/>. 
        /// When value == null then instance of <see cref="ViewsFactory"/> will be created based on $ann$ uda content.
        /// </param>
        /// <param name="asyncCallback">Callback function for the asynchronous operation</param>
        /// <param name="asyncState">Object reference as a context of the asynchronous state</param>
        /// <returns>Asynchronous result of the pending action object creation</returns>
        public IAsyncResult BeginCreatePendingAction(string actionTitle, string actionHelp, IEditContext editContext,
                                                     TraceEventTypes traceLevel, Context context,
                                                     ViewsFactory viewsFactory, AsyncCallback asyncCallback,
                                                     object asyncState)
        {
            _dispatcher.VerifyAccess();

            // Only one pending action may exist. State is released by CloseUidRenderer: on a
            // failed dialog creation, or after the action reports completion.
            if (_uidRendererOfPendingAction != null || _pendingAction != null)
            {
                throw new InvalidOperationException(
                    "It is illegal to create a new PendingAction instance while another action is in progress");
            }

            //Argument validation
            if (editContext == null)
            {
                throw new ArgumentNullException("editContext");
            }
            if (editContext.DeviceModel == null)
            {
                throw new ArgumentException("Argument 'editContext' must have a valid DeviceModel property.");
            }

            var pendingActionAsyncResult = new ManualAsyncResult<IPendingAction>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        // Stored in the field immediately, so CloseUidRenderer can release it if
                        // dialog creation fails later. If the constructor throws, the fields stay
                        // null and a new attempt is allowed.
                        _uidRendererOfPendingAction = new UidRenderer
                            (String.Empty,
                             editContext,
                             this,
                             _clientSite.Trace,
                             false,
                             traceLevel,
                             context,
                             _currentCountry,
                             _currentCulture,
                             viewsFactory ?? DefaultViewFactory,                             
                             _uidSettings,
                             true);
                    }
                    catch (Exception e)
                    {
                        TraceError("Error occured while creating UidRenderer instance. Exception: " + e.Message);
                        pendingActionAsyncResult.ReportFailure(e);
                        return;
                    }

                    // Same object as the renderer field, seen through the state interface.
                    // CreatePendingAction reads the window factory and layout settings from it.
                    _rendererStateOfPendingAction = _uidRendererOfPendingAction;
                    CreatePendingAction(actionTitle, actionHelp, editContext, pendingActionAsyncResult);
                }));
            return pendingActionAsyncResult;
        }

        /// <summary>
        /// Ends an operation for creation of pending action object on UIM thread.
        /// See <see cref="IPendingAction"/> for more information.
        /// </summary>
        /// <param name="asyncResult">An <see cref="IAsyncResult"/> that stores state information and any user defined data for this asynchronous operation.</param>
        /// <returns>New renderer object</returns>
        public IPendingAction EndCreatePendingAction(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();
            var pendingActionAsyncResult = (ManualAsyncResult<IPendingAction>)asyncResult;
            // Same non-blocking rule as EndCreateUidRenderer: throws unless the token has already
            // completed.
            if (!pendingActionAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException
                    ("It is illegal to wait for the completion of a UidRenderer instance creation on UI thread.");
            }
            return pendingActionAsyncResult.Result;
        }

        /// <summary>
        /// Second stage of BeginCreatePendingAction, run on the dispatcher. It asks the host for
        /// the dialog, and completes or fails the caller's token.
        /// </summary>
        private void CreatePendingAction(string actionTitle, string actionHelp, IEditContext editContextOfAction,
                                         ManualAsyncResult<IPendingAction> pendingActionAsyncResult)
        {
            // The renderer was created with this manager, so this is this manager's own
            // WindowFactory.
            IDeviceWindowFactory windowFactory = _rendererStateOfPendingAction.DeviceInstanceUiManager.WindowFactory;
            // Created before the dialog exists. It is linked to the PendingAction only after the
            // host returns the dialog.
            var pendingActionControl = new PendingAction.PendingActionControl();
            try
            {
                // All needed values are captured in the lambda, so the async state is null.
                windowFactory.BeginCreatePendingActionDialog(pendingActionControl, editContextOfAction,
                                                             _rendererStateOfPendingAction.LayoutSettings, asyncResult =>
                                                                 OnPendingActionWindowCreation(asyncResult, windowFactory, 
                                                                    pendingActionControl, actionTitle, actionHelp, pendingActionAsyncResult), 
                                                             null);
            }
            catch (Exception e)
            {
                TraceError("Failed to create pending action dialog for action " + actionTitle + ". Exception = " + e.Message);
                // A synchronous throw from the host releases the renderer and clears the fields,
                // so another pending action can be started.
                CloseUidRenderer();
                pendingActionAsyncResult.ReportFailure(e);
            }
        }

        private void OnPendingActionWindowCreation(IAsyncResult asyncResult, IDeviceWindowFactory windowFactory, 
            PendingAction.PendingActionControl pendingActionControl, string actionTitle, string actionHelp, 
            ManualAsyncResult<IPendingAction> pendingActionAsyncResult)
        {
            // Re-posted because the host may invoke the callback on any thread.
            // EndCreatePendingActionDialog and the field updates then run on the dispatcher.
            _dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            IPendingActionDialog pendingActionDialog;
                            try
                            {
                                pendingActionDialog = windowFactory.EndCreatePendingActionDialog(asyncResult);
                                // A null dialog takes the same cleanup and ReportFailure path as a
                                // thrown exception.
                                if (pendingActionDialog == null)
                                {
                                    throw new Exception("Host failed to create pending action window");
                                }
                            }
                            catch (Exception e)
                            {
                                TraceError("Failed to create pending action dialog for action" + actionTitle +
                                           ". Exception = " + e.Message);
                                CloseUidRenderer();
                                pendingActionAsyncResult.ReportFailure(e);
                                return;
                            }

                            // The completion callback ignores succeeded, so the renderer is closed
                            // whether the action succeeded or not. It posts the close because it
                            // may be invoked off the dispatcher.
                            _pendingAction =
                                new PendingAction(_rendererStateOfPendingAction, pendingActionDialog,
                                                    actionTitle, actionHelp, 
                                                    succeeded => { CloseUidRendererOnDispatcher(); });
                            // Linked before ReportCompletion, so the caller's callback sees a
                            // control that already refers to the action.
                            pendingActionControl.SetPendingAction(_pendingAction);
                            pendingActionAsyncResult.ReportCompletion(_pendingAction);
                        }));
        }

        private void CloseUidRendererOnDispatcher()
        {
            // Posted rather than called, so the fields are cleared on the dispatcher thread.
            _dispatcher.BeginInvoke(new Action(CloseUidRenderer), null);
        }

        private void CloseUidRenderer()
        {
            try
            {
                // Closing is started, not awaited. Exceptions from BeginClose and EndClose are
                // swallowed, so the fields below are always cleared.
                _uidRendererOfPendingAction.BeginClose(false, result => 
                                                                    {
                                                                        try
                                                                        {
                                                                             _uidRendererOfPendingAction.EndClose(result);
                                                                        }
                                                                        catch(Exception){}
                                                                    }, null);
            }
            catch(Exception) { }

            // Clearing all three fields is what allows BeginCreatePendingAction to succeed again.
            _uidRendererOfPendingAction = null;
            _rendererStateOfPendingAction = null;
            _pendingAction = null;
        }

        #endregion

        /// <summary>
        /// The message is dropped when the client site has no trace.
        /// </summary>
        private void TraceError(string message)
        {
            if (_clientSite.Trace != null)
            {
                _clientSite.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }
        }

        /// <summary>
        /// The name must match the embedded resource's manifest name exactly. Because a handler is
        /// supplied, XmlSchema.Read reports schema errors to that handler instead of throwing, and
        /// the empty handler ignores them.
        /// </summary>
        private void LoadUIDSchemaSet()
        {
            try
            {
                using (
                    var xmlDocSchemaFile =
                        Assembly.GetExecutingAssembly().GetManifestResourceStream(
                            "Fdi.Ui.DataModel.Client_UID_schema.xsd"))
                {
                    var uidSchema = XmlSchema.Read(xmlDocSchemaFile, (sender, args) => { });
                    var uidSchemaSet = new XmlSchemaSet();
                    uidSchemaSet.Add(uidSchema);
                    this.UidSchemaSet = uidSchemaSet;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
