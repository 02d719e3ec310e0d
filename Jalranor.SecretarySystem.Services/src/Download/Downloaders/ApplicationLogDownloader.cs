/*
 * Copies application log entries from the web service into the local database, for the destination
 * rodeo plus entries with no rodeo. Local rows are loaded together with their detail and rodeo,
 * and each incoming entry is matched to a local row by comparing its fields, since log entries are
 * not matched by key. Processing sets the rodeo link and gives every log exactly one detail row,
 * filled from the first source detail. When logs are deleted their details go with them, and
 * leftover local rows are limited to rodeos that appear in the destination set.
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
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class ApplicationLogDownloader : DownloaderBase<ApplicationLogModel, ApplicationLog>
    {
        public ApplicationLogDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient)
            : base(unitOfWork, downloadApiClient, logApiClient)
        {
            DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction => DownloadAction.All;
        protected override RestoreAction RestoreAction => RestoreAction.NotApplicable;

        public override List<Type> GetDependencies()
        {
            // Rodeos are downloaded first because each log's RodeoId and Rodeo navigation point at
            // local rodeo rows.
            return new List<Type> { typeof(RodeoDownloader) };
        }

        #region overrides

        protected override int GetPrimaryKey(ApplicationLog item)
        {
            return item.ApplicationLogId;
        }

        protected override Expression<Func<ApplicationLog, bool>> GetDestinationCriteria()
        {
            // Rows with a null RodeoId are included, so logs not tied to any rodeo are also
            // candidates for matching.
            return c => c.RodeoId == DestinationRodeoId || c.RodeoId == null;
        }

        protected override IQueryable<ApplicationLog> GetDestinationItemsSet()
        {
            // The detail and rodeo are loaded eagerly because matching reads Rodeo.ZensavanRodeoId and
            // deletion removes the detail.
            return base.GetDestinationItemsSet().Include(x => x.ApplicationLogDetail).Include(x => x.Rodeo);
        }

        protected override Func<ApplicationLog, bool> GetDestinationItemExpression(ApplicationLogModel source)
        {
            // Text fields count as equal after trimming, with null treated as empty, so a null
            // Title matches " ". A row without a loaded Rodeo compares null against the source's
            // LogReferencedRodeoId.
            return d => d.Rodeo?.ZensavanRodeoId == source.LogReferencedRodeoId
                        && d.LogLevel == source.LogLevel
                        && d.TaskType == source.TaskType
                        && ((d.Title ?? "").Trim()) == ((source.Title ?? "").Trim())
                        && ((d.UserName ?? "").Trim()) == ((source.UserName ?? "").Trim())
                        && ((d.Message ?? "").Trim()) == ((source.Message ?? "").Trim())
                        && d.Timestamp == source.Timestamp;
        }

        protected override Expression<Func<ApplicationLog, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // DeleteRecords is false from the constructor, so only a restore reaches the id-based
            // criteria built from GetRestoreItemsToDeleteCriteria.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains(c.ApplicationLogId);
            }

            // This evaluates DeleteRecords, which is false here, so outside a restore no row is
            // selected for deletion.
            return c => DeleteRecords;
        }

        /// <summary>
        /// Add ApplicationLogDetails to ApplicationLogs that we are going to delete, as well.
        /// </summary>
        protected override void DeleteChildItems(List<ApplicationLog> itemsToDelete)
        {
            if (itemsToDelete != null && itemsToDelete.Any())
            {
                // Only non-null details are collected, so a log without a detail adds nothing to
                // RemoveRange.
                var childDetails = itemsToDelete.Where(x => x.ApplicationLogDetail != null).Select(x => x.ApplicationLogDetail).ToList();

                if (childDetails != null && childDetails.Any())
                {
                    UnitOfWork.ApplicationLogDetails.RemoveRange(childDetails);
                }
            }
        }

        protected override void FilterUnmatchedDestinationItems(IList<ApplicationLog> destinationItems)
        {
            if (destinationItems != null && destinationItems.Count > 0)
            {
                // Null RodeoIds are mapped to -1 in the id list. Unmatched items with a null, zero
                // or negative RodeoId are always dropped. For example, destination ids {5, null}
                // become {5, -1}; an unmatched row with rodeo 5 is kept, one with 7 is dropped,
                // and one with null is dropped.
                if (UnmatchedDestinationItems?.Count > 0)
                {
                    // all local rodeo ids that we need to check - no point checking a bunch of unimportant zensavanRodeoIds we don't have
                    var rodeoIds = destinationItems.Select(x => x.RodeoId ?? -1).Distinct().ToList();

                    // skip any items that aren't in the rodeo
                    UnmatchedDestinationItems.RemoveAll(z => z.RodeoId.GetValueOrDefault() <= 0 || !rodeoIds.Contains(z.RodeoId.Value));
                }
            }
            else
            {
                // With no destination items, no leftover rows are kept at all.
                UnmatchedDestinationItems?.Clear();
            }
        }

        protected override async Task<DownloaderResult> Process(ApplicationLogModel source, ApplicationLog destination)
        {
            // do standard download procedure steps (map fields)
            var retval = await base.Process(source, destination);

            var userHasValidRodeo = DestinationRodeoId;
            try
            {
                // A positive source RodeoId is replaced by the local DestinationRodeoId, which can
                // itself be null. Zero or null becomes null, so a source value of 12 maps to the
                // local rodeo and a value of 0 leaves the log unlinked.
                destination.RodeoId = (source.RodeoId ?? 0) > 0 ? DestinationRodeoId : null;

                var details = destination.ApplicationLogDetail;
                if (details == null)
                {
                    // intentionally turn this off, as we aren't doing anything with DbSet<ApplicationLog>
                    // and we don't care what attribute changes are detected when SaveChanges() is called.
                    UnitOfWork.Configuration.AutoDetectChangesEnabled = false;

                    details = new ApplicationLogDetail();
                    UnitOfWork.ApplicationLogDetails.Add(details);

                    UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
                }

                destination.ApplicationLogDetail = details;
                destination.ApplicationLogDetail.ApplicationLogId = destination.ApplicationLogId;
                // Only the first source detail is copied. When Details is null or empty, Control,
                // Item, ModifiedText and View all become null.
                destination.ApplicationLogDetail.Control = source.Details?.FirstOrDefault()?.Control;
                destination.ApplicationLogDetail.Item = source.Details?.FirstOrDefault()?.Item;
                destination.ApplicationLogDetail.ModifiedText = source.Details?.FirstOrDefault()?.ModifiedText;
                destination.ApplicationLogDetail.View = source.Details?.FirstOrDefault()?.View;
            }
            catch (Exception ex)
            {
                // normally the base class does this, but because we manipulate the AutoDetectChangesEnabled setting in here we have to
                // reset it if an exception is thrown in this method.
                if (UnitOfWork.Configuration.AutoDetectChangesEnabled == false)
                {
                    UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
                }

                // Field mapping by the base Process may already have run; only the result is
                // marked failed.
                retval.Success = false;
                retval.ErrorMessage = "ApplicationLogDownloader: " + ex.Message;
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Logs are downloaded only during a full download.
            return type == DownloadType.All;
        }

        #endregion
    }
}
