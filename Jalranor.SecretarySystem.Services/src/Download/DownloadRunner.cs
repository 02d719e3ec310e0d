/*
 * Runs a rodeo download in three passes over a dependency-ordered list of downloaders taken from
 * the IoC container. First each downloader loads its source items, then each saves them, then each
 * deletes outdated data in reverse order. A restore also checks that the stock referenced by
 * entries exists before anything is saved. CurrentStep, CurrentOperation, CurrentDownloader, Items
 * and Downloaders are shared state that each pass resets and that OnProgressChanged reads to build
 * ProgressChanged events. DoManualAdd is separate: it saves caller-supplied records through the
 * first downloader that matches one type.
 */
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Download.Downloaders;
using Jalranor.SecretarySystem.Services.Download.Downloaders.Contracts;
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;


using Jalranor.SecretarySystem.Services.Download.Events;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;


using System.Net.Http;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Download
{
    public class DownloadRunner : IDownloadRunner
    {
        /// <summary>
        /// Counts progress within the current pass. OnProgressChanged increments it and caps it at
        /// Downloaders.Count, and each pass sets it back to 0.
        /// </summary>
        private int CurrentStep { get; set; }
        /// <summary>
        /// Shown as the first word of each progress message. When it contains "Removing", the
        /// downloader name is left out.
        /// </summary>
        private string CurrentOperation { get; set; }
        public IDownloader CurrentDownloader { get; set; }
        /// <summary>
        /// Progress sections sent with each event. The load and delete passes use one section and
        /// the save pass uses two, each sized to Downloaders.Count.
        /// </summary>
        private List<ProgressItem> Items { get; set; }

        /// <summary>
        /// Guards raising ProgressChanged so handlers are invoked one raise at a time.
        /// </summary>
        private readonly object lockObject = new object();
        private ISecretarySystemUnitOfWork UnitOfWork { get; set; }
        private IApplicationSettingService ApplicationSettingService { get; set; }
        private IRodeoService RodeoService { get; set; }

        public List<IDownloader> Downloaders { get; set; }

        public DownloadRunner(ISecretarySystemUnitOfWork unitOfWork,
            IApplicationSettingService applicationSettingService,
            IRodeoService rodeoService)
        {
            UnitOfWork = unitOfWork;
            this.ApplicationSettingService = applicationSettingService;
            this.RodeoService = rodeoService;
        }

        #region ProgressChangedEvent

        public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);

        public event ProgressChangedEventHandler ProgressChanged;

        #endregion

        #region.Public Members

        /// <summary>
        /// Restore run: it uses the restore downloaders, sets no download types, and is never
        /// treated as a full download.
        /// </summary>
        public Task<DownloadRunnerResult> RunRestoreAsync(int rodeoId)
        {
            return RunAsync(rodeoId, true, DateTime.MinValue, null);
        }

        public Task<DownloadRunnerResult> RunAsync(int rodeoId, DateTime lastDownload, List<Jalranor.Common.Enum.DownloadType> downloadTypes)
        {
            return RunAsync(rodeoId, false, lastDownload, downloadTypes);
        }

        #endregion

        /// <summary>
        /// Returns at the first failure with Success false. A null return from the stock check, or
        /// success in every pass, lets the run continue to the end.
        /// </summary>
        private async Task<DownloadRunnerResult> RunAsync(int rodeoId, bool isRestore, DateTime lastDownload, List<Jalranor.Common.Enum.DownloadType> downloadTypes)
        {
            var results = new DownloadRunnerResult
            {
                Success = true,
                ResultSet = new List<DownloaderResult>()
            };

            CurrentStep = 0;
            CurrentOperation = "Downloading";
            lastDownload = DateTime.MinValue;
            // Restore selects the downloaders that apply to restore. A non-empty type list selects
            // those types. A null or empty list selects every downloader except those for None and
            // the two resend types.
            Downloaders = isRestore ? GetRestoreDownloaders() :
                          downloadTypes != null && downloadTypes.Count > 0 ? GetDownloaders(downloadTypes, lastDownload) : GetDownloaders();

            // Full only for a non-restore run whose list is empty or contains Full. For example,
            // an empty list gives true, [Full] gives true, and null gives false.
            bool isFullDownload = !isRestore &&
                                  ((downloadTypes != null && !downloadTypes.Any()) || (downloadTypes != null && downloadTypes.Any(x => x == Jalranor.Common.Enum.DownloadType.Full)));

            Items = new List<ProgressItem>
            {
                new ProgressItem()
                {
                    // The load pass reports one section with one step per downloader.
                    StepCount = Convert.ToDecimal(Downloaders.Count)
                }
            };

            CurrentStep = 0;
            // First() throws if no downloader was selected. The start of the task is logged
            // through the first downloader before any loading.
            CurrentDownloader = Downloaders.First();
            CurrentDownloader.LogTask(rodeoId, isRestore, isFullDownload, true);
            OnProgressChanged();

            // Load pass: the order comes from SortByDependencies, so a downloader's dependencies
            // load before it. Any exception ends the run with the downloader's name in the
            // message.
            foreach (IDownloader downloader in Downloaders)
            {
                try
                {
                    CurrentDownloader = downloader;
                    downloader.LoadSourceitems(rodeoId, lastDownload, isRestore, isFullDownload);
                    OnProgressChanged();
                }
                catch (Exception ex)
                {
                    return BuildResult(downloader, ex);
                }
            }

            if (isRestore)
            {
                // A non-null result means stock was missing and the local rodeo was deleted, so it
                // is returned without saving.
                var stocksCheckResult = await CheckRestoreStockAsync(rodeoId);
                if (stocksCheckResult != null)
                {
                    return stocksCheckResult;
                }
            }

            // The save pass reports two sections, both sized to the downloader count.
            Items = new List<ProgressItem>
            {
                new ProgressItem()
                {
                    StepCount = Convert.ToDecimal(Downloaders.Count)
                },
                new ProgressItem()
                {
                    StepCount = Convert.ToDecimal(Downloaders.Count)
                }
            };

            CurrentOperation = "Saving";
            CurrentStep = 0;
            CurrentDownloader = Downloaders.First();

            foreach (var downloader in Downloaders)
            {
                try
                {
                    CurrentDownloader = downloader;
                    // Each result is added to ResultSet before its success is checked, so a
                    // failing downloader's result is still included when the run stops.
                    DownloaderResult downloaderResult = await downloader.Download(rodeoId, lastDownload, isRestore, isFullDownload);
                    results.ResultSet.Add(downloaderResult);

                    if (downloaderResult.Success)
                    {
                        // The rodeo downloader's ReturnValue becomes the run's RodeoId.
                        if (downloaderResult.DownloaderType == "RodeoDownloader")
                        {
                            results.RodeoId = downloaderResult.ReturnValue;
                        }
                        OnProgressChanged();
                        continue;
                    }
                    else
                    {
                        results.Success = false;
                        results.ErrorMessage = downloaderResult.ErrorMessage;
                        // The first failing downloader's error and warning are copied, and the
                        // downloaders after it never save.
                        results.Warning = downloaderResult.Warning;
                        return results;
                    }
                }
                catch (Exception ex)
                {
                    return BuildResult(downloader, ex);
                }

            }

            if (results.Success)
            {
                CurrentOperation = "Removing outdated data elements";
                CurrentStep = 0;
                // Reversed so that, after dependency ordering, dependents delete their data before
                // the downloaders they depend on.
                Downloaders.Reverse();

                var clearSourceDataDownloaders = new List<Type>();

                // On a full download, the downloaders flagged ResetOnBaseDownload go first. Their
                // types are kept so that only they load existing destination items for clearing.
                // The progress section is resized to the longer list.
                if (isFullDownload)
                {
                    var downloadResetDataDownloaders = GetDownloadResetDataDownloaders();
                    if (downloadResetDataDownloaders != null && downloadResetDataDownloaders.Any())
                    {
                        clearSourceDataDownloaders = downloadResetDataDownloaders.Select(x => x.GetType()).ToList();
                        Downloaders.InsertRange(0, downloadResetDataDownloaders);

                        Items = new List<ProgressItem>
                    {
                        new ProgressItem()
                        {
                            StepCount = Convert.ToDecimal(Downloaders.Count)
                        }
                    };
                    }
                }

                foreach (IDownloader downloader in Downloaders)
                {
                    try
                    {
                        // Only the reset downloaders added above load existing destination items,
                        // and only on a full download.
                        if (isFullDownload && clearSourceDataDownloaders.Contains(downloader.GetType()))
                        {
                            downloader.LoadExistingDestinationItemsForClearing(rodeoId);
                        }

                        downloader.ResetNegativeDownloadedZENSAVANIds();
                        downloader.Delete(isRestore);

                        OnProgressChanged();
                    }
                    catch (Exception ex)
                    {
                        // A failure here reports only the innermost exception message, without the
                        // downloader name, and is not logged here.
                        var message = ex.GetInnermostException().Message;
                        results.Success = false;
                        results.ErrorMessage = message;
                        return results;
                    }
                }

                var progressEventArgs = new ProgressEventArgs
                {
                    CurrentStep = CurrentStep,
                    Sections = Items,
                    Message = "Download complete."
                };

                // The final event keeps the last step count and replaces the step text with a
                // completion message.
                OnProgressChanged(progressEventArgs);

                // CurrentDownloader is the last one handled in the delete pass. It logs the end of
                // the task.
                CurrentDownloader.LogTask(rodeoId, isRestore, isFullDownload, false);

                // The rodeo is marked downloaded and its date saved unless the list has exactly
                // one entry and that entry is a resend type. For example, null, [Full] and
                // [ResendQ10Messages, Full] all save, while [ResendQ40Messages] alone does not.
                if (downloadTypes == null || !downloadTypes.Any(x => x == Jalranor.Common.Enum.DownloadType.ResendQ10Messages || x == Jalranor.Common.Enum.DownloadType.ResendQ40Messages)
                    || downloadTypes?.Count != 1)
                {
                    await RodeoService.MarkRodeoDownloaded(rodeoId);
                    await ApplicationSettingService.SaveRodeoDownloadDate(rodeoId);
                }
            }

            return results;
        }

        /// <summary>
        /// Saves records given by the caller through the first downloader for recordType. Only that
        /// one downloader runs, with no load or delete pass and no progress events.
        /// </summary>
        public async Task<DownloadRunnerResult> DoManualAdd(int rodeoId, Jalranor.Common.Enum.DownloadType recordType, IList recordsToAdd)
        {
            var result = new DownloadRunnerResult { Success = true, ErrorMessage = string.Empty, ResultSet = new List<DownloaderResult>(), RodeoId = rodeoId };

            // The selected downloaders are dependency-sorted, so FirstOrDefault takes the first
            // one in that order.
            List<IDownloader> downloaders = GetDownloaders(new List<Jalranor.Common.Enum.DownloadType> { recordType }, DateTime.Now);
            IDownloader downloader = downloaders?.FirstOrDefault();

            // Source items come from the caller instead of being loaded. The save then runs as
            // non-restore and full, with DateTime.MinValue as the last download.
            downloader.SetSourceItemsForManualSave(recordsToAdd);

            DownloaderResult downloaderResult = await downloader.Download(rodeoId, DateTime.MinValue, false, true);
            result.ResultSet.Add(downloaderResult);

            result.Success = downloaderResult.Success;
            result.ErrorMessage = downloaderResult.ErrorMessage;

            return result;
        }

        /// <summary>
        /// Returns null when the check does not apply or finds nothing missing. Otherwise it logs
        /// the problem, deletes the local copy of the rodeo and returns a failed result.
        /// </summary>
        private async Task<DownloadRunnerResult> CheckRestoreStockAsync(int rodeoId)
        {
            var stockDownloader = Downloaders.OfType<StockDownloader>().FirstOrDefault();
            var eventEntryDownloader = Downloaders.OfType<EventEntryDownloader>().FirstOrDefault();
            var rodeoStockContractorDownloader = Downloaders.OfType<RodeoStockContractorDownloader>().FirstOrDefault();

            // Without both stock and entry downloaders in the restore set there is nothing to
            // compare.
            if (stockDownloader == null || eventEntryDownloader == null)
            {
                return null;
            }

            //Wait for download to complete by checking the SourceItemsLoaded boolean
            while (!stockDownloader.SourceItemsLoaded ||
                   !eventEntryDownloader.SourceItemsLoaded ||
                   rodeoStockContractorDownloader?.SourceItemsLoaded == false)
            {
                await Task.Delay(100); // Check every 100 ms
            }

            var entries = eventEntryDownloader.LoadedSourceItems.ToList();
            // Collects each distinct non-zero stock id that the entries reference.
            var entryStockIds = entries
                .Where(e => e.StockId.HasValue && e.StockId != 0)
                .Select(e => e.StockId.Value)
                .Distinct()
                .ToList();

            // Reads matching local stock without change tracking. Local stock is matched on
            // ZensavanId, not on its local key.
            var destinationStocks = UnitOfWork.Stock
                .AsNoTracking()
                .Where(s => entryStockIds.Contains(s.ZensavanId))
                .ToList();

            // Contractor ids are passed only when the contractor downloader is present; otherwise
            // null is passed.
            var entriesWithMissingStock = RestoreStockCheck.FindEntriesWithMissingStock(stockDownloader.LoadedSourceItems, rodeoStockContractorDownloader?.LoadedSourceItems.Select(c => c.ContractorId).ToList(), entries, destinationStocks);

            if (!entriesWithMissingStock.Any())
            {
                return null;
            }

            var message = RestoreStockCheck.BuildMessage(rodeoId, entriesWithMissingStock);
            LoggerService.Instance.Error(message, rodeoId, entriesWithMissingStock);

            //reset database back to previous state
            int? localRodeoId = UnitOfWork.Rodeos.Where(r => r.ZensavanRodeoId == rodeoId).Select(r => r.RodeoId).FirstOrDefault();
            if (localRodeoId.HasValue)
            {
                await RodeoService.Delete(localRodeoId.Value);
            }

            return new DownloadRunnerResult
            {
                Success = false,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// Logs the full exception. The caller gets a message such as "Name: innermost message",
        /// where the downloader name is added by GetDownloaderName.
        /// </summary>
        private DownloadRunnerResult BuildResult(IDownloader downloader, Exception ex)
        {
            LoggerService.Instance.Error(ex);
            return new DownloadRunnerResult
            {
                Success = false,
                ErrorMessage = $"{GetDownloaderName(downloader)}: {ex.GetInnermostException().Message}"
            };
        }

        /// <summary>
        /// Each call counts one finished step. For example, with 5 downloaders a sixth call still
        /// reports step 5 of 5.
        /// </summary>
        private void OnProgressChanged()
        {
            CurrentStep++;
            var downloaderName = CurrentOperation.Contains("Removing")
                                ? string.Empty
                                : GetDownloaderName(CurrentDownloader);

            if (CurrentStep > Downloaders.Count)
            {
                CurrentStep = Downloaders.Count;     //In case last step counts for more then one step, i.e. Resend download
            }

            var progressEventArgs = new ProgressEventArgs
            {
                CurrentStep = CurrentStep,
                Sections = Items,
                Message = $"{CurrentOperation} {downloaderName} step {CurrentStep} of {Downloaders.Count}."
            };

            OnProgressChanged(progressEventArgs);
        }

        private void OnProgressChanged(ProgressEventArgs args)
        {
            // The handler reference is copied before invoking, so a handler that unsubscribes in
            // between is not called through a stale null check.
            lock (lockObject)
            {
                var progressChanged = ProgressChanged;
                progressChanged?.Invoke(this, args);
            }
        }

        #region.Downloader Methods

        /// <summary>
        /// Removes every occurrence of "Downloader" from the type name before title-casing it. For
        /// example, StockDownloader becomes Stock before StringUtil.TitleCase.
        /// </summary>
        private string GetDownloaderName(IDownloader downloader)
        {
            string name = downloader.GetType().Name;

            const string downloaderText = "Downloader";
            if (name.Contains(downloaderText))
            {
                name = name.Replace(downloaderText, "");
            }

            return StringUtil.TitleCase(name);
        }

        /// <summary>
        /// Downloaders that apply to None are excluded. A downloader that applies to several of the
        /// given types is added once per type.
        /// </summary>
        private List<IDownloader> GetDownloaders(List<Jalranor.Common.Enum.DownloadType> types, DateTime lastDownload)
        {
            List<IDownloader> downloaders = new List<IDownloader>();

            var totalDownloaders = IoC.GetAll<IDownloader>().Where(x => !x.AppliesTo(Jalranor.Common.Enum.DownloadType.None));

            foreach (var type in types)
            {
                downloaders.AddRange(totalDownloaders.Where(x => x.AppliesTo(type)));
            }

            SetDependencies(downloaders);
            return SortByDependencies(downloaders);
        }

        /// <summary>
        /// Used when no types are given. Resend downloaders run only when their type is requested
        /// explicitly.
        /// </summary>
        private List<IDownloader> GetDownloaders()
        {
            var downloaders = IoC.GetAll<IDownloader>()
                                 .Where(x => !x.AppliesTo(Jalranor.Common.Enum.DownloadType.None)
                                          && !x.AppliesTo(Jalranor.Common.Enum.DownloadType.ResendQ10Messages)
                                          && !x.AppliesTo(Jalranor.Common.Enum.DownloadType.ResendQ40Messages))
                                 .ToList();
            SetDependencies(downloaders);
            return SortByDependencies(downloaders);
        }

        private List<IDownloader> GetRestoreDownloaders()
        {
            List<IDownloader> downloaders = new List<IDownloader>();

            var totalDownloaders = IoC.GetAll<IDownloader>();
            downloaders.AddRange(totalDownloaders.Where(x => x.AppliesToRestore()));

            SetDependencies(downloaders);
            return SortByDependencies(downloaders);
        }

        /// <summary>
        /// Not dependency-sorted: the list keeps the order the container returns, and RunAsync puts
        /// it ahead of the reversed list.
        /// </summary>
        private List<IDownloader> GetDownloadResetDataDownloaders()
        {
            var downloaders = IoC.GetAll<IDownloader>()
                                 .Where(x => x.ResetOnBaseDownload())
                                 .ToList();
            return downloaders;
        }

        /// <summary>
        /// Dependencies is cleared on every selected downloader first, so after the second loop it
        /// holds only links to other downloaders in this same list. A dependency type that is not
        /// selected, or that matches the downloader's own type, is ignored.
        /// </summary>
        private void SetDependencies(List<IDownloader> downloaders)
        {
            foreach (var downloader in downloaders)
            {
                downloader.Dependencies.Clear();
            }

            foreach (var downloader in downloaders)
            {
                foreach (var type in downloader.GetDependencies())
                {
                    IDownloader downloaderCheck = downloaders.FirstOrDefault(d => d.GetType() == type);

                    if (downloaderCheck != null && downloaderCheck.GetType() != downloader.GetType())
                    {
                        downloader.Dependencies.Add(downloaderCheck);
                    }
                }
            }
        }

        /// <summary>
        /// Orders the list in rounds: each round appends every downloader whose dependencies are
        /// all already placed. For example, with B having no dependencies, A depending on B, and C
        /// depending on A, the result is B, then A, then C.
        /// </summary>
        private List<IDownloader> SortByDependencies(List<IDownloader> downloaders)
        {
            var remainingList = new List<IDownloader>();
            remainingList.AddRange(downloaders);

            var result = new List<IDownloader>();

            do
            {
                // The candidates are drawn from the full list, filtered by what is already in
                // result, so each round keeps the input order among the downloaders that are
                // ready.
                var availableDownloaders = downloaders.Where(d => !result.Contains(d)
                                               && d.Dependencies.All(dep => result.Contains(dep)))
                                               .ToList();

                if (availableDownloaders.Any())
                {
                    foreach (var availDownloader in availableDownloaders)
                    {
                        result.Add(availDownloader);
                        remainingList.Remove(availDownloader);
                    }
                }
                else    //add remaining entities to the top
                {
                    // When a round finds nothing ready, as with a dependency cycle, all the
                    // remaining downloaders are appended at the end in their current order, which
                    // ends the loop.
                    result.AddRange(remainingList);
                    remainingList.Clear();
                }

            } while (remainingList.Any());

            foreach (var entity in result)
            {
                // Writes the final order to the console, one type name per line.
                Console.WriteLine(entity.GetType().Name);
            }
            return result;
        }



        #endregion
    }
}
