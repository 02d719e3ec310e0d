/*
 * Lookup row for a rodeo type, keyed by the RodeoTypeIds enum, with SortOrder for ordering.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RodeoTypeModel : ZensavanModelBase
	{
		public RodeoTypeIds RodeoTypeId { get; set; }

		public string Description { get; set; }

		public string Name { get; set; }

		public int SortOrder { get; set; }
	}
}
