/*
 * Downloads per-user settings into the local database, matching each incoming setting to a local
 * row by Key and UserName rather than by primary key. It overrides DownloaderBase hooks: the
 * destination set is unrestricted, GetPrimaryKey returns 0 for every row, and deletion is turned
 * off in the constructor, so the delete predicate selects nothing while that flag stays false.
 * After the base processing, Process fills in a missing Key and a blank UserName from the source.
 * It applies only to rodeo downloads and depends only on RodeoDownloader.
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
using System.Linq.Expressions;
using System.Threading.Tasks;
using EntityUserSetting = Jalranor.SecretarySystem.Data.Local.Entity.UserSetting;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Upserts per-user settings, matching local rows by Key and UserName.
    /// </summary>
    public class UserSettingDownloader : DownloaderBase<UserSettingModel, EntityUserSetting>
    {
        // Interface methods
        #region INITIALIZATION

        public UserSettingDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            this.DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction => DownloadAction.UserSettingsSnapshots; 

        protected override RestoreAction RestoreAction => RestoreAction.UserSetting; 

        public override List<Type> GetDependencies()
        {
            return new List<Type> { typeof(RodeoDownloader) };
        }

        protected override int GetPrimaryKey(EntityUserSetting item)
        {
            // Every row reports key 0, so rows cannot be told apart by this key, and matching
            // relies on Key and UserName below.
            return 0;
        }

        protected override Expression<Func<EntityUserSetting, bool>> GetDestinationCriteria()
        {
            // Every local user setting is in scope; rows are not filtered by rodeo here, even
            // though this downloader applies only to rodeo downloads.
            return c => true;           
        }

        protected override Func<EntityUserSetting, bool> GetDestinationItemExpression(UserSettingModel source)
        {
            // This is an in-memory string comparison, so it is exact and case-sensitive: "Admin"
            // and "admin" are separate rows, and a null Key matches only a null Key.
            return d => d.Key == source.Key && d.UserName == source.UserName;
        }

        protected override Expression<Func<EntityUserSetting, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // The predicate reads DeleteRecords when it is evaluated, not when it is built, so a
            // later change to the flag changes which rows it selects.
            return c => this.DeleteRecords;
        }

        /// <summary>
        /// Fills a missing Key from the source and defaults a blank UserName to the trimmed source
        /// user name, or the empty string.
        /// </summary>
        protected override async Task<DownloaderResult> Process(UserSettingModel source, EntityUserSetting destination)
        {
            DownloaderResult retval = await base.Process(source, destination);
            int? rodeoId = this.DestinationRodeoId;

            try
            {
                // A Key already on the row is kept; only a null one is filled from the source.
                if (destination.Key == null)
                {
                    destination.Key = source.Key;
                }
           
                if (string.IsNullOrWhiteSpace(destination.UserName))
                {
                    // For example, a source name of "  clerk " becomes "clerk", an all-blank one
                    // becomes "", and a null one becomes "", so UserName is not left null here.
                    destination.UserName = source.UserName?.Trim() ?? "";
                }
            }
            catch (Exception e)
            {
                // An exception marks the result failed and overwrites any error message from the
                // base processing with this prefixed one.
                retval.Success = false;
                retval.ErrorMessage = $"UserSettingDownloader: {e.Message}";
            }

            return retval;
        }

        /// <summary>
        /// user settings are rodeo-scoped.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Rodeo;
        }

        #endregion
    }    
}
