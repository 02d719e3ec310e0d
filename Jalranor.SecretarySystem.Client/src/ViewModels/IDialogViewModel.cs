/*
 * Contract exposing read-only CanClose and CanCancel flags for a dialog view model.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public interface IDialogViewModel
    {
        bool CanClose { get; }
        bool CanCancel { get; }
    }
}
