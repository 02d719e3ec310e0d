using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.Common.Enum
{
	/// <summary>
	/// The type of record being saved. Used by the Sync20 code to pass back to the server so we know what is being saved back.
	/// </summary>
	/// <remarks>Numbers should NOT repeat since this can flow in second order of operation back through an entire book sync</remarks>
	public enum SaveType
	{
        /// <summary>
        /// Unknown Save Type
        /// </summary>
        [Description("Unknown")]
        [Display(Name = "Unknown")]
        Unknown = 0,

		/// <summary>
		/// Active Member List
		/// </summary>
		[Description("Active Member List")]
        [Display(Name = "Active Member List")]
        ActiveMemberList = 1,

		/// <summary>
		/// Contestant Events
		/// </summary>
		[Description("Contestant Events")]
        [Display(Name = "Contestant Events")]
        ContestantEvents = 2,

		/// <summary>
		/// Fees
		/// </summary>
		[Description("Fees")]
        [Display(Name = "Fees")]
        Fees = 3,

		/// <summary>
		/// Payments
		/// </summary>
		[Description("Payments")]
        [Display(Name = "Payments")]
        Payments = 4,

		/// <summary>
		/// Contract Personnel
		/// </summary>
		[Description("Contract Personnel")]
        [Display(Name = "Contract Personnel")]
        ContractPersonnel = 5,

		/// <summary>
		/// Rodeo
		/// </summary>
		[Description("Rodeo")]
        [Display(Name = "Rodeo")]
        LocalRodeo = 6,

		/// <summary>
		/// Reference Lookups
		/// </summary>
		[Description("Reference Data")]
        [Display(Name = "Reference Data")]
        ReferenceData = 7,

		/// <summary>
		/// Fee Configurations
		/// </summary>
		[Description("Fee Configurations")]
        [Display(Name = "Fee Configurations")]
        FeeConfigurations = 8,

		/// <summary>
		/// Money Configurations
		/// </summary>
		[Description("Money Configurations")]
        [Display(Name = "Money Configurations")]
        MoneyConfigurations = 9,

		/// <summary>
		/// RuleSets
		/// </summary>
		[Description("Rulesets")]
        [Display(Name = "Rulesets")]
        RuleSets = 10,

		/// <summary>
		/// Ruleset Payoff Masters
		/// </summary>
		[Description("Ruleset Payoff Masters")]
        [Display(Name = "Ruleset Payoff Masters")]
        RuleSetPayoffMasters = 11,

		/// <summary>
		/// RuleSet Payoff Places
		/// </summary>
		[Description("Ruleset Payoff Places")]
        [Display(Name = "Ruleset Payoff Places")]
        RuleSetPayoffPlaces = 12,

		/// <summary>
		/// RuleSet Payoff Percentages
		/// </summary>
		[Description("Ruleset Payoff Percentages")]
        [Display(Name = "Ruleset Payoff Percentages")]
        RuleSetPayoffPercentages = 13,

		/// <summary>
		/// RuleSet Event Bracket Configurations
		/// </summary>
		[Description("RuleSet Event Bracket Configurations")]
        [Display(Name = "RuleSet Event Bracket Configurations")]
        RuleSetEventBracketConfigurations = 14,

		/// <summary>
		/// Competitions
		/// </summary>
		[Description("Competitions")]
        [Display(Name = "Competitions")]
        Competitions = 15,

		/// <summary>
		/// Event Configurations
		/// </summary>
		[Description("Event Configurations")]
        [Display(Name = "Event Configurations")]
        EventConfigurations = 16,

		/// <summary>
		/// Flow
		/// </summary>
		[Description("Flow")]
        [Display(Name = "Flow")]
        Flow = 17,

		/// <summary>
		/// Rodeo Stock Contractors
		/// </summary>
		[Description("Rodeo Stock Contractors")]
        [Display(Name = "Rodeo Stock Contractors")]
        RodeoStockContractors = 18,

		/// <summary>
		/// Stock and Rodeo Stock
		/// </summary>
		[Description("Stock and Rodeo Stock")]
        [Display(Name = "Stock and Rodeo Stock")]
        StockAndRodeoStock = 19,

		/// <summary>
		/// Stock Contractor
		/// </summary>
		[Description("Stock Contractor")]
        [Display(Name = "Stock Contractor")]
        StockContractor = 20,

		/// <summary>
		/// Teams
		/// </summary>
		[Description("Teams")]
        [Display(Name = "Teams")]
        Teams = 21,

		/// <summary>
		/// Rides
		/// </summary>
		[Description("Rides")]
        [Display(Name = "Rides")]
        Rides = 22,

		/// <summary>
		/// Reride Entries
		/// </summary>
		[Description("Reride Entries")]
        [Display(Name = "Reride Entries")]
        RerideEntries = 23,

		/// <summary>
		/// Reride Histories
		/// </summary>
		[Description("Reride Histories")]
        [Display(Name = "Reride Histories")]
        RerideHistories = 24,

		/// <summary>
		/// Payoff Overrides
		/// </summary>
		[Description("Payoff Overrides")]
        [Display(Name = "Payoff Overrides")]
        PayoffOverrides = 25,

		/// <summary>
		/// Event Entries
		/// </summary>
		[Description("Event Entries")]
        [Display(Name = "Event Entries")]
        EventEntries = 26,

		/// <summary>
		/// Payoffs
		/// </summary>
		[Description("Payoffs")]
        [Display(Name = "Payoffs")]
        Payoffs = 27,

		/// <summary>
		/// Picked up by Action.Aggregate,
		/// should never give this kind of save back to the controller
		/// </summary>
		[Description("Aggregate Data")]
        [Display(Name = "Aggregate Data")]
        AggregateData = 28,

		/// <summary>
		/// Added Winnings
		/// </summary>
		[Description("Added Winnings")]
        [Display(Name = "Added Winnings")]
        AddedWinnings = 29
    }
}
