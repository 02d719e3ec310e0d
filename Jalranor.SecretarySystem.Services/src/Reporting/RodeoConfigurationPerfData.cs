/*
 * One performance line per event and go on a rodeo configuration report. It gives the event's
 * total entries next to this performance's entries, added money and a display order.
 */
using System;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class RodeoConfigurationPerfData
    {
        public string EventName { get; set; }
        public int TotalEntries { get; set; }        
        public string Performance { get; set; }
        public DateTime? StartDate { get; set; }
        public int GoNumber { get; set; }
        public int Entries { get; set; }
        public decimal AddedMoney { get; set; }
        public int DisplayOrder { get; set; }
    }
}
