/*
 * Code-behind for a user control whose constructor builds the XAML-declared content; the class
 * keeps no fields of its own.
 */
using Jalranor.SecretarySystem.Services;
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for RodeoConfigurationView.xaml
    /// </summary>
    public partial class RodeoConfigurationView : UserControl
    {
        public RodeoConfigurationView()
        {
            InitializeComponent();
        }
    }
}
