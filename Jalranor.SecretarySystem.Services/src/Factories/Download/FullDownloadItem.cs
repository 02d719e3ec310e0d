/*
 * Assembles the widest download item. Its SaveTypes list starts with FullDownload and then appends
 * the save types of six smaller items, in a fixed order. Each of those items is built with the
 * same unit of work and preview flag, and each is used only to read its list.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class FullDownloadItem : DownloadItemBase
    {
        public FullDownloadItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false)
            : base(unitOfWork)
        {
            var rodeoConfigurationAndFlowItem = new RodeoConfigurationAndFlowItem(unitOfWork, previewOnly);

            var stockItem = new StockItem(unitOfWork, previewOnly);

            var teamsItem = new TeamsItem(unitOfWork, true, previewOnly);

            var contestantsItem = new ContestantsItem(unitOfWork, true, previewOnly);

            var contractPersonnelItem = new ContractPersonnelItem(unitOfWork, previewOnly);

            var rodeoItem = new RodeoItem(unitOfWork, previewOnly);

            // AddRange keeps duplicates, so Rodeo ends up in this list several times: directly
            // from RodeoItem, and again through the configuration and stock items, which each
            // include RodeoItem's list.
            this.SaveTypes = new List<SaveType> { SaveType.FullDownload };
            this.SaveTypes.AddRange(rodeoConfigurationAndFlowItem.SaveTypes);
            this.SaveTypes.AddRange(stockItem.SaveTypes);
            this.SaveTypes.AddRange(teamsItem.SaveTypes);
            this.SaveTypes.AddRange(contestantsItem.SaveTypes);
            this.SaveTypes.AddRange(contractPersonnelItem.SaveTypes);
            this.SaveTypes.AddRange(rodeoItem.SaveTypes);

            this.PreviewOnly = previewOnly;
        }
    }
}
