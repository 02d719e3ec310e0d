/*
 * Contract for controls exposing a ValidateWhileDisabled flag and a GuardProperty name.
 */
namespace Jalranor.SecretarySystem.Client.Validation
{
    public interface IValidationControl
    {
        bool ValidateWhileDisabled { get; set; }
        string GuardProperty { get; set; }
    }
}
