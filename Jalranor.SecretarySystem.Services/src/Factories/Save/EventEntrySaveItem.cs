/*
 * Applies a rodeo's downloaded event entries to the local database as one save step. Each
 * downloaded entry is matched to local competitions, competition events, stock, teams and members
 * by their natural keys rather than by ID. Save reads the shared RodeoSaveOperationArgs and loads
 * the rodeo's local rows once through the inherited UnitOfWork. It then creates or updates one
 * local EventEntry per resolvable downloaded entry, and removes local entries that no downloaded
 * entry claimed. When StockSummary or ContestantEntries is requested, it also fills the
 * partial-download match models with download/local pairs, conflicts and change text. Problems
 * become warnings on the inherited Response, and in preview nothing is added, removed or saved.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save item for event entries
    /// </summary>
    public class EventEntrySaveItem : SaveItemBase, ISaveItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unitOfWork">SecretarySystem Unit of work</param>
        public EventEntrySaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork) { }

        /// <summary>
        /// Description of this save item
        /// </summary>
        public string Description => "Event Entries";

        /// <summary>
        /// Order to be called in list, smaller values first
        /// </summary>
        public int Order => 20;

        /// <summary>
        /// Saves the data for this item
        /// </summary>
        /// <param name="saveOperationArgs"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            // Save works in three passes over data loaded once up front. First a loop over
            // downloaded entries resolves local keys and fills new or existing entities. Then a
            // removal pass runs over local entries no downloaded entry claimed, and last a summary
            // step writes counts. It reads SSToLocalContestantMapping and
            // PartialDownloadInfo.LocalCompetitionEventIDsWithRides from the args and never fills
            // them here, so the args must carry them before this item runs. Any exception lands in
            // the catch at the end, and the inherited Response is returned either way.
            try
            {
                // Can't read list within Linq statements so do this query here
                bool includesStockSummary = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.StockSummary);
                // These two flags decide whether the partial-download match models are built at
                // all. With both false the method only syncs entities, every conflict-marking
                // block is skipped, and the removal pass drops unmatched local entries without any
                // rides check.
                bool includesContestantEntries = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.ContestantEntries);
                // With a null or empty downloaded list nothing below runs: no local entry is
                // removed, no summary count is written, and Response is returned as it arrived.
                if (saveOperationArgs.DownloadedRodeoData.EventEntries != null && saveOperationArgs.DownloadedRodeoData.EventEntries.Count > 0)
                {
                    // Load list of existing Competitions
                    var competitions = UnitOfWork.Competitions.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                    // Event entries are attached to local competition events, which hang off local
                    // competitions. With no local competition for this rodeo there is nothing to
                    // attach to, so the else branch at the end only logs a warning and nothing is
                    // saved.
                    if (competitions != null && competitions.Count > 0)
                    {
                        // The competition IDs are put into a list so the next query can filter
                        // competition events with Contains.
                        var competitionIds = competitions.Select(x => x.CompetitionId).ToList();

                        // Load list of existing Competition Events
                        var competitionEvents = UnitOfWork.CompetitionEvents.Where(x => competitionIds.Contains(x.CompetitionId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Load all existing stock for this rodeo
                        var rodeoStock = UnitOfWork.RodeoStock.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                        // RodeoStock holds this rodeo's stock links. Only Stock rows whose IDs
                        // appear there are loaded, so a downloaded animal can only resolve to
                        // stock already linked to this rodeo.
                        var stockIds = rodeoStock.Select(x => x.StockId).ToList();
                        // This list is the only candidate set for the contractor, animal type,
                        // brand and name match inside the loop.
                        var stock = UnitOfWork.Stock.Where(x => stockIds.Contains(x.StockId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Load all existing EventEntries for this rodeo
                        var localEventEntries = UnitOfWork.EventEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Load all existing teams for this rodeo
                        var localTeams = UnitOfWork.Teams.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Init output lists
                        List<Data.Local.Entity.EventEntry> addEventEntries = new List<Data.Local.Entity.EventEntry>();
                        // IDs of existing local entries that some downloaded entry claimed,
                        // changed or not. Any local entry missing from this list becomes a removal
                        // candidate after the loop. An ID is added once per claiming downloaded
                        // entry, so it can appear more than once.
                        List<int> findExistingEventEntryIDs = new List<int>();
                        // IDs of existing local entries whose fields were actually rewritten. The
                        // Contains check before each add keeps them distinct. They feed the
                        // Updated count and are used to split Unchanged out of the claimed IDs.
                        List<int> actualUpdatedEventEntryIDs = new List<int>();

                        // Load list of local stock contractors
                        var localContractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                        // Init other variables for use in downloadedData and local data processes
                        Contractor findDownloadedContractor = null;
                        // These lookup results are declared outside the loop and shared across
                        // iterations. Each branch reassigns the ones it reads before using them,
                        // as in the reset of stock and contractor for entries without stock
                        // further down.
                        Competition findDownloadedOriginalCompetition = null;
                        CompetitionEvent findDownloadedCompetitionEvent = null;
                        CompetitionEvent findDownloadedOriginalCompetitionEvent = null;
                        Stock findDownloadedStock = null;
                        Member findContestant = null;

                        // Makes sure CompetitionEvents is a list so the FirstOrDefault lookups on
                        // it inside the loop have something to search. This writes back into the
                        // shared args, so later save items see the empty list too.
                        if (saveOperationArgs.DownloadedRodeoData.CompetitionEvents == null)
                        {
                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents = new List<CompetitionEvent>();
                        }

                        // Init partial download match models
                        PartialDownloadStockEntryModel findStockModel = null;
                        // Kept outside the loop so the deep conflict blocks, and later the removal
                        // pass, can mark the model that belongs to the current entry. The partial
                        // blocks at the top of each iteration reassign them whenever their flag is
                        // set.
                        PartialDownloadContestantEntryModel findContestantEntryModel = null;
                        DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry> findStockEntryMatchModel = null;
                        DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry> findContestantEntryMatchModel = null;
                        // Each downloaded entry is handled on its own. Lookup failures only add
                        // warnings and mark conflicts, so one bad entry never stops the rest.
                        foreach (var eventEntry in saveOperationArgs.DownloadedRodeoData.EventEntries)
                        {
                            // A null MemberId becomes 0. The local member comes from
                            // SSToLocalContestantMapping, and the entry is mapped only when that
                            // dictionary holds this key with a local MemberId above 0. Otherwise
                            // it falls to the 'Contestant ID not found' warning at the end of the
                            // loop body. For example, MemberId null gives key 0, which maps only
                            // if the dictionary holds 0 with a positive MemberId.
                            int contestantId = eventEntry.MemberId ?? 0;
                            // These downloaded lookups only feed the partial descriptions, and any
                            // of them may be null.
                            if (includesStockSummary || includesContestantEntries)
                            {
                                // Find downloaded CompetitionEvent record for this Event Entry record
                                findDownloadedCompetitionEvent =
                                    saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.CompetitionEventId);
                                findDownloadedStock = saveOperationArgs.DownloadedRodeoData.Stock == null ? null :
                                    saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == eventEntry.StockId);
                                // The contractor is looked up only when the downloaded stock was
                                // found, and otherwise stays null.
                                findDownloadedContractor = findDownloadedStock == null ? null :
                                    saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => x.ContractorId == findDownloadedStock.ContractorId);
                                // findContestant is null when no downloaded contestant carries
                                // this member key. The descriptions below receive it as it is.
                                findContestant = saveOperationArgs.DownloadedRodeoData.Contestants.FirstOrDefault(x => x.MemberId == contestantId);
                            }
                            // Runs for every downloaded entry while StockSummary is requested.
                            // From here on in the iteration, findStockModel and
                            // findStockEntryMatchModel belong to the current entry.
                            if (includesStockSummary)
                            {
                                // Stock summaries are grouped per downloaded stock. A newly
                                // created model is added to StockEntries here.
                                findStockModel = saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(x =>
                                    x.StockMatch.DownloadedEntry != null && x.StockMatch.DownloadedEntry.StockId == eventEntry.StockId);
                                // Groups are found by the downloaded StockId, and a group whose
                                // DownloadedEntry is null is never matched by this search. So an
                                // entry whose stock is absent from the download starts a fresh
                                // group every time.
                                if (findStockModel == null)
                                {
                                    // The group description is built from this first entry only,
                                    // with no contestant.
                                    findStockModel = new PartialDownloadStockEntryModel()
                                    {
                                        StockMatch = new DownloadToLocalMatchModel<Stock, Data.Local.Entity.Stock>
                                        {
                                            DownloadedEntry = saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == eventEntry.StockId),
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(eventEntry, findDownloadedCompetitionEvent,
                                                findDownloadedStock, findDownloadedContractor, null)
                                        }
                                    };
                                    // The new group is added to the shared StockEntries collection
                                    // straight away, so later entries with the same StockId find
                                    // and reuse it.
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(findStockModel);
                                }
                                // Inside a stock group, one match model stands for one pair of
                                // CompetitionEventId and StockId. A second downloaded entry with
                                // the same pair reuses the model, and the assignments below
                                // overwrite its DownloadedEntry with the later entry.
                                findStockEntryMatchModel = findStockModel.EventEntryMatches.FirstOrDefault(x => x.DownloadedEntry != null &&
                                    x.DownloadedEntry.CompetitionEventId == eventEntry.CompetitionEventId && x.DownloadedEntry.StockId == eventEntry.StockId);
                                if (findStockEntryMatchModel == null)
                                {
                                    // The model is added to the group before it is filled, so the
                                    // group holds it even when later steps only mark it as a
                                    // conflict.
                                    findStockEntryMatchModel = new DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>();
                                    findStockModel.EventEntryMatches.Add(findStockEntryMatchModel);
                                }
                                // Flesh out EventEntry
                                if (eventEntry.CompetitionEvent == null)
                                {
                                    // Attaches the downloaded competition event to the entry
                                    // object itself, so consumers of the match model can read the
                                    // go from it. An existing navigation value is kept.
                                    eventEntry.CompetitionEvent = findDownloadedCompetitionEvent;
                                }
                                findStockEntryMatchModel.DownloadedEntry = eventEntry;
                                // Unlike the group description, this one includes the contestant.
                                findStockEntryMatchModel.DownloadedEntryDescription =
                                    PartialDescription.GetPartialDescription(eventEntry, findDownloadedCompetitionEvent, findDownloadedStock, findDownloadedContractor, findContestant);
                            }
                            // Follows the same pattern as the stock block, but groups by the
                            // downloaded contestant key contestantId. As with stock, a group whose
                            // contestant was not found in the download is never matched again, so
                            // each such entry starts its own group.
                            if (includesContestantEntries)
                            {
                                // Contestant summaries are grouped by downloaded MemberId. As with
                                // stock, a new model is added to the partial collection here.
                                findContestantEntryModel = saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.FirstOrDefault(x =>
                                    x.ContestantMatch.DownloadedEntry != null && x.ContestantMatch.DownloadedEntry.MemberId == contestantId);
                                if (findContestantEntryModel == null)
                                {
                                    // The contestant group's description passes no stock or
                                    // contractor.
                                    findContestantEntryModel = new PartialDownloadContestantEntryModel()
                                    {
                                        ContestantMatch = new DownloadToLocalMatchModel<Member, Data.Local.Entity.Member>
                                        {
                                            DownloadedEntry = findContestant,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(eventEntry, findDownloadedCompetitionEvent, null, null, findContestant)
                                        }
                                    };
                                    // Added to the shared ContestantEntries collection right away,
                                    // so later entries for the same member reuse this group.
                                    saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.Add(findContestantEntryModel);
                                }
                                // The key inside a contestant group is again CompetitionEventId
                                // plus StockId, so one member's entries in different goes get
                                // separate models.
                                findContestantEntryMatchModel = findContestantEntryModel.EventEntryMatches.FirstOrDefault(x => x.DownloadedEntry != null &&
                                    x.DownloadedEntry.CompetitionEventId == eventEntry.CompetitionEventId && x.DownloadedEntry.StockId == eventEntry.StockId);
                                if (findContestantEntryMatchModel == null)
                                {
                                    // Created and registered before filling, for the same reason
                                    // as in the stock block.
                                    findContestantEntryMatchModel = new DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>();
                                    findContestantEntryModel.EventEntryMatches.Add(findContestantEntryMatchModel);
                                }
                                // Flesh out EventEntry
                                if (eventEntry.CompetitionEvent == null)
                                {
                                    // Skipped when the stock block already set the navigation
                                    // value.
                                    eventEntry.CompetitionEvent = findDownloadedCompetitionEvent;
                                }
                                // A later downloaded entry with the same go and stock replaces the
                                // earlier one on this model.
                                findContestantEntryMatchModel.DownloadedEntry = eventEntry;
                                findContestantEntryMatchModel.DownloadedEntryDescription =
                                    PartialDescription.GetPartialDescription(eventEntry, findDownloadedCompetitionEvent, findDownloadedStock, findDownloadedContractor, findContestant);
                            }

                            // Find Local Member ID for this contestant ID
                            if (saveOperationArgs.SSToLocalContestantMapping.ContainsKey(contestantId) && saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId > 0)
                            {
                                // Find downloaded CompetitionEvent record for this Event Entry record
                                findDownloadedCompetitionEvent =
                                    saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.CompetitionEventId);

                                // Find the original download CompetitionEvent
                                findDownloadedOriginalCompetitionEvent =
                                    saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.OriginalCompetitionEventId);

                                // Find the original downloaded competition
                                findDownloadedOriginalCompetition = findDownloadedOriginalCompetitionEvent == null ? null :
                                    saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == findDownloadedOriginalCompetitionEvent.CompetitionId);

                                // Find the local competition event
                                if (findDownloadedCompetitionEvent != null)
                                {
                                    // Find Downloaded Competition from CompetitionEvent
                                    var findDownloadedCompetition =
                                        saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == findDownloadedCompetitionEvent.CompetitionId);
                                    // Reached only for mapped contestants whose downloaded go
                                    // exists. Each nested lookup below has its own warning branch,
                                    // which also marks the current entry's match models as
                                    // conflicts.
                                    if (findDownloadedCompetition != null)
                                    {
                                        // Local Competition cannot just match on CompetitionId because that has different for downloads and imports
                                        // For downloads and imports with later "meets" the "Open" and "Long Round" competitions may not exist as none had varying rides left
                                        var findCompetition = competitions.FirstOrDefault(x => x.CompetitionType == findDownloadedCompetition.CompetitionType &&
                                            x.CompetitionNumber == findDownloadedCompetition.CompetitionNumber && x.SequenceNumber == findDownloadedCompetition.SequenceNumber);
                                        // The original competition is matched by the same three
                                        // natural keys. It is null when the download has no
                                        // original go for this entry, and a null here is replaced
                                        // by the current competition before writing.
                                        var findOriginalCompetition = findDownloadedOriginalCompetition == null ? null :  competitions.FirstOrDefault(x => x.CompetitionType == findDownloadedOriginalCompetition.CompetitionType && x.CompetitionNumber == findDownloadedOriginalCompetition.CompetitionNumber && x.SequenceNumber == findDownloadedOriginalCompetition.SequenceNumber);
                                        // Without a local competition the entry cannot be placed,
                                        // so it is only reported.
                                        if (findCompetition != null)
                                        {
                                            // The local go is matched on competition plus EventId,
                                            // BracketId with null treated as 0, GoType, GoNumber
                                            // and SectionNumber. For example, a downloaded go with
                                            // BracketId null matches a local go whose BracketId is
                                            // null or 0.
                                            var findCompetitionEvent = competitionEvents.FirstOrDefault(x => x.CompetitionId == findCompetition.CompetitionId
                                                && x.EventId == findDownloadedCompetitionEvent.EventId && (x.BracketId ?? 0) == (findDownloadedCompetitionEvent.BracketId ?? 0)
                                                && x.GoType == findDownloadedCompetitionEvent.GoType && x.GoNumber == findDownloadedCompetitionEvent.GoNumber
                                                && x.SectionNumber == findDownloadedCompetitionEvent.SectionNumber);
                                            // Needs both the local original competition and the
                                            // downloaded original go, and otherwise stays null.
                                            // Further down, a null here means the current go is
                                            // written as the original.
                                            var findOriginalCompetitionEvent = findOriginalCompetition == null || findDownloadedOriginalCompetitionEvent == null ? null : competitionEvents.FirstOrDefault(x => x.CompetitionId == findOriginalCompetition.CompetitionId
                                                && x.EventId == findDownloadedOriginalCompetitionEvent.EventId && (x.BracketId ?? 0) == (findDownloadedOriginalCompetitionEvent.BracketId ?? 0)
                                                && x.GoType == findDownloadedOriginalCompetitionEvent.GoType && x.GoNumber == findDownloadedOriginalCompetitionEvent.GoNumber
                                                && x.SectionNumber == findDownloadedOriginalCompetitionEvent.SectionNumber);
                                            // Every write to an entity happens inside this branch.
                                            // Without a local go the entry is only reported.
                                            if (findCompetitionEvent != null)
                                            {
                                                // If this entry has stock then verify it exists locally
                                                Data.Local.Entity.Stock findStock = null;
                                                // Both stay null for an entry without stock or when
                                                // any step of the chain below fails. A null
                                                // findStock writes a null StockId into the local
                                                // entry; the entry itself is still saved.
                                                Data.Local.Entity.Contractor findStockContractor = null;
                                                // A StockId that is null or 0 means the entry has no
                                                // stock.
                                                if ((eventEntry.StockId ?? 0) > 0)
                                                {
                                                    // First find stock
                                                    findDownloadedStock = saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == eventEntry.StockId);
                                                    // Each failing step of this chain gets its own
                                                    // message naming the IDs known so far.
                                                    if (findDownloadedStock != null)
                                                    {
                                                        findDownloadedContractor = saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => x.ContractorId == findDownloadedStock.ContractorId);
                                                        if (findDownloadedContractor != null)
                                                        {
                                                            // Local contractors are matched by
                                                            // LegacyContractorId against the downloaded
                                                            // LegacyContractorID, not by ContractorId.
                                                            findStockContractor = localContractors.FirstOrDefault(x => x.LegacyContractorId == findDownloadedContractor.LegacyContractorID);
                                                            if (findStockContractor != null)
                                                            {
                                                                // Stock must agree on local contractor and
                                                                // AnimalTypeId, and on Brand and Name after
                                                                // SafeTrim, compared with invariant culture ignoring
                                                                // case. For example, a downloaded Brand ' 12a ' with
                                                                // Name 'Blue' matches a local '12A' and 'blue '. The
                                                                // first match wins if several local rows agree.
                                                                findStock = stock.FirstOrDefault(x => x.ContractorId == findStockContractor.ContractorId && x.AnimalTypeId == findDownloadedStock.AnimalTypeId &&
                                                                    x.Brand.SafeTrim().Equals(findDownloadedStock.Brand.SafeTrim(), StringComparison.InvariantCultureIgnoreCase) &&
                                                                    x.Name.SafeTrim().Equals(findDownloadedStock.Name.SafeTrim(), StringComparison.InvariantCultureIgnoreCase));
                                                                if (findStock == null)
                                                                {
                                                                    // Could not find stock
                                                                    string message = string.Format("Stock ID {0} from contractor #{1} {2}: {3} {4} for event {5} not found in local database to add to Event Entry record",
                                                                       findDownloadedStock.StockId, findDownloadedContractor.LegacyContractorID, findDownloadedContractor.Name.SafeTrim(),
                                                                       findDownloadedStock.Brand.SafeTrim(), findDownloadedStock.Name.SafeTrim(), findCompetitionEvent.EventId);
                                                                    // Logged at Error level but added to Response as a
                                                                    // warning, so the loop carries on and the entry is
                                                                    // still saved without stock.
                                                                    Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                                        TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                                    // Conflicts are marked once per flag because the
                                                                    // same entry sits in both a stock group and a
                                                                    // contestant group when both summaries are
                                                                    // requested.
                                                                    if (includesStockSummary)
                                                                    {
                                                                        findStockEntryMatchModel.IsConflict = true;
                                                                        findStockEntryMatchModel.ConflictDescription = message;
                                                                    }
                                                                    if (includesContestantEntries)
                                                                    {
                                                                        findContestantEntryMatchModel.IsConflict = true;
                                                                        findContestantEntryMatchModel.ConflictDescription = message;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Could not find contractor related to Stock entry
                                                                string message = string.Format("Stock Contractor #{0} {1} not found in local database to add to Event Entry record",
                                                                   findDownloadedContractor.LegacyContractorID, findDownloadedContractor.Name.SafeTrim());
                                                                // The downloaded contractor exists but has no local
                                                                // row with the same legacy ID, so the entry goes on
                                                                // without stock.
                                                                Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                                    TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                                if (includesStockSummary)
                                                                {
                                                                    findStockEntryMatchModel.IsConflict = true;
                                                                    findStockEntryMatchModel.ConflictDescription = message;
                                                                }
                                                                if (includesContestantEntries)
                                                                {
                                                                    findContestantEntryMatchModel.IsConflict = true;
                                                                    findContestantEntryMatchModel.ConflictDescription = message;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Could not find contractor of stock entry in download data
                                                            string message = string.Format("Stock Contractor ID {0} for Stock Id {1}: {2} {3} not found in local database to add to Event Entry record",
                                                               findDownloadedStock.ContractorId ?? 0, findDownloadedStock.StockId, findDownloadedStock.Brand.SafeTrim(), findDownloadedStock.Name.SafeTrim());
                                                            // Reached when the downloaded stock names a
                                                            // contractor ID that is not among the downloaded
                                                            // contractors.
                                                            Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                                TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                            if (includesStockSummary)
                                                            {
                                                                findStockEntryMatchModel.IsConflict = true;
                                                                findStockEntryMatchModel.ConflictDescription = message;
                                                            }
                                                            if (includesContestantEntries)
                                                            {
                                                                findContestantEntryMatchModel.IsConflict = true;
                                                                findContestantEntryMatchModel.ConflictDescription = message;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Could not find stock entry in download data
                                                        string message = string.Format("Stock ID {0} not found in download data to add to Event Entry record", eventEntry.StockId ?? 0);
                                                        // The entry names stock missing from the downloaded
                                                        // stock list. findDownloadedStock stays null, so the
                                                        // change description shows 'Unknown' for the
                                                        // downloaded side.
                                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                            TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                        if (includesStockSummary)
                                                        {
                                                            findStockEntryMatchModel.IsConflict = true;
                                                            findStockEntryMatchModel.ConflictDescription = message;
                                                        }
                                                        if (includesContestantEntries)
                                                        {
                                                            findContestantEntryMatchModel.IsConflict = true;
                                                            findContestantEntryMatchModel.ConflictDescription = message;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Clears values left by an earlier iteration or by
                                                    // the partial blocks. Without this, the stock change
                                                    // description below could show another entry's
                                                    // animal for an entry that has no stock.
                                                    findDownloadedStock = null;
                                                    findDownloadedContractor = null;
                                                }

                                                // Now do Team
                                                Data.Local.Entity.Team findTeam = null;
                                                // A TeamId of null or 0 means no team. A positive
                                                // one must be found among the downloaded teams.
                                                Team findDownloadedTeam = (eventEntry.TeamId ?? 0) <= 0 ? null :
                                                    saveOperationArgs.DownloadedRodeoData.Teams.FirstOrDefault(x => x.TeamId == eventEntry.TeamId);
                                                if (findDownloadedTeam != null)
                                                {
                                                    // Local teams are matched by TeamTypeId and Number.
                                                    // localTeams is already limited to this rodeo, so
                                                    // the RodeoId test only repeats that filter.
                                                    findTeam = localTeams.FirstOrDefault(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId &&
                                                        x.TeamTypeId == findDownloadedTeam.TeamTypeId && x.Number == findDownloadedTeam.Number);
                                                    if (findTeam == null)
                                                    {
                                                        // Could not find team in local database
                                                        string message = string.Format("Team #{0}{1} not found in local database to add to Event Entry record",
                                                           findDownloadedTeam.Number, findDownloadedTeam.Name.SafeTrim() == string.Empty ? string.Empty : " " + findDownloadedTeam.Name.SafeTrim());
                                                        // A missing local team is reported, but the entry is
                                                        // still written with a null TeamId.
                                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                            TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                        if (includesStockSummary)
                                                        {
                                                            findStockEntryMatchModel.IsConflict = true;
                                                            findStockEntryMatchModel.ConflictDescription = message;
                                                        }
                                                        if (includesContestantEntries)
                                                        {
                                                            findContestantEntryMatchModel.IsConflict = true;
                                                            findContestantEntryMatchModel.ConflictDescription = message;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The else branch covers both 'no team' and 'team
                                                    // not in download'. Only the second case, a positive
                                                    // TeamId, is reported.
                                                    if ((eventEntry.TeamId ?? 0) > 0 && findDownloadedTeam == null)
                                                    {
                                                        // Could not find Team entry in download data
                                                        string message = string.Format("Team ID {0} not found in download data to add to Event Entry record", eventEntry.TeamId.Value);
                                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                            TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                        if (includesStockSummary)
                                                        {
                                                            findStockEntryMatchModel.IsConflict = true;
                                                            findStockEntryMatchModel.ConflictDescription = message;
                                                        }
                                                        if (includesContestantEntries)
                                                        {
                                                            findContestantEntryMatchModel.IsConflict = true;
                                                            findContestantEntryMatchModel.ConflictDescription = message;
                                                        }
                                                    }
                                                }

                                                // Load Event Entry record if exists
                                                var findEventEntry = localEventEntries.FirstOrDefault(x => x.CompetitionEventId == findCompetitionEvent.CompetitionEventId &&
                                                    x.MemberId == saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId) ??
                                                    new Data.Local.Entity.EventEntry();
                                                // findEventEntry is the existing local row for this
                                                // go and local member, or a new blank entity whose
                                                // EventEntryId is 0; that zero later decides between
                                                // insert and update. allowUpdate starts true and
                                                // only the rides check below turns it off.
                                                bool allowUpdate = true; // If it should be allowed to update this event entry, i.e. no rides assigned etc.
                                                // If this location has rides flag a conflict
                                                if ((includesStockSummary || includesContestantEntries) && findCompetitionEvent.CompetitionEventId > 0 && saveOperationArgs.PartialDownloadInfo.LocalCompetitionEventIDsWithRides.Contains(findCompetitionEvent.CompetitionEventId))
                                                {
                                                    // Only checked when a partial flag is set. A local
                                                    // go listed in LocalCompetitionEventIDsWithRides is
                                                    // locked: the entry is reported as a conflict and is
                                                    // neither written nor inserted.
                                                    allowUpdate = false;
                                                    // The bracket text is added only for a positive
                                                    // BracketId, and the event code comes from
                                                    // LegacyUtil.GetEventCode.
                                                    string message = string.Format("Cannot update Event Entry record as {0}{1} Go {2} already has rides assigned",
                                                       (findCompetitionEvent.BracketId ?? 0) > 0 ? " Bracket " + findCompetitionEvent.BracketId + " " : string.Empty, LegacyUtil.GetEventCode(findCompetitionEvent.EventId), findCompetitionEvent.GoNumber);
                                                    if (includesStockSummary)
                                                    {
                                                        findStockEntryMatchModel.IsConflict = true;
                                                        findStockEntryMatchModel.ConflictDescription = message;
                                                    }
                                                    if (includesContestantEntries)
                                                    {
                                                        findContestantEntryMatchModel.IsConflict = true;
                                                        findContestantEntryMatchModel.ConflictDescription = message;
                                                    }
                                                }
                                                // The stock group's local side is overwritten by
                                                // each entry processed for that group, with null
                                                // when the stock chain failed.
                                                if (includesStockSummary)
                                                {
                                                    findStockModel.StockMatch.LocalEntry = findStock;
                                                    findStockModel.StockMatch.LocalEntryDescription = PartialDescription.GetPartialDescription(findStock, findStockContractor);
                                                    findStockEntryMatchModel.LocalEntry = findEventEntry;
                                                    // The local description is built from the found or
                                                    // blank local entity, so a new entity describes only
                                                    // the go and stock.
                                                    findStockEntryMatchModel.LocalEntryDescription = PartialDescription.GetPartialDescription(findEventEntry, findCompetitionEvent, findStock, findStockContractor, null);
                                                    if (allowUpdate)
                                                    {
                                                        // IsNew and IsUpdated are reset only for entries
                                                        // that may be written. A locked entry keeps
                                                        // IsConflict and leaves these flags as they were.
                                                        findStockEntryMatchModel.IsNew = findEventEntry.EventEntryId == 0;
                                                        findStockEntryMatchModel.IsUpdated = false; // This gets set later if it were not a new record
                                                    }
                                                }
                                                if (includesContestantEntries)
                                                {
                                                    // The mapped local member stands as the contestant
                                                    // group's local side.
                                                    findContestantEntryModel.ContestantMatch.LocalEntry = saveOperationArgs.SSToLocalContestantMapping[contestantId];
                                                    findContestantEntryModel.ContestantMatch.LocalEntryDescription = PartialDescription.GetPartialDescription(saveOperationArgs.SSToLocalContestantMapping[contestantId]);
                                                    findContestantEntryMatchModel.LocalEntry = findEventEntry;
                                                    // Unlike the stock side, this description passes the
                                                    // local member and no stock.
                                                    findContestantEntryMatchModel.LocalEntryDescription = PartialDescription.GetPartialDescription(findEventEntry, findCompetitionEvent, null, null, saveOperationArgs.SSToLocalContestantMapping[contestantId]);
                                                    if (allowUpdate)
                                                    {
                                                        findContestantEntryMatchModel.IsNew = findEventEntry.EventEntryId == 0;
                                                        findContestantEntryMatchModel.IsUpdated = false; // This gets set later if it were not a new record
                                                    }
                                                }

                                                // Locked entries skip all of this. An existing
                                                // locked row is still recorded as claimed in the
                                                // else-if below, so it is not deleted. A new blank
                                                // entity is simply dropped.
                                                if (allowUpdate)
                                                {
                                                    // With no original go found, the current go stands
                                                    // in, so OriginalCompetitionEventId equals
                                                    // CompetitionEventId for entries that never moved
                                                    // between goes.
                                                    if (findOriginalCompetitionEvent == null)
                                                    {
                                                        // If no one left these in varying go positions then use go instead
                                                        findOriginalCompetitionEvent = findCompetitionEvent;
                                                    }
                                                    // Assign orig comp event and go position
                                                    if (findOriginalCompetition == null)
                                                    {
                                                        // If no one left these in varying go positions then use go instead
                                                        findOriginalCompetition = findCompetition;
                                                    }
                                                    // The downloaded side falls back the same way, so
                                                    // the original-go change text always has a go to
                                                    // name. These shared loop variables are reassigned
                                                    // at the start of the next mapped entry, so the
                                                    // fallback does not carry over.
                                                    if (findDownloadedOriginalCompetitionEvent == null)
                                                    {
                                                        findDownloadedOriginalCompetitionEvent = findDownloadedCompetitionEvent;
                                                    }
                                                    if (findDownloadedOriginalCompetition == null)
                                                    {
                                                        findDownloadedOriginalCompetition = findDownloadedCompetition;
                                                    }
                                                    // If nothing about the EventEntry Record has changed no need to update
                                                    if (!(findEventEntry.CompetitionEventId == findCompetitionEvent.CompetitionEventId && findEventEntry.MemberId == saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId &&
                                                        findEventEntry.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && findEventEntry.StockId == findStock?.StockId &&
                                                        findEventEntry.CompetitionPosition == eventEntry.CompetitionPosition && findEventEntry.TeamId == ((findTeam?.TeamId ?? 0) > 0 ? findTeam.TeamId : (int?)null) &&
                                                        findEventEntry.GoPosition == eventEntry.GoPosition && findEventEntry.TurnoutCodeId == eventEntry.TurnoutCodeId &&
                                                        findEventEntry.OriginalCompetitionEventId == findOriginalCompetitionEvent.CompetitionEventId && findEventEntry.OriginalGoPosition == eventEntry.OriginalGoPosition &&
                                                        findEventEntry.OriginalCompetitionPosition == eventEntry.OriginalCompetitionPosition))
                                                    {
                                                        // Reached when any of the eleven compared fields
                                                        // differs. ScoreServiceId is assigned below but not
                                                        // compared, so a change in it alone never marks an
                                                        // update. A new blank entity lands here whenever the
                                                        // local go ID is non-zero. The change list reads the
                                                        // old values, which is why it is built before the
                                                        // fields are overwritten.
                                                        if (includesStockSummary || includesContestantEntries)
                                                        {
                                                            // Find diferences up front for description
                                                            var itemsChangedList = new List<string>();
                                                            // Each AddIfTrue adds a from-to phrase only when its
                                                            // field differs. Here the text shows the local go
                                                            // before and the downloaded go after.
                                                            itemsChangedList.AddIfTrue(findEventEntry.CompetitionEventId != findCompetitionEvent.CompetitionEventId, string.Format("{0} Go {1} to {2} Go {3}", LegacyUtil.GetEventCode(findCompetitionEvent.EventId), findCompetitionEvent.GoNumber,
                                                                LegacyUtil.GetEventCode(findDownloadedCompetitionEvent.EventId), findDownloadedCompetitionEvent.GoNumber));
                                                            // Compared against the mapped local member ID, not
                                                            // the downloaded member key.
                                                            itemsChangedList.AddIfTrue(findEventEntry.MemberId != saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId, string.Format("Member ID {0} to {1}",
                                                                findEventEntry.MemberId, saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId));
                                                            itemsChangedList.AddIfTrue(findEventEntry.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId, string.Format("Rodeo ID {0} to {1}", findEventEntry.RodeoId, saveOperationArgs.ExistingRodeo.RodeoId));
                                                            // Stock is compared by the resolved local StockId,
                                                            // so a downloaded animal that failed to resolve
                                                            // compares as null. The text uses 'Unknown' for a
                                                            // missing side.
                                                            itemsChangedList.AddIfTrue(findEventEntry.StockId != findStock?.StockId, "Stock " + (findStock == null ? "Unknown" :
                                                                PartialDescription.GetPartialDescription(findStock, findStockContractor)) + " to " + (findDownloadedStock == null ? "Unknown" : PartialDescription.GetPartialDescription(findDownloadedStock, findDownloadedContractor)));
                                                            itemsChangedList.AddIfTrue(findEventEntry.CompetitionPosition != eventEntry.CompetitionPosition, string.Format("Competition Position {0} to {1}", findEventEntry.CompetitionPosition, eventEntry.CompetitionPosition));
                                                            // TeamId is normalised the same way as in the
                                                            // assignment below: a resolved team with a positive
                                                            // ID gives that ID, anything else gives null. The
                                                            // old team number is looked up among this rodeo's
                                                            // local teams, and 'None' is shown when it is
                                                            // absent.
                                                            itemsChangedList.AddIfTrue(findEventEntry.TeamId != ((findTeam?.TeamId ?? 0) > 0 ? findTeam.TeamId : (int?)null), "Team " +
                                                                (localTeams.FirstOrDefault(x => x.TeamId == (findEventEntry.TeamId ?? 0)) == null ? "None" : localTeams.FirstOrDefault(x => x.TeamId == (findEventEntry.TeamId ?? 0)).Number.ToString())
                                                                + " to " + (findTeam == null ? "None" : findTeam.Number.ToString()));
                                                            itemsChangedList.AddIfTrue(findEventEntry.GoPosition != eventEntry.GoPosition, string.Format("Go Position {0} to {1}", findEventEntry.GoPosition, eventEntry.GoPosition));
                                                            // The turnout text prefers the TurnoutData code,
                                                            // falls back to the description of TurnoutCodeId,
                                                            // and shows 'None' when both are absent.
                                                            itemsChangedList.AddIfTrue(findEventEntry.TurnoutCodeId != eventEntry.TurnoutCodeId, "Turnout Data "
                                                                + (findEventEntry.TurnoutData == null ? (findEventEntry.TurnoutCodeId.HasValue ? findEventEntry.TurnoutCodeId.GetDescription() : "None") : findEventEntry.TurnoutData.Code.SafeTrim())
                                                                + " to " + (eventEntry.TurnoutData == null ? (eventEntry.TurnoutCodeId == null ? "None" : eventEntry.TurnoutCodeId.GetDescription()) : eventEntry.TurnoutData.Code.SafeTrim()));
                                                            // Compares against the resolved local original go,
                                                            // which may be the fallback set above.
                                                            itemsChangedList.AddIfTrue(findEventEntry.OriginalCompetitionEventId != findOriginalCompetitionEvent.CompetitionEventId, string.Format("{0} Go {1} to {2} Go {3}", LegacyUtil.GetEventCode(findOriginalCompetitionEvent.EventId), findOriginalCompetitionEvent.GoNumber,
                                                                LegacyUtil.GetEventCode(findDownloadedOriginalCompetitionEvent.EventId), findDownloadedOriginalCompetitionEvent.GoNumber));
                                                            itemsChangedList.AddIfTrue(findEventEntry.OriginalCompetitionPosition != eventEntry.OriginalCompetitionPosition,
                                                                string.Format("Orig Competition Position {0} to {1}", findEventEntry.OriginalCompetitionPosition, eventEntry.OriginalCompetitionPosition));
                                                            itemsChangedList.AddIfTrue(findEventEntry.OriginalGoPosition != eventEntry.OriginalGoPosition,
                                                                string.Format("Orig Go Position {0} to {1}", findEventEntry.OriginalGoPosition, eventEntry.OriginalGoPosition));
                                                            if (includesStockSummary)
                                                            {
                                                                // IsUpdated is true only for an existing row. For a
                                                                // new entity the change list is discarded and
                                                                // UpdateDescription is empty, so IsNew alone marks
                                                                // it.
                                                                findStockEntryMatchModel.IsUpdated = findEventEntry.EventEntryId > 0;
                                                                findStockEntryMatchModel.UpdateDescription = findStockEntryMatchModel.IsUpdated ? itemsChangedList.ToMultiLineString(", ") : string.Empty;
                                                            }
                                                            if (includesContestantEntries)
                                                            {
                                                                // Same rule as on the stock side, so both models
                                                                // agree for the same entry.
                                                                findContestantEntryMatchModel.IsUpdated = findEventEntry.EventEntryId > 0;
                                                                findContestantEntryMatchModel.UpdateDescription = findContestantEntryMatchModel.IsUpdated ? itemsChangedList.ToMultiLineString(", ") : string.Empty;
                                                            }
                                                        }

                                                        // Loaded or created event entry is populated with data
                                                        findEventEntry.CompetitionEventId = findCompetitionEvent.CompetitionEventId;
                                                        // The found or new entity is overwritten field by
                                                        // field. In preview these in-memory changes happen
                                                        // as well, but nothing is persisted because
                                                        // SaveChangesAsync is skipped.
                                                        findEventEntry.MemberId = saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberId;
                                                        findEventEntry.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                                                        // Null when the entry has no stock or the stock
                                                        // chain failed.
                                                        findEventEntry.StockId = findStock?.StockId;
                                                        findEventEntry.CompetitionPosition = eventEntry.CompetitionPosition;
                                                        // For example, a null findTeam gives null, a team
                                                        // with TeamId 0 gives null, and TeamId 14 gives 14.
                                                        findEventEntry.TeamId = (findTeam?.TeamId ?? 0) > 0 ? findTeam.TeamId : (int?)null;
                                                        findEventEntry.GoPosition = eventEntry.GoPosition;
                                                        findEventEntry.TurnoutCodeId = eventEntry.TurnoutCodeId;
                                                        // Either the matched local original go or, by
                                                        // fallback, the current go.
                                                        findEventEntry.OriginalCompetitionEventId = findOriginalCompetitionEvent.CompetitionEventId;
                                                        findEventEntry.OriginalCompetitionPosition = eventEntry.OriginalCompetitionPosition;
                                                        findEventEntry.OriginalGoPosition = eventEntry.OriginalGoPosition;
                                                        // Stores the downloaded entry's own ID on the local
                                                        // row.
                                                        findEventEntry.ScoreServiceId = eventEntry.EventEntryId;
                                                        // Only existing rows count as updated, and each
                                                        // counts once even when several downloaded entries
                                                        // write to it.
                                                        if (findEventEntry.EventEntryId > 0 && !actualUpdatedEventEntryIDs.Contains(findEventEntry.EventEntryId))
                                                        {
                                                            actualUpdatedEventEntryIDs.Add(findEventEntry.EventEntryId);
                                                        }
                                                    }
                                                    // If new, add to list
                                                    if (findEventEntry.EventEntryId == 0)
                                                    {
                                                        // New entities are only collected here. They reach
                                                        // the unit of work in one AddRange after the loop,
                                                        // and never in preview.
                                                        addEventEntries.Add(findEventEntry);
                                                    }
                                                    else
                                                    {
                                                        // Existing rows are recorded as claimed whether they
                                                        // changed or not, which keeps them out of the
                                                        // removal pass.
                                                        findExistingEventEntryIDs.Add(findEventEntry.EventEntryId);
                                                    }
                                                }
                                                else if (findEventEntry.EventEntryId > 0)
                                                {
                                                    // A locked existing row is claimed too, so the rides
                                                    // check blocks both its update and its deletion.
                                                    findExistingEventEntryIDs.Add(findEventEntry.EventEntryId);
                                                }
                                            }
                                            else
                                            {
                                                // Local competition Event not found
                                                string message = string.Format("CompetitionEvent ID {0} for {5} {6} Contestant ID {1}: {2} {3} {4} not found in local database to add to Event Entry record",
                                                    eventEntry.CompetitionEventId ?? 0, contestantId, saveOperationArgs.SSToLocalContestantMapping[contestantId].MemberNumber,
                                                    saveOperationArgs.SSToLocalContestantMapping[contestantId].FirstName.SafeTrim(),
                                                    saveOperationArgs.SSToLocalContestantMapping[contestantId].LastName.SafeTrim(), findCompetition.CompetitionType.GetDescription(), (int)findCompetition.SequenceNumber);
                                                // The go could not be matched inside the local
                                                // competition. The message carries the mapped
                                                // member's number and name so the report can
                                                // identify the entry.
                                                Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                    TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                                if (includesStockSummary)
                                                {
                                                    findStockEntryMatchModel.IsConflict = true;
                                                    findStockEntryMatchModel.ConflictDescription = message;
                                                }
                                                if (includesContestantEntries)
                                                {
                                                    findContestantEntryMatchModel.IsConflict = true;
                                                    findContestantEntryMatchModel.ConflictDescription = message;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Local competition not found
                                            string message = string.Format("Competition ID {0} for {1} {2} not found in local database to add to Event Entry record",
                                                findDownloadedCompetition.CompetitionId, findDownloadedCompetition.CompetitionType.GetDescription(), (int)findDownloadedCompetition.SequenceNumber);
                                            // No local competition shares type, number and
                                            // sequence with the downloaded one, so the entry is
                                            // skipped.
                                            Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                                TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                            if (includesStockSummary)
                                            {
                                                findStockEntryMatchModel.IsConflict = true;
                                                findStockEntryMatchModel.ConflictDescription = message;
                                            }
                                            if (includesContestantEntries)
                                            {
                                                findContestantEntryMatchModel.IsConflict = true;
                                                findContestantEntryMatchModel.ConflictDescription = message;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Downloaded Competition not found
                                        string message = string.Format("Competition ID {0} not found in download data to add to Event Entry record", findDownloadedCompetitionEvent.CompetitionId);
                                        // The downloaded go points at a competition that is not
                                        // among the downloaded competitions.
                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                            TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                        if (includesStockSummary)
                                        {
                                            findStockEntryMatchModel.IsConflict = true;
                                            findStockEntryMatchModel.ConflictDescription = message;
                                        }
                                        if (includesContestantEntries)
                                        {
                                            findContestantEntryMatchModel.IsConflict = true;
                                            findContestantEntryMatchModel.ConflictDescription = message;
                                        }
                                    }
                                }
                                else
                                {
                                    // CompetitionEvent not found
                                    string message = string.Format("Competition Event ID {0} not found in download data to add to Event Entry record", eventEntry.CompetitionEventId);
                                    // The entry names a go that is not in the downloaded
                                    // competition events, which may be the empty list created
                                    // before the loop.
                                    Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                        TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                    if (includesStockSummary)
                                    {
                                        findStockEntryMatchModel.IsConflict = true;
                                        findStockEntryMatchModel.ConflictDescription = message;
                                    }
                                    if (includesContestantEntries)
                                    {
                                        findContestantEntryMatchModel.IsConflict = true;
                                        findContestantEntryMatchModel.ConflictDescription = message;
                                    }
                                }
                            }
                            else
                            {
                                // Contestant ID not found in look-up
                                string message = string.Format("Contestant ID {0} for Go Position {1} competition position {2} not found in download data to add to Event Entry record",
                                    contestantId, eventEntry.GoPosition, eventEntry.CompetitionPosition);
                                // Unmapped contestants, or ones mapped to a local MemberId of 0 or
                                // less, end here. The go and competition positions identify the
                                // entry in the message.
                                Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                    TaskType.SaveToLocalDatabase, LogLevel.Error, message);
                                if (includesStockSummary)
                                {
                                    findStockEntryMatchModel.IsConflict = true;
                                    findStockEntryMatchModel.ConflictDescription = message;
                                }
                                if (includesContestantEntries)
                                {
                                    findContestantEntryMatchModel.IsConflict = true;
                                    findContestantEntryMatchModel.ConflictDescription = message;
                                }
                            }
                        }

                        // Add new records
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            // All new entities are handed to the unit of work in one AddRange. In
                            // preview they are only counted.
                            if (addEventEntries != null && addEventEntries.Count > 0)
                            {
                                UnitOfWork.EventEntries.AddRange(addEventEntries);
                            }
                        }

                        // Provisionally remove EventEntries and return list 
                        List<Data.Local.Entity.EventEntry> removeEventEntries = localEventEntries.Where(x => !findExistingEventEntryIDs.Contains(x.EventEntryId)).ToList();
                        // Removal candidates are this rodeo's local rows whose IDs never reached
                        // findExistingEventEntryIDs, meaning no downloaded entry resolved to them.
                        // For example, local IDs 5, 7 and 9 with claimed IDs 5 and 9 leave 7.
                        if (removeEventEntries != null && removeEventEntries.Count > 0)
                        {
                            // With a partial flag set, each candidate is also placed into the
                            // match models and checked for rides. Without one, every candidate is
                            // removed directly.
                            if (includesStockSummary || includesContestantEntries)
                            {
                                // Holds only the candidates that are actually deleted, that is,
                                // those not on a go with rides.
                                var removeRecords = new List<Data.Local.Entity.EventEntry>();
                                // Provisionally remove first
                                foreach (var eventEntry in removeEventEntries)
                                {
                                    // Find stock contractor
                                    var findStockContractor = eventEntry.Stock == null ? null : localContractors.FirstOrDefault(x => x.ContractorId == eventEntry.Stock.ContractorId);
                                    // Find competition event
                                    var findCompetitionEvent = competitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.CompetitionEventId);
                                    // Candidates are grouped by their local stock, so a candidate
                                    // can join a group from the download pass whose local side is
                                    // the same stock.
                                    if (includesStockSummary)
                                    {
                                        findStockModel = saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(x =>
                                            x.StockMatch.LocalEntry != null && x.StockMatch.LocalEntry.StockId == eventEntry.StockId);
                                        // A group created here has only a local side, and its
                                        // DownloadedEntry stays null.
                                        if (findStockModel == null)
                                        {
                                            findStockModel = new PartialDownloadStockEntryModel()
                                            {
                                                StockMatch = new DownloadToLocalMatchModel<Stock, Data.Local.Entity.Stock>
                                                {
                                                    LocalEntry = eventEntry.Stock,
                                                    LocalEntryDescription = PartialDescription.GetPartialDescription(eventEntry.Stock, findStockContractor)
                                                }
                                            };
                                            // Added to the shared collection so further candidates
                                            // with the same stock join it.
                                            saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(findStockModel);
                                        }
                                        // Match models are found by local EventEntryId. An
                                        // existing one is reused as it is, without rewriting its
                                        // local side or description.
                                        findStockEntryMatchModel = findStockModel.EventEntryMatches.FirstOrDefault(x => x.LocalEntry != null && x.LocalEntry.EventEntryId == eventEntry.EventEntryId);
                                        if (findStockEntryMatchModel == null)
                                        {
                                            findStockEntryMatchModel = new DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>();
                                            findStockModel.EventEntryMatches.Add(findStockEntryMatchModel);
                                            // Flesh out EventEntry
                                            if (eventEntry.CompetitionEvent == null)
                                            {
                                                // Uses the local go loaded at the top when the
                                                // navigation property is not set.
                                                eventEntry.CompetitionEvent = findCompetitionEvent;
                                            }
                                            findStockEntryMatchModel.LocalEntry = eventEntry;
                                            // The stock side's description passes no member,
                                            // unlike the contestant side below.
                                            findStockEntryMatchModel.LocalEntryDescription =
                                                PartialDescription.GetPartialDescription(eventEntry, findCompetitionEvent, eventEntry.Stock, findStockContractor, null);
                                        }
                                    }
                                    if (includesContestantEntries)
                                    {
                                        // Contestant groups are matched by local MemberId, and a
                                        // new group takes eventEntry.Member as its local side.
                                        findContestantEntryModel = saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.FirstOrDefault(x =>
                                            x.ContestantMatch.LocalEntry != null && x.ContestantMatch.LocalEntry.MemberId == eventEntry.MemberId);
                                        if (findContestantEntryModel == null)
                                        {
                                            findContestantEntryModel = new PartialDownloadContestantEntryModel()
                                            {
                                                ContestantMatch = new DownloadToLocalMatchModel<Member, Data.Local.Entity.Member>
                                                {
                                                    LocalEntry = eventEntry.Member,
                                                    LocalEntryDescription = PartialDescription.GetPartialDescription(eventEntry.Member)
                                                }
                                            };
                                            saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.Add(findContestantEntryModel);
                                        }
                                        // Matched by local EventEntryId, mirroring the stock side.
                                        findContestantEntryMatchModel = findContestantEntryModel.EventEntryMatches.FirstOrDefault(x => x.LocalEntry != null &&
                                            x.LocalEntry.EventEntryId == eventEntry.EventEntryId);
                                        if (findContestantEntryMatchModel == null)
                                        {
                                            findContestantEntryMatchModel = new DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>();
                                            findContestantEntryModel.EventEntryMatches.Add(findContestantEntryMatchModel);
                                            // Flesh out EventEntry
                                            if (eventEntry.CompetitionEvent == null)
                                            {
                                                eventEntry.CompetitionEvent = findCompetitionEvent;
                                            }
                                            findContestantEntryMatchModel.LocalEntry = eventEntry;
                                            // This local description includes stock, contractor
                                            // and member.
                                            findContestantEntryMatchModel.LocalEntryDescription =
                                                PartialDescription.GetPartialDescription(eventEntry, findCompetitionEvent, eventEntry.Stock, findStockContractor,
                                                    eventEntry.Member);
                                        }
                                    }
                                    // If this entry has rides flag a conflict and keep it
                                    if (eventEntry.CompetitionEventId > 0 && saveOperationArgs.PartialDownloadInfo.LocalCompetitionEventIDsWithRides.Contains(eventEntry.CompetitionEventId.Value))
                                    {
                                        // A candidate whose go is in
                                        // LocalCompetitionEventIDsWithRides is kept and flagged. A
                                        // null CompetitionEventId fails the > 0 test, so Value is
                                        // read only when present. The go is looked up again for
                                        // the message.
                                        findCompetitionEvent = competitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.CompetitionEventId);
                                        // Falls back to naming the record ID when the go is not
                                        // among the loaded competition events.
                                        string message = findCompetitionEvent == null ? string.Format("Cannot remove Event Entry record ID #{0} as Go already has rides assigned", eventEntry.EventEntryId) :
                                            string.Format("Cannot remove Event Entry record as {0}{1} Go {2} already has rides assigned",
                                                (findCompetitionEvent.BracketId ?? 0) > 0 ? " Bracket " + findCompetitionEvent.BracketId + " " : string.Empty, LegacyUtil.GetEventCode(findCompetitionEvent.EventId), findCompetitionEvent.GoNumber);

                                        if (includesStockSummary)
                                        {
                                            findStockEntryMatchModel.IsConflict = true;
                                            findStockEntryMatchModel.ConflictDescription = message;
                                        }
                                        if (includesContestantEntries)
                                        {
                                            findContestantEntryMatchModel.IsConflict = true;
                                            findContestantEntryMatchModel.ConflictDescription = message;
                                        }
                                    }
                                    else
                                    {
                                        // Every other candidate is marked deleted in whichever
                                        // models exist and queued for removal.
                                        if (includesStockSummary)
                                        {
                                            findStockEntryMatchModel.IsDeleted = true;
                                        }
                                        if (includesContestantEntries)
                                        {
                                            findContestantEntryMatchModel.IsDeleted = true;
                                        }
                                        // Only queued records are passed to RemoveRange below.
                                        removeRecords.Add(eventEntry);
                                    }
                                }
                                // Remove records
                                if (!saveOperationArgs.PreviewOnly)
                                {
                                    // Only the queued records are removed, so locked ones stay. In
                                    // preview nothing is removed.
                                    UnitOfWork.EventEntries.RemoveRange(removeRecords);
                                }
                            }
                            else
                            {
                                // Remove records
                                if (!saveOperationArgs.PreviewOnly)
                                {
                                    // Without partial flags there is no rides check, and every
                                    // candidate is removed.
                                    UnitOfWork.EventEntries.RemoveRange(removeEventEntries);
                                }
                            }
                        }

                        // Save everything if not in preview
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            // The single point where the inserts, updates and removals staged on
                            // the unit of work are written. It is skipped in preview.
                            await UnitOfWork.SaveChangesAsync();
                        }

                        // Add to list in args for the Summary/Process Report
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.PreviewOnly = saveOperationArgs.PreviewOnly;
                        // Counts are filled in preview as well as in a real run. PreviewOnly is
                        // stored alongside so the report can tell the two apart.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.New = addEventEntries == null ? 0 : addEventEntries.Count;
                        // Counts distinct existing rows whose fields were rewritten.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.Updated = actualUpdatedEventEntryIDs == null ? 0 : actualUpdatedEventEntryIDs.Count;
                        // The size of the removal candidate list.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.Deleted = removeEventEntries == null ? 0 : removeEventEntries.Count;
                        // Counts claimed IDs that were never rewritten, one per occurrence. For
                        // example, claimed [5, 7, 9] with updated [7] gives 2.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.Unchanged = findExistingEventEntryIDs.Count(x => !actualUpdatedEventEntryIDs.Contains(x));
                    }
                    else
                    {
                        // Only a warning is recorded. The success flag on Response is not changed
                        // here.
                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                             TaskType.SaveToLocalDatabase, LogLevel.Error, "No Competitions found in local database so cannot save Event Entry records");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or from SaveChangesAsync is logged through
                // CreateError with the local rodeo ID.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Event Entries:");
                // Success and Message are set on the same Response that may already hold warnings
                // from entries handled before the failure.
                Response.Success = false;
                Response.Message = "Error in Save Event Entries: " + ex.Message.SafeTrim();
            }
            // The same inherited Response carries every warning added above, so callers read both
            // success and warnings from it.
            return Response;
        }
    }
}
