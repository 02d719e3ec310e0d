/*
 * Holds a window's position, size and state, with WindowState kept as text rather than as an enum.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class WindowSettingsModel
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string WindowState { get; set; }
    }
}
