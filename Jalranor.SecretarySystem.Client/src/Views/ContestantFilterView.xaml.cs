/*
 * Filter control whose bindings resolve against the control itself, because it sets its own
 * DataContext after loading its XAML.
 */
namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantFilterView.xaml
  /// </summary>
  public partial class ContestantFilterView : UserControl
  {
    public ContestantFilterView()
    {
      this.InitializeComponent();
      this.DataContext = this;
    }
  }
}
