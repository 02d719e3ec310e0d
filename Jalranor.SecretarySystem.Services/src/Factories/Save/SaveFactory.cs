/*
 * Maps a SaveType value to a newly built save step that works on the given unit of work. Rodeo and
 * Unknown give null, so callers must check for it, and a value with no case throws
 * ArgumentOutOfRangeException.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System;


namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Holds no state. Each call builds a fresh item, so no item instance is shared between calls
    /// or between units of work.
    /// </summary>
    public class SaveFactory
    {
        /// <summary>
        /// The unit of work goes straight to the item's constructor. Each item's Order and
        /// Description come from the item itself, not from this switch, so running order is not
        /// decided here.
        /// </summary>
        public ISaveItem GetSaveItem(ISecretarySystemUnitOfWork unitOfWork, SaveType type)
        {
            switch (type)
            {
                case SaveType.ActiveMember:
                    return new ActiveMemberSaveItem(unitOfWork);

                case SaveType.ContestantEvents:
                    return new ContestantEventsSaveItem(unitOfWork);

                case SaveType.Fees:
                    return new FeesSaveItem(unitOfWork);

                case SaveType.Payments:
                    return new PaymentsSaveItem(unitOfWork);

                case SaveType.ContractPersonnel:
                    return new ContractPersonnelSaveItem(unitOfWork);

                case SaveType.LocalRodeo:
                    return new LocalRodeoSaveItem(unitOfWork);

                case SaveType.FeeConfiguration:
                    return new FeeConfigurationSaveItem(unitOfWork);

                case SaveType.MoneyConfiguration:
                    return new MoneyConfigurationSaveItem(unitOfWork);

                // The rule-set cases return their classes directly. RulesetPayoffPlaces has Order
                // 4 and RulesetPayoffPercentages has Order 5.
                case SaveType.RulesetPayoffMaster:
                    return new RulesetPayoffMaster(unitOfWork);

                case SaveType.RulesetPayoffPlaces:
                    return new RulesetPayoffPlaces(unitOfWork);

                case SaveType.RulesetPayoffPercentages:
                    return new RulesetPayoffPercentages(unitOfWork);

                case SaveType.RuleSetEventBracketConfigurations:
                    return new RulesetEventBracketConfigurations(unitOfWork);

                case SaveType.RuleSet:
                    return new RuleSet(unitOfWork);

                case SaveType.Competition:
                    return new CompetitionSaveItem(unitOfWork);

                case SaveType.EventConfiguration:
                    return new EventConfigurationSaveItem(unitOfWork);

                case SaveType.Flow:
                    return new FlowSaveItem(unitOfWork);

                case SaveType.RodeoStockContractor:
                    return new RodeoStockContractorSaveItem(unitOfWork);

                case SaveType.StockAndRodeoStockOnly:
                    return new StockAndRodeoStockSaveItem(unitOfWork);

                case SaveType.StockContractor:
                    return new StockContractorSaveItem(unitOfWork);

                case SaveType.Teams:
                    return new TeamsSaveItem(unitOfWork);

                case SaveType.Ride:
                    return new RideSaveItem(unitOfWork);

                case SaveType.RerideEntry:
                    return new RerideEntrySaveItem(unitOfWork);

                case SaveType.RerideHistory:
                    return new RerideHistorySaveItem(unitOfWork);

                case SaveType.ReferenceData:
                    return new ReferenceDataSaveItem(unitOfWork);

                case SaveType.PayoffOverride:
                    return new PayoffOverrideSaveItem(unitOfWork);

                // Rodeo and Unknown share one branch and yield null rather than an exception. A
                // caller that uses the result without a null check fails for these two values.
                case SaveType.Rodeo:
                case SaveType.Unknown:
                    return null;

                case SaveType.AggregateData:
                    return new AggregateDataSaveItem(unitOfWork);

                case SaveType.AddedWinnings:
                    return new AddedWinningsSaveItem(unitOfWork);

                case SaveType.EventEntry:
                    return new EventEntrySaveItem(unitOfWork);

                case SaveType.RuleSetGoPositionDefault:
                    return new RuleSetGoPositionDefaultSaveItem(unitOfWork);

                // Any SaveType value not listed above ends here. The thrown exception carries the
                // parameter name and the offending value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
