/*
 * Holds a rodeo's identifier and name.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaRodeoModel
    {
        public int RodeoId { get; set; }

        public string Name { get; set; }
    }
}
