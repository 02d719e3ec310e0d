/*
 * Holds one selectable event entry with its type, description and display order.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaEventModel
    {
        public int EventSelectionId { get; set; }

        public string EventType { get; set; }

        public string Description { get; set; }

        public int DisplayOrder { get; set; }
    }
}
