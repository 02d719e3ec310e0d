using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for AddFeesView.xaml
    /// </summary>
    public partial class AddFeesView : UserControl
    {
        public AddFeesView()
        {
            InitializeComponent();
        }
    }
}
