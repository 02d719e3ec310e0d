/*
 * Code-behind for the font size view, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    public partial class FontView : UserControl
    {
        public FontView()
        {
            InitializeComponent();
        }
    }
}
