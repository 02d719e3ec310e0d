namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    #region References

    using Jalranor.Common.Enum;
    using Jalranor.Common.Models;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Contracts.WebApi;
    using Data.Local.Contracts;
    using Data.Local.Entity;
    using Download.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Data.Entity;

    #endregion

    /// <summary>
    /// Download <see cref="ContestantEvent"/> data from ZENSAVAN.
    /// </summary>
    public class ContestantEventDownloader : DownloaderBase<ContestantEventModel, ContestantEvent>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ContestantEventDownloader"/> class.
        /// </summary>
        /// <param name="unitOfWork">An instance of the <see cref="ISecretarySystemUnitOfWork"/> class.</param>
        public ContestantEventDownloader(ISecretarySystemUnitOfWork unitOfWork,
                                         IDownloadApiClient downloadApiClient,
                                         ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient) => DeleteRecords = true;
        #endregion

        #region Properties
        /// <summary>
        /// Cached members of the destination rodeo, filled from the ZENSAVAN person ids of the current
        /// source items.
        /// </summary>
        public List<Member> Members { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="DownloadAction"/> for the downloader.
        /// </summary>
        protected override DownloadAction DownloadAction => DownloadAction.ContestantEvent;

        /// <summary>
        /// Gets the <see cref="RestoreAction"/> for the downloader.
        /// </summary>
        protected override RestoreAction RestoreAction => RestoreAction.ContestantEvent;

        /// <summary>
        /// Processes the source to the destination.
        /// </summary>
        /// <param name="source">An instance of the <see cref="ContestantEventModel"/> class.</param>
        /// <param name="destination">An instance of the <see cref="ContestantEvent"/> class.</param>
        protected override async Task<DownloaderResult> Process(ContestantEventModel source, ContestantEvent destination)
        {
            // Base mapping comes first; the checks below may turn its result into a failure.
            var retval = await base.Process(source, destination);
            // Members must be loaded before the lookup on the next line, otherwise Members is null
            // on the first record.
            await EnsureReferenceDataLoadedAsync();
            // An entry matches a member by ZENSAVAN person id inside the destination rodeo only; the
            // same person in another rodeo does not count.
            var member = Members.FirstOrDefault(m => m.ZensavanPersonId == source.PersonId && m.RodeoId == DestinationRodeoId);

            // An ZensavanId of 0 is rejected even when the member is found, since records are matched
            // to local rows by ZensavanId.
            if(member is null || source.ZensavanId == 0)
            {
                retval.Success = false;
                retval.ErrorMessage = $"ContestantEventDownloader: Member with ZENSAVAN ID of {source.ZensavanId} and member id of {source.PersonId}, was not found";
            }

            try
            {
                // A failed lookup skips the assignment, so member is never dereferenced while
                // null.
                if(retval.Success)
                {
                    destination.MemberId = member.MemberId;
                    // If no destination rodeo is set, RodeoId keeps whatever the base mapping
                    // left, yet the result still counts as a success.
                    if(DestinationRodeoId.HasValue)
                    {
                        destination.RodeoId = DestinationRodeoId.Value;
                    }
                }
            }
            catch(Exception exc)
            {
                Console.Write($"ContestantEventDownloader: " + exc.Message);
                retval.Success = false;
                retval.ErrorMessage = $"ContestantEventDownloader: {exc.Message}";
            }

            return retval;
        }

        /// <summary>
        /// Members must be downloaded before this runs, or every lookup fails.
        /// </summary>
        public override List<Type> GetDependencies()
            => new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
                typeof(MemberDownloader),
                typeof(TeamDownloader)
            };

        protected override int GetPrimaryKey(ContestantEvent item) => item.ContestantEventId;

        /// <summary>
        /// Locates the destination <see cref="ContestantEvent"/> based on the <see cref="ZensavanEntityBase.ZensavanId"/>  
        /// </summary>
        /// <param name="source">Source <see cref="ContestantEventModel"/></param>
        /// <returns>Expression that locates <see cref="ContestantEvent"/> based on <see cref="ZensavanEntityBase"/></returns>
        protected override Func<ContestantEvent, bool> GetDestinationItemExpression(
            ContestantEventModel source) => d => d.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;

        protected override Expression<Func<ContestantEvent, bool>> GetDestinationCriteria() => e => e.RodeoId == DestinationRodeoId;

        /// <summary>
        /// DeleteRecords is set true in the constructor, so deletion always goes by the returned
        /// ContestantEventId list.
        /// </summary>
        protected override Expression<Func<ContestantEvent, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if(isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.ContestantEventId);
            }

            return c => DeleteRecords;
        }
        #endregion

        /// <summary>
        /// Runs only during the initial download.
        /// </summary>
        public override bool AppliesTo(DownloadType type) => type == DownloadType.Initial;

        #region Lookup Data
        /// <summary>
        /// Ensures the members are loaded.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Loading happens only while the cache is empty; if the query returns no members it
            // runs again for the next record.
            if(Members is null || !Members.Any())
            {
                // Person id 0 is left out because it marks an entry with no person, and it would
                // match no member.
                var memberIds = SourceItems.Where(e => e.PersonId != 0).Select(e => e.PersonId);
                // Only members of the destination rodeo whose ZENSAVAN person id appears in the source
                // are loaded, without change tracking.
                var memberTask = UnitOfWork.Members.AsNoTracking().Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();                
                Members = await memberTask;
            }
        }
        #endregion
    }
}
