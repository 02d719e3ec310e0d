/*
 * One event definition: EventIds value, code, description, short Type, nullable animal type,
 * display order and a count of day-money payout positions. OrganizationId is nullable, so it can
 * be left empty.
 */
using System;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class EventModel : ZensavanModelBase
    {
        public EventIds EventId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public short Type { get; set; }
        public int? AnimalTypeID { get; set; }
        public int DisplayOrder { get; set; }
        public int DayMoneyPayoutPositions { get; set; }

        /// <summary>
        /// Only available on the HotFix Database - Added for Jackpots
        /// </summary>
        public OrganizationIds? OrganizationId { get; set; }
    }
}
