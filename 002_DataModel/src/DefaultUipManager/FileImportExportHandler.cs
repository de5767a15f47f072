/*
 * Serializes file import and export work onto one background thread that runs its own WPF
 * Dispatcher loop. Callers open a file and get a numeric handle, then read or write through that
 * handle, then close it; every result, including errors, comes back through a continuation rather
 * than a return value. The public methods block only until the thread's dispatcher exists, then
 * queue their work with BeginInvoke, so the handle counter and both handle tables are touched only
 * from that one thread. Uninitialize closes whatever is still open, deletes unfinished export
 * files and stops the dispatcher loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.DefaultUipManager
{
    internal class FileImportExportHandler : Fdi.Ui.Common.IAsyncUninitialization
    {
        private readonly ITrace _trace;

        /// <summary>
        /// Starts unsignaled and is set by the worker thread once _dispatcher and _dispatcherFrame
        /// are assigned; every public method waits on it before using the dispatcher.
        /// </summary>
        private ManualResetEvent _initializedEvent;
        private Dispatcher _dispatcher;
        private DispatcherFrame _dispatcherFrame;

        /// <summary>
        /// Shared by imports and exports, so a handle is unique across both tables; it starts at 1
        /// because 0 is what a failed open reports.
        /// </summary>
        private uint _nextFileHandle = 1;
        /// <summary>
        /// Read only inside dispatcher callbacks, which run one at a time on the worker thread, so
        /// no lock is needed.
        /// </summary>
        private readonly Dictionary<uint, FileStream> _pendingImports = new Dictionary<uint, FileStream>();
        private readonly Dictionary<uint, FileStream> _pendingExports = new Dictionary<uint, FileStream>();

        public FileImportExportHandler(ITrace trace)
        {
            _trace = trace;
            _initializedEvent = new ManualResetEvent(false);
            // Background thread, so it does not keep the process alive if Uninitialize is never
            // called.
            var thread = new Thread(RunFileHandlingThread) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Opens read-only with FileShare.Read, so other readers may still open the file. On
        /// success the continuation gets a new handle and null. On failure it gets 0 and an
        /// FdiIOException.
        /// </summary>
        public void OpenFileToImport(string path, Action<uint, FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        // The counter advances before File.Open, so a failed open still uses up a
                        // handle number.
                        var fileHandle = _nextFileHandle++;
                        var fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        _pendingImports.Add(fileHandle, fileStream);
                        continuation(fileHandle, null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to create or open file. FileName ': " + path + "'. Exception: " + e.Message);
                        var fdiException = new FdiIOException(e.Message, e);
                        continuation(0, fdiException);
                    }
                }));
        }

        /// <summary>
        /// An existing file at the path is deleted first, so the export always starts from an empty
        /// file. If that delete fails, the continuation gets 0 and the open is not tried.
        /// </summary>
        public void CreateOrOpenFileToExport(string path, Action<uint, FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        TraceError("Error while overwriting the existing file. FileName ': " + path + "'. Exception: " + e.Message);
                        var fdiException = new FdiIOException(e.Message, e);
                        continuation(0, fdiException);
                        return;
                    }

                    try
                    {
                        var fileHandle = _nextFileHandle++;
                        // FileShare.None keeps every other opener out until the handle is closed.
                        var fileStream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        _pendingExports.Add(fileHandle, fileStream);
                        continuation(fileHandle, null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to create or open file. FileName ': " + path + "'. Exception: " + e.Message);
                        var fdiException = new FdiIOException(e.Message, e);
                        continuation(0, fdiException);
                    }
                }));
        }

        /// <summary>
        /// Returns at most maxLength bytes from the current position, and the position moves on, so
        /// repeated calls walk through the file.
        /// </summary>
        public void ReadImport(uint fileHandle, int maxLength, Action<byte[], FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Checked on the worker thread, so even an argument error arrives through the
                    // continuation.
                    if (maxLength <= 0)
                    {
                        continuation(null, new FdiInvalidNodeException("'maxLength' must be greater than 0"));
                        return;
                    }

                    if (!_pendingImports.ContainsKey(fileHandle))
                    {
                        continuation(null, new FdiInvalidNodeException("invalid File handle supplied"));
                        return;
                    }

                    var fileStream = _pendingImports[fileHandle];
                    try
                    {
                        // Example: with Length 1000, Position 900 and maxLength 256, the bytes
                        // left are 100, so a 100-byte buffer is filled. At end of file the bytes
                        // left are 0, so an empty array is returned.
                        var basePosition = fileStream.Position;
                        var differencePosition = fileStream.Length - basePosition;
                        var bytesToRead = differencePosition > maxLength ? maxLength : differencePosition;
                        var buffer = new byte[bytesToRead];
                        // The cast cannot overflow, because bytesToRead is never larger than
                        // maxLength, which is an int.
                        fileStream.Read(buffer, 0, (int)bytesToRead);
                        continuation(buffer, null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Error occured while reading data from file. FileName ': " + fileStream.Name + "'. Exception: " + e.Message);
                        continuation(null, new FdiIOException(e.Message, e));
                    }
                }));
        }

        /// <summary>
        /// Appends the whole array at the stream's current position. A null or empty array is
        /// rejected before the handle is even looked up.
        /// </summary>
        public void WriteExport(uint fileHandle, byte[] data, Action<FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (data == null || data.Length == 0)
                    {
                        continuation(new FdiInvalidNodeException("'data' to export can not be null or empty"));
                        return;
                    }

                    if (!_pendingExports.ContainsKey(fileHandle))
                    {
                        continuation(new FdiInvalidNodeException("invalid File handle supplied"));
                        return;
                    }

                    var fileStream = _pendingExports[fileHandle];
                    try
                    {
                        fileStream.Write(data, 0, data.Length);

                        continuation(null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Error occured while writing data to file. FileName ': " + fileStream.Name + "'. Exception: " + e.Message);
                        continuation(new FdiIOException(e.Message, e));
                    }
                }));
        }

        public void CloseImportFile(uint fileHandle, Action<FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (!_pendingImports.ContainsKey(fileHandle))
                    {
                        continuation(new FdiInvalidNodeException("invalid File handle supplied"));
                        return;
                    }

                    var fileStream = _pendingImports[fileHandle];
                    // The handle is removed before closing, so it is invalid afterward even if
                    // Close throws.
                    _pendingImports.Remove(fileHandle);

                    // Set before the try so the error trace can still print it if reading Name
                    // fails.
                    string path = string.Empty;
                    try
                    {
                        path = fileStream.Name;
                        fileStream.Close();
                        fileStream.Dispose();
                        continuation(null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to close file ': " + path + "'. Exception: " + e.Message);
                        continuation(new FdiIOException(e.Message, e));
                    }
                }));
        }

        /// <summary>
        /// Closes the export stream. When doSave is false, it then deletes the file, discarding
        /// whatever was written.
        /// </summary>
        public void CloseExportFile(uint fileHandle, bool doSave, Action<FdiException> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (!_pendingExports.ContainsKey(fileHandle))
                    {
                        continuation(new FdiInvalidNodeException("invalid File handle supplied"));
                        return;
                    }

                    var fileStream = _pendingExports[fileHandle];
                    // As with imports, the handle is dropped first; a later failure in Close or
                    // Delete is reported but the handle stays gone.
                    _pendingExports.Remove(fileHandle);

                    string path = string.Empty;
                    try
                    {
                        path = fileStream.Name;
                        fileStream.Close();
                        fileStream.Dispose();
                        if (!doSave)
                        {
                            // Runs only after Close and Dispose, since the stream was opened with
                            // FileShare.None and holds the file.
                            File.Delete(path);
                        }
                        continuation(null);
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to close file ': " + path + "'. Exception: " + e.Message);
                        continuation(new FdiIOException(e.Message, e));
                    }
                }));
        }

        /// <summary>
        /// Runs on the worker thread after every request already queued ahead of it.
        /// </summary>
        public void Uninitialize(Action<Exception> continuation)
        {
            _initializedEvent.WaitOne();
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Import files are only closed, never deleted.
                    foreach (var fileStream in _pendingImports.Values)
                    {
                        TryClosingFileStreamAndDeleteFile(fileStream);
                    }
                    // The name is captured before closing, and each export file still open is
                    // deleted, so a half-written export does not remain on disk.
                    foreach (var fileStream in _pendingExports.Values)
                    {
                        var path = fileStream.Name;
                        TryClosingFileStreamAndDeleteFile(fileStream);
                        TryDeletingFile(path);
                    }
                    _pendingImports.Clear();
                    _pendingExports.Clear();

                    // The continuation runs before the loop is told to stop, so it still executes
                    // on the worker thread.
                    continuation(null);

                    _initializedEvent = null;
                    // Setting Continue to false makes Dispatcher.PushFrame in
                    // RunFileHandlingThread return, and the worker thread then ends.
                    _dispatcherFrame.Continue = false;
                }));
        }

        /// <summary>
        /// Despite its name, this only closes and disposes the stream; it traces any failure
        /// instead of throwing, so one bad stream does not stop the cleanup loop.
        /// </summary>
        private void TryClosingFileStreamAndDeleteFile(FileStream fileStream)
        {
            try
            {
                fileStream.Close();
                fileStream.Dispose();
            }
            catch (Exception e)
            {
                TraceError(e.Message);
            }
        }

        /// <summary>
        /// Traces a failed delete instead of throwing, for the same reason.
        /// </summary>
        private void TryDeletingFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                TraceError(e.Message);
            }
        }

        /// <summary>
        /// Body of the worker thread. It creates this thread's Dispatcher, signals readiness, and
        /// then blocks in PushFrame, where it pumps queued callbacks until Uninitialize clears the
        /// frame.
        /// </summary>
        private void RunFileHandlingThread()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcherFrame = new DispatcherFrame();
            _dispatcher.UnhandledException += (o, ea) => OnUnhandledException(ea.Exception);
            // Signaled only after _dispatcher and _dispatcherFrame are assigned, so waiting
            // callers never see them unset.
            _initializedEvent.Set();
            Dispatcher.PushFrame(_dispatcherFrame);
        }

        private void OnUnhandledException(Exception exception)
        {
        }

        /// <summary>
        /// Does nothing when no trace was supplied to the constructor.
        /// </summary>
        private void TraceError(string message)
        {
            // trace error
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Error, "UipHosting", message);
            }
        }
    }
}
