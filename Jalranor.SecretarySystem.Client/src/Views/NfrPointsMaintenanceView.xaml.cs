/*
 * Code-behind for a user control that, besides loading its XAML, registers an attached property
 * carrying a StandingModel that any DependencyObject can hold.
 */
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for NfrPointsMaintenanceView.xaml
    /// </summary>
    public partial class NfrPointsMaintenanceView : UserControl
    {
        public NfrPointsMaintenanceView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Because it is attached rather than ordinary, it can be set on elements of any type; its
        /// default is null until a value is set.
        /// </summary>
        public static readonly DependencyProperty StandingProperty =
            DependencyProperty.RegisterAttached("Standing", typeof(StandingModel), typeof(NfrPointsMaintenanceView), new PropertyMetadata(null));

        public static StandingModel GetStanding(DependencyObject element)
        {
            return (StandingModel)element.GetValue(StandingProperty);
        }

        public static void SetStanding(DependencyObject element, StandingModel value)
        {
            element.SetValue(StandingProperty, value);
        }
    }
}
