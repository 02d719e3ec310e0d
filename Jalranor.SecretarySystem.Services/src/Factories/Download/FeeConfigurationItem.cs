/*
 * Sets up a download item whose SaveTypes list holds five fee save types, followed by the save
 * types of a RodeoItem. That RodeoItem is built with the same unit of work and preview flag, and
 * is used only to read its list.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class FeeConfigurationItem : DownloadItemBase
    {
        public FeeConfigurationItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false)
            : base(unitOfWork)
        {
            var rodeoItem = new RodeoItem(unitOfWork, previewOnly);

            this.SaveTypes = new List<SaveType> { SaveType.PreliminaryEntryFees, SaveType.PrimaryEntryFees, SaveType.EntryFeeAdjustments, SaveType.FeeConfigurationWizard, SaveType.FeeConfigrationWizardAdvancedMoney };
            this.SaveTypes.AddRange(rodeoItem.SaveTypes);

            this.PreviewOnly = previewOnly;
        }
    }
}
