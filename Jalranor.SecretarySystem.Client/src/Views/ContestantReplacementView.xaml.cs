namespace Jalranor.SecretarySystem.Client.Views
{
  /// <summary>
  /// Interaction logic for ContestantReplacementView.xaml
  /// </summary>
  public partial class ContestantReplacementView
  {
    public ContestantReplacementView()
    {
      // Builds the contestant and competition grids from the XAML.
      this.InitializeComponent();
    }
  }
}
