/*
 * View model that only sets its Title to a fixed caption.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class ControlTestViewModel : ViewModelBase
    {
        public ControlTestViewModel() : base()
        {
            Title = "Control Test";
        }
    }
}
