using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for ContestantView.xaml
    /// </summary>
    public partial class ContestantView : UserControl
    {
        /// <summary>
        /// Builds the contestant screen from its XAML; no other setup is done here.
        /// </summary>
        public ContestantView()
        {
            InitializeComponent();
        }
    }
}
