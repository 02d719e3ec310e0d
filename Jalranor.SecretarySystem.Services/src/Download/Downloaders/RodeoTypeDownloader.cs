/*
 * Downloads rodeo type rule sets and then points the destination rodeo at one of them. Destination
 * rows are chosen from local RodeoTypes whose enum id appears among the source items, and rows are
 * matched by that same id. DeleteRecords is false, so the delete predicate matches nothing.
 * FinalProcessing picks a type with SelectRodeoType and assigns it to the rodeo before the base
 * step runs. RuleSetPayoffMasterDownloader looks up the source items through
 * FindRuleSetInSourceItems.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RodeoTypeDownloader : DownloaderBase<RodeoTypeModel, RodeoType>
    {
        public RodeoTypeDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork,
            downloadApiClient, logWebApiClient)
        {
            // Makes the predicate returned by GetItemsToDeleteCriteria evaluate to false, so
            // existing rodeo types are never deleted by this downloader.
            DeleteRecords = false;
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>
            {
                typeof(RodeoDownloader)
            };
        }

        protected override DownloadAction DownloadAction => DownloadAction.RodeoType;

        protected override RestoreAction RestoreAction => RestoreAction.RodeoType;

        protected override int GetPrimaryKey(RodeoType item)
        {
            // RodeoTypeId is an enum, so the key is its underlying integer value.
            return (int)item.RodeoTypeId;
        }

        protected override Expression<System.Func<RodeoType, bool>> GetDestinationCriteria()
        {
            // Stays empty when there are no source items, and the resulting predicate then matches
            // no rows.
            var rodeoTypeIds = new List<int>();
            if (SourceItems != null && SourceItems.Any())
            {
                // Reads the whole RodeoTypes table into memory and keeps only the source ids that
                // already exist locally. For example, local ids {1, 2} and source ids {2, 3} give
                // [2].
                var rodeoTypeListByEntity = UnitOfWork.RodeoTypes.ToList();
                foreach (var downloadedRodeoType in SourceItems)
                {
                    var entity = rodeoTypeListByEntity.FirstOrDefault(x => x.RodeoTypeId == downloadedRodeoType.RodeoTypeId);
                    if (entity != null)
                    {
                        rodeoTypeIds.Add((int)entity.RodeoTypeId);
                    }
                }
            }
            

            return r => rodeoTypeIds.Contains((int)r.RodeoTypeId);
        }

        protected override Expression<System.Func<RodeoType, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            return c => DeleteRecords;
        }

        protected override System.Func<RodeoType, bool> GetDestinationItemExpression(RodeoTypeModel source)
        {
            return r => r.RodeoTypeId == source.RodeoTypeId;
        }

        public override bool AppliesTo(DownloadType type) => type == DownloadType.RodeoTypes;

        protected override async Task FinalProcessing(IList<RodeoType> destinationItems)
        {
            // Skipped entirely when nothing was downloaded, so the rodeo's type is left unchanged.
            if (SourceItems?.Count > 0)
            {
                var rodeo = UnitOfWork.Rodeos.Include(x=>x.RodeoType).FirstOrDefault(r => r.RodeoId == DestinationRodeoId);

                // Passes the rodeo's current type so that it is kept if the download still
                // contains it.
                var firstRuleSet = SelectRodeoType(rodeo?.RodeoTypeId, SourceItems);

                // Reassigns the rodeo only when the selected rule set differs from its current
                // type. A null selection also passes this test, but the inner check then does
                // nothing.
                if (firstRuleSet == null || rodeo?.RodeoType?.RodeoTypeId != firstRuleSet.RodeoTypeId)
                {
                    if (destinationItems?.Count > 0 && firstRuleSet != null)
                    {
                        var destination = destinationItems.FirstOrDefault(x => x.RodeoTypeId == firstRuleSet.RodeoTypeId) ??
                                               destinationItems.Where(x => x.RodeoTypeId == firstRuleSet.RodeoTypeId).FirstOrDefault();

                        // Sets both the navigation and the key so that the two stay consistent on
                        // the tracked rodeo.
                        if (destination != null && rodeo != null)
                        {
                            rodeo.RodeoType = destination;
                            rodeo.RodeoTypeId = destination.RodeoTypeId;
                        }
                    }
                }
            }

            // The base final step runs after the rodeo's type has been reassigned.
            await base.FinalProcessing(destinationItems);
        }

        /// <summary>
        /// Prefers the source item equal to the rodeo's current type; with no type or Unknown it falls
        /// back to the first source item. For example, a rodeo with no type and sources [A, B] gets
        /// A.
        /// </summary>
        public static RodeoTypeModel SelectRodeoType(RodeoTypeIds? rodeoTypeId, IEnumerable<RodeoTypeModel> sourceItems)
        {
            return rodeoTypeId != null && rodeoTypeId != RodeoTypeIds.Unknown
                ? sourceItems?.FirstOrDefault(x => x.RodeoTypeId == rodeoTypeId)
                : sourceItems?.FirstOrDefault();
        }

        /// <summary>
        /// Matches on the enum id cast to int, unlike the ZensavanId lookup below.
        /// </summary>
        public RodeoTypeModel FindRuleSetInSourceItems(int rodeoTypeid)
        {
            return SourceItems?.FirstOrDefault(x => (int)x.RodeoTypeId == rodeoTypeid);
        }

        /// <summary>
        /// Matches on the central ZensavanId instead of the enum id.
        /// </summary>
        public RodeoTypeModel FindRuleSetInSourceItemsByZensavanId(int rodeoTypeZensavanId)
        {
            return SourceItems?.FirstOrDefault(x => x.ZensavanId == rodeoTypeZensavanId);
        }
    }
}
