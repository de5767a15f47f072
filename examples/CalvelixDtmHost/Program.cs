/*
 * Plays the frame for the device DTM in a console program. It makes a temporary app data folder
 * holding a package copied from the program's folder, initialises and connects the DTM, and then
 * runs each command-line job in turn through the business object's Begin and End pairs. The ui job
 * starts the DTM UI on its own STA thread, so later jobs run while the window is open. Main joins
 * that thread before disconnecting and deleting the folder, and user messages are answered by a
 * console dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CALVELIX.Bo.DTMBO;
using CALVELIX.Bo.DTMBO.DeviceModel;
using CALVELIX.Ui;
using CALVELIX.Ui.View;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.Common;
using uDTMBase.DeviceDtm;
using uFdiDtm.DataContracts;

namespace CalvelixDtmHost
{
    /// <summary>
    /// Does the FDT frame's part: creates the CALVELIX DTM on the stand-in's device package, initialises it,
    /// enables communication and runs the jobs named on the command line:
    /// get | set NAME=VALUE | upload | download | compare | print | status | ui.
    /// It shows the DTM's user messages (the trial notice) on the console. ui opens the DTM UI in a window (WPF, on Windows)
    /// and goes on with the next job; once the jobs are done the frame waits for the window to be closed.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A fresh GUID in the folder name keeps runs apart; the package is placed in its
            // Package subfolder before the DTM is created.
            string appData = Path.Combine(Path.GetTempPath(), "CALVELIX-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(appData, "Package"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uFdiDtm", "Data", "Package.xml"), Path.Combine(appData, "Package", "Package.xml"));

            var dtm = new CalvelixDeviceDtm(new DtmInfo { AppDataPath = appData, LanguageID = 1033 }, new ConsoleLogger()) { Frame = new ConsoleDialog() };
            ErrorCallback error = message => Console.WriteLine("error: " + message);
            // Connect is tried only when Initialize succeeded; either failure ends the program
            // with exit code 1.
            if (!dtm.Initialize(error) || !dtm.Connect(error))
            {
                Console.WriteLine("The DTM could not be initialised and connected.");
                return 1;
            }

            Console.WriteLine("{0} {1} ({2} licence), online", dtm.BOModel.PackageInfo.CatalogItem.GetDeviceName(),
                dtm.BOModel.PackageInfo.CatalogItem.Version, dtm.BOModel.PackageInfo.InstanceInfo.LicenseType);
            Thread ui = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "ui")
                {
                    // The UI opens once; a second ui argument does nothing while a UI thread
                    // exists.
                    ui = ui ?? OpenUi(dtm);
                    continue;
                }

                // The set job takes the next argument as its assignment and skips it, so "set
                // Level=3 status" runs set with "Level=3" and then status. A set at the end gets
                // null.
                Run(dtm.BOModel, args[i], i + 1 < args.Length && args[i] == "set" ? args[++i] : null, error);
            }

            // Disconnecting waits for the window to close, since the UI still works on the
            // connected DTM.
            ui?.Join();
            dtm.Disconnect();
            Directory.Delete(appData, true);
            return 0;
        }

        private static void Run(DeviceDtmBOModel model, string job, string assignment, ErrorCallback error)
        {
            ProgressCallback progress = info => Console.WriteLine("  {0}% {1}", info.Percent, info.Message);
            // Each job calls End right after Begin, so jobs finish one after another and print
            // their progress as it comes.
            switch (job)
            {
                case "get":
                    foreach (DtmVariable variable in GetParameters(model).DtmVariable)
                    {
                        Console.WriteLine("{0} = {1}", variable.Name, Text(variable));
                    }
                    break;
                case "set":
                    Set(model, assignment ?? string.Empty, error);
                    break;
                case "upload":
                    Console.WriteLine("upload: " + (model.EndUploadRequest(model.BeginUploadRequest(Guid.NewGuid(), progress, null, error, null, null)) ? "done" : "failed"));
                    break;
                case "download":
                    Console.WriteLine("download: " + (model.EndDownloadRequest(model.BeginDownloadRequest(Guid.NewGuid(), progress, null, error, null, null)) ? "done" : "failed"));
                    break;
                case "compare":
                    OnlineCompareResult compare = model.EndOnlineCompare(model.BeginOnlineCompare(progress, null, null, null));
                    Console.WriteLine("compare: " + (compare.CommunicationError != null ? "communication error" : compare.CompareResult.StatusFlag.ToString()));
                    // No entries are listed after a communication error or when the compare result
                    // has no status information.
                    foreach (var entry in compare.CommunicationError != null || compare.CompareResult.StatusInformation == null ? Enumerable.Empty<EnumeratorEntry>() : compare.CompareResult.StatusInformation.EnumeratorEntries)
                    {
                        Console.WriteLine("  {0}: {1}", entry.Name, entry.Descriptor);
                    }
                    break;
                case "print":
                    // Print 1 is asked for in offline mode. Each group's items print their name,
                    // display text and unit name; the unit is empty when any link of its chain is
                    // null.
                    DocumentVariables print = model.EndPrint(model.BeginPrint(1, OperationMode.Offline, progress, null, error, null, null));
                    Console.WriteLine("print: " + print.Name);
                    foreach (DocumentVariables group in print.ChildDocumentVariables)
                    {
                        Console.WriteLine("  " + group.Name);
                        foreach (DocumentVariable item in group.DocumentVariable)
                        {
                            Console.WriteLine("    {0} = {1} {2}", item.Name, item.Display, item.Unit?.EnumeratorVariable?.Variable?.EnumeratorEntry?.Name);
                        }
                    }
                    break;
                case "status":
                    DeviceStatusConfiguration status = model.EndGetDeviceStatus(model.BeginGetDeviceStatus(null, null));
                    Console.WriteLine("status: " + status.DtmDeviceStatus.StatusFlag);
                    break;
                default:
                    Console.WriteLine("Unknown job '{0}': get | set NAME=VALUE | upload | download | compare | print | status | ui", job);
                    break;
            }
        }

        /// <summary>Opens the DTM UI on a thread of its own, the DTM being its connector; under Mono, which has no WPF, it says so.</summary>
        private static Thread OpenUi(CalvelixDeviceDtm dtm)
        {
            // The Mono.Runtime type exists only under Mono, where WPF is missing; null is returned
            // so Main has nothing to join.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Console.WriteLine("ui: WPF is not available here, the DTM UI opens on Windows.");
                return null;
            }

            var thread = new Thread(() => ShowUi(dtm));
            // WPF needs a single-threaded apartment thread for its windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        /// <summary>The application gives the DTM UI its pack URIs; the UI is closed with its window.</summary>
        private static void ShowUi(CalvelixDeviceDtm dtm)
        {
            var application = new Application();
            // The DTM is handed in twice, as the DTM and as the UI's connector. Disposing the UI
            // after Run returns unhooks it from the DTM once the window is closed.
            using (var ui = new CalvelixDeviceDtmUi(dtm, dtm, new ConsoleLogger()))
            {
                application.Run(new Window
                {
                    Title = CalvelixDeviceDtm.DtmName + " - " + dtm.BOModel.PackageInfo.CatalogItem.GetDeviceName(),
                    Width = 1000,
                    Height = 700,
                    Content = new DeviceUiHostView { DataContext = ui.HostViewModel },
                });
            }
        }

        private static DtmVariables GetParameters(DeviceDtmBOModel model) =>
            model.EndGetParameters(model.BeginGetParameters(CalvelixDeviceDtm.DtmName, null, null));

        // The frame writes a parameter with the data type the DTM gave it when it read the parameters.
        private static void Set(DeviceDtmBOModel model, string assignment, ErrorCallback error)
        {
            // The name ends at the first '=': "Level=3=4" gives name "Level" and value "3=4", and
            // text without '=' is a name with an empty value.
            int equals = assignment.IndexOf('=');
            string name = equals < 0 ? assignment : assignment.Substring(0, equals);
            string value = equals < 0 ? string.Empty : assignment.Substring(equals + 1);
            // The parameters are read again to find the variable by exact name and take its data
            // type and value kind.
            DtmVariable current = GetParameters(model).DtmVariable.FirstOrDefault(variable => variable.Name == name);
            if (current == null)
            {
                Console.WriteLine("set: the device has no parameter '{0}'.", name);
                return;
            }

            FdtDataType type = current.Value.Variant.DataType;
            DateTime time = default(DateTime);
            // Only date variables parse the text, with the invariant culture; other kinds pass the
            // text on unchanged.
            if (current.Value.Variant.TimeData != null && !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                Console.WriteLine("set {0} = {1}: not written, the value is not a date", name, value);
                return;
            }

            // The value kind of the current variable chooses the factory: date, then number, then
            // string.
            DtmVariable changed = current.Value.Variant.TimeData != null
                ? DtmVariable.CreateDateTimeVariable(name, type, time)
                : current.Value.Variant.NumberData != null
                    ? DtmVariable.CreateNumberVariable(name, type, value, string.Empty, string.Empty)
                    : DtmVariable.CreateStringVariable(name, type, value);
            // Only the changed variable is sent, in a set named after the DTM as GetParameters
            // reads it.
            var variables = new DtmVariables { Name = CalvelixDeviceDtm.DtmName, DtmVariable = new List<DtmVariable> { changed } };
            bool written = model.EndSetParameters(model.BeginSetParameters(variables, error, null, null));
            Console.WriteLine("set {0} = {1}: {2}", name, value, written ? "done" : "failed");
        }

        private static string Text(DtmVariable variable)
        {
            var variant = variable.Value.Variant;
            // The first kind present is shown, a date in the sortable "s" pattern; a variable with
            // none shows as empty.
            return variant.NumberData?.Number ?? variant.StringData?.String ?? variant.TimeData?.Time.ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>The frame's dialog: prints the user message's title and lines and answers with the message's result.</summary>
        private sealed class ConsoleDialog : IFdtDialog
        {
            public string UserDialog(string userMessage)
            {
                FDTUserMessage message = Serializer<FDTUserMessage>.Deserialize(userMessage);
                Console.WriteLine(message.Title);
                foreach (TextLine line in message.TextLine)
                {
                    Console.WriteLine("  " + line.String);
                }

                // The answer is the message's own ResultMessage, so no user input is asked for.
                return message.ResultMessage.ToString();
            }
        }

        private sealed class ConsoleLogger : ILogger
        {
            /// <summary>
            /// Info and Debug are dropped; only errors and exceptions reach the console, the latter
            /// by message alone.
            /// </summary>
            public void Info(string message)
            {
            }

            public void Debug(string message)
            {
            }

            public void Error(string message) => Console.WriteLine("log: " + message);

            public void Exception(string message, Exception exception) => Console.WriteLine("log: {0} {1}", message, exception.Message);
        }
    }
}
