using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Upload.Contracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    /// <summary>
    /// Base for one upload step: each subclass names the steps it depends on, checks its data, and
    /// supplies the items posted for its UploadAction.
    /// </summary>
    public abstract class UploaderBase : IUploader
    {
        protected UploaderBase(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient, UploadAction action)
        {
            UnitOfWork = unitOfWork;
            UploadApiClient = uploadApiClient;
            Dependencies = new List<IUploader>();
            UploadAction = action;
        }

        public abstract List<Type> GetDependencies();

        public abstract Task<ValidationResult> Validate(int rodeoId, UploadType uploadType);

        #region Public Properties

        public Rodeo Rodeo { get; set; }
        public List<IUploader> Dependencies { get; }
        protected IUploadApiClient UploadApiClient { get; }
        protected UploadAction UploadAction { get; private set; }
        protected ISecretarySystemUnitOfWork UnitOfWork { get; set; }

        #endregion Public Properties

        #region Public Methods

        public virtual Task<List<string>> GetValidationErrorsAsync(int rodeoId)
        {
            return Task.FromResult(new List<string>());
        }


        public virtual bool DoUpload()
        {
            return true;
        }

        /// <summary>
        /// Rodeo must be set before this runs, since both log lines and the post read
        /// Rodeo.ZensavanRodeoId. When DoUpload returns false nothing is fetched, posted or logged.
        /// </summary>
        public async Task UploadAsync(int rodeoId, UploadType uploadType, bool finalItem)
        {
            if (DoUpload())
            {
                LoggerService.Instance.Info($"Start {uploadType} for {UploadAction}", Rodeo.ZensavanRodeoId);

                // Items are loaded first so that any temporary ids a subclass fills in are already
                // on the records when they are posted.
                var items = await GetSourceItemsAsync(rodeoId, uploadType);
                UploadApiClient.PostUploadData(Rodeo.ZensavanRodeoId, uploadType, UploadAction, items, finalItem);

                LoggerService.Instance.Info($"Completed {uploadType} for {UploadAction}", Rodeo.ZensavanRodeoId);
            }
        }

        /// <summary>
        /// Iterates through the passed in list (of type T = the ef object type) and
        /// where the ZensavanId property is zero, sets it to the negative value of the primaryKeyPropertyName property.
        /// If the primaryKeyPropertyName is empty, use the EF object type name + "Id"
        /// as the name of the primary key. Primary Key must be an integer type or a string that parses as a number.
        /// </summary>
        /// <typeparam name="T">The Ef object type, e.g. CommitteeMember, EventEntry, etc</typeparam>
        /// <param name="list">The list of items to either setting up for a new upload or sending for an upload</param>
        /// <param name="primaryKeyPropertyName">Optional property name to use to get the primary key for the type</param>
        public virtual void SetZeroZensavanIdsToNegativePrimaryKey<T>(IEnumerable<T> list, string primaryKeyPropertyName = "")
        {
            // A null or empty list is left alone and does not throw, even if the key property name
            // is wrong.
            if (list != null && list.Any())
            {
                if (string.IsNullOrWhiteSpace(primaryKeyPropertyName))
                {
                    // With no name given, the key defaults to the type name plus "Id", so a type
                    // UserSetting would look for UserSettingId.
                    primaryKeyPropertyName = typeof(T).Name + "Id";
                }

                PropertyInfo[] props = typeof(T).GetProperties();
                var zensavanIdProp = props.FirstOrDefault(x => x.Name.Equals("ZensavanId", StringComparison.OrdinalIgnoreCase) && x.CanWrite);
                // Both lookups ignore case, so "key" matches a property named Key.
                var primaryKeyProp = props.FirstOrDefault(x => x.Name.Equals(primaryKeyPropertyName, StringComparison.OrdinalIgnoreCase));
                if (primaryKeyProp == null)
                {
                    throw new Exception($"Unknown primary Key property '{primaryKeyPropertyName}' for type '{typeof(T).Name}' in SetZeroZensavanIdsToNegativePrimaryKey");
                }

                // A type without a settable ZensavanId property (RideResult's is read from its
                // member) is passed over silently, while a missing key property throws above.
                if (zensavanIdProp != null && primaryKeyProp != null)
                {
                    foreach (var item in list)
                    {
                        var zensavanId = (long?)IntegerUtil.ParseNullableDec(zensavanIdProp.GetValue(item)?.ToString());
                        var primaryKey = (long?)IntegerUtil.ParseNullableDec(primaryKeyProp.GetValue(item)?.ToString());
                        // Only records with no ZensavanId (null or 0) and a positive key change.
                        // Records that already hold an id, or whose key is zero, negative or not a
                        // number, stay as they are.
                        if (zensavanId.GetValueOrDefault() == 0 && primaryKey.GetValueOrDefault() > 0)
                        {
                            // The negated key is written in the ZensavanId's own type, because SetValue
                            // needs the exact type. A key of 42 becomes -42, or "-42" for a string
                            // ZensavanId.
                            if (zensavanIdProp.PropertyType == typeof(long) || zensavanIdProp.PropertyType == typeof(long?))
                            {
                                zensavanIdProp.SetValue(item, primaryKey.GetValueOrDefault() * -1);
                            }
                            else if (zensavanIdProp.PropertyType == typeof(int) || zensavanIdProp.PropertyType == typeof(int?))
                            {
                                // The key is cast to int before being negated, so a key above
                                // int.MaxValue wraps instead of throwing.
                                zensavanIdProp.SetValue(item, (int)primaryKey.GetValueOrDefault() * -1);
                            }
                            else if (zensavanIdProp.PropertyType == typeof(short) || zensavanIdProp.PropertyType == typeof(short?))
                            {
                                // The short cast wraps any key above 32767 before it is negated.
                                zensavanIdProp.SetValue(item, (short)((short)primaryKey.GetValueOrDefault() * -1));
                            }
                            else if (zensavanIdProp.PropertyType == typeof(decimal) || zensavanIdProp.PropertyType == typeof(decimal?))
                            {
                                // Decimal keeps the parsed value whole, with no cast to long.
                                var value = IntegerUtil.ParseNullableDec(primaryKeyProp.GetValue(item)?.ToString()).GetValueOrDefault();
                                zensavanIdProp.SetValue(item, value * -1);
                            }
                            else if (zensavanIdProp.PropertyType == typeof(string))
                            {
                                zensavanIdProp.SetValue(item, (primaryKey.GetValueOrDefault() * -1).ToString());
                            }
                            else
                            {
                                throw new Exception($"Unknown type {zensavanIdProp.PropertyType.Name} for ZensavanId property for type {typeof(T).Name} in SetZeroZensavanIdsToNegativePrimaryKey");
                            }
                        }
                    }
                }
            }
        }

        #endregion Public Methods

        #region Protected Methods
        protected abstract Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType);

        #endregion Protected Methods
    }
}
