/*
 * Pairs a RideResultId with a decimal DayMoney amount. It only carries data and has no behaviour.
 */
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Data.Entity;
using Jalranor.Common.Logging;

namespace Jalranor.SecretarySystem.Services
{
    public class DayMoneyPayoffModel
    {
        public int RideResultId { get; set; }
        public decimal DayMoney { get; set; }
    }
}
