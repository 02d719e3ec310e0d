/*
 * Declares one generic, void upload call for a rodeo, UploadType and UploadAction, with a
 * finalItem flag.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface IUploadApiClient
    {
        void PostUploadData<T>(int rodeoId, UploadType uploadType, UploadAction action, T payload, bool finalItem);
    }
}
