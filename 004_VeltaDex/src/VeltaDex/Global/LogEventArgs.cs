/*
 * Carries one event-log entry: its message, EventLogEntryType, id, category and a flag saying
 * whether the status window shows it. Parts that implement ILog raise LogEvent with it. Only
 * Message can change after construction.
 */
using System;
using System.Diagnostics;

namespace VeltaDex.Global
{
    /// <summary>
    /// One entry for the event log, and whether the status window shows it.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        private readonly EventLogEntryType logEntryType;
        private readonly int eventID;
        private readonly short category;
        private readonly bool displayInStatusWindow;

        /// <summary>
        /// The source argument is not stored.
        /// </summary>
        public LogEventArgs(string source, string message, EventLogEntryType entryType, int eventId, short category, bool displayInStatusWindow)
        {
            Message = message;
            logEntryType = entryType;
            eventID = eventId;
            this.category = category;
            this.displayInStatusWindow = displayInStatusWindow;
        }

        public string Message { get; set; }
        public EventLogEntryType LogEntryType { get { return logEntryType; } }
        public int EventID { get { return eventID; } }
        public short Category { get { return category; } }
        public bool DisplayInStatusWindow { get { return displayInStatusWindow; } }
    }

    /// <summary>
    /// A generic form of EventHandler, so LogEvent can carry LogEventArgs without a cast.
    /// </summary>
    public delegate void LogEventDelegate<T>(object sender, T e);

    /// <summary>
    /// A part that reports to the event log through its LogEvent.
    /// </summary>
    public interface ILog
    {
        event LogEventDelegate<LogEventArgs> LogEvent;
        void FireLogEvent(LogEventArgs e);
        /// <summary>
        /// Takes the entry's parts one by one; the other overload takes a ready-made LogEventArgs.
        /// </summary>
        void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay);
    }
}
