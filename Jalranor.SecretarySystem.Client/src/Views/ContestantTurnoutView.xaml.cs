namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantTurnoutView.xaml
  /// </summary>
  public partial class ContestantTurnoutView : UserControl
  {
    public ContestantTurnoutView()
    {
      // Builds the event and turnout code lists from the XAML.
      this.InitializeComponent();
    }
  }
}
