/*
 * Plain data holder for one member's result in one event of an aggregate record. The payoff and
 * what-if amounts are always set, while ground money and place are optional.
 */
using Jalranor.Common.Enum;
using System;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class AggregateDataPayoffModel
    {
        public Int32 AggregateDataId { get; set; }
        public EventIds EventId { get; set; }
        public Int32 MemberId { get; set; }
        public decimal PayoffMoney { get; set; }
        public decimal? GroundMoney { get; set; }
        public Int32? Place { get; set; }
        public decimal WhatIfMoney { get; set; }
    }
}
