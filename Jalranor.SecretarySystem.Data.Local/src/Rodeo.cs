/*
 * Holds one rodeo's local record: links to its season, organization, type, circuit, state, phone,
 * address and rule set, plus dates, secretary details and per-rodeo options. CopyFrom overwrites
 * an instance from another, but only the fields it lists.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	/// <summary>
	/// Local copy of a rodeo. RodeoId is the local identity, and ZensavanRodeoId is held separately.
	/// </summary>
	public class Rodeo
	{
		/// <summary>
		/// Identity column assigned by the store on insert, though CopyFrom overwrites it with the
		/// source's value.
		/// </summary>
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int RodeoId { get; set; }
		public int RodeoSeasonId { get; set; }
		[ForeignKey("RodeoSeasonId")]
		public RodeoSeason RodeoSeason { get; set; }
		public int ZensavanRodeoId { get; set; }
		public OrganizationIds? OrganizationId { get; set; }
		[ForeignKey("OrganizationId")]
		public Organization Organization { get; set; }
		public int Number { get; set; }
		[StringLength(100)]
		public string Name { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public RodeoTypeIds? RodeoTypeId { get; set; }
		[ForeignKey("RodeoTypeId")]
		public RodeoType RodeoType { get; set; }
		public int SecretaryMemberNumber { get; set; }
		[StringLength(150)]
		public string SecretaryName { get; set; }
		public string RodeoCity { get; set; }
		public StateIds? RodeoStateId { get; set; }
		[ForeignKey("RodeoStateId")]
		public virtual State RodeoState { get; set; }
		public bool PerformancePreference { get; set; }
		public CircuitIds? CircuitId { get; set; }
		[ForeignKey("CircuitId")]
		public Circuit Circuit { get; set; }
		public int? MainPhoneId { get; set; }
		[ForeignKey("MainPhoneId")]
		[Display(Name = "Main Phone")]
		public Phone MainPhone { get; set; }
		public int? AddressId { get; set; }
		[ForeignKey("AddressId")]
		public Address Address { get; set; }
		public int? RuleSetId { get; set; }
		[ForeignKey("RuleSetId")]
		public RuleSet RuleSet { get; set; }
		public DateTime? ArchivedDate { get; set; }
		public DateTime? UploadedDate { get; set; }
		public bool RodeoComplete { get; set; }
		/// <summary>
		/// Not mapped, so never saved or loaded; it holds only what code sets, and CopyFrom carries
		/// it across.
		/// </summary>
		[NotMapped]
		public bool UserIsSecretaryOfRecord { get; set; }
		public string StateCode { get; set; }
		public bool ExistsLocally { get; set; }
		public bool UseTagNumber { get; set; }
		public bool UseWorldStandings { get; set; }
		public bool CalcWhatIfMoney { get; set; }

		/// <summary>
		/// Copies listed values from item onto this instance, including the RodeoId key; RodeoCity,
		/// RodeoStateId, RodeoState, StateCode, ArchivedDate, UploadedDate, RodeoSeason and
		/// RodeoType keep the target's own values, and a new property stays uncopied until added
		/// here. A null item throws on the first read.
		/// </summary>
		public void CopyFrom( Rodeo item )
		{
			// Only the id is copied, not the RodeoSeason object, so a season already loaded on the
			// target can disagree with this id; RodeoTypeId below works the same way.
			this.RodeoSeasonId = item.RodeoSeasonId;
			this.Circuit = item.Circuit;
			this.CircuitId = item.CircuitId;
			this.EndDate = item.EndDate;
			this.ExistsLocally = item.ExistsLocally;
			this.MainPhone = item.MainPhone;
			this.MainPhoneId = item.MainPhoneId;
			this.Address = item.Address;
			this.AddressId = item.AddressId;
			this.RuleSet = item.RuleSet;
			this.RuleSetId = item.RuleSetId;
			this.Name = item.Name;
			this.Number = item.Number;
			this.Organization = item.Organization;
			this.OrganizationId = item.OrganizationId;
			this.ZensavanRodeoId = item.ZensavanRodeoId;
			this.PerformancePreference = item.PerformancePreference;
			this.RodeoId = item.RodeoId;
			this.RodeoTypeId = item.RodeoTypeId;
			this.SecretaryMemberNumber = item.SecretaryMemberNumber;
			this.SecretaryName = item.SecretaryName;
			this.StartDate = item.StartDate;
			this.RodeoComplete = item.RodeoComplete;
			this.UserIsSecretaryOfRecord = item.UserIsSecretaryOfRecord;
			this.UseTagNumber = item.UseTagNumber;
			this.UseWorldStandings = item.UseWorldStandings;
			this.CalcWhatIfMoney = item.CalcWhatIfMoney;
		}
	}
}
