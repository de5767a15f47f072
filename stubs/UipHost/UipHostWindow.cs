// Stand-in for the maker's UIP host program uFdi.UipHost.MSIL.exe, which can't be had: see README.md.
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows.Forms;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace uFdi.UipHost
{
    /// <summary>
    /// The UIP host's side of a UIP session: one plain top-level window, created on the program's UI thread, and the
    /// callbacks of the engine's UIP service. The service calls back (CreateUipHostWindow) while Initialize is still
    /// running, so callbacks are not bound to the UI thread: each one posts its work to the window (BeginInvoke) and
    /// answers when that is done. A failed callback answers FaultException&lt;UipServiceErrorCode&gt;.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class UipHostWindow : IUipServiceCallbackContract
    {
        private readonly Form _window = new Form { StartPosition = FormStartPosition.CenterScreen };
        private IUipServiceContract _service;
        private bool _exiting;

        public UipHostWindow()
        {
            _ = _window.Handle;
            _window.FormClosed += (sender, e) => Exit(true);
        }

        /// <summary>
        /// Connects to the UIP service over the binding of its endpoint (UipServiceHost), initializes the session,
        /// runs the window's messages until the host exits and closes the session.
        /// </summary>
        public void Run(Uri serviceUri)
        {
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
            {
                OpenTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                CloseTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                MaxReceivedMessageSize = int.MaxValue
            };
            var factory = new DuplexChannelFactory<IUipServiceContract>(new InstanceContext(this), binding, new EndpointAddress(serviceUri));
            _service = factory.CreateChannel();
            _service.BeginInitialize(
                asyncResult =>
                {
                    try
                    {
                        _service.EndInitialize(asyncResult);
                    }
                    catch (Exception)
                    {
                        _window.BeginInvoke(new Action(() => Exit(false)));
                    }
                },
                null);
            Application.Run();

            // Closing the session waits for the service to end it, so the engine has the Uninitialize before the program ends.
            try
            {
                factory.Close();
            }
            catch (CommunicationException)
            {
                factory.Abort();
            }
        }

        public IAsyncResult BeginCreateUipHostWindow(string uipHtmlOrAssemblyPath, string title, bool isModal, string currentCountryName, string currentCultureName, string fdiRuntimeIdentifier, AsyncCallback asyncCallback, object asyncState)
        {
            return OnWindow(() =>
            {
                _window.Text = title;
                return _window.Handle;
            }, UipServiceErrorCode.FailedToCreateUipHostWindow, asyncCallback, asyncState);
        }

        public IntPtr EndCreateUipHostWindow(IAsyncResult asyncResult) => ((ManualAsyncResult<IntPtr>)asyncResult).Result;

        public IAsyncResult BeginShowUip(string systemLabel, Context context, TraceEventTypes initialTraceLevel, AsyncCallback asyncCallback, object asyncState)
        {
            return OnWindow(() =>
            {
                _window.Show();
                return true;
            }, UipServiceErrorCode.FailedToShowUip, asyncCallback, asyncState);
        }

        public void EndShowUip(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        public IAsyncResult BeginActivate(AsyncCallback asyncCallback, object asyncState)
        {
            return OnWindow(() =>
            {
                _window.Activate();
                return true;
            }, UipServiceErrorCode.UnknownUipServiceError, asyncCallback, asyncState);
        }

        public void EndActivate(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        public IAsyncResult BeginSetTraceLevel(TraceEventTypes traceLevel, AsyncCallback asyncCallback, object asyncState)
        {
            return new ManualAsyncResult<bool>(asyncCallback, asyncState, true);
        }

        public void EndSetTraceLevel(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        /// <summary>Answers true, then ends the session (Uninitialize) and exits.</summary>
        public IAsyncResult BeginRequestClose(AsyncCallback asyncCallback, object asyncState)
        {
            return OnWindow(() => true, UipServiceErrorCode.UnknownUipServiceError, asyncCallback, asyncState, () => Exit(true));
        }

        public bool EndRequestClose(IAsyncResult asyncResult) => ((ManualAsyncResult<bool>)asyncResult).Result;

        public IAsyncResult BeginShutdown(AsyncCallback asyncCallback, object asyncState)
        {
            return OnWindow(() => true, UipServiceErrorCode.UnknownUipServiceError, asyncCallback, asyncState, () => Exit(false));
        }

        public void EndShutdown(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        public IAsyncResult BeginDataChangeNotification(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> changeNotificationData, AsyncCallback asyncCallback, object asyncState)
        {
            return new ManualAsyncResult<bool>(asyncCallback, asyncState, true);
        }

        public void EndDataChangeNotification(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        public void SetWindowOwner(IntPtr childWindowHandle, IntPtr ownerWindowHandle)
        {
            _window.BeginInvoke(new Action(() => Win32.SetWindowLong(new HandleRef(null, childWindowHandle), Win32.GWL_HWNDPARENT, ownerWindowHandle)));
        }

        /// <summary>
        /// Does a callback's work on the window's thread and answers with its result, or with the fault of the given
        /// error code; then does what follows the answer.
        /// </summary>
        private IAsyncResult OnWindow<T>(Func<T> work, UipServiceErrorCode failure, AsyncCallback asyncCallback, object asyncState, Action afterAnswer = null)
        {
            var asyncResult = new ManualAsyncResult<T>(asyncCallback, asyncState);
            _window.BeginInvoke(new Action(() =>
            {
                T answer;
                try
                {
                    answer = work();
                }
                catch (Exception ex)
                {
                    asyncResult.ReportFailure(new FaultException<UipServiceErrorCode>(failure, ex.Message));
                    return;
                }

                asyncResult.ReportCompletion(answer);
                afterAnswer?.Invoke();
            }));
            return asyncResult;
        }

        /// <summary>Ends the session with Uninitialize unless the service shut the host down, and ends the program.</summary>
        private void Exit(bool uninitialize)
        {
            if (_exiting)
            {
                return;
            }

            _exiting = true;
            if (uninitialize)
            {
                _service.Uninitialize();
            }

            Application.ExitThread();
        }
    }
}
