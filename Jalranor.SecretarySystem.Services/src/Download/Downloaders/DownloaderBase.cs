/*
 * Keeps one kind of local entity in line with records fetched from a web API for a rodeo. A run
 * takes two calls: LoadSourceitems starts the fetch in the background once every dependency
 * downloader has loaded, and Download waits for that fetch, then matches each source record
 * against the local rows chosen by GetDestinationCriteria. Each record is either added as a new
 * row or copied onto its match, and subclass hooks run before the changes are saved. Matches,
 * additions and leftover rows are kept in public lists, so downloaders that depend on this one can
 * map source ids to local keys. A processing or save failure deletes the local rodeo of the run
 * through the rodeo service.
 */
using Jalranor.Common;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Download.Downloaders.Contracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// TSource is the API model whose ZensavanId drives matching and UpdatedIds. TDestination is
    /// the local entity, created with new() for each source item that has no match.
    /// </summary>
    public abstract class DownloaderBase<TSource, TDestination> : IDownloader
        where TSource : ZensavanModelBase
        where TDestination : class, new()
    {
        public abstract List<Type> GetDependencies();

        /// <summary>
        /// The API call uses DownloadAction on a download and RestoreAction on a restore.
        /// RestoreAction.NotApplicable makes AppliesToRestore false, and DownloadAction.ClearData
        /// makes ResetOnBaseDownload true.
        /// </summary>
        protected abstract DownloadAction DownloadAction { get; }
        protected abstract RestoreAction RestoreAction { get; }

        /// <summary>
        /// This key feeds UpdatedIds, AddedIds and the default delete criteria.
        /// </summary>
        protected abstract int GetPrimaryKey(TDestination item);

        private readonly IDownloadApiClient downloadApiClient;
        private readonly ILogWebApiClient logApiClient;

        public bool IsRestore { get; set; }
        /// <summary>
        /// When true, a non-restore run also collects and deletes unmatched rows; when false, that
        /// happens only on a restore.
        /// </summary>
        protected bool DeleteRecords { get; set; }
        protected bool DeleteBeforeDownload { get; set; }
        /// <summary>
        /// A preview run returns SourceItems as DownloadData and neither queries nor changes the
        /// database.
        /// </summary>
        protected virtual bool IsPreviewOnly { get; set; } = false;

        /// <summary>
        /// ResetLookupItems sets these lists to null at the start of each load, except
        /// ItemsToDelete.
        /// </summary>
        public List<TDestination> ItemsToDelete { get; set; }
        public List<TDestination> UnmatchedDestinationItems { get; set; }
        public List<TDestination> NegativeZENSAVANIdDestinationItems { get; set; }
        public List<TDestination> AddedItems { get; set; }
        /// <summary>
        /// SourceRodeoId is the API rodeo id. DestinationRodeoId is the local RodeoId of the Rodeo
        /// whose ZensavanRodeoId equals it, and null when there is none.
        /// </summary>
        public int SourceRodeoId { get; set; }
        public int? DestinationRodeoId { get; set; }

        public DownloaderBase(
            ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logApiClient
            )
        {
            UnitOfWork = unitOfWork;
            this.downloadApiClient = downloadApiClient;
            UpdatedIds = new List<SourceAndDestinationAssociation>();
            Dependencies = new List<IDownloader>();
            this.logApiClient = logApiClient;
        }

        public List<IDownloader> Dependencies { get; }

        public ISecretarySystemUnitOfWork UnitOfWork { get; set; }

        public bool SourceItemsLoaded { get; set; }

        /// <summary>
        /// This is set by the background continuation and cleared by LoadSourceitems and
        /// SetSourceItemsForManualSave; while it is set, Download fails at once.
        /// </summary>
        private Exception sourceItemsLoadException;

        /// <summary>
        /// These are the local keys of rows matched to a source item during Download.
        /// </summary>
        protected List<int> DestinationIds
        {
            get
            {
                return UpdatedIds.Select(i => i.DestinationId).ToList();
            }
        }

        /// <summary>
        /// These are the local keys of rows created during the last Download.
        /// </summary>
        protected List<int> AddedIds
        {
            get
            {
                return AddedItems.Select(i => GetPrimaryKey(i)).ToList();
            }
        }

        /// <summary>
        /// This hook is called by Delete before the listed rows are removed, so a subclass can
        /// remove dependent rows first.
        /// </summary>
        protected virtual void DeleteChildItems(List<TDestination> itemsToDelete)
        {
        }

        /// <summary>
        /// Nothing happens unless this is a restore or DeleteRecords is set, and only when
        /// ItemsToDelete has entries.
        /// </summary>
        public virtual void Delete(bool isRestore)
        {
            if ((!isRestore && !DeleteRecords) || ItemsToDelete == null || !ItemsToDelete.Any())
            {
                return;
            }

            DeleteChildItems(ItemsToDelete);

            // This first save writes the child removals and any pending edits before the parent
            // rows are removed and saved in a second step.
            UnitOfWork.SaveChanges();
            UnitOfWork.Set<TDestination>().RemoveRange(ItemsToDelete);
            UnitOfWork.SaveChanges();
        }

        /// <summary>
        /// Any entity in NegativeZENSAVANIdDestinationItems whose ZensavanId is still negative gets its ZensavanId
        /// set to 0. The list is filled only during Download, so this does nothing unless Download
        /// ran first.
        /// </summary>
        public void ResetNegativeDownloadedZENSAVANIds()
        {
            //This is kind of cheating.  If we don't use the downloader correctly, this wont work.
            //We reset the ZENSAVAN Id to 0.
            if (NegativeZENSAVANIdDestinationItems != null && NegativeZENSAVANIdDestinationItems.Any())
            {
                bool anyIdReset = false;
                foreach (TDestination destinationItem in NegativeZENSAVANIdDestinationItems)
                {
                    // Items not derived from ZensavanEntityBase are skipped.
                    if (destinationItem is ZensavanEntityBase itemWithZensavanId)
                    {
                        if (itemWithZensavanId.ZensavanId < 0)
                        {
                            itemWithZensavanId.ZensavanId = 0;
                            anyIdReset = true;
                        }
                    }
                }

                if (anyIdReset == true)
                {
                    UnitOfWork.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Marks every local row selected by GetDestinationCriteria for deletion, apart from
        /// whatever FilterUnmatchedDestinationItems takes out. Delete then acts on the marked rows
        /// only when given isRestore true or when DeleteRecords is set.
        /// </summary>
        public void LoadExistingDestinationItemsForClearing(int rodeoId)
        {

            ResetLookupItems();
            SourceRodeoId = rodeoId;
            DestinationRodeoId = GetDestinationRodeoId(rodeoId);

            var destinationItems = GetDestinationItems();

            // A separate list is made so the hook can change UnmatchedDestinationItems while it
            // still reads the full destination list; a null result becomes an empty list.
            UnmatchedDestinationItems = new List<TDestination>(destinationItems ?? new List<TDestination>());

            FilterUnmatchedDestinationItems(destinationItems);

            ItemsToDelete = UnmatchedDestinationItems;
        }

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms, until every downloader in Dependencies
        /// reports SourceItemsLoaded, and only then starts the fetch and returns. Dependencies
        /// therefore have to be loaded first or concurrently, or this loop never ends.
        /// </summary>
        public void LoadSourceitems(int rodeoId, DateTime lastDownload, bool isRestore, bool isFullDownload)
        {
            ResetLookupItems();
            IsRestore = isRestore;
            var sw = new Stopwatch();
            sw.Start();
            // The flags are cleared before waiting, so a Download called in the meantime waits for
            // this fetch and does not use an earlier result.
            SourceItemsLoaded = false;
            sourceItemsLoadException = null;
            while (Dependencies.Any(d => d.SourceItemsLoaded == false))
            {
                System.Threading.Thread.Sleep(100);
            }

            // The fetch runs in the background. SourceItemsLoaded is set in the continuation even
            // when the fetch throws, and SourceItems then keeps whatever value it had before. The
            // error is kept so Download can report it.
            Task.Run(() =>
            {
                SourceItems = isRestore ? downloadApiClient.GetRestoreData<TSource>(rodeoId, RestoreAction) : downloadApiClient.GetDownloadData<TSource>(rodeoId, DownloadAction, lastDownload, isFullDownload);
            }).ContinueWith(a =>
            {
                sw.Stop();
                sourceItemsLoadException = a.Exception?.GetBaseException();
                SourceItemsLoaded = true;
            });
        }

        /// <summary>
        /// Maps the flags to a log task type, where isFull is ignored on a restore. For example,
        /// isRestore false, isFull false and beginTask true gives PartialDownloadStart. The type is
        /// posted with the current user's name.
        /// </summary>
        public void LogTask(int rodeoId, bool isRestore, bool isFull, bool beginTask)
        {
            var userName = ApplicationState.CurrentUser.UserName;

            // Every branch below assigns a type, so this 0 is never posted.
            SecSysTaskType taskType = 0;
            if (isRestore)
            {
                if (beginTask)
                {
                    taskType = SecSysTaskType.RestoreStart;
                }
                else
                {
                    taskType = SecSysTaskType.RestoreEnd;
                }
            }
            else
            {

                if (isFull && beginTask)
                {
                    taskType = SecSysTaskType.DownloadStart;
                }
                if (isFull && !beginTask)
                {
                    taskType = SecSysTaskType.DownloadEnd;
                }
                if (!isFull && beginTask)
                {
                    taskType = SecSysTaskType.PartialDownloadStart;
                }
                if (!isFull && !beginTask)
                {
                    taskType = SecSysTaskType.PartialDownloadEnd;
                }
            }

            logApiClient.PostSecSysLog(rodeoId, taskType, userName);
        }

        public List<SourceAndDestinationAssociation> UpdatedIds { get; set; }
        protected ICollection<TSource> SourceItems { get; private set; }
        /// <summary>
        /// This gives an empty sequence when nothing has been loaded.
        /// </summary>
        public IEnumerable<TSource> LoadedSourceItems { get { return SourceItems ?? Enumerable.Empty<TSource>(); } }

        /// <summary>
        /// Supplies source items directly and marks them loaded, so Download proceeds without an
        /// API fetch. The cast throws InvalidCastException if the list is not an
        /// ICollection&lt;TSource&gt;.
        /// </summary>
        public void SetSourceItemsForManualSave(IList items)
        {
            SourceItems = (ICollection<TSource>)items;
            sourceItemsLoadException = null;
            SourceItemsLoaded = true;
        }

        /// <summary>
        /// The supplied records go through the same matching as a full download, so a record that
        /// matches an existing row updates that row.
        /// </summary>
        public async Task<DownloaderResult> DoManualAdd(int rodeoId, IList recordsToAdd)
        {
            SetSourceItemsForManualSave(recordsToAdd);
            return await Download(rodeoId, DateTime.MinValue, false, true);
        }

        /// <summary>
        /// Either LoadSourceitems or SetSourceItemsForManualSave must be called first, because
        /// SourceItemsLoaded starts false and the wait loop below would never end. The returned
        /// result is the last Process result, or the initial success when no item was processed.
        /// </summary>
        public async Task<DownloaderResult> Download(int rodeoId, DateTime lastDownload, bool isRestore, bool isFullDownload)
        {
            while (!SourceItemsLoaded)
            {
                //Wait for the items to be populated via async call
                await Task.Delay(100);
            }

            // A failed fetch fails the run but keeps the local rodeo: nothing of this downloader
            // was saved, and a preview run never touches the database.
            if (sourceItemsLoadException != null)
            {
                LoggerService.Instance.Error(sourceItemsLoadException, null);
                return new DownloaderResult() { Success = false, ErrorMessage = ("Error loading records for " + StringUtil.TitleCase(GetType().Name) + ".\n" + sourceItemsLoadException.GetInnermostException().Message) };
            }

            // These are set here as well because a manual add does not pass through
            // LoadSourceitems.
            SourceRodeoId = rodeoId;
            DestinationRodeoId = GetDestinationRodeoId(rodeoId);
            IsRestore = isRestore;

            var complete = new Stopwatch();
            var sw = new Stopwatch();
            complete.Start();
            sw.Restart();

            var destinationItems = IsPreviewOnly ? null : GetDestinationItems();

            sw.Restart();
            DownloaderResult result = new DownloaderResult { Success = true, Warning = false };

            if (IsPreviewOnly)
            {
                sw.Stop();
                result.DownloadData = SourceItems;
            }
            else
            {
                // When the fetch yields null, nothing is matched or saved, and the run still
                // reports success.
                if (SourceItems != null)
                {
                    if (destinationItems == null)
                    {
                        destinationItems = new List<TDestination>();
                    }

                    // This list starts with every local row and loses each matched one, leaving
                    // the rows that no source item matched.
                    UnmatchedDestinationItems = new List<TDestination>(destinationItems);
                    AddedItems = new List<TDestination>();

                    if (DeleteBeforeDownload)
                    {
                        // There must be children objects which descend from other objects we've downloaded
                        // In order to delete them we need to hydrate the models and then fire off the delete action.
                        ItemsToDelete = UnitOfWork.Set<TDestination>().Where(GetItemsToDeleteCriteria(isRestore)).ToList();
                        // At this point UnmatchedDestinationItems still holds every local row, so
                        // on a restore or with DeleteRecords the criteria select them all.
                        // Otherwise the criteria and Delete select and remove nothing. Clearing
                        // destinationItems then makes every source item an add.
                        Delete(isRestore);
                        destinationItems = new List<TDestination>(); // no items
                    }

                    foreach (TSource sourceItem in SourceItems)
                    {
                        // A skipped source item is never matched, so its local row stays in
                        // UnmatchedDestinationItems.
                        if (ShouldProcessSourceItem(sourceItem))
                        {
                            TDestination destinationItem = FindExistingDestinationItem(destinationItems, sourceItem);

                            if (destinationItem == null)
                            {
                                // Automatic change detection is off only while the new entity is
                                // built and added, and it is turned back on right after.
                                UnitOfWork.Configuration.AutoDetectChangesEnabled = false;
                                destinationItem = new TDestination();
                                Copy(sourceItem, destinationItem);
                                AddItemToRepository(destinationItem);
                                AddedItems.Add(destinationItem);
                                UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
                            }
                            else
                            {
                                // The source-to-local id pair recorded here is what GetDependentId
                                // reads in later downloaders.
                                UnmatchedDestinationItems.Remove(destinationItem);
                                UpdatedIds.Add(new SourceAndDestinationAssociation(sourceItem.ZensavanId, GetPrimaryKey(destinationItem)));
                                Copy(sourceItem, destinationItem);
                            }

                            // Rows whose ZensavanId is negative after the copy are collected for
                            // ResetNegativeDownloadedZENSAVANIds.
                            if (destinationItem is ZensavanEntityBase itemWithZensavanId)
                            {
                                if (itemWithZensavanId.ZensavanId < 0)
                                {
                                    if (NegativeZENSAVANIdDestinationItems == null)
                                    {
                                        NegativeZENSAVANIdDestinationItems = new List<TDestination>();
                                    }
                                    NegativeZENSAVANIdDestinationItems.Add(destinationItem);
                                }
                            }

                            // result is overwritten for each item, so a failure stops the loop at
                            // that item.
                            result = await Process(sourceItem, destinationItem);

                            // A ReturnValue of -99 removes the new or matched entity from the set
                            // and from AddedItems, and the loop goes on with the next item.
                            if (result.ReturnValue == -99)
                            {
                                // Remove item as it is a duplicate, insert the return values and continue.
                                UnitOfWork.Set<TDestination>().Remove(destinationItem);
                                AddedItems.Remove(destinationItem);
                            }

                            if (!result.Success)
                            {
                                // Pending changes are discarded, and GetResult logs the message
                                // and deletes the local rodeo.
                                UnitOfWork.CancelChanges();
                                return GetResult(result.ErrorMessage, rodeoId);
                            }
                        }
                    }

                    if (result.Success)
                    {
                        // The filter hook still receives the full destination list, or an empty
                        // one after DeleteBeforeDownload.
                        FilterUnmatchedDestinationItems(destinationItems);
                    }

                    if (result.Success)
                    {
                        sw.Stop();

                        try
                        {
                            if (isRestore || DeleteRecords)
                            {
                                // These are the local rows whose keys belong to rows no source
                                // item matched. Download only collects them, and removal happens
                                // when Delete is called.
                                ItemsToDelete = UnitOfWork.Set<TDestination>().Where(GetItemsToDeleteCriteria(isRestore)).ToList();

                            }

                            // FinalProcessing runs before the save, so its changes are written by
                            // the same SaveChangesAsync.
                            await FinalProcessing(destinationItems);

                            sw.Restart();

                            try
                            {
                                await UnitOfWork.SaveChangesAsync();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                UnitOfWork.CancelChanges();

                                // A foreign key conflict on the stock reference returns a warning
                                // result instead of an error. GetResult still deletes the local
                                // rodeo in that case.
                                if (ex.GetInnermostException().Message.Contains("FOREIGN KEY constraint \"FK_dbo.EventEntry_dbo.Stock_StockId\". The conflict occurred in database \"SecSysLocal\", table \"dbo.Stock\""))
                                {
                                    //tldr - we can live with this down here.
                                    DownloaderResult stockEventResult = GetResult("Rodeo stock assignment may still be incomplete.  Please try again in 30 minutes.  If the problem persists, please call JALRANOR support.", rodeoId);
                                    stockEventResult.Warning = true;
                                    return stockEventResult;
                                }

                                return GetResult(ex, rodeoId);
                            }
                        }
                        catch (Exception ex)
                        {
                            return GetResult(ex, rodeoId);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Logs the message, resolves IRodeoService through the IoC container and deletes the local
        /// rodeo mapped from the API rodeo id. If no such rodeo exists, Delete receives 0.
        /// </summary>
        private DownloaderResult GetResult(string message, int rodeoId)
        {
            LoggerService.Instance.Error(message, null);
            var rodeoService = IoC.Get<IRodeoService>();
            if (!DestinationRodeoId.HasValue)
            {
                DestinationRodeoId = GetDestinationRodeoId(rodeoId);
            }
            // When no local rodeo has this ZensavanRodeoId, GetValueOrDefault passes 0 to Delete.
            rodeoService.Delete(DestinationRodeoId.GetValueOrDefault());
            return new DownloaderResult() { Success = false, ErrorMessage = message };
        }

        private DownloaderResult GetResult(Exception ex, int rodeoId)
        {
            LoggerService.Instance.Error(ex, null);
            var rodeoService = IoC.Get<IRodeoService>();
            if (!DestinationRodeoId.HasValue)
            {
                DestinationRodeoId = GetDestinationRodeoId(rodeoId);
            }

            rodeoService.Delete(DestinationRodeoId.GetValueOrDefault());
            // Each ". " in the inner message becomes a line break, so "A failed. B" reads "A
            // failed.\nB".
            return new DownloaderResult() { Success = false, ErrorMessage = ("Error processing records for " + StringUtil.TitleCase(GetType().Name) + ".\n" + ex.GetInnermostException().Message.Replace(". ", ".\n")) };
        }

        /// <summary>
        /// Uses reflection to find every subclass of this closed DownloaderBase type in this
        /// assembly and, on this instance, sets to null each public List&lt;T&gt; property whose
        /// type argument lies in the local entity namespace. Inherited lists such as AddedItems and
        /// UnmatchedDestinationItems are included when their element type is in that namespace.
        /// </summary>
        private void ResetLookupItems()
        {
            foreach (var prop in
                Assembly.GetAssembly(typeof(DownloaderBase<TSource, TDestination>)).GetTypes().
                    Where(t => t.IsSubclassOf(typeof(DownloaderBase<TSource, TDestination>))).
                        SelectMany(t => t.GetProperties().
                            Where(m => m.PropertyType.IsGenericType && m.PropertyType.GetGenericTypeDefinition() == typeof(List<>))))
            {
                if (prop.Name == "ItemsToDelete")
                {
                    //Items to delete might be called from the children themselves.
                    //we would prefer to leave the collection intact and just let it append, since we'll need it for parent deletions sometimes.
                    continue;
                }
                if (prop.PropertyType.GetGenericArguments().Any(g => g.Namespace.StartsWith("Jalranor.SecretarySystem.Data.Local.Entity")))
                {
                    prop.SetValue(this, null);
                }
            }
        }

        protected virtual void FilterUnmatchedDestinationItems(IList<TDestination> destinationItems)
        {
        }

        protected virtual async Task FinalProcessing(IList<TDestination> destinationItems)
        {
        }

        /// <summary>
        /// Rodeo rows by default; a downloader whose rows are held once for all rodeos says so.
        /// </summary>
        protected virtual FinalProcessingTypes GetFinalProcessingType()
        {
            return FinalProcessingTypes.RodeoInstanceType;
        }

        /// <summary>
        /// By default each item succeeds, and the result records the downloader's type name.
        /// </summary>
        protected virtual async Task<DownloaderResult> Process(TSource source, TDestination destination)
        {
            return new DownloaderResult() { Success = true, DownloaderType = GetType().Name };
        }

        protected virtual bool ShouldProcessSourceItem(TSource source)
        {

            return true;
        }

        protected virtual void AddItemToRepository(TDestination item)
        {
            UnitOfWork.Set<TDestination>().Add(item);
        }

        /// <summary>
        /// Returns the first local rodeo whose ZensavanRodeoId equals the API id, or null when
        /// there is none.
        /// </summary>
        private int? GetDestinationRodeoId(int rodeoId)
        {
            return UnitOfWork.Rodeos.FirstOrDefault(r => r.ZensavanRodeoId == rodeoId)?.RodeoId;
        }

        /// <summary>
        /// LoadSourceitems waits on every downloader added here.
        /// </summary>
        protected void SetDependency<T>(T item) where T : IDownloader
        {
            Dependencies.Add(item);
        }

        /// <summary>
        /// Download ignores the return value and keeps using the instance it passed, so overrides
        /// must write into destination.
        /// </summary>
        protected virtual TDestination Copy(TSource source, TDestination destination)
        {
            return source.Copy(destination, true);
        }

        /// <summary>
        /// This returns null when no dependency of type T is registered.
        /// </summary>
        protected IDownloader FindDownloader<T>()
            where T : class, IDownloader
        {
            return Dependencies.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// On a restore or with DeleteRecords, this matches the keys of UnmatchedDestinationItems
        /// as captured at call time. Otherwise it returns c =&gt; DeleteRecords, which is false on
        /// that path and so matches nothing.
        /// </summary>
        protected virtual Expression<Func<TDestination, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains(GetPrimaryKey(c));
            }
            else
            {
                return c => DeleteRecords;
            }
        }

        /// <summary>
        /// This scans the list for each source item and returns the first row the match function
        /// accepts.
        /// </summary>
        private TDestination FindExistingDestinationItem(IEnumerable<TDestination> destinationItems, TSource source)
        {
            return destinationItems.FirstOrDefault(GetDestinationItemExpression(source));
        }

        protected virtual Func<TDestination, bool> GetDestinationItemExpression(TSource source)
        {
            // Items that do not derive from ZensavanEntityBase never match, so every source item
            // becomes an add.
            return m => ((m as ZensavanEntityBase)?.ZensavanId == source.ZensavanId);
        }

        protected abstract Expression<Func<TDestination, bool>> GetDestinationCriteria();

        /// <summary>
        /// The query runs at once and returns a materialised list.
        /// </summary>
        private IList<TDestination> GetDestinationItems()
        {
            var destinationCriteria = GetDestinationCriteria();

            return GetDestinationItemsSet().Where(destinationCriteria).ToList();
        }

        protected virtual IQueryable<TDestination> GetDestinationItemsSet()
        {
            var objectSet = ((IObjectContextAdapter)UnitOfWork).ObjectContext.CreateObjectSet<TDestination>();
            // PreserveChanges keeps the current values of tracked entities that have pending
            // edits, while unchanged entities are refreshed from the database.
            objectSet.MergeOption = MergeOption.PreserveChanges;
            return objectSet.AsQueryable();
        }

        private ICollection<TSource> GetSourceItems(DateTime lastDownload, bool isRestore, bool isFullDownload)
        {
            if (!isRestore)
            {
                return downloadApiClient.GetDownloadData<TSource>(SourceRodeoId, DownloadAction, lastDownload, isFullDownload);
            }

            return downloadApiClient.GetRestoreData<TSource>(SourceRodeoId, RestoreAction);
        }

        /// <summary>
        /// Single throws unless exactly one dependency of type T is registered. The result is null
        /// when that dependency recorded no pair for sourceId; for example, a recorded pair (12, 5)
        /// makes GetDependentId&lt;T&gt;(12) return 5.
        /// </summary>
        protected int? GetDependentId<T>(int? sourceId)
            where T : IDownloader
        {
            return Dependencies.OfType<T>().Single().UpdatedIds.FirstOrDefault(i => i.SourceId == sourceId)?.DestinationId;
        }

        /// <summary>
        /// This returns null when there is no dependency of type T or more than one.
        /// </summary>
        protected T GetDependentDownloader<T>() where T : class, IDownloader
        {
            var deps = Dependencies.OfType<T>();
            if (deps != null && deps.Count() == 1)
            {
                return deps.Single();
            }
            return default(T);
        }

        /// <summary>
        /// Reuses the local phone with the same number and type, and otherwise adds a new one. The
        /// model's values are copied onto the phone either way, and the returned entity is tracked
        /// but not saved.
        /// </summary>
        protected async Task<Phone> AddOrUpdatePhoneAsync(PhoneModel model)
        {
            var phone = await UnitOfWork.Phones.FirstOrDefaultAsync(a => a.PhoneNumber == model.PhoneNumber && a.PhoneType == model.PhoneType);

            if (phone == null)
            {
                UnitOfWork.Configuration.AutoDetectChangesEnabled = false;

                phone = new Phone();
                model.Copy(phone, true);
                UnitOfWork.Phones.Add(phone);

                UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
            }
            else
            {
                model.Copy(phone, true);
            }

            return phone;
        }

        public abstract bool AppliesTo(DownloadType type);

        public bool AppliesToRestore()
        {
            return RestoreAction != RestoreAction.NotApplicable;
        }

        public bool ResetOnBaseDownload()
        {
            return DownloadAction == DownloadAction.ClearData;
        }

        /// <summary>
        /// This returns an empty list when no unmatched rows have been collected.
        /// </summary>
        public List<int> GetRestoreItemsToDeleteCriteria()
        {
            return UnmatchedDestinationItems?.Select(x => GetPrimaryKey(x)).ToList() ?? new List<int> { };
        }

        /// <summary>
        /// Matched keys come first, then added keys; duplicates are kept.
        /// </summary>
        public List<int> GetAddedAndUpdatedIds()
        {
            List<int> idList = new List<int>();
            idList.AddRange(UpdatedIds?.Select(x => x.DestinationId) ?? new List<int>());
            idList.AddRange(AddedIds ?? new List<int>());
            return idList;
        }
    }
}
