/*
 * The smallest download item: its SaveTypes list holds only SaveType.Rodeo. Several other download
 * items append this list to their own.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class RodeoItem : DownloadItemBase
    {
        public RodeoItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false)
            : base(unitOfWork)
        {
            this.SaveTypes = new List<SaveType> { SaveType.Rodeo };

            this.PreviewOnly = previewOnly;
        }
    }
}
