/*
 * Code-behind for a user control whose constructor only loads the content declared in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ContractorListView.xaml
    /// </summary>
    public partial class ContractorListView : UserControl
    {
        public ContractorListView()
        {
            InitializeComponent();
        }
    }
}
