/*
 * Header fields of one rodeo: name, dates, location, circuit, organization, season, audit stamps,
 * status flags and a nested main phone.
 */
using System;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	/// <summary>
	/// Header data for a rodeo; Number and ZensavanId identify it apart from any local key.
	/// </summary>
	public class RodeoModel : ZensavanModelBase
	{
		public string Name { get; set; }

		public DateTime? EndDate { get; set; }

		public int Number { get; set; }

		public int SecretaryMemberNumber { get; set; }
		public string SecretaryName { get; set; }

		public DateTime? StartDate { get; set; }

		public string RodeoCity { get; set; }

		public string StateCode { get; set; }

		public string Country { get; set; }

		/// <summary>
		/// The Circuit text is kept beside the CircuitId enum and the nullable PrimaryCircuitId;
		/// nothing in this class keeps them consistent.
		/// </summary>
		public string Circuit { get; set; }
		
		public CircuitIds CircuitId { get; set; }

		public bool PerformancePreference { get; set; }

		public OrganizationIds OrganizationId { get; set; }

		public DateTime? ArchivedDate { get; set; }

		public DateTime? UploadedDate { get; set; }

		public CountryIds CountryId { get; set; }

		/// <summary>
		/// Nullable, unlike CountryId, so a rodeo may have a country without a state.
		/// </summary>
		public StateIds? RodeoStateId { get; set; }

		public CircuitIds? PrimaryCircuitId { get; set; }

		public bool Finalized { get; set; }

		public string CreatedBy { get; set; }

		/// <summary>
		/// Non-nullable, so it reads as DateTime.MinValue until set, unlike the nullable date
		/// fields above.
		/// </summary>
		public DateTime CreatedTime { get; set; }

		public string LastModifiedBy { get; set; }

		public DateTime LastModifiedTime { get; set; }

		public bool UseTagNumber { get; set; }

		public int RodeoSeasonId { get; set; }

		/// <summary>
		/// A nested PhoneModel, null until assigned.
		/// </summary>
		public PhoneModel MainPhone { get; set; }

		public RodeoTypeIds? RodeoType { get; set; }

		public bool AvailableForDownload { get; set; }
	}
}
