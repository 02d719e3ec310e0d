// Stands in for FontAwesome.WPF's converters (package not served here): gives the shape drawn for
// an icon, in a 16 by 16 box.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FontAwesome.WPF.Converters
{
    /// <summary>
    /// Converts a FontAwesomeIcon to the geometry ImageAwesome draws (null for None).
    /// </summary>
    public class IconGeometryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FontAwesomeIcon icon ? GeometryFor(icon) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("An icon cannot be read back from its shape.");
        }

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
