namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ContestantEditView.xaml
  /// </summary>
  public partial class ContestantEditView : UserControl
  {
    public ContestantEditView()
    {
      // Builds the controls from the XAML; Caliburn.Micro binds them to the view model by name.
      this.InitializeComponent();
    }
  }
}
