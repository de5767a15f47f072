using System;
using System.Collections.Concurrent;
using System.IO;
using CALVELIX.Bo.DTMBO;
using CALVELIX.Bo.DTMBO.DeviceModel;
using uDTM.Common;
using uDTMBase.Common;
using uFdiDtm.DeviceBO;
using Xunit;

namespace Tests.Dtm
{
    /// <summary>
    /// Does the frame's part: creates the CALVELIX DTM with its application data folder (a temporary folder with
    /// the device package in Package/), initialises it, and takes it online.
    /// Each DTM has its own FDI service and device; models are not disposed (Dispose waits 4 s).
    /// </summary>
    internal static class DtmHost
    {
        public const string DtmName = CalvelixDeviceDtm.DtmName;

        private static readonly Lazy<string> _AppDataPath = new Lazy<string>(CreateAppData);

        /// <summary>The folder the DTM loads its device package from.</summary>
        public static string PackageFolder => Path.Combine(_AppDataPath.Value, "Package");

        public static DeviceDtmBOModel Initialize(ConcurrentQueue<string> errors)
        {
            var dtm = new CalvelixDeviceDtm(new DtmInfo { AppDataPath = _AppDataPath.Value, LanguageID = 1033 }, new NullLogger());
            Assert.True(dtm.Initialize(errors.Enqueue));
            return dtm.BOModel;
        }

        /// <summary>Initialises the model, enables communication (the trial licence check) and validates the device.</summary>
        public static DeviceDtmBOModel Connect(ConcurrentQueue<string> errors)
        {
            var dtm = new CalvelixDeviceDtm(new DtmInfo { AppDataPath = _AppDataPath.Value, LanguageID = 1033 }, new NullLogger());
            Assert.True(dtm.Initialize(errors.Enqueue));
            Assert.True(dtm.Connect(errors.Enqueue));
            return dtm.BOModel;
        }

        public static IAsyncResult Wait(IAsyncResult asyncResult)
        {
            Assert.NotNull(asyncResult);
            Assert.True(asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)), "The job did not complete.");
            return asyncResult;
        }

        private static string CreateAppData()
        {
            string appData = Path.Combine(Path.GetTempPath(), "CALVELIX-AppData-" + Guid.NewGuid().ToString("N"));
            string package = Path.Combine(Path.GetDirectoryName(new Uri(typeof(uFdiDtmService).Assembly.CodeBase).LocalPath), "uFdiDtm", "Data", "Package.xml");
            Directory.CreateDirectory(Path.Combine(appData, "Package"));
            File.Copy(package, Path.Combine(appData, "Package", "Package.xml"));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(appData, true);
            return appData;
        }

        private sealed class NullLogger : ILogger
        {
            public void Info(string message)
            {
            }

            public void Error(string message)
            {
            }

            public void Debug(string message)
            {
            }

            public void Exception(string message, Exception exception)
            {
            }
        }
    }
}
