/*
 * Lookup row for a state: enum id, code, description and a country that may be null.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class StateModel : ZensavanModelBase
	{
		public StateIds StateId { get; set; }

		public CountryIds? CountryId { get; set; }

		public string Code { get; set; }

		public string Description { get; set; }
	}
}
