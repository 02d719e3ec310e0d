/*
 * Lists the sets of buttons a dialog can be given.
 */
namespace Jalranor.SecretarySystem.Client.Models
{
    public enum DialogButtonType
    {
        Ok,
        OkCancel,
        YesNo,
        Copy
    }
}
