/*
 * Code-behind for a WPF user control whose constructor only loads its XAML, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.Extensions;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Views
{
	public partial class ProgramReportSettingsView : UserControl
    {
        public ProgramReportSettingsView()
        {
            InitializeComponent();
        }

    }
}
