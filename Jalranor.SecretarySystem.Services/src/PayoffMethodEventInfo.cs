/*
 * Per-event settings that steer a payoff calculation: time versus score ranking, brackets and
 * average options, finals payoff figures, day-money positions and deduction, committee purses, and
 * the lists of gos in play. PayoffMethodArgs reads CalcingGos and CalcingAverageGos to pick the
 * entries and rides that fall inside the calculation; this class holds values only.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services
{
	public class PayoffMethodEventInfo
	{
		public bool UseTimeInsteadOfScore { get; set; }
		public bool UseBrackets { get; set; }
		public bool HasAverage { get; set; }
		public bool AverageIncludesShortGos { get; set; }
		public int? AveragePlacesOverride { get; set; }

		public FinalType FinalsType { get; set; }
		public decimal ConfiguredFinalsPayoffAmount { get; set; }
		public decimal FinalsPayoffFactor { get; set; }
		
		public int DayMoneyPayoutPositions { get; set; }
		public decimal DayMoneyDeduction { get; set; }
		
		public decimal CommitteeDayMoneyPurse { get; set; }
		public decimal CommitteePurse { get; set; }

		public List<int> AllGos { get; set; }
		public List<int> AllAverageGos { get; set; }
		public List<int> CalcingGos { get; set; }
		public List<int> CalcingAverageGos { get; set; }
		public List<int> GosWithEntries { get; set; }
		public List<int> AverageGosWithEntries { get; set; }
		public bool CalcIsUsingAllGos { get; set; }
		public bool AverageCalcIsUsingAllGos { get; set; }
	}
}
