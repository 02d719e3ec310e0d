/*
 * WPF user control code-behind; the constructor calls InitializeComponent and holds no other
 * logic, so its content comes entirely from markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for PartialDownloadResultSectionView.xaml
    /// </summary>
    public partial class PartialDownloadResultSectionView : UserControl
    {
        public PartialDownloadResultSectionView()
        {
            InitializeComponent();
        }
    }
}
