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

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloads shared application settings, matched by Key, and never deletes local ones.
    /// </summary>
    public class ApplicationSettingDownloader : DownloaderBase<ApplicationSettingModel, ApplicationSetting>
    {
        public ApplicationSettingDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient)
            : base(unitOfWork, downloadApiClient, logApiClient)
        {
            DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction => DownloadAction.All;
        protected override RestoreAction RestoreAction => RestoreAction.ApplicationSetting;

        /// <summary>
        /// Machine settings stay local to each computer and are never overwritten by a download.
        /// </summary>
        public static bool IsMachineSetting(string key)
        {
            // specific fields here to avoid configuring a white or blacklist    
            switch (key) {
                case "UseNfrPointsEntryLayout":
                    return true;
                default:
                    return false;
            }
        }

        protected override bool ShouldProcessSourceItem(ApplicationSettingModel source)
        {
            return !IsMachineSetting(source.Key);
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type> { typeof(RodeoDownloader) };
        }

        #region overrides

        /// <summary>
        /// able to reuse classes up the chain, since application settings have no primary key.
        /// </summary>
        protected override int GetPrimaryKey(ApplicationSetting item)
        {
            // Every setting returns the same key of 0, so matching must rely on
            // GetDestinationItemExpression.
            return 0;
        }

        protected override Expression<Func<ApplicationSetting, bool>> GetDestinationCriteria()
        {
            // Settings are global, so every local row is a candidate for matching regardless of
            // rodeo.
            return c => true;
        }

        /// <summary>
        /// items are unique when Key is the same
        /// </summary>
        protected override Func<ApplicationSetting, bool> GetDestinationItemExpression(ApplicationSettingModel source)
        {
            // returns true if the given settings objects share the same key
            return d => d.Key == source.Key;
        }

        protected override Expression<Func<ApplicationSetting, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // DeleteRecords is false, so no local setting is ever selected for deletion.
            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(ApplicationSettingModel source, ApplicationSetting destination)
        {
            // do standard download procedure steps (map fields)
            var retval = await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                // Key is the matching field, so a row must never be saved without one.
                destination.Key = destination.Key ?? source.Key; // this should never be necessary but just in case, at least populate the field from source
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = "ApplicationSettingDownloader: " + ex.Message;
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.All;
        }

        #endregion
    }
}
