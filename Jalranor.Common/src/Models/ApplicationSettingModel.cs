/*
 * One rodeo-scoped setting stored as a string key and value, with a font size.
 */
namespace Jalranor.Common.Models
{
    public class ApplicationSettingModel : ZensavanModelBase
    {
        public long ArchiveApplicationSettingId { get; set; }
        public int RodeoId { get; set; }
        public int FontSize { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
