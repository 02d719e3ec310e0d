/*
 * Loads a rodeo and drives every registered IUploader against it, either collecting validation
 * errors or running the uploads in dependency order. GetUploaders resolves the uploaders from the
 * IoC container once, links each to the instances it depends on, and orders them so that
 * dependencies come first. SetRodeoForUploadersAsync then loads the rodeo and gives it to each
 * uploader, so it must run after GetUploaders has filled the list. The instance keeps state
 * between calls: the cached uploader list, the loaded Rodeo, and the step counter and operation
 * used to build the UpProgressChanged messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Upload.Contracts;
using Jalranor.SecretarySystem.Services.Upload.Events;
using Jalranor.SecretarySystem.Services.WebApi;

namespace Jalranor.SecretarySystem.Services.Upload
{
    public class UploadRunner : IUploadRunner
    {
        public delegate void ProgressChangedEventHandler(object sender, UpProgressEventArgs e);
        public event ProgressChangedEventHandler UpProgressChanged;
        /// <summary>
        /// Used only by OnProgressChanged to serialize raising the event.
        /// </summary>
        private readonly object lockObject = new object();

        public UploadRunner(ISecretarySystemUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }

        /// <summary>
        /// Null until the first GetUploaders call, and kept after that for the life of the runner.
        /// </summary>
        private List<IUploader> Uploaders { get; set; }

        private ISecretarySystemUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// Rodeo loaded and stored so we don't have to look up the rodeo and pass it on.
        /// </summary>
        private Rodeo Rodeo { get; set; }

        /// <summary>
        /// Tells the progress changed event which step we are at
        /// </summary>
        private int CurrentStep { get; set; }

        /// <summary>
        /// Passed on to the IUploader to know if this is an upload or validate run.
        /// </summary>
        private UploadType CurrentOperation { get; set; }

        /// <summary>
        /// Returns 0 until RunAsync or ValidateAsync has loaded the uploaders.
        /// </summary>
        public int UploaderCount()
        {
            if (Uploaders == null)
            {
                return 0;
            }

            return Uploaders.Count();
        }

        public async Task RunAsync(int rodeoId, UploadType uploadType)
        {
            LogWebApiClient client = new LogWebApiClient();

            // First throws when no rodeo has this id, so a bad id fails before any log entry is
            // posted.
            int zensavanRodeoId = UnitOfWork.Rodeos.Where(x => x.RodeoId == rodeoId).First().ZensavanRodeoId;

            // Only validate runs post this extra entry, and it goes out before the start entry.
            if (uploadType == UploadType.Validate)
            {
                //Log validati on separetly so we can track if a validation was completed by the client, because this is a requirement
                await client.PostSecSysLog(zensavanRodeoId, SecSysTaskType.ValidationCompletedResult, ApplicationState.CurrentUser.UserName);
            }

            await client.PostSecSysLog(zensavanRodeoId, SecSysTaskType.ImportFinalStart, ApplicationState.CurrentUser.UserName);
            
            // Reset so that each run counts its progress steps from 1 again.
            CurrentStep = 0;
            CurrentOperation = uploadType;

            GetUploaders();

            // Load Rodeo
            await SetRodeoForUploadersAsync(rodeoId);

            // Pairs each uploader with a flag marking the final one; with 4 uploaders, only index
            // 3 gets isLast true.
            foreach (var item in Uploaders.Select((value, index) => new {value, isLast = index == Uploaders.Count - 1}))
            {
                // Progress is raised before the upload so that listeners see the step that is
                // about to run.
                OnUpProgressChanged(item.value);

                await item.value.UploadAsync(rodeoId, UploadType.Upload, item.isLast);
            }

            await client.PostSecSysLog(zensavanRodeoId, SecSysTaskType.ImportFinalComplete, ApplicationState.CurrentUser.UserName);
        }

        public async Task<ValidationResult> ValidateAsync(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            GetUploaders();

            // Load Rodeo, perform global checks, then retrieve validation errors from each Uploader.
            await SetRodeoForUploadersAsync(rodeoId);
            // Global errors go into the result first. Even when the rodeo is missing, the loop
            // below still asks every uploader to validate.
            await PerformGlobalValidationAsync(result);

            foreach (IUploader uploader in Uploaders)
            {
                // An exception from one uploader becomes a single error line, and the remaining
                // uploaders are still validated.
                try
                {
                    LoggerService.Instance.Audit("Validating uploader: " + uploader.GetType().Name);

                    var validatorResult = await uploader.Validate(rodeoId, uploadType);
                    if (validatorResult.IsValid)
                    {
                        // nothing to add
                        continue;
                    }

                    result.AddErrorRange(validatorResult.ValidationErrors);
                }
                catch (Exception ex)
                {
                    result.AddError("Validation failed for " + GetUploaderName(uploader) + ": " + ex.Message);
                }
            }

            return result;
        }

        private async Task PerformGlobalValidationAsync(ValidationResult result)
        {
            if (Rodeo == null)
            {
                result.AddError("Rodeo not found.");
                return;
            }

            // Passes when the current user is the rodeo's secretary of record, or is admin or
            // staff. A null user always adds the error, and the null check comes first so that
            // MemberNumber is never read on null.
            if (ApplicationState.CurrentUser == null || Rodeo.SecretaryMemberNumber != ApplicationState.CurrentUser.MemberNumber)
            {
                if (ApplicationState.CurrentUser == null || (!ApplicationState.CurrentUser.IsAdmin && !ApplicationState.CurrentUser.IsStaff))
                {
                    result.AddError("You are not the secretary of record for this rodeo, nor are you staff or admin>");
                }
            }

            // At least one ride must exist for the rodeo, or an error is recorded.
            bool hasResults = await UnitOfWork.Rides.AnyAsync(r => r.RodeoId == Rodeo.RodeoId);

            if (!hasResults)
            {
                result.AddError("Rodeo is missing ride results.");
            }
        }

        private async Task SetRodeoForUploadersAsync(int rodeoId)
        {
            // Gives null when no rodeo matches, and that null is still assigned to every uploader.
            Rodeo = await UnitOfWork.Rodeos.SingleOrDefaultAsync(r => r.RodeoId == rodeoId);
            Uploaders.ForEach(u => u.Rodeo = Rodeo);
        }

        /// <summary>
        /// Finds all IUploaders then sorts them by dependencies
        /// </summary>
        private void GetUploaders()
        {
            // A non-empty cached list is reused as-is; a null or empty list is resolved from the
            // container again.
            if (Uploaders != null && Uploaders.Any())
            {
                return;
            }

            List<IUploader> uploaders = IoC.GetAll<IUploader>().ToList();
            SetDependencies(uploaders);
            Uploaders = SortByDependencies(uploaders);
        }

        private string GetUploaderName(IUploader uploader)
        {
            string name = uploader.GetType().Name;

            // 'Secretary_Uploader' to 'Secretary_'. Caller will add text after
            string replaceText = "Uploader";
            // Replace removes every occurrence, so "SecretaryUploader" becomes "Secretary" before
            // title casing.
            if (name.Contains(replaceText))
            {
                name = name.Replace(replaceText, "");
            }

            return StringUtil.TitleCase(name);
        }

        private void OnUpProgressChanged(IUploader currentUploader)
        {
            CurrentStep++;
            string name = GetUploaderName(currentUploader);

            // Caps the counter at the uploader count; with 5 uploaders, a sixth call still reports
            // step 5.
            if (CurrentStep > Uploaders.Count)
            {
                CurrentStep = Uploaders.Count;
            }

            // The message joins the enum name of the current operation with the uploader name, for
            // example "Upload Secretary".
            UpProgressEventArgs args = new UpProgressEventArgs
            {
                CurrentStep = CurrentStep,
                Message = string.Format("{0} {1}", CurrentOperation, name)
            };

            OnProgressChanged(args);
        }

        private void OnProgressChanged(UpProgressEventArgs args)
        {
            lock (lockObject)
            {
                // The handler is copied to a local and checked for null, so the event is raised
                // only when there is a subscriber.
                ProgressChangedEventHandler handler = UpProgressChanged;

                if (handler == null)
                {
                    return;
                }

                handler(this, args);
            }
        }

        private void SetDependencies(List<IUploader> uploaders)
        {
            foreach (var item in uploaders)
            {
                foreach (var dependencyType in item.GetDependencies())
                {
                    // Dependencies are matched by exact runtime type. A declared type with no
                    // registered uploader is skipped, and if two instances share a type, the first
                    // one wins.
                    var dependency = uploaders.FirstOrDefault(d => d.GetType() == dependencyType);

                    if (dependency == null)
                    {
                        continue;
                    }

                    // This changes the uploader instance itself, so the links last as long as the
                    // cached list.
                    item.Dependencies.Add(dependency);
                }
            }
        }

        private List<IUploader> SortByDependencies(List<IUploader> uploaders)
        {
            List<IUploader> tempUploaders = new List<IUploader>();

            // Reorder IUploaders so that their dependencies are handled first.
            // Creates a new list and gets the uploaders with no dependencies out of the old list first.

            // Continues looking for uploaders that have all of their dependencies met.
            // Ensures an IUploader is only added after all of its dependencies have been reordered first.
            // Repeats until all dependencies are met.
            List<IUploader> sortedList = new List<IUploader>();

            // tempUploaders holds the uploaders not yet placed, and the loop ends once it is
            // empty.
            tempUploaders.AddRange(uploaders);

            do
            {
                // Lazily re-evaluated while items are added, so one pass can place a chain. For
                // input [B, A, C], where B needs A and C needs B, pass one adds A, and pass two
                // adds B and then C.
                IEnumerable<IUploader> loaded = uploaders.Where(d => !sortedList.Contains(d) && d.Dependencies.All(dep => sortedList.Contains(dep)));
                foreach (var item in loaded)
                {
                    sortedList.Add(item);
                    tempUploaders.Remove(item);
                }
            }
            while (tempUploaders.Any());

            foreach (var item in sortedList)
            {
                // Writes the final order to the console for inspection.
                System.Console.WriteLine(item.GetType().Name);
            }
            return sortedList;
        }
    }
}
