// Stands in for FontAwesome.WPF's ImageAwesome (package not served here).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using FontAwesome.WPF.Converters;

namespace FontAwesome.WPF
{
    /// <summary>
    /// Draws an icon scaled to the element's size; with Spin it turns once a second.
    /// </summary>
    public class ImageAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
            nameof(Spin), typeof(bool), typeof(ImageAwesome),
            new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).UpdateSpin()));

        private readonly RotateTransform _rotation = new RotateTransform();

        public ImageAwesome()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = _rotation;
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var geometry = IconGeometryConverter.GeometryFor(Icon);
            if (geometry == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            var scale = Math.Min(ActualWidth, ActualHeight) / 16.0;
            drawingContext.PushTransform(new TranslateTransform((ActualWidth - 16 * scale) / 2, (ActualHeight - 16 * scale) / 2));
            drawingContext.PushTransform(new ScaleTransform(scale, scale));
            // The icon is always stroked in black in this stub, unlike FontAwesome.WPF, whose
            // ImageAwesome fills the glyph with its Foreground brush.
            drawingContext.DrawGeometry(null, new Pen(Brushes.Black, 2), geometry);
            drawingContext.Pop();
            drawingContext.Pop();
        }

        private void UpdateSpin()
        {
            if (Spin)
            {
                // One turn always takes one second here, unlike the library, where SpinDuration
                // sets it.
                var turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                _rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }
    }
}
