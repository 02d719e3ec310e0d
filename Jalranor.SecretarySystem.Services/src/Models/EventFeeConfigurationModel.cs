/*
 * Holds one fee rule for a rodeo: the event and fee code it applies to, the card types and levels
 * it covers, its amount and refund flag, and the short-go stock-fee settings.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class EventFeeConfigurationModel
    {
        public int RodeoId { get; set; }
        public List<CardTypeIds> CardTypes { get; set; }
        public List<CardLevelIds> CardLevels { get; set; }
        public EventIds EventId { get; set; }
        public FeeCodeIds FeeCodeId { get; set; }
        public decimal Amount { get; set; }
        public bool IsRefundable { get; set; }
        public bool StockFeeForShortGo { get; set; }
        public decimal? StockFeeForShortGoAmount { get; set; }
        public bool StockFeeAppToggle { get; set; }
    }
}
