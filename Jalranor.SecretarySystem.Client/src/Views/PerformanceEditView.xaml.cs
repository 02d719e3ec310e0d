/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PerformanceEditView : UserControl
    {
        public PerformanceEditView()
        {
            InitializeComponent();
        }

    }
}
