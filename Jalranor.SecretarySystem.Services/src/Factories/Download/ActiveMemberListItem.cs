/*
 * Describes a download that saves only membership data: the constructor sets a one-entry SaveTypes
 * list and records whether the run is a preview.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class ActiveMemberListItem : DownloadItemBase, IDownloadItem
    {
        public ActiveMemberListItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false) : base(unitOfWork)
        {
            SaveTypes = new List<SaveType>
            {
                SaveType.Membership
            };
            PreviewOnly = previewOnly;
        }

    }
}
