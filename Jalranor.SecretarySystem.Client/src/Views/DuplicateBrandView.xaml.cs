/*
 * Code-behind for a user control; the constructor only loads its XAML-defined content, with no
 * further logic.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for DuplicateBrandView.xaml
    /// </summary>
    public partial class DuplicateBrandView : UserControl
    {
        public DuplicateBrandView()
        {
            InitializeComponent();
        }
    }
}
