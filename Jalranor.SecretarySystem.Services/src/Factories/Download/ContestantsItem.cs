/*
 * Builds the save types for a contestant download by joining its own contestant types with those
 * of a rodeo item and a teams item. Both are built from the same unit of work and flags, and their
 * types are appended in that order without removing repeats.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class ContestantsItem : DownloadItemBase
    {
        public ContestantsItem(ISecretarySystemUnitOfWork unitOfWork, bool isFullDownload = false, bool previewOnly = false) : base(unitOfWork)
        {
            RodeoItem rodeoItem = new RodeoItem(unitOfWork, previewOnly);
            TeamsItem teamsItem = new TeamsItem(unitOfWork, isFullDownload, previewOnly);

            SaveTypes = new List<SaveType>
            {
                SaveType.Contestants,
                SaveType.ContestantStates,
                SaveType.Member,
                SaveType.MemberEvents,
                SaveType.ContestantNotes
            };

            // A full download also saves contestant horses and locks, which come before the rodeo
            // and teams types.
            if (isFullDownload)
            {
                SaveTypes.Add(SaveType.ContestantHorses);
                SaveTypes.Add(SaveType.ContestantLocks);
            }

            SaveTypes.AddRange(rodeoItem.SaveTypes);
            SaveTypes.AddRange(teamsItem.SaveTypes);
            PreviewOnly = previewOnly;
        }
    }
}
