namespace Jalranor.SecretarySystem.Client.Views
{
  /// <summary>
  /// Interaction logic for ContestantTradeView.xaml
  /// </summary>
  public partial class ContestantTradeView
  {
    public ContestantTradeView()
    {
      // Builds the trade grids and lists from the XAML.
      this.InitializeComponent();
    }
  }
}
