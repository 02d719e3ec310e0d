/*
 * One application log entry: user, level, a DateTimeOffset timestamp that keeps its offset, title,
 * message, stack trace and exception text, with nullable rodeo and task references. Details holds
 * its detail rows, which share ApplicationLogId; no constructor creates the list, so it starts
 * null.
 */
using System.Collections.Generic;
using System;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ApplicationLogModel : ZensavanModelBase
    {
        public long ArchiveApplicationLogId { get; set; }
        public int? RodeoId { get; set; }
        public int ApplicationLogId { get; set; }
        public int? LogReferencedRodeoId { get; set; }
        public string UserName { get; set; }
        public int LogLevel { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Exception { get; set; }
        public int? TaskType { get; set; }

        public List<ApplicationLogDetailModel> Details { get; set; }
    }
}
