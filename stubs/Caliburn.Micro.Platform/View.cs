// Stands in for Caliburn.Micro 3's View.Model attached property (package not served here).
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// View.Model on a content host shows the model's view in it: the view is located by name,
    /// bound to the model, and set as the host's content.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ReferenceEquals(e.OldValue, e.NewValue))
            {
                return;
            }

            object view = null;
            if (e.NewValue != null && !(e.NewValue is IViewAware) &&
                !e.NewValue.GetType().Name.EndsWith("ViewModel", System.StringComparison.Ordinal))
            {
                // A plain value (text, a number, an element) is shown as it is.
                view = e.NewValue;
            }
            else if (e.NewValue != null)
            {
                // The old view leaves the host first, so a view kept by the model can be shown again.
                SetContent(d, null);
                var located = ViewLocator.LocateForModel(e.NewValue, d, null);
                ViewModelBinder.Bind(e.NewValue, located, null);
                view = located;
            }
            SetContent(d, view);
        }

        private static void SetContent(DependencyObject host, object view)
        {
            switch (host)
            {
                case ContentControl contentControl:
                    contentControl.Content = view;
                    break;
                case ContentPresenter contentPresenter:
                    contentPresenter.Content = view;
                    break;
                case Border border:
                    border.Child = view as UIElement;
                    break;
            }
        }
    }
}
