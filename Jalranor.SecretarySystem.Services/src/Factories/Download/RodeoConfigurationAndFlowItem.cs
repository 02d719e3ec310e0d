/*
 * Combines medical, rule-set, event-configuration, flow, draw and file save types with the lists
 * of a FeeConfigurationItem and a RodeoItem, both built with the same unit of work and preview
 * flag. FeeConfigurationItem already includes RodeoItem's list, and AddRange keeps duplicates, so
 * Rodeo appears twice in the result.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public class RodeoConfigurationAndFlowItem : DownloadItemBase
    {
        public RodeoConfigurationAndFlowItem(ISecretarySystemUnitOfWork unitOfWork, bool previewOnly = false)
            : base(unitOfWork)
        {

            var feeConfigurationItem = new FeeConfigurationItem(unitOfWork, previewOnly);

            var rodeoItem = new RodeoItem(unitOfWork, previewOnly);

            this.SaveTypes = new List<SaveType> { SaveType.MedicalInformation, SaveType.RuleSetConfigurationWizard, SaveType.RuleSetConfiguration, SaveType.EventConfigurationWizard, SaveType.EventConfiguration, SaveType.CompetitionFlow, SaveType.DrawProcess, SaveType.ProduceFileSall };
            this.SaveTypes.AddRange(feeConfigurationItem.SaveTypes);
            this.SaveTypes.AddRange(rodeoItem.SaveTypes);

            this.PreviewOnly = previewOnly;
        }
    }
}
