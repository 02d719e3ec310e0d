/*
 * Data for one log entry, which SimpleLogItemFormatter renders as text.
 */
using System;

namespace Jalranor.Common.Logging.Models
{
    public class ApplicationLogItem
    {
        /// <summary>
        /// The defaults are an empty Title and Message, Debug level, and the current local time
        /// with its offset.
        /// </summary>
        public ApplicationLogItem ()
        {
            Title = string.Empty;
            Message = string.Empty;
            LogLevel = Models.LogLevel.Debug;
            Timestamp = DateTimeOffset.Now;
        }

        public int Id { get; set; }

        public int? RodeoId { get; set; }
        public string UserName { get; set; }
        public LogLevel LogLevel { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// XmlSerializer skips the Exception object, so ExceptionString and StackTrace are the text
        /// forms that do get serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Exception Exception { get; set; }
        public string ExceptionString { get; set; }
        public LogTaskType TaskType { get; set; }
        public string StackTrace { get; set; }
        public ApplicationLogDetail Detail { get; set; }
    }
}
