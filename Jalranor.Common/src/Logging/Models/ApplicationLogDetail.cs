/*
 * Plain data holder for the optional Detail of an ApplicationLogItem; it has no behavior.
 */
namespace Jalranor.Common.Logging.Models
{
    public class ApplicationLogDetail
    {
        public int Id { get; set; }
        public string View { get; set; }
        public string Control { get; set; }
        public object Item { get; set; }
        public string ModifiedText { get; set; }
    }
}
