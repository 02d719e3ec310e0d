/*
 * An outcome as a success flag, a string payload and a date.
 */
using System;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ArchiveResultModel
    {
        public bool Success { get; set; }
        public string Data { get; set; }
        public DateTime Date { get; set; }
    }
}
