/*
 * Declares an empty class with no base type or members.
 */
namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class RerideUploader
    {
    }
}
