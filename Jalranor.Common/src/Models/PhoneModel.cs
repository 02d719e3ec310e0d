using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	/// <summary>
	/// PhoneModel represents a Phone DTO
	/// </summary>
	public class PhoneModel : ZensavanModelBase
	{
        /// <summary>
        /// Unique key for the table
        /// </summary>
		public long ArchivePhoneId { get; set; }

        /// <summary>
        /// Rodeo this phone is associated with
        /// </summary>
		public int RodeoId { get; set; }

        /// <summary>
        /// ID of the phone entry
        /// </summary>
		public int PhoneId { get; set; }

        /// <summary>
        /// The phone number. May contain any format
        /// </summary>
		public string PhoneNumber { get; set; }

        /// <summary>
        /// Only the cell phone type is in use, but the feature is there to support home, business, etc
        /// </summary>
		public PhoneType PhoneType { get; set; }
    }
}
