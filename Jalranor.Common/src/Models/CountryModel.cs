/*
 * One country row: its CountryIds value, code and description.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CountryModel : ZensavanModelBase
    {
        public CountryIds CountryId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
