using Jalranor.Common.Enum;
using System.Collections.Generic;

namespace Jalranor.Common.Models
{
	/// <summary>
	/// A person record keyed for sync by ZensavanId only, since it carries no local id of its own.
	/// </summary>
	public class PersonModel : ZensavanModelBase
	{
		/// <summary>
		/// CircuitId, CardLevelId and PaymentOptionId are nullable and may be absent for a person,
		/// unlike the card type and organization.
		/// </summary>
		public CircuitIds? CircuitId { get; set; }
		public CardTypeIds CardTypeId { get; set; }
		public int MemberNumber { get; set; }
		public OrganizationIds OrganizationId { get; set; }
		public CardLevelIds? CardLevelId { get; set; }
		public PaymentOptionIds? PaymentOptionId { get; set; }
		public CreditCodeIds CreditCodeId { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string Nickname { get; set; }
		public string PublishName { get; set; }
		public string Suffix { get; set; }
		public string HometownCity { get; set; }
		public StateIds HometownStateId { get; set; }
		public bool Active { get; set; }
		/// <summary>
		/// Not initialised here, so it is null until a caller assigns a list; check before
		/// iterating.
		/// </summary>
		public List<ContractPersonnelTypeIds> ContractPersonnelTypeIds { get; set; }
	}
}
