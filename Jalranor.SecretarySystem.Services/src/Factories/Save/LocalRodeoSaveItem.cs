/*
 * Copies one downloaded rodeo record onto a local Rodeo entity, creating the entity and its
 * address and main phone when they are missing, and records in the download summary whether the
 * rodeo is new, updated or unchanged. Each group of fields is compared first and only written when
 * some value differs, so Updated becomes 1 only through a real difference. Circuit, organization
 * and rule set are read through the unit of work with AsNoTrackingIf given the PreviewOnly flag.
 * In preview mode the entity in the args is still changed and the summary still filled, but
 * nothing is added or saved. Exceptions go to the inherited CreateError, and the inherited
 * Response is returned.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Entity = Jalranor.SecretarySystem.Data.Local.Entity;
using Enum = Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class LocalRodeoSaveItem : SaveItemBase, ISaveItem
    {

        #region constructors

        public LocalRodeoSaveItem(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        #endregion


        #region interface methods

        public string Description => "Update Rodeo";
        public int Order => 7;

        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Updated is cleared first because every block below only ever sets it to 1, so a
                // value left on the shared summary would otherwise survive a run with no
                // differences.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 0;

                // A missing rodeo becomes a fresh entity that is not yet added; the RodeoId check
                // near the end decides whether it counts as new.
                if (saveOperationArgs.ExistingRodeo == null)
                    saveOperationArgs.ExistingRodeo = new Entity.Rodeo();

                // The name is compared with the trimmed download because the stored name is
                // written trimmed; for example, a download of "  Spring Rodeo " matches a stored
                // "Spring Rodeo" and does not count as a change.
                if (saveOperationArgs.ExistingRodeo.ScoreServiceId != saveOperationArgs.DownloadedRodeoData.RodeoId ||
                    saveOperationArgs.ExistingRodeo.ZensavanRodeoId != saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID ||
                    saveOperationArgs.ExistingRodeo.Name != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.Name) ||
                    saveOperationArgs.ExistingRodeo.StartDate != saveOperationArgs.DownloadedRodeoData.StartDate ||
                    saveOperationArgs.ExistingRodeo.EndDate != saveOperationArgs.DownloadedRodeoData.EndDate ||
                    saveOperationArgs.ExistingRodeo.Number != saveOperationArgs.DownloadedRodeoData.Number)
                {
                    saveOperationArgs.ExistingRodeo.ScoreServiceId = saveOperationArgs.DownloadedRodeoData.RodeoId;
                    saveOperationArgs.ExistingRodeo.ZensavanRodeoId = saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID;
                    saveOperationArgs.ExistingRodeo.Name = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.Name);
                    saveOperationArgs.ExistingRodeo.StartDate = saveOperationArgs.DownloadedRodeoData.StartDate;
                    saveOperationArgs.ExistingRodeo.EndDate = saveOperationArgs.DownloadedRodeoData.EndDate;
                    saveOperationArgs.ExistingRodeo.Number = saveOperationArgs.DownloadedRodeoData.Number;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                // The address is created when absent so the comparisons below can read its fields;
                // a fresh address then differs from any non-empty downloaded value and sets
                // Updated.
                if (saveOperationArgs.ExistingRodeo.Address == null)
                    saveOperationArgs.ExistingRodeo.Address = new Entity.Address();

                // City and PostalCode are compared and copied as downloaded, without SafeTrim,
                // while the address lines and County are trimmed.
                if (saveOperationArgs.ExistingRodeo.Address.AddressLine1 != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.AddressLine1) ||
                    saveOperationArgs.ExistingRodeo.Address.AddressLine2 != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.AddressLine2) ||
                    saveOperationArgs.ExistingRodeo.Address.CountryId != saveOperationArgs.DownloadedRodeoData.CountryId ||
                    saveOperationArgs.ExistingRodeo.Address.StateId != saveOperationArgs.DownloadedRodeoData.StateId ||
                    saveOperationArgs.ExistingRodeo.Address.City != saveOperationArgs.DownloadedRodeoData.City ||
                    saveOperationArgs.ExistingRodeo.Address.County != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.County) ||
                    saveOperationArgs.ExistingRodeo.Address.PostalCode != saveOperationArgs.DownloadedRodeoData.PostalCode)
                {
                    saveOperationArgs.ExistingRodeo.Address.AddressLine1 = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.AddressLine1);
                    saveOperationArgs.ExistingRodeo.Address.AddressLine2 = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.AddressLine2);
                    saveOperationArgs.ExistingRodeo.Address.CountryId = saveOperationArgs.DownloadedRodeoData.CountryId;
                    saveOperationArgs.ExistingRodeo.Address.StateId = saveOperationArgs.DownloadedRodeoData.StateId;
                    saveOperationArgs.ExistingRodeo.Address.City = saveOperationArgs.DownloadedRodeoData.City;
                    saveOperationArgs.ExistingRodeo.Address.County = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.County);
                    saveOperationArgs.ExistingRodeo.Address.PostalCode = saveOperationArgs.DownloadedRodeoData.PostalCode;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                // After this block the secretary fields equal the download, so in the later block
                // that checks them again only PerformancePreference or RodeoType can still differ.
                if (saveOperationArgs.ExistingRodeo.SecretaryMemberNumber != saveOperationArgs.DownloadedRodeoData.SecretaryMemberNumber ||
                    saveOperationArgs.ExistingRodeo.SecretaryName != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.SecretaryName) ||
                    saveOperationArgs.ExistingRodeo.CircuitId != saveOperationArgs.DownloadedRodeoData.PrimaryCircuitId)
                {
                    saveOperationArgs.ExistingRodeo.SecretaryMemberNumber = saveOperationArgs.DownloadedRodeoData.SecretaryMemberNumber;
                    saveOperationArgs.ExistingRodeo.SecretaryName = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.SecretaryName);
                    saveOperationArgs.ExistingRodeo.CircuitId = saveOperationArgs.DownloadedRodeoData.PrimaryCircuitId;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                // The circuit is looked up only when none is attached; an attached circuit is kept
                // even if CircuitId was just changed, and FirstOrDefault leaves it null when no
                // circuit has that id.
                if (saveOperationArgs.ExistingRodeo.Circuit == null)
                {
                    saveOperationArgs.ExistingRodeo.Circuit =
                        UnitOfWork.Circuits.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                            .FirstOrDefault(x => x.CircuitId == saveOperationArgs.DownloadedRodeoData.PrimaryCircuitId);
                }

                // As with the circuit, an attached organization is never replaced, and no
                // organization id is compared here.
                if (saveOperationArgs.ExistingRodeo.Organization == null)
                {
                    saveOperationArgs.ExistingRodeo.Organization =
                        UnitOfWork.Organizations.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                            .FirstOrDefault(x => x.OrganizationId == saveOperationArgs.DownloadedRodeoData.OrganizationId);
                }

                if (saveOperationArgs.ExistingRodeo.MainPhone == null)
                    saveOperationArgs.ExistingRodeo.MainPhone = new Entity.Phone();

                // PhoneType is part of the check, so a phone with the right number but another
                // type is rewritten as Main and counts as an update.
                if (saveOperationArgs.ExistingRodeo.MainPhone.PhoneNumber != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.MainPhone) || saveOperationArgs.ExistingRodeo.MainPhone.PhoneType != Enum.PhoneType.Main)
                {
                    saveOperationArgs.ExistingRodeo.MainPhone.PhoneNumber = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.MainPhone);
                    saveOperationArgs.ExistingRodeo.MainPhone.PhoneType = Enum.PhoneType.Main;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                // The rule set must match the downloaded type; a positive RuleSetVersion also
                // restricts to that version, while null or 0 accepts every version. Matches are
                // ordered in memory by descending version and the first is taken. With versions 3,
                // 5 and 7 stored, version 5 picks 5, null picks 7, and 9 picks nothing. A negative
                // version fails both branches and also yields null.
                var ruleSet =
                    UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                        .Where(x =>
                            x.RuleSetType == saveOperationArgs.DownloadedRodeoData.RuleSetTypeId &&
                            ((saveOperationArgs.DownloadedRodeoData.RuleSetVersion > 0 && x.Version == saveOperationArgs.DownloadedRodeoData.RuleSetVersion.Value) ||
                             (saveOperationArgs.DownloadedRodeoData.RuleSetVersion ?? 0) == 0)
                        )
                        .ToList()
                        .OrderByDescending(x => x.Version)
                        .FirstOrDefault();
                // When no rule set matches, the current one is left in place; the navigation is
                // assigned but the comparison is against the stored RuleSetId.
                if (ruleSet != null && saveOperationArgs.ExistingRodeo.RuleSetId != ruleSet.RuleSetId)
                {
                    saveOperationArgs.ExistingRodeo.RuleSet = ruleSet;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                if (saveOperationArgs.ExistingRodeo.PerformancePreference != saveOperationArgs.DownloadedRodeoData.PerformancePreference ||
                    saveOperationArgs.ExistingRodeo.RodeoTypeId != saveOperationArgs.DownloadedRodeoData.RodeoType ||
                    saveOperationArgs.ExistingRodeo.SecretaryMemberNumber != saveOperationArgs.DownloadedRodeoData.SecretaryMemberNumber ||
                    saveOperationArgs.ExistingRodeo.SecretaryName != StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.SecretaryName))
                {
                    saveOperationArgs.ExistingRodeo.PerformancePreference = saveOperationArgs.DownloadedRodeoData.PerformancePreference;
                    saveOperationArgs.ExistingRodeo.RodeoTypeId = saveOperationArgs.DownloadedRodeoData.RodeoType;
                    saveOperationArgs.ExistingRodeo.SecretaryMemberNumber = saveOperationArgs.DownloadedRodeoData.SecretaryMemberNumber;
                    saveOperationArgs.ExistingRodeo.SecretaryName = StringUtil.SafeTrim(saveOperationArgs.DownloadedRodeoData.SecretaryName);
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 1;
                }

                // A rodeo whose id is zero or below is new: it is added to the unit of work only
                // outside preview, and Updated is reset to 0 so a new rodeo is counted as New
                // rather than also as Updated, even though the field blocks above will have set
                // Updated.
                if (saveOperationArgs.ExistingRodeo.RodeoId <= 0)
                {
                    if (!saveOperationArgs.PreviewOnly)
                        UnitOfWork.Rodeos.Add(saveOperationArgs.ExistingRodeo);

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated = 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.New = 1;
                }
                else
                {
                    // Unchanged is reported only for a rodeo that already has an id and had no
                    // differing group.
                    if (saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Updated == 0)
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.Unchanged = 1;
                }

                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rodeo.PreviewOnly = saveOperationArgs.PreviewOnly;

                // Changes are written only outside preview; in preview they exist only on the
                // in-memory entity held by the args.
                if (!saveOperationArgs.PreviewOnly)
                    await UnitOfWork.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; it is handed to CreateError with the rodeo id and
                // a message prefix, and the caller learns of it through Response.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Local Rodeo:");
            }

            // Response comes from SaveItemBase and is returned on both the success and the error
            // path.
            return Response;
        }

        #endregion
    }
}
