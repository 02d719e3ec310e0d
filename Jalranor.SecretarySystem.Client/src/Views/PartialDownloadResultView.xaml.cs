/*
 * WPF user control whose code-behind only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for PartialDownloadResultView.xaml
    /// </summary>
    public partial class PartialDownloadResultView : UserControl
    {
        public PartialDownloadResultView()
        {
            // Builds the control's elements from the paired XAML markup; they do not exist before
            // this call.
            InitializeComponent();
        }
    }
}
