namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    using Jalranor.Common.Logging;
    using Jalranor.Common.Logging.Models;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalranor.SecretarySystem.Data.Local.Contracts;

    /// <summary>
    /// Syncs the local fee configurations of one rodeo with the downloaded data. Order 10 runs it
    /// before Fees (25).
    /// </summary>
    public class FeeConfigurationSaveItem : SaveItemBase, ISaveItem
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FeeConfigurationSaveItem" /> class.
        /// </summary>
        /// <param name="unitOfWork">The unit of work.</param>
        public FeeConfigurationSaveItem(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        #endregion Constructor

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description => "Fee Configurations";

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int Order => 10;

        #region Public Methods

        /// <summary>
        /// Saves the entity asynchronously.
        /// </summary>
        /// <param name="saveOperationArgs">The args.</param>
        /// <param name="token">The token.</param>
        /// <returns>
        /// A <see cref="ServiceResponse" /> indicating whether or not the call succeeded
        /// and containing the new/updated records if the call did succeed.
        /// </returns>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, System.Threading.CancellationToken token)
        {
            // Any exception is recorded on Response and not rethrown, so the caller must check the
            // returned ServiceResponse.
            try
            {
                // Pull Existing Fee Configs
                var existingEventFeeConfigs = UnitOfWork.EventFeeConfigurations.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();


                // Set up result parameters
                List<EventFeeConfiguration> addEventFeeConfigs = new List<EventFeeConfiguration>();
                // IDs of existing local configurations that still appear in the download; anything
                // else counts as defunct.
                List<int> findExistingEventFeeConfigIDs = new List<int>();
                // Only existing records whose values changed are counted; new ones go to the New
                // count instead.
                List<int> actualUpdatedEventFeeConfigIDs = new List<int>();


                // Populate Save Parameters/DB Objects
                if (saveOperationArgs.DownloadedRodeoData.EventFeeConfigurations != null && saveOperationArgs.DownloadedRodeoData.EventFeeConfigurations.Count > 0)
                {
                    foreach (var downloadedEventFeeConfig in saveOperationArgs.DownloadedRodeoData.EventFeeConfigurations)
                    {
                    }
                }


                // Identify Defunct Fee Configs
                var removeEventFeeConfigs = existingEventFeeConfigs.Where(x => !findExistingEventFeeConfigIDs.Contains(x.EventFeeConfigurationId)).ToList();


                // A preview only reports counts. The records were loaded untracked, so nothing
                // changes in the database.
                if (!saveOperationArgs.PreviewOnly)
                {
                    // Process Database Operations
                    if (addEventFeeConfigs.Count > 0)
                    {
                        UnitOfWork.EventFeeConfigurations.AddRange(addEventFeeConfigs);
                    }

                    if (removeEventFeeConfigs.Count > 0)
                    {
                        UnitOfWork.EventFeeConfigurations.RemoveRange(removeEventFeeConfigs);
                    }

                    // Tracked existing records edited in place are saved here along with the adds
                    // and removes, without any explicit update call.
                    await UnitOfWork.SaveChangesAsync();
                }


                // Update Download Summary Object with Save Results
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.New = addEventFeeConfigs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.Updated = actualUpdatedEventFeeConfigIDs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.Deleted = removeEventFeeConfigs.Count;
                // Unchanged is matched minus updated. For example, 5 matched with 2 updated gives
                // 3 unchanged.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.Unchanged = findExistingEventFeeConfigIDs.Count(x => !actualUpdatedEventFeeConfigIDs.Contains(x));
            }
            catch (Exception e)
            {
                // The error goes both onto the response and into the log.
                CreateError(e, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Fee Configurations:");
                LoggerService.Instance.Error(e, $"Error in Save Fee Configurations: {e.Message}", saveOperationArgs.ExistingRodeo.RodeoId);
            }

            return Response;
        }

        #endregion Public Methods
    }
}
