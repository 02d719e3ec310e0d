/*
 * Download item for stock: its SaveTypes list holds the bronc, bull and horse save types followed
 * by RodeoItem's list. The preview flag sets PreviewOnly and is also passed to the nested
 * RodeoItem.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class StockItem : DownloadItemBase
    {
        public StockItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false)
            : base(unitOfWork)
        {
            var rodeoItem = new RodeoItem(unitOfWork, previewOnly);

            this.SaveTypes = new List<SaveType> { SaveType.Broncs, SaveType.Bulls, SaveType.Horses };
            this.SaveTypes.AddRange(rodeoItem.SaveTypes);

            this.PreviewOnly = previewOnly;
        }
    }
}
