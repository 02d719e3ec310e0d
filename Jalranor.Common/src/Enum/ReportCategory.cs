/*
 * Groups reports into categories whose Description gives the heading text, such as "Financial
 * Reports" for Financial; Event is zero and so the default.
 */
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Report Categories
    /// </summary>
    public enum ReportCategory
    {
        [Description("Event Reports")] Event = 0,
        [Description("Financial Reports")] Financial = 1,
        [Description("Rodeo Reports")] Rodeo = 2,
        [Description("NFR Reports")] NFR = 3,
        [Description("Email Reports")] Email = 4,
        [Description("Media Reports")] Media = 5
    }
}
