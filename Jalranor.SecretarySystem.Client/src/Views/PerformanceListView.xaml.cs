/*
 * Code-behind for a WPF user control whose only logic is loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class PerformanceListView : UserControl
    {
        public PerformanceListView()
        {
            InitializeComponent();
        }
    }
}
