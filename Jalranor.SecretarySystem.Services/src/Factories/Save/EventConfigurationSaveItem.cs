/*
 * Reconciles the locally stored event configurations and competition events of one existing rodeo
 * with the downloaded rodeo data, and records how many rows were new, updated, deleted or
 * unchanged in the download summary. Event configurations are matched by EventId. Each downloaded
 * competition event is first mapped to a local competition through its downloaded competition,
 * then matched on competition, event, go type, go number and section. Competition events with no
 * downloaded match are deleted together with their entries, reride entries, exhibit entries,
 * reride histories, flows and ride results. With PreviewOnly set, no rows are added, removed or
 * saved, but the summary counts are still filled in.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CompetitionEvent = Jalranor.SecretarySystem.Data.Local.Entity.CompetitionEvent;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save item for event configurations and competition events; the unit of work handed to the
    /// constructor is exposed through the base class and used for every query and write below.
    /// </summary>
    public class EventConfigurationSaveItem : SaveItemBase, ISaveItem
    {
        public EventConfigurationSaveItem(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        #region ISaveItem Members

        public string Description
        {
            get { return "Event Configurations"; }
        }

        public int Order
        {
            get { return 13; }
        }

        /// <summary>
        /// Fills the shared Response only through CreateError on failure and returns it either way,
        /// so callers read success or failure from that object rather than from an exception.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Queries run through AsNoTrackingIf with the preview flag. In preview, the
                // property changes made below touch only these loaded objects, because no add,
                // remove or save is issued.
                var existingEventConfigs = UnitOfWork.EventConfigurations.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
                    .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                // New rows to insert, persisted ids that were matched by the download, and
                // persisted ids whose values actually changed; the last two lists drive the
                // Updated and Unchanged counts.
                List<EventConfiguration> addEventConfigs = new List<EventConfiguration>();
                List<int> findExistingEventConfigIDs = new List<int>();
                List<int> actualUpdateEventConfigIDs = new List<int>();

                // A null or empty downloaded list skips matching entirely, leaving
                // findExistingEventConfigIDs empty, so every existing configuration of the rodeo
                // is removed below.
                if (saveOperationArgs.DownloadedRodeoData.EventConfigurations != null
                    && saveOperationArgs.DownloadedRodeoData.EventConfigurations.Count > 0)
                {
                    foreach (var item in saveOperationArgs.DownloadedRodeoData.EventConfigurations)
                    {
                        // Matches on EventId alone within this rodeo's rows; when no row has that
                        // event, a fresh entity with EventConfigurationId 0 is used and ends up in
                        // addEventConfigs.
                        EventConfiguration eventConfig = existingEventConfigs.FirstOrDefault(x => x.EventId == item.EventId)
                            ?? new EventConfiguration();

                        // Every stored field is compared with the downloaded value. When all are
                        // equal, nothing is assigned and a persisted row is later counted as
                        // Unchanged. A fresh entity has RodeoId 0, so it always fails this test
                        // and takes the assignment branch.
                        if (eventConfig.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId
                            && eventConfig.EventId == item.EventId
                            && eventConfig.GoCount == item.GoCount
                            && eventConfig.UseBrackets == item.UseBrackets
                            && eventConfig.LongGoBrackets == item.LongGoBrackets
                            && eventConfig.SemiBrackets == item.SemiBrackets
                            && eventConfig.FinalsBrackets == item.FinalsBrackets
                            && eventConfig.HasFinal == !StringUtil.InList(item.FinalsFlag, new List<string> { "N", "" }, true, true)
                            && eventConfig.FinalsFlag == item.FinalsType
                            && eventConfig.HasSemiFinal == item.HasSemiFinal
                            && eventConfig.HasAverage == item.HasAverage
                            && eventConfig.AverageIncludesShortGos == item.AverageIncludesShortGos
                            && eventConfig.AveragePlacesOverride == item.AveragePlacesOverride
                            && eventConfig.EventStatus == item.EventStatus
                            && eventConfig.BackToBack == item.BackToBack
                            && eventConfig.DecimalPrecision == item.DecimalPrecision
                            && eventConfig.DayMoneyDeduction == item.DayMoneyDeduction
                            && eventConfig.DayMoneyPayoutPositions == item.DayMoneyPayoutPositions
                            && eventConfig.DeductionPercent == item.DeductionPercent
                            && eventConfig.OrderOfFill == item.OrderOfFill
                            && eventConfig.FinalsPayoutFactor == item.FinalsPayoutFactor
                            && eventConfig.FinalsAmount == item.FinalsAmount
                            && eventConfig.CommitteePurse == item.CommitteePurse
                            && eventConfig.CommitteeDayMoneyPurse == item.CommitteeDayMoney
                            && eventConfig.SponsorPurse == item.SponsorPurse
                            && eventConfig.AdditionalCompensation == item.AdditionalCompensation
                            && eventConfig.NoRideDeferredPayout == item.NoRideDeferredPayout
                            && eventConfig.LeftRightJudgesSets == item.JudgesSets)
                        {
                        }
                        else
                        {
                            eventConfig.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                            eventConfig.EventId = item.EventId;
                            eventConfig.GoCount = item.GoCount;
                            eventConfig.UseBrackets = item.UseBrackets;
                            eventConfig.LongGoBrackets = item.LongGoBrackets;
                            eventConfig.SemiBrackets = item.SemiBrackets;
                            eventConfig.FinalsBrackets = item.FinalsBrackets;
                            // HasFinal is the negation of StringUtil.InList testing the downloaded
                            // FinalsFlag against "N" and the empty string, using the same
                            // expression as the comparison above so that an unchanged flag
                            // compares equal.
                            eventConfig.HasFinal = !StringUtil.InList(item.FinalsFlag, new List<string> { "N", "" }, true, true);
                            eventConfig.FinalsFlag = item.FinalsType;
                            eventConfig.HasSemiFinal = item.HasSemiFinal;
                            eventConfig.HasAverage = item.HasAverage;
                            eventConfig.AverageIncludesShortGos = item.AverageIncludesShortGos;
                            eventConfig.AveragePlacesOverride = item.AveragePlacesOverride;
                            eventConfig.EventStatus = item.EventStatus;
                            eventConfig.BackToBack = item.BackToBack;
                            eventConfig.DecimalPrecision = item.DecimalPrecision;
                            eventConfig.DayMoneyDeduction = item.DayMoneyDeduction;
                            eventConfig.DayMoneyPayoutPositions = item.DayMoneyPayoutPositions;
                            eventConfig.DeductionPercent = item.DeductionPercent;
                            eventConfig.OrderOfFill = item.OrderOfFill;
                            eventConfig.LeftRightJudgesSets = item.JudgesSets;
                            eventConfig.FinalsPayoutFactor = item.FinalsPayoutFactor;
                            eventConfig.FinalsAmount = item.FinalsAmount;
                            // The downloaded purse values are read with GetValueOrDefault, so a
                            // missing value is stored as zero.
                            eventConfig.CommitteePurse = item.CommitteePurse.GetValueOrDefault();
                            eventConfig.CommitteeDayMoneyPurse = item.CommitteeDayMoney.GetValueOrDefault();
                            eventConfig.SponsorPurse = item.SponsorPurse.GetValueOrDefault();
                            eventConfig.AdditionalCompensation = item.AdditionalCompensation.GetValueOrDefault();
                            eventConfig.NoRideDeferredPayout = item.NoRideDeferredPayout;

                            // Only rows that already exist (id above 0) count as updates; a fresh
                            // row also passes through this branch but is counted as New below
                            // instead. The Contains check keeps the count correct when two
                            // downloaded items match the same stored row.
                            if (eventConfig.EventConfigurationId > 0 && !actualUpdateEventConfigIDs.Contains(eventConfig.EventConfigurationId))
                            {
                                actualUpdateEventConfigIDs.Add(eventConfig.EventConfigurationId);
                            }
                        }

                        // Id 0 marks an entity not yet in the store. Example: downloaded events 10
                        // and 20 with stored row id 4 for event 10 gives id 4 in the matched list
                        // and a new row for event 20.
                        if (eventConfig.EventConfigurationId == 0)
                        {
                            addEventConfigs.Add(eventConfig);
                        }
                        else
                        {
                            findExistingEventConfigIDs.Add(eventConfig.EventConfigurationId);
                        }
                    }
                }

                // Stored rows whose id no downloaded item matched are dropped. Example: stored ids
                // 4, 5 and 6, matched ids 4 and 6, so row 5 is removed.
                List<EventConfiguration> removeEventConfigs = existingEventConfigs
                    .Where(x => !findExistingEventConfigIDs.Contains(x.EventConfigurationId)).ToList();

                // Event configuration changes are saved here before competition events are
                // processed, so a later exception leaves them committed.
                if (!saveOperationArgs.PreviewOnly)
                {
                    if (addEventConfigs.Count > 0)
                    {
                        UnitOfWork.EventConfigurations.AddRange(addEventConfigs);
                    }

                    if (removeEventConfigs.Count > 0)
                    {
                        UnitOfWork.EventConfigurations.RemoveRange(removeEventConfigs);
                    }

                    await UnitOfWork.SaveChangesAsync();
                }

                // Unchanged counts matched ids that were not updated. Example: matched ids 4 and 6
                // with 6 updated gives New from the add list, Updated 1, Unchanged 1.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventConfigurations.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventConfigurations.New = addEventConfigs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventConfigurations.Updated = actualUpdateEventConfigIDs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventConfigurations.Deleted = removeEventConfigs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventConfigurations.Unchanged = findExistingEventConfigIDs
                    .Count(x => !actualUpdateEventConfigIDs.Contains(x));

                // Local competitions of this rodeo; their ids bound the competition events loaded
                // next and are the target of the natural-key match below.
                var existingCompetitions = UnitOfWork.Competitions.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
                    .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                var competitionIds = existingCompetitions.Select(y => y.CompetitionId).ToList();

                var existingCompetitionEvents = UnitOfWork.CompetitionEvents.Where(x => competitionIds.Contains(x.CompetitionId))
                    .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                List<CompetitionEvent> addCompetitionEvents = new List<CompetitionEvent>();
                List<int> findExistingCompetitionEventIDs = new List<int>();
                List<int> actualUpdatedCompetitionEventIDs = new List<int>();

                if (saveOperationArgs.DownloadedRodeoData.CompetitionEvents != null
                    && saveOperationArgs.DownloadedRodeoData.CompetitionEvents.Count > 0)
                {
                    // Each downloaded competition event carries the id of a downloaded
                    // competition, which is not used as a local id directly.
                    foreach (var compEvent in saveOperationArgs.DownloadedRodeoData.CompetitionEvents)
                    {
                        // A competition event whose downloaded competition is absent from the
                        // download is skipped.
                        Jalranor.ScoreService.Entity.Competition findDownloadedCompetition = saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == compEvent.CompetitionId);

                        if (findDownloadedCompetition == null)
                        {
                            continue;
                        }

                        // The local competition is found by type, number and sequence number, and
                        // its local CompetitionId is what gets stored on the competition event.
                        Jalranor.SecretarySystem.Data.Local.Entity.Competition findCompetition = existingCompetitions.FirstOrDefault(x => x.CompetitionType == findDownloadedCompetition.CompetitionType
                            && x.CompetitionNumber == findDownloadedCompetition.CompetitionNumber
                            && x.SequenceNumber == findDownloadedCompetition.SequenceNumber);

                        // A skipped competition event never adds an id to
                        // findExistingCompetitionEventIDs, so a stored row that matched it before
                        // is deleted below.
                        if (findCompetition == null)
                        {
                            continue;
                        }

                        // Matching uses the local competition id plus event, go type, go number
                        // and section; BracketId and ScoreServiceId are not part of the key and
                        // are only compared for change.
                        var competitionEvent = existingCompetitionEvents.FirstOrDefault(x => x.CompetitionId == findCompetition.CompetitionId
                            && x.EventId == compEvent.EventId
                            && x.GoType == compEvent.GoType
                            && x.GoNumber == compEvent.GoNumber
                            && x.SectionNumber == compEvent.SectionNumber)
                        ?? new CompetitionEvent();

                        // ScoreServiceId keeps the downloaded CompetitionEventId, while
                        // CompetitionEventId stays the local key. A fresh entity has RodeoId 0 and
                        // always takes the assignment branch.
                        if (competitionEvent.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId
                            && competitionEvent.BracketId == compEvent.BracketId
                            && competitionEvent.CompetitionId == findCompetition.CompetitionId
                            && competitionEvent.EventId == compEvent.EventId
                            && competitionEvent.GoNumber == compEvent.GoNumber
                            && competitionEvent.GoType == compEvent.GoType
                            && competitionEvent.SectionNumber == compEvent.SectionNumber
                            && competitionEvent.ScoreServiceId == compEvent.CompetitionEventId)
                        {
                        }
                        else
                        {
                            competitionEvent.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                            competitionEvent.BracketId = compEvent.BracketId;
                            competitionEvent.CompetitionId = findCompetition.CompetitionId;
                            competitionEvent.EventId = compEvent.EventId;
                            competitionEvent.GoNumber = compEvent.GoNumber;
                            competitionEvent.GoType = compEvent.GoType;
                            competitionEvent.SectionNumber = compEvent.SectionNumber;
                            competitionEvent.ScoreServiceId = compEvent.CompetitionEventId;

                            // As with event configurations, only persisted rows (id above 0) count
                            // as updates, and each id is counted once.
                            if (competitionEvent.CompetitionEventId > 0 && !actualUpdatedCompetitionEventIDs.Contains(competitionEvent.CompetitionEventId))
                            {
                                actualUpdatedCompetitionEventIDs.Add(competitionEvent.CompetitionEventId);
                            }
                        }

                        if (competitionEvent.CompetitionEventId == 0)
                        {
                            addCompetitionEvents.Add(competitionEvent);
                        }
                        else
                        {
                            findExistingCompetitionEventIDs.Add(competitionEvent.CompetitionEventId);
                        }
                    }
                }

                // New competition events are staged here but saved only by the final
                // SaveChangesAsync, together with the removals.
                if (!saveOperationArgs.PreviewOnly && addCompetitionEvents.Count > 0)
                {
                    UnitOfWork.CompetitionEvents.AddRange(addCompetitionEvents);
                }

                // Stored competition events of this rodeo's competitions that no downloaded item
                // matched; with an empty or null download list this is all of them.
                List<CompetitionEvent> removeCompetitionEvents = existingCompetitionEvents
                    .Where(x => !findExistingCompetitionEventIDs.Contains(x.CompetitionEventId)).ToList();

                if (removeCompetitionEvents.Count > 0)
                {
                    var competitionEventIds = removeCompetitionEvents.Select(x => x.CompetitionEventId).ToList();

                    if (competitionEventIds.Count > 0)
                    {
                        // Dependent rows are found by the ids of the competition events being
                        // removed; a null CompetitionEventId is compared as 0.
                        List<EventEntry> delEventEntries = UnitOfWork.EventEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        List<RerideEntry> delRerideEntries = UnitOfWork.RerideEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        var exhibEntries = UnitOfWork.ExhibitEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Reride histories carry no rodeo or competition event of their own here;
                        // they are filtered through their EventEntry navigation.
                        List<RerideHistory> delRerideHistories = UnitOfWork.RerideHistories
                            .Where(x => x.EventEntry.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.EventEntry.CompetitionEventId ?? 0))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        List<CompetitionEventFlow> delCompetitionEventFlowCompEvents = UnitOfWork.CompetitionEventFlows
                            .Where(x => competitionEventIds.Contains(x.CompetitionEventId))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Dependents are staged for removal first and saved at the
                        // SaveChangesAsync below, before the competition events themselves are
                        // removed and saved at the end.
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            if (delEventEntries.Count > 0)
                            {
                                UnitOfWork.EventEntries.RemoveRange(delEventEntries);
                            }

                            if (delRerideEntries.Count > 0)
                            {
                                UnitOfWork.RerideEntries.RemoveRange(delRerideEntries);
                            }

                            if (exhibEntries != null && exhibEntries.Count > 0)
                            {
                                UnitOfWork.ExhibitEntries.RemoveRange(exhibEntries);
                            }

                            if (delRerideHistories.Count > 0)
                            {
                                UnitOfWork.RerideHistories.RemoveRange(delRerideHistories);
                            }

                            if (delCompetitionEventFlowCompEvents.Count > 0)
                            {
                                UnitOfWork.CompetitionEventFlows.RemoveRange(delCompetitionEventFlowCompEvents);
                            }
                        }

                        // Ride results are queried and removed in the same save as the other
                        // dependents.
                        List<RideResult> delRideResults = UnitOfWork.Rides
                            .Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                            .AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        if (!saveOperationArgs.PreviewOnly)
                        {
                            if (delRideResults.Count > 0)
                            {
                                UnitOfWork.Rides.RemoveRange(delRideResults);
                            }

                            await UnitOfWork.SaveChangesAsync();
                        }

                        // These counters are added to rather than assigned, and are filled in
                        // preview too, so a preview reports how many dependent rows would be
                        // deleted; exhibit entries are removed but not counted.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.Deleted += delEventEntries.Count;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.Deleted += delRerideEntries.Count;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.Deleted += delRerideHistories.Count;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.Deleted += delCompetitionEventFlowCompEvents.Count;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.Deleted += delRideResults.Count;
                    }

                    // Removal of the unmatched competition events is staged after their dependents
                    // were saved, and committed by the save that follows.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        UnitOfWork.CompetitionEvents.RemoveRange(removeCompetitionEvents);
                    }
                }

                if (!saveOperationArgs.PreviewOnly)
                {
                    await UnitOfWork.SaveChangesAsync();
                }

                // Same counting rule as for event configurations: Unchanged is matched ids minus
                // updated ids, and Deleted counts the unmatched competition events whether or not
                // anything was written.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.New = addCompetitionEvents.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.Updated = actualUpdatedCompetitionEventIDs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.Deleted = removeCompetitionEvents.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.Unchanged = findExistingCompetitionEventIDs
                    .Count(x => !actualUpdatedCompetitionEventIDs.Contains(x));
            }
            catch (Exception ex)
            {
                // Any exception, including one after an earlier SaveChangesAsync, is turned into
                // an error on the shared response tagged with the rodeo id, and is not rethrown.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Event Configurations:");
            }

            return Response;
        }

        #endregion
    }
}
