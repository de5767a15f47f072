// Stand-in for the maker's UIP host program uFdi.UipHost.MSIL.exe, which can't be had: see README.md.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.ImportExport;

namespace uFdi.UipHost
{
    /// <summary>
    /// The UIP host's side of a UIP session: one plain top-level window, created on the program's UI thread, and the
    /// callbacks of the engine's UIP service. The service calls back (CreateUipHostWindow) while Initialize is still
    /// running, so callbacks are not bound to the UI thread: each one posts its work to the window (BeginInvoke) and
    /// answers when that is done. A failed callback answers FaultException&lt;UipServiceErrorCode&gt;.
    /// Its buttons call the service's file operations as a UIP does (import, export, open with the default
    /// application) and the window shows each outcome.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class UipHostWindow : IUipServiceCallbackContract
    {
        private const string ShortText = "Written by the UIP host stand-in.\r\nA second line.\r\n";

        private readonly Form _window = new Form { StartPosition = FormStartPosition.CenterScreen };
        private readonly TextBox _outcomes = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private IUipServiceContract _service;
        private bool _exiting;

        public UipHostWindow()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.Add(FileJobButton("Import a file", ImportFile));
            buttons.Controls.Add(FileJobButton("Export a short text", ExportShortText));
            buttons.Controls.Add(FileJobButton("Open a short text", OpenShortText));
            _window.Controls.Add(_outcomes);
            _window.Controls.Add(buttons);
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

        /// <summary>Reads the file the user picks to its end, in chunks.</summary>
        private string ImportFile()
        {
            InitImportResponse file = _service.EndInitImport(_service.BeginInitImport(string.Empty, "Text files|*.txt|All files|*.*", 0, null, null));
            var content = new MemoryStream();
            byte[] chunk;
            while ((chunk = _service.EndReadImport(_service.BeginReadImport(file.FileHandle, 4096, null, null))).Length > 0)
            {
                content.Write(chunk, 0, chunk.Length);
            }

            _service.EndFinishImport(_service.BeginFinishImport(file.FileHandle, null, null));
            string firstLine = new StringReader(Encoding.UTF8.GetString(content.ToArray())).ReadLine();
            return file.FullyQualifiedFileName + ", " + content.Length + " bytes, first line: " + firstLine;
        }

        /// <summary>Writes the short text to the file the user picks, and saves it.</summary>
        private string ExportShortText()
        {
            InitExportResponse file = _service.EndInitExport(_service.BeginInitExport(string.Empty, "Text files|*.txt", 0, null, null));
            _service.EndWriteExport(_service.BeginWriteExport(file.FileHandle, Encoding.UTF8.GetBytes(ShortText), null, null));
            _service.EndFinishExport(_service.BeginFinishExport(file.FileHandle, true, null, null));
            return "written to " + file.FullyQualifiedFileName;
        }

        /// <summary>Hands the short text to the host, which opens it with the default application.</summary>
        private string OpenShortText()
        {
            uint fileHandle = _service.EndInitOpenDefaultApplication(_service.BeginInitOpenDefaultApplication("UipHost.txt", null, null));
            _service.EndWriteOpenDefaultApplication(_service.BeginWriteOpenDefaultApplication(fileHandle, Encoding.UTF8.GetBytes(ShortText), null, null));
            _service.EndFinishOpenDefaultApplication(_service.BeginFinishOpenDefaultApplication(fileHandle, true, null, null));
            return "opened with the default application";
        }

        /// <summary>
        /// A button that runs a file job off the window's thread, since the host shows its file dialog over this
        /// window while the call is pending, and shows the job's outcome or the fault it met.
        /// </summary>
        private Button FileJobButton(string text, Func<string> job)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) => ThreadPool.QueueUserWorkItem(state =>
            {
                string outcome;
                try
                {
                    outcome = job();
                }
                catch (Exception ex)
                {
                    outcome = "failed: " + ex.Message;
                }

                _window.BeginInvoke(new Action(() => _outcomes.AppendText(text + ": " + outcome + Environment.NewLine)));
            });
            return button;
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
