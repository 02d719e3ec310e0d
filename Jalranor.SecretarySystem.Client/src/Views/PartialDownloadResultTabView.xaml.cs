/*
 * Code-behind of a WPF user control whose constructor does nothing beyond InitializeComponent,
 * which creates the elements declared in its markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for PartialDownloadResultTabView.xaml
    /// </summary>
    public partial class PartialDownloadResultTabView : UserControl
    {
        public PartialDownloadResultTabView()
        {
            InitializeComponent();
        }
    }
}
