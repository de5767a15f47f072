using System.Diagnostics;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
    /// <summary>
    /// Logs debug informatin to Windows event log under application.
    /// </summary>
    public class WindowsEventLogger
    {
        /// <summary>
        /// Write logs to windows log under application.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="logEntryType">The error level of the message.Error,Info,Warning,Critical</param>
        /// <param name="eventId">An optional event id for specific identifierof the incident.</param>
        public static void Log(string message, EventLogEntryType logEntryType, int eventId = 0)
        {
            // A new EventLog is opened and disposed on every call. Entries go to the Application
            // log under the source name "Application". If that source is not registered,
            // WriteEntry tries to create it, which needs administrative rights. The event id must
            // lie between 0 and 65535, or WriteEntry throws.
            using (EventLog eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";
                eventLog.WriteEntry(message, logEntryType, eventId);                
            }
        }
    }
}
