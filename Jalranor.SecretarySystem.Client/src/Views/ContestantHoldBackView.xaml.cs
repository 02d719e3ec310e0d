namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantHoldBackView.xaml
  /// </summary>
  public partial class ContestantHoldBackView : UserControl
  {
    public ContestantHoldBackView()
    {
      // Builds the controls from the XAML; the view model fills the grids.
      this.InitializeComponent();
    }
  }
}
