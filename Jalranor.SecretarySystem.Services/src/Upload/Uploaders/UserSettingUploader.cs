/*
 * Feeds user settings into the shared upload path. The base UploadAsync calls GetSourceItemsAsync,
 * which loads the settings untracked and gives each one lacking a ZensavanId a negative id. The
 * base then posts the list under the UserSetting action. The uploader lists no dependencies and
 * its validation reports nothing.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    /// <summary>
    /// Sends every local user setting except the scoreboard update data, giving settings without an
    /// ZensavanId a temporary negative id.
    /// </summary>
    public class UserSettingUploader : UploaderBase
    {
        public UserSettingUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.UserSetting)
        {
        }

        /// <summary>
        /// An empty list, so no other uploader is named as a dependency.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// Always returns an empty ValidationResult.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            return result;
        }

        #region Protected Methods

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            // The query runs here, so the settings are materialized before the ids are rewritten.
            var userSettings = await GetData(rodeoId).ToListAsync();
            // "Key" serves as the primary key name. Since Key is a string, only a key that parses
            // as a positive number gets a negative ZensavanId, and any other key leaves the
            // setting unchanged. The entities come from AsNoTracking, so these ids exist only in
            // the list that is returned.
            SetZeroZensavanIdsToNegativePrimaryKey(userSettings, "Key");
            return userSettings;
        }

        #endregion Protected Methods

        #region Private Methods

        private IQueryable<UserSetting> GetData(int rodeoId)
        {
            // The enum name is produced with ToString and compared against Key, which drops only
            // that one setting.
            return UnitOfWork.UserSettings
                      .AsNoTracking()
                      .Where(a => a.Key != UserSettingType.ScoreboardUpdateData.ToString());
        }

        #endregion Private Methods
    }
}
