using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Factories.Download;

namespace Jalranor.SecretarySystem.Services.Factories
{
    /// <summary>
    ///     Provides information needed to download Teams.
    /// </summary>
    public class TeamsItem : DownloadItemBase, IDownloadItem
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="TeamsItem" /> class.
        /// </summary>
        /// <param name="unitOfWork">The unit of work.</param>
        /// <param name="isFullDownload">if set to <c>true</c> [is full download].</param>
        /// <param name="previewOnly">if set to <c>true</c> [preview only].</param>
        public TeamsItem(ISecretarySystemUnitOfWork unitOfWork, bool isFullDownload = false, bool previewOnly = false) 
            : base(unitOfWork)
        {
            // This instance only supplies its SaveTypes, which are appended below, so team
            // downloads also save the rodeo data sets.
            var rodeoItem = new RodeoItem(unitOfWork, previewOnly);
            // The team tables are listed first so that they come ahead of the rodeo types in the
            // save list.
            SaveTypes = new List<SaveType> { SaveType.TEAM, SaveType.TEAMCONTESTANT, SaveType.TEAMROPER };
            if (isFullDownload)
            {
                // SqlClear is added only for a full download. It sits after the team types and
                // before the rodeo types.
                SaveTypes.Add(SaveType.SqlClear);
            }
            SaveTypes.AddRange(rodeoItem.SaveTypes);
            PreviewOnly = previewOnly;
        }
    }
}
