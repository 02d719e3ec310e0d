/*
 * Main window; closing it shuts down the whole application after the base Closed handling, even
 * with other windows open.
 */
namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows;

  /// <summary>
  /// Interaction logic for AppView.xaml
  /// </summary>
  public partial class AppView : Window
  {
    public AppView()
    {
      this.InitializeComponent();
    }

    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);
      Application.Current.Shutdown();
    }
  }
}
