/*
 * Maps each report the application produces to its .rdlc definition file name, so callers pick a
 * report by constant instead of typing the file name.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity.Enum
{
	/// <summary>
	/// List of reports that this application will generate.
	/// </summary>
	public static class ReportType
	{
		/// <summary>
		/// Each value must match a definition file name exactly; being const, it is compiled into
		/// every assembly that uses it, so a renamed file needs those assemblies rebuilt.
		/// </summary>
		public const string NfrPrinter					= @"NfrPrinterReport.rdlc";
		public const string ContestantFinancial			= @"ContestantFinancialReport.rdlc";
		public const string ContestantList				= @"ContestantListReport.rdlc";
		public const string ContestantRelease			= @"ContestantReleaseReport.rdlc";
		public const string ContractPersonnel			= @"ContractPersonnelReport.rdlc";
		public const string DayMoney					= @"DayMoneyReport.rdlc";
		public const string GoRound						= @"GoRoundReport.rdlc";
		public const string Aggregate					= @"AggregateReport.rdlc";
		public const string MultiEventDrawout			= @"MultiEventDrawoutReport.rdlc";
		public const string NfrGoRound					= @"NfrGoRoundReport.rdlc";
		/// <summary>
		/// Points at the TeamRoping variant of the NfrGoRound file.
		/// </summary>
		public const string NfrGoRoundTR				= @"NfrGoRoundReportTeamRoping.rdlc";
		public const string JudgesSheet					= @"JudgesSheetReport.rdlc";
		public const string LongSheet					= @"LongSheetReport.rdlc";
		public const string StockRun					= @"StockRunReport.rdlc";
		public const string PaidFees					= @"PaidFeesReport.rdlc";
		public const string PayoffValue					= @"PayoffValueReport.rdlc";
		public const string PointsEntry					= @"PointsEntryReport.rdlc";
		public const string RoughstockPointsEntry		= @"RoughstockPointsEntryReport.rdlc";
		public const string Position					= @"PositionReport.rdlc";
		public const string Program						= @"ProgramReport.rdlc";
		public const string RodeoAllAround				= @"RodeoAllAroundReport.rdlc";
		public const string RodeoConfiguration			= @"RodeoConfigurationReport.rdlc";
		public const string RodeoFinancial				= @"RodeoFinancialReport.rdlc";
		public const string RodeoRecap					= @"RodeoRecapReport.rdlc";
		public const string SecretaryUse				= @"SecretaryUseReport.rdlc";
		public const string Standings					= @"StandingsReport.rdlc";
		public const string StockChargeSummary			= @"StockChargeSummaryReport.rdlc";
		public const string StockList					= @"StockListReport.rdlc";
		public const string StockRanking				= @"StockRankingReport.rdlc";
		public const string TopGun						= @"TopGunReport.rdlc";
		public const string UnpaidFees					= @"UnpaidFeesReport.rdlc";
		public const string WorldAllAround				= @"WorldAllAroundReport.rdlc";
		public const string CreditDue					= @"CreditDueReport.rdlc";
		public const string WalkupUnofficial			= @"WalkupUnofficialReport.rdlc";
		/// <summary>
		/// PaymentReceipt and MediaWorldAllAround drop the Report suffix that most other names
		/// carry, so no file name can be assumed from its constant.
		/// </summary>
		public const string PaymentReceipt				= @"PaymentReceipt.rdlc";
		public const string VerticalPlacement			= @"VerticalPlacementReport.rdlc";
		public const string HorizontalPlacement			= @"HorizontalPlacementReport.rdlc";
		public const string MediaWorldAllAround			= @"MediaWorldAllAround.rdlc";
		/// <summary>
		/// Unlike the constants, these two are writable static properties with no initial value:
		/// they read null until code assigns them, are shared process-wide, and cannot serve as
		/// case labels or attribute arguments.
		/// </summary>
		public static string MediaDaysheet				{ get; set; }
		public static string MediaProgramReport			{ get; set; }
	}
}
