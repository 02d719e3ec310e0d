/*
 * Reads and writes string settings kept as key/value rows in the unit of work's
 * ApplicationSettings set, using the ApplicationSettingType enum name as the key. A read that
 * finds no row saves the enum's default value as a new row and reports Success false. Writes
 * update the matching row or add one. Per-rodeo timestamps for three setting types are each stored
 * as one JSON dictionary from rodeo id to UTC DateTime; GetRodeoDownloadDates reads it and the
 * private SaveRodeoDownloadDate rewrites it whole. Window settings are staged through
 * SetSettingValue and committed with a single save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Data.Entity;
using Newtonsoft.Json;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class ApplicationSettingService : ServiceBase, IApplicationSettingService
    {
        #region GetApplicationSetting

        /// <summary>
        /// Returns the stored value in Result. If no row exists, Result gets the value from
        /// GetEnumValueDefault, that value is saved as a new row, and Success is false so callers
        /// can tell it was not found. Any exception also gives Success false, with the exception
        /// message in Message.
        /// </summary>
        public ServiceResponse<string> GetApplicationSetting(ApplicationSettingType setting)
        {
            var response = new ServiceResponse<string>
            {
                Success = true,
                Message = string.Empty,
                Result = string.Empty,
                Cancelled = false
            };

            try
            {
                var uow = this.UnitOfWork;
                var dbSetting = uow.ApplicationSettings;
                var settingKey = setting.ToString();
                var existing = dbSetting.FirstOrDefault(x => x.Key == settingKey);
                if (existing != null)
                {
                    response.Result = existing.Value;
                    response.Success = true;
                }
                else
                {
                    response.Result = this.GetEnumValueDefault(setting);
                    //Save to database if it doesn't exist there, mark it as false (because it wasn't found) and return default
                    var attribute = new ApplicationSetting
                    {
                        Key = settingKey,
                        Value = response.Result
                    };
                    dbSetting.Add(attribute);
                    uow.SaveChanges();
                    // Success stays false even though the default was saved, so
                    // GetRodeoDownloadDates skips parsing a value that was only just defaulted.
                    response.Success = false;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// SetSettingValue only stages adds or changes on this shared unit of work, so the one
        /// SaveChangesAsync at the end commits all five values together.
        /// </summary>
        public async Task SaveWindowSettings(WindowSettingsModel model)
        {
            var uow = this.UnitOfWork;
            await SetSettingValue(uow, ApplicationSettingType.Top, model.Top);
            await SetSettingValue(uow, ApplicationSettingType.Left, model.Left);
            await SetSettingValue(uow, ApplicationSettingType.WindowWidth, model.Width);
            await SetSettingValue(uow, ApplicationSettingType.WindowHeight, model.Height);
            await SetSettingValue(uow, ApplicationSettingType.WindowState, model.WindowState);

            await uow.SaveChangesAsync();
        }

        public async Task SaveRodeoDownloadDate(int rodeoId)
        {
            await SaveRodeoDownloadDate(rodeoId, ApplicationSettingType.RodeoDownload);
        }

        public async Task SaveRodeoLastTurnoutTradesDownloadDate(int rodeoId)
        {
            await SaveRodeoDownloadDate(rodeoId, ApplicationSettingType.TurnoutsAndTradeListsDownload);
        }

        public async Task SaveRodeoLastTurnoutTradesProcessedDate(int rodeoId)
        {
            await SaveRodeoDownloadDate(rodeoId, ApplicationSettingType.TurnoutsAndTradeListsLastProcessed);
        }

        /// <summary>
        /// Loads the whole dictionary for the given type, sets this rodeo's entry to the current
        /// UTC time and writes the serialised dictionary back over the setting. For example, with
        /// entries for rodeos 5 and 7, saving rodeo 7 replaces only its time and keeps rodeo 5's
        /// entry.
        /// </summary>
        private async Task SaveRodeoDownloadDate(int rodeoId, ApplicationSettingType rodeoDownloadDateType = ApplicationSettingType.RodeoDownload)
        {
            var rodeoSyncDownloadDates = GetRodeoDownloadDates(rodeoDownloadDateType);
            if (rodeoSyncDownloadDates.ContainsKey(rodeoId))
            {
                rodeoSyncDownloadDates[rodeoId] = DateTime.UtcNow;
            }
            else
            {
                rodeoSyncDownloadDates.Add(rodeoId, DateTime.UtcNow);
            }

            var uow = this.UnitOfWork;
            await SetSettingValue(uow, rodeoDownloadDateType, JsonConvert.SerializeObject(rodeoSyncDownloadDates));
            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// Takes the newest time across every rodeo in the RodeoDownload setting, or
        /// DateTime.MinValue when no rodeo has an entry.
        /// </summary>
        public DateTime GetLastDownloadDate()
        {
            var rodeoSyncDownloadDates = GetRodeoDownloadDates();
            if (rodeoSyncDownloadDates.Count > 0)
            {
                return rodeoSyncDownloadDates.Values.Max();
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Uses the RodeoDownload setting and returns DateTime.MinValue when this rodeo has no
        /// entry.
        /// </summary>
        public DateTime GetRodeoDownloadDate(int rodeoId)
        {
            var rodeoSyncDownloadDates = GetRodeoDownloadDates();
            if (!rodeoSyncDownloadDates.ContainsKey(rodeoId))
            {
                return DateTime.MinValue;
            }

            return rodeoSyncDownloadDates[rodeoId];
        }

        /// <summary>
        /// Same lookup as GetRodeoDownloadDate, but against the TurnoutsAndTradeListsDownload
        /// setting.
        /// </summary>
        public DateTime GetRodeoLastTurnoutTradeListDownload(int rodeoId)
        {
            var rodeoSyncDownloadDates = GetRodeoDownloadDates(ApplicationSettingType.TurnoutsAndTradeListsDownload);
            if (!rodeoSyncDownloadDates.ContainsKey(rodeoId))
            {
                return DateTime.MinValue;
            }

            return rodeoSyncDownloadDates[rodeoId];
        }

        /// <summary>
        /// Same lookup against the TurnoutsAndTradeListsLastProcessed setting.
        /// </summary>
        public DateTime GetRodeoLastTurnoutTradeListProcessDate(int rodeoId)
        {
            var rodeoSyncDownloadDates = GetRodeoDownloadDates(ApplicationSettingType.TurnoutsAndTradeListsLastProcessed);
            if (!rodeoSyncDownloadDates.ContainsKey(rodeoId))
            {
                return DateTime.MinValue;
            }

            return rodeoSyncDownloadDates[rodeoId];
        }

        /// <summary>
        /// Returns an empty dictionary when the setting row did not exist, because
        /// GetApplicationSetting then reports Success false. It also returns an empty dictionary
        /// when reading or JSON parsing throws, since the exception is swallowed.
        /// </summary>
        private Dictionary<int, DateTime> GetRodeoDownloadDates(ApplicationSettingType rodeoDownloadDateType = ApplicationSettingType.RodeoDownload)
        {
            var rodeoSyncDownloadDates = new Dictionary<int, DateTime>();
            try
            {
                var datesResult = this.GetApplicationSetting(rodeoDownloadDateType);
                if (datesResult.Success)
                {
                    rodeoSyncDownloadDates = JsonConvert.DeserializeObject<Dictionary<int, DateTime>>(datesResult.Result);
                }
            }
            catch
            {
                //leave it empty
            }

            return rodeoSyncDownloadDates;
        }

        #endregion

        #region SaveApplicationSetting

        /// <summary>
        /// Updates the row for this key or adds a new one, then saves. Result holds the saved
        /// value. A failure gives Success false and the exception message in Message, with no
        /// rethrow.
        /// </summary>
        public async Task<ServiceResponse> SaveApplicationSetting(ApplicationSettingType setting, string value)
        {
            var serviceResponse = new ServiceResponse<string>
            {
                Success = true,
                Message = string.Empty,
                Result = string.Empty,
                Cancelled = false
            };

            try
            {
                var uow = this.UnitOfWork;
                var settingRec = await uow.ApplicationSettings.FirstOrDefaultAsync(x => x.Key == setting.ToString());
                if (settingRec != null)
                {
                    settingRec.Value = value;
                }
                else
                {
                    settingRec = new ApplicationSetting
                    {
                        Key = setting.ToString(),
                        Value = value
                    };
                    uow.ApplicationSettings.Add(settingRec);
                }

                await uow.SaveChangesAsync();
                serviceResponse.Result = settingRec.Value;
                serviceResponse.Success = true;
            }
            catch (Exception ex)
            {
                serviceResponse.Message = ex.Message;
                serviceResponse.Success = false;
            }

            return serviceResponse;
        }

        #endregion

        /// <summary>
        /// Read-only lookup that returns the stored value, or an empty string when there is no row.
        /// Unlike GetApplicationSetting, it never inserts a default and does not catch exceptions.
        /// </summary>
        public string CheckApplicationSetting(ApplicationSettingType setting)
        {
            var resp = "";
            var appSetting = UnitOfWork.ApplicationSettings.FirstOrDefault(x => x.Key == setting.ToString());
            if (appSetting != null)
            {
                resp = appSetting.Value;
            }

            return resp;
        }

        /// <summary>
        /// Stages an add or update without saving, so the caller must call SaveChanges on the same
        /// unit of work. The value is stored through ToString, so a null value throws a
        /// NullReferenceException.
        /// </summary>
        private async Task SetSettingValue(Data.Local.Contracts.ISecretarySystemUnitOfWork uow, ApplicationSettingType type, object value)
        {
            var key = type.ToString();
            var dbSetting = await uow.ApplicationSettings.FirstOrDefaultAsync(s => s.Key == key);

            var valueStr = value.ToString();
            if (dbSetting == null)
            {
                uow.ApplicationSettings.Add(new ApplicationSetting
                {
                    Key = key,
                    Value = valueStr
                });
            }
            else if (dbSetting.Value != valueStr)
            {
                dbSetting.Value = valueStr;
            }
        }
    }
}
