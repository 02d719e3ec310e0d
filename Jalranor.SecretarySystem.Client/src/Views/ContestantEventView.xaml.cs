namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantEventView.xaml
  /// </summary>
  public partial class ContestantEventView : UserControl
  {
    public ContestantEventView()
    {
      // Builds the controls from the XAML; the view model fills the lists.
      this.InitializeComponent();
    }
  }
}
