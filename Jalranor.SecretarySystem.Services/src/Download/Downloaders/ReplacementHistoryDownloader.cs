/*
 * Downloads replacement-history records for one destination rodeo and turns their remote member,
 * competition event and team ids into local keys. Process runs the base mapping, loads the
 * reference lists on first use, and fills in the local foreign keys. Once all items are stored,
 * FinalProcessing re-reads the rodeo's records and sets each undo link. It finds the linked
 * records by matching source items with the same predicate that locates destination rows. The
 * reference lists stay in public properties and are reloaded only while they are null or empty.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data.Entity;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class ReplacementHistoryDownloader : DownloaderBase<ReplacementHistoryModel, ReplacementHistory>
    {
        /// <summary>
        /// Members of the destination rodeo whose remote person id appears in a source item, filled
        /// by EnsureReferenceDataLoadedAsync.
        /// </summary>
        public List<Member> Members { get; set; }
        public List<CompetitionEvent> CompetitionEvents { get; set; }
        public List<Team> Teams { get; set; }

        public ReplacementHistoryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With this flag set, GetItemsToDeleteCriteria takes its id-based branch unless a
            // caller clears it.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.ReplacementHistories;
        protected override RestoreAction RestoreAction => RestoreAction.ReplacementHistory;

        public override List<Type> GetDependencies()
        {
            // These downloaders provide the rodeo, members, events and teams whose local ids
            // Process looks up by remote id.
            return new List<Type> { typeof(RodeoDownloader), typeof(MemberDownloader), typeof(CompetitionEventDownloader), typeof(TeamDownloader) };
        }

        protected override int GetPrimaryKey(ReplacementHistory item)
        {
            return item.ReplacementHistoryId;
        }

        protected override Expression<Func<ReplacementHistory, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<ReplacementHistory, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Deletion is limited to the ids that GetRestoreItemsToDeleteCriteria returns.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.ReplacementHistoryId);
            }
            else
            {
                // The lambda reads DeleteRecords when it is evaluated, so it matches every row or
                // none, depending on the flag at that moment.
                return c => DeleteRecords;
            }
        }

        protected override IQueryable<ReplacementHistory> GetDestinationItemsSet()
        {
            // The navigations are loaded because GetDestinationItemExpression compares remote ids
            // through them, and an unloaded navigation would turn each comparison into a null
            // match.
            return base.GetDestinationItemsSet()
                .Include(x => x.Member1)
                .Include(x => x.Member2)
                .Include(x => x.CompetitionEvent)
                .Include(x => x.Team1)
                .Include(x => x.Team2);
        }

        protected override Func<ReplacementHistory, bool> GetDestinationItemExpression(ReplacementHistoryModel source)
        {
            // A row matches only when the rodeo, the replacement time and all five remote ids
            // agree. A null navigation matches only a null source id; for example, Team2 null with
            // source TeamId2 null counts as equal.
            return (d) => d.RodeoId == DestinationRodeoId && d.CompetitionEvent?.ZensavanId == source.CompetitionEventId && d.Member1?.ZensavanPersonId == source.MemberId1 && d.Member2?.ZensavanPersonId == source.MemberId2 && d.ReplacementTime == source.ReplacementTime
                    && d.Team1?.ZensavanId == source.TeamId1 && d.Team2?.ZensavanId == source.TeamId2;

        }

        protected override async Task<DownloaderResult> Process(ReplacementHistoryModel source, ReplacementHistory destination)
        {
            // The base result is returned, with any lookup failure recorded on it.
            var retval = await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                // The lists are built from the whole SourceItems set, so later items reuse them
                // instead of querying again.
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                    destination.RodeoId = rodeoId.Value;
                // Each lookup yields null when the remote id has no local counterpart, which
                // leaves the key empty instead of failing.
                destination.CompetitionEventId = CompetitionEvents?.FirstOrDefault(x => x.ZensavanId == source.CompetitionEventId)?.CompetitionEventId;
                destination.MemberId1 = Members?.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId1)?.MemberId;
                destination.MemberId2 = Members?.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId2)?.MemberId;
                destination.TeamId1 = Teams?.FirstOrDefault(x => x.ZensavanId == source.TeamId1)?.TeamId;
                destination.TeamId2 = Teams?.FirstOrDefault(x => x.ZensavanId == source.TeamId2)?.TeamId;
                // The undo target may not be stored yet, so the link is set later in
                // FinalProcessing.
                destination.UndoReplacementHistoryId = null;

            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = "ReplacementHistoryDownloader: " + ex.Message;
            }
            return retval;
        }

        protected override async Task FinalProcessing(IList<ReplacementHistory> destinationItems)
        {
            // The rodeo's stored records are re-read so the undo links use their current local
            // ids.
            var entities = await UnitOfWork.ReplacementHistories.Where(x => x.RodeoId == DestinationRodeoId).ToListAsync();
            if (entities != null && entities.Any())
            {
                foreach (var originalSourceItem in SourceItems)
                {
                    var originalSource = entities.FirstOrDefault(GetDestinationItemExpression(originalSourceItem));
                    if (originalSource != null)
                    {
                        originalSource.UndoReplacementHistoryId = null;
                        // The source undo pointer holds a remote id. For example, source A with
                        // UndoReplacementHistoryId 7 leads to source B with id 7, then to B's
                        // destination row, and that row's local id is stored on A's row.
                        var sourceUndoReplacement = SourceItems?.FirstOrDefault(x => x.ReplacementHistoryId == originalSourceItem.UndoReplacementHistoryId);
                        if (sourceUndoReplacement != null)
                        {
                            var destinationUndoReplacement = entities.FirstOrDefault(GetDestinationItemExpression(sourceUndoReplacement));
                            if (destinationUndoReplacement != null)
                                originalSource.UndoReplacementHistoryId = destinationUndoReplacement?.ReplacementHistoryId;
                        }
                    }
                }
            }

            // Base final processing runs after the undo links have been set on the loaded
            // entities.
            await base.FinalProcessing(destinationItems);
        }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // A query that returns nothing is repeated on the next call, because an empty list
            // counts as not loaded.
            if (Members == null || !Members.Any())
            {
                // A null MemberId1 passes the != 0 test and is added as 0. Duplicate ids are
                // harmless because Contains only checks membership.
                var ids = SourceItems.Where(e => e.MemberId1 != 0).Select(e => e.MemberId1.GetValueOrDefault()).ToList() 
                    ?? new List<int>();
                var memberIds2 = SourceItems.Where(e => e.MemberId2 != 0).Select(e => e.MemberId2.GetValueOrDefault());
                if (memberIds2 != null && memberIds2.Any())
                    ids.AddRange(memberIds2);

                // The list is read without tracking, since it serves only for id lookups.
                List<Member> members = await UnitOfWork.Members.AsNoTracking().Where(m => ids.Contains(m.ZensavanPersonId) &&
                    m.RodeoId == DestinationRodeoId).ToListAsync();
                Members = members;
            }
            if (CompetitionEvents == null || !CompetitionEvents.Any())
            {
                var ids = SourceItems.Where(e => e.CompetitionEventId != 0)
                    .Select(e => e.CompetitionEventId);

                List<CompetitionEvent> competitionEvents = await UnitOfWork.CompetitionEvents.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId)).ToListAsync();
                CompetitionEvents = competitionEvents;
            }
            if (Teams == null || !Teams.Any())
            {
                // Unlike the member ids, null team ids become 0 before the test and are therefore
                // skipped.
                var ids = SourceItems.Where(e => e.TeamId1.GetValueOrDefault() != 0)
                    .Select(e => e.TeamId1.GetValueOrDefault()).ToList()
                    ?? new List<int>();
                var teamIds2 = SourceItems.Where(e => e.TeamId2.GetValueOrDefault() != 0)
                    .Select(e => e.TeamId2.GetValueOrDefault());
                if (teamIds2 != null && teamIds2.Any())
                    ids.AddRange(teamIds2);

                // ZensavanId is nullable on the local team, so null is compared as 0.
                List<Team> teams = await UnitOfWork.Teams.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId ?? 0)).ToListAsync();
                Teams = teams;
            }
        }

        /// <summary>
        /// This downloader applies only to rodeo downloads.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Rodeo;
        }
    }
}
