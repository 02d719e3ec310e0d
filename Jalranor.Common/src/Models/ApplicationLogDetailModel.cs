/*
 * One detail row of an application log entry, linked by ApplicationLogId and naming the view,
 * control and item along with the modified text.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ApplicationLogDetailModel : ZensavanModelBase
    {
        public long ArchiveApplicationLogDetailId { get; set; }
        public int? RodeoId { get; set; }
        public int ApplicationLogId { get; set; }
        public string View { get; set; }
        public string Control { get; set; }
        public string Item { get; set; }
        public string ModifiedText { get; set; }
    }
}
