using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for TreeViewItemView.xaml
    /// </summary>
    public partial class TreeViewItemView : UserControl
    {
        public TreeViewItemView()
        {
            InitializeComponent();
        }
    }
}
