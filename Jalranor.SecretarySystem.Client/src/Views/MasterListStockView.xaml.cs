/*
 * Code-behind for a user control with no logic beyond loading the content declared in its XAML.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for MasterListStockView.xaml
    /// </summary>
    public partial class MasterListStockView : UserControl
    {
        public MasterListStockView()
        {
            InitializeComponent();
        }
    }
}
