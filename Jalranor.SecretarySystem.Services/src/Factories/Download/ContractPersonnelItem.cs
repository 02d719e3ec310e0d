/*
 * Builds the save types for a contract personnel download: its own ContractPersonnel type,
 * followed by every type a RodeoItem built with the same preview flag lists.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class ContractPersonnelItem : DownloadItemBase
    {
        public ContractPersonnelItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false) : base(unitOfWork)
        {
            RodeoItem rodeoItem = new RodeoItem(unitOfWork, previewOnly);

            SaveTypes = new List<SaveType>
            {
                SaveType.ContractPersonnel
            };

            SaveTypes.AddRange(rodeoItem.SaveTypes);
            PreviewOnly = previewOnly;
        }
    }
}
