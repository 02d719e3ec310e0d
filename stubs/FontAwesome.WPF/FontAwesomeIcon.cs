// Stands in for FontAwesome.WPF's FontAwesomeIcon (package not served here): the icons the views
// name.
namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        Spinner
    }
}
