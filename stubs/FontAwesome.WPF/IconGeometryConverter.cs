// Stands in for FontAwesome.WPF's converters namespace (package not served here): gives the shape
// drawn for an icon, in a 16 by 16 box.
using System.Windows;
using System.Windows.Media;

namespace FontAwesome.WPF.Converters
{
    /// <summary>
    /// The geometry ImageAwesome draws for a FontAwesomeIcon (null for None).
    /// </summary>
    public static class IconGeometryConverter
    {
        internal static Geometry GeometryFor(FontAwesomeIcon icon)
        {
            switch (icon)
            {
                case FontAwesomeIcon.Spinner:
                    // Three quarters of a ring, open at the top right.
                    var figure = new PathFigure { StartPoint = new Point(8, 1) };
                    figure.Segments.Add(new ArcSegment(new Point(15, 8), new Size(7, 7), 0, true, SweepDirection.Counterclockwise, true));
                    var geometry = new PathGeometry();
                    geometry.Figures.Add(figure);
                    geometry.Freeze();
                    return geometry;
                default:
                    return null;
            }
        }
    }
}
