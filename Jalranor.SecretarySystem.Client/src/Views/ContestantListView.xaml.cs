namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantListView.xaml
  /// </summary>
  public partial class ContestantListView : UserControl
  {
    /// <summary>
    /// Builds the search grid and buttons from the XAML.
    /// </summary>
    public ContestantListView()
    {
      this.InitializeComponent();
    }
  }
}
