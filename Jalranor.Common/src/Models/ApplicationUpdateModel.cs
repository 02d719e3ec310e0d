/*
 * An update's version status and its files, each with a URL, a byte size and nullable download
 * begin and end times that stay null until set.
 */
using System;
using System.Collections.Generic;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ApplicationUpdateDetailsModel
    {
        public ApplicationVersionStatus Status { get; set; }
        public List<ApplicationUpdateFileModel> Files { get; set; }
    }

    public class ApplicationUpdateFileModel
    {
        public string Url { get; set; }
        public DateTime? DownloadBeginTime { get; set; }
        public DateTime? DownloadEndTime { get; set; }

        public long FileSize { get; set; }
    }
}
