using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Frame.DefaultApplication;

namespace FdiUiHost
{
    /// <summary>
    /// Opens the files a UIP hands over with the system's default application: Init creates the file, named as
    /// suggested, in a temporary folder of its own; Write appends the data; Finish closes it and opens it with the
    /// application the system has for its kind, or deletes it when it is not to be opened.
    /// </summary>
    internal sealed class DefaultApplication : IOpenDefaultApplication
    {
        private readonly Dictionary<uint, FileStream> _files = new Dictionary<uint, FileStream>();
        private uint _lastFileHandle;

        public IAsyncResult BeginInitOpenDefaultApplication(string suggestedFileName, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                var folder = Path.Combine(Path.GetTempPath(), "FdiUiHost", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var file = File.Create(Path.Combine(folder, Path.GetFileName(suggestedFileName)));
                lock (_files)
                {
                    _files.Add(++_lastFileHandle, file);
                    return _lastFileHandle;
                }
            }, callback, asyncState);
        }

        public uint EndInitOpenDefaultApplication(IAsyncResult asyncResult) => ((ManualAsyncResult<uint>)asyncResult).Result;

        public IAsyncResult BeginWriteOpenDefaultApplication(uint fileHandle, byte[] data, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                OpenedFile(fileHandle, false).Write(data, 0, data.Length);
                return true;
            }, callback, asyncState);
        }

        public void EndWriteOpenDefaultApplication(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        public IAsyncResult BeginFinishOpenDefaultApplication(uint fileHandle, bool doOpen, AsyncCallback callback, object asyncState)
        {
            return Run(() =>
            {
                var file = OpenedFile(fileHandle, true);
                file.Dispose();
                if (doOpen)
                {
                    Process.Start(new ProcessStartInfo(file.Name) { UseShellExecute = true });
                }
                else
                {
                    Directory.Delete(Path.GetDirectoryName(file.Name), true);
                }

                return true;
            }, callback, asyncState);
        }

        public void EndFinishOpenDefaultApplication(IAsyncResult asyncResult) => _ = ((ManualAsyncResult<bool>)asyncResult).Result;

        private FileStream OpenedFile(uint fileHandle, bool release)
        {
            lock (_files)
            {
                if (!_files.TryGetValue(fileHandle, out var file))
                {
                    throw new FdiInvalidArgumentsException("No file is open with handle " + fileHandle + ".");
                }

                if (release)
                {
                    _files.Remove(fileHandle);
                }

                return file;
            }
        }

        /// <summary>Runs an operation at once; its End gives the result. A failure is thrown, an I/O error as FdiIOException.</summary>
        private static IAsyncResult Run<T>(Func<T> operation, AsyncCallback callback, object asyncState)
        {
            T result;
            try
            {
                result = operation();
            }
            catch (IOException ex)
            {
                throw new FdiIOException(ex.Message, ex);
            }

            return new ManualAsyncResult<T>(callback, asyncState, result);
        }
    }
}
