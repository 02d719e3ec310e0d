using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Controls
{
    /// <summary>
    /// Shows a bracket of sections: each item is shown in its own view (a SectionViewModel in
    /// SectionView, which lays its children out beside it), one root below the other.
    /// </summary>
    public class BracketControl : ItemsControl
    {
        public BracketControl()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            host.SetValue(IsTabStopProperty, false);
            ItemTemplate = new DataTemplate { VisualTree = host };
        }
    }
}
