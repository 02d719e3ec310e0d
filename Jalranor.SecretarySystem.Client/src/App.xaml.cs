using System.Windows;

namespace Jalranor.SecretarySystem.Client
{
    /// <summary>
    /// The WPF application. Its resources (App.xaml) create the AppBootstrapper, which does the
    /// start-up work in OnStartup.
    /// </summary>
    public partial class App : Application
    {
    }
}
