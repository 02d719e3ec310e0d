/*
 * Merges a downloaded active-member list into the local Member table as one step of a rodeo
 * download save. Each downloaded entry is matched to an existing member by a cascade of
 * identifiers, or to a member already created earlier in the same pass, or else a new member is
 * built. Differences are copied onto the matched member and recorded in a match entry with a
 * readable change list. Active members that no download matched are then set inactive rather than
 * deleted. Outside preview mode the new members are added and the unit of work is saved, and the
 * summary counts are filled in.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Jalranor.Common.Enum;
using Jalranor.Common.Util;

using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save step for the active-member list, built on SaveItemBase, which supplies the unit of
    /// work, the Response returned to the caller and CreateError for recording failures.
    /// </summary>
    public class ActiveMemberSaveItem : SaveItemBase, ISaveItem
    {

        /// <summary>
        /// Label for this save step, distinct from the other save items.
        /// </summary>
        public string Description
        {
            get
            {
                return "Active Member List";
            }
        }

        /// <summary>
        /// Fixed position number this item reports through ISaveItem, alongside the other save
        /// items.
        /// </summary>
        public int Order
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// The unit of work is handed to the base class; every query and the final SaveChanges in
        /// Save go through it.
        /// </summary>
        public ActiveMemberSaveItem(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {

        }

        /// <summary>
        /// Returns the base Response in every case, so callers read success or failure from it
        /// rather than from an exception. A cancelled token, or a null or empty ActiveMembers list,
        /// skips all work and leaves the summary counts untouched.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            //Get all current Member records
            try
            {
                // Cancellation is checked once here; after that the token is only passed to the
                // member query, so a cancel during the loop does not stop it.
                if (!token.IsCancellationRequested)
                {
                    // An empty list is treated like no download, so no existing member is
                    // deactivated for lack of a match.
                    if ((saveOperationArgs.DownloadedRodeoData.ActiveMembers != null) &&
                        (saveOperationArgs.DownloadedRodeoData.ActiveMembers.Count > 0))
                    {
                        // The PreviewOnly flag is passed to the query helper along with the member
                        // set, with Address and HometownAddress included so the address
                        // comparisons below can read them. The loop edits these same objects in
                        // memory, and outside preview the later SaveChanges writes those edits.
                        List<Member> existingMembers = await EntityQueryHelper.AsNoTrackingIf(this.UnitOfWork.Members
                            .Include(x => x.Address)
                            .Include(x => x.HometownAddress),
                            saveOperationArgs.PreviewOnly)
                            .ToListAsync(token);

                        // Loaded only to turn circuit IDs into names for the "Circuit" change
                        // text.
                        List<Circuit> circuits = await this.UnitOfWork.Circuits.ToListAsync();

                        // Members built during this pass; they are matched again by later
                        // downloads, added to the context before saving, and their count is the
                        // New total.
                        List<Member> newMemberEntries = new List<Member>();

                        // IDs of existing members that some download matched; members missing from
                        // it are deactivated below, and it drives the Unchanged count.
                        List<int> findExistingMemberIDs = new List<int>();

                        // Distinct IDs of members whose values changed or who were deactivated;
                        // its count becomes the Updated total.
                        List<int> actualUpdatedMemberIds = new List<int>();

                        // Read without tracking, so card type rows are only looked up, never
                        // changed by this step.
                        var cardTypeList = await this.UnitOfWork.CardTypes.AsNoTracking().ToListAsync();

                        foreach (var newActiveMember in saveOperationArgs.DownloadedRodeoData.ActiveMembers)
                        {
                            // Collects short change labels for one download, joined into
                            // UpdateDescription if anything changed.
                            List<string> updateList = new List<string>();

                            // One match entry per download is appended to the partial results,
                            // whether the download is new, updated or unchanged.
                            DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Member> nextActiveMemberPartialResult = new DownloadToLocalMatchModel<ScoreService.Entity.ActiveMemberData, Member>()
                            {
                                DownloadedEntry = newActiveMember,
                                DownloadedEntryDescription = PartialDescription.GetPartialDescription(newActiveMember)
                            };

                            // The card type supplies the OrganizationId set on new members and
                            // compared on existing ones.
                            CardType cardType = cardTypeList.FirstOrDefault(x => x.CardTypeId == newActiveMember.CardTypeId);

                            // An unknown CardTypeId falls back to the local SecretarySystem card
                            // type, so its OrganizationId is available. Only when that is missing
                            // too is a bare one built here, whose OrganizationId.Value reads below
                            // throw, and the catch records that as an error for the whole list.
                            if (cardType == null)
                            {
                                cardType = cardTypeList.FirstOrDefault(x => x.CardTypeId == Common.Enum.CardTypeIds.SecretarySystem) ?? new CardType
                                {
                                    CardTypeId = Common.Enum.CardTypeIds.SecretarySystem
                                };
                            }

                            //ZensavanID is the matching criteria
                            Member findMember = newActiveMember.ZensavanId > 0 ? existingMembers.FirstOrDefault(x => x.ZensavanPersonId == newActiveMember.ZensavanId) : null;

                            // Matching runs from strongest key to weakest: ZensavanId, then
                            // ScoreServeId, then MemberNumber with the same card type. Each later
                            // key is tried only if the earlier ones found nothing. For example, a
                            // download with ZensavanId 0 and ScoreServeId 55 skips the first
                            // lookup and matches the member whose ScoreServiceId is 55.
                            if ((findMember == null) && (newActiveMember.ScoreServeId > 0))
                            {
                                findMember = existingMembers.FirstOrDefault(x => x.ScoreServiceId == newActiveMember.ScoreServeId);
                            }

                            if (findMember == null)
                            {
                                findMember = existingMembers.FirstOrDefault(x => x.MemberNumber == newActiveMember.MemberNumber && x.CardTypeId == newActiveMember.CardTypeId);
                            }

                            // Active and SecretarySystem records with the same MemberNumber are
                            // treated as one person, so a number-only match is retried with the
                            // other of these two card types.
                            if ((findMember == null) && (newActiveMember.CardTypeId == CardTypeIds.SecretarySystem))
                            {
                                //Is there already a Secretary member record of ACTIVE member. If so, this is that member.
                                findMember = existingMembers.FirstOrDefault(x => x.MemberNumber == newActiveMember.MemberNumber && x.CardTypeId == CardTypeIds.Active);

                                //Set it to SecretarySystem CardTypeID.
                                if (findMember != null)
                                {
                                    // This card type change happens before the field comparisons,
                                    // which do not compare CardTypeId, so it adds no label to the
                                    // change list on its own.
                                    findMember.CardTypeId = CardTypeIds.SecretarySystem;
                                }
                            }
                            else if ((findMember == null) && (newActiveMember.CardTypeId == CardTypeIds.Active))
                            {
                                //Is there already a Secretary member record of SECRETARY SYSTEM member. If so, this is that member.
                                findMember = existingMembers.FirstOrDefault(x => x.MemberNumber == newActiveMember.MemberNumber && x.CardTypeId == CardTypeIds.SecretarySystem);
                            }

                            // No existing member matched, so the entry is marked new whether it is
                            // joined to an earlier new member or a fresh member is created.
                            if (findMember == null)
                            {
                                // Downloads without a MemberNumber are never joined to a member
                                // created earlier in this loop, so each becomes its own member.
                                findMember = newMemberEntries.FirstOrDefault(x => newActiveMember.MemberNumber.HasValue && x.MemberNumber == newActiveMember.MemberNumber.GetValueOrDefault()
                                    && (x.CardTypeId == newActiveMember.CardTypeId || ((newActiveMember.CardTypeId == CardTypeIds.SecretarySystem ||
                                    newActiveMember.CardTypeId == CardTypeIds.Active) && (x.CardTypeId == CardTypeIds.SecretarySystem || x.CardTypeId == CardTypeIds.Active))));

                                // The in-pass lookup uses the same Active/SecretarySystem pairing
                                // as the existing-member lookup, so two downloads for one number
                                // under those two types produce one new member.
                                if (findMember == null)
                                {
                                    // MemberId 0 marks an unsaved row. Unknown card level and
                                    // credit code, and zero circuit, state and country IDs become
                                    // null, and a missing MemberNumber becomes 0. A ScoreServeId
                                    // that is null or not above zero becomes 0, as does a
                                    // ZensavanId not above zero.
                                    Member newMember = new Member()
                                    {
                                        MemberId = 0,
                                        MemberNumber = newActiveMember.MemberNumber.GetValueOrDefault(),
                                        FirstName = newActiveMember.FirstName,
                                        LastName = newActiveMember.LastName,
                                        MiddleName = newActiveMember.MiddleName,
                                        PublishName = newActiveMember.PublishName,
                                        Nickname = newActiveMember.Nickname,
                                        CardTypeId = newActiveMember.CardTypeId,
                                        OrganizationId = cardType.OrganizationId.Value,
                                        ScoreServiceId = newActiveMember.ScoreServeId > 0 ? newActiveMember.ScoreServeId.Value : 0,
                                        ZensavanPersonId = newActiveMember.ZensavanId > 0 ? newActiveMember.ZensavanId : 0,
                                        CardLevelId = newActiveMember.CardLevelId == CardLevelIds.Unknown ? null : (CardLevelIds?)newActiveMember.CardLevelId,
                                        PaymentOptionId = newActiveMember.CreditCodeId == CreditCodeIds.Unknown ? null : (PaymentOptionIds?)newActiveMember.CreditCodeId,
                                        CircuitId = newActiveMember.CircuitId == 0 ? null : newActiveMember.CircuitId,
                                        Address = new Address
                                        {
                                            City = newActiveMember.City.SafeTrim(),
                                            County = string.Empty,
                                            StateId = newActiveMember.StateId == 0 ? null : (StateIds?)newActiveMember.StateId,
                                            CountryId = newActiveMember.CountryId == 0 ? null : (CountryIds?)newActiveMember.CountryId,
                                        },
                                        HometownAddress = new Address
                                        {
                                            City = newActiveMember.HometownCity.SafeTrim(),
                                            County = string.Empty,
                                            StateId = newActiveMember.HometownStateId == 0 ? null : (StateIds?)newActiveMember.HometownStateId,
                                            CountryId = newActiveMember.HometownCountryId == 0 ? null : (CountryIds?)newActiveMember.HometownCountryId,
                                        },
                                        Active = newActiveMember.IsActive == 1
                                    };

                                    // From here the new member stands in for the match, so the
                                    // shared code after the if/else treats it like a found one.
                                    findMember = newMember;

                                    // Listing it lets later downloads with the same number join
                                    // this member instead of creating another.
                                    newMemberEntries.Add(findMember);
                                }

                                // IsUpdated is not set on this path, so new members do not enter
                                // the Updated count.
                                nextActiveMemberPartialResult.LocalEntry = findMember;
                                nextActiveMemberPartialResult.LocalEntryDescription = PartialDescription.GetPartialDescription(findMember);
                                nextActiveMemberPartialResult.IsNew = true;
                            }
                            else
                            {
                                // Existing match: each field group below is compared against the
                                // trimmed download values, and only groups that differ are
                                // overwritten and labelled.
                                nextActiveMemberPartialResult.LocalEntry = findMember;
                                nextActiveMemberPartialResult.LocalEntryDescription = PartialDescription.GetPartialDescription(findMember);
                                nextActiveMemberPartialResult.IsNew = false;

                                // Recording the ID keeps this member out of the deactivation pass;
                                // a member matched by several downloads is added once per
                                // download.
                                findExistingMemberIDs.Add(findMember.MemberId);

                                // Empty addresses are created so the address comparisons below can
                                // read City, StateId and CountryId without a null check.
                                if (findMember.Address == null)
                                {
                                    findMember.Address = new Address();
                                }

                                if (findMember.HometownAddress == null)
                                {
                                    findMember.HometownAddress = new Address();
                                }

                                // The download's IsActive counts as active only when it equals 1;
                                // any other value means inactive.
                                if (findMember.Active != (newActiveMember.IsActive == 1))
                                {
                                    nextActiveMemberPartialResult.IsUpdated = true;
                                    updateList.Add("Set to " + (newActiveMember.IsActive == 1 ? "Active" : "Inactive"));

                                    findMember.Active = newActiveMember.IsActive == 1;
                                }

                                // Names are compared after trimming the download values, so stored
                                // names that differ only by surrounding spaces from the download
                                // are counted as changed and get trimmed.
                                if ((findMember.FirstName != newActiveMember.FirstName.SafeTrim()) ||
                                    (findMember.LastName != newActiveMember.LastName.SafeTrim()) ||
                                    (findMember.MiddleName != newActiveMember.MiddleName.SafeTrim()) ||
                                    (findMember.PublishName != newActiveMember.PublishName.SafeTrim()) ||
                                    (findMember.Nickname != newActiveMember.Nickname.SafeTrim()) ||
                                    (findMember.OrganizationId != cardType.OrganizationId.Value) ||
                                    (findMember.CardLevelId != (newActiveMember.CardLevelId == CardLevelIds.Unknown ? null : (CardLevelIds?)newActiveMember.CardLevelId)) ||
                                    findMember.ScoreServiceId != newActiveMember.ScoreServeId.GetValueOrDefault() || findMember.ZensavanPersonId != newActiveMember.ZensavanId ||
                                    (findMember.CircuitId != (newActiveMember.CircuitId == 0 ? null : newActiveMember.CircuitId)))
                                {
                                    nextActiveMemberPartialResult.IsUpdated = true;

                                    // All five name fields share the single "Name" label, so the
                                    // text does not say which one changed.
                                    ListUtil.AddIfTrue(updateList, findMember.FirstName != newActiveMember.FirstName.SafeTrim() ||
                                    findMember.LastName != newActiveMember.LastName.SafeTrim() ||
                                    findMember.MiddleName != newActiveMember.MiddleName.SafeTrim() ||
                                    findMember.PublishName != newActiveMember.PublishName.SafeTrim() ||
                                    findMember.Nickname != newActiveMember.Nickname.SafeTrim(), "Name");

                                    ListUtil.AddIfTrue(updateList, findMember.OrganizationId != cardType.OrganizationId.Value, "Organization");
                                    ListUtil.AddIfTrue(updateList, findMember.CardLevelId != (newActiveMember.CardLevelId == CardLevelIds.Unknown ? null : (CardLevelIds?)newActiveMember.CardLevelId), "Card Level");
                                    // ScoreServeId null compares as 0, so a stored ScoreServiceId
                                    // of 0 with a null download value is no change.
                                    ListUtil.AddIfTrue(updateList, findMember.ScoreServiceId != newActiveMember.ScoreServeId.GetValueOrDefault(), $"Database SSID {findMember.ScoreServiceId} to {newActiveMember.ScoreServeId}");
                                    ListUtil.AddIfTrue(updateList, findMember.ZensavanPersonId != newActiveMember.ZensavanId, $"Database ORRID {findMember.ZensavanPersonId} to {newActiveMember.ZensavanId}");
                                    // Circuit IDs are turned into names through the loaded
                                    // circuits; an ID with no circuit falls back to an empty
                                    // Circuit, whose Name prints as blank in the text.
                                    ListUtil.AddIfTrue(updateList, findMember.CircuitId != (newActiveMember.CircuitId == 0 ? null : newActiveMember.CircuitId), $"Circuit {((findMember.CircuitId != 0 ? circuits.FirstOrDefault(x => x.CircuitId == findMember.CircuitId) : null) ?? new Circuit()).Name} to {((newActiveMember.CircuitId != 0 ? circuits.FirstOrDefault(x => x.CircuitId == newActiveMember.CircuitId) : null) ?? new Circuit()).Name}");

                                    findMember.FirstName = newActiveMember.FirstName.SafeTrim();
                                    findMember.LastName = newActiveMember.LastName.SafeTrim();
                                    findMember.MiddleName = newActiveMember.MiddleName.SafeTrim();
                                    findMember.PublishName = newActiveMember.PublishName.SafeTrim();
                                    findMember.Nickname = newActiveMember.Nickname.SafeTrim();
                                    findMember.OrganizationId = cardType.OrganizationId.Value;
                                    findMember.CardLevelId = newActiveMember.CardLevelId == CardLevelIds.Unknown ? null : (CardLevelIds?)newActiveMember.CardLevelId;

                                    // Unlike new-member creation, these IDs are copied as they
                                    // come, with null ScoreServeId stored as 0.
                                    findMember.ScoreServiceId = newActiveMember.ScoreServeId.GetValueOrDefault();
                                    findMember.ZensavanPersonId = newActiveMember.ZensavanId;
                                    findMember.CircuitId = newActiveMember.CircuitId == 0 ? null : newActiveMember.CircuitId;
                                }

                                // The address is compared and replaced as one group; County is
                                // always reset to empty when any of city, state or country
                                // differs.
                                if ((findMember.Address.City != newActiveMember.City.SafeTrim()) || (findMember.Address.StateId != (newActiveMember.StateId == 0 ? null : (StateIds?)newActiveMember.StateId)) ||
                                (findMember.Address.CountryId != (newActiveMember.CountryId == 0 ? null : (CountryIds?)newActiveMember.CountryId)))
                                {
                                    nextActiveMemberPartialResult.IsUpdated = true;

                                    ListUtil.AddIfTrue(updateList, findMember.Address.City != newActiveMember.City.SafeTrim(), "City");
                                    ListUtil.AddIfTrue(updateList, findMember.Address.StateId != (newActiveMember.StateId == 0 ? null : (StateIds?)newActiveMember.StateId), "State");
                                    ListUtil.AddIfTrue(updateList, findMember.Address.CountryId != (newActiveMember.CountryId == 0 ? null : (CountryIds?)newActiveMember.CountryId), "Country");

                                    findMember.Address.City = newActiveMember.City.SafeTrim();
                                    findMember.Address.County = string.Empty;
                                    findMember.Address.StateId = newActiveMember.StateId == 0 ? null : (StateIds?)newActiveMember.StateId;
                                    findMember.Address.CountryId = newActiveMember.CountryId == 0 ? null : (CountryIds?)newActiveMember.CountryId;
                                }

                                // Hometown fields follow the same rules as the main address, with
                                // zero state or country IDs stored as null.
                                if ((findMember.HometownAddress.City != newActiveMember.HometownCity.SafeTrim()) || (findMember.HometownAddress.StateId != (newActiveMember.HometownStateId == 0 ? null : (StateIds?)newActiveMember.HometownStateId)) ||
                                (findMember.HometownAddress.CountryId != (newActiveMember.HometownCountryId == 0 ? null : (CountryIds?)newActiveMember.HometownCountryId)))
                                {
                                    nextActiveMemberPartialResult.IsUpdated = true;

                                    ListUtil.AddIfTrue(updateList, findMember.HometownAddress.City != newActiveMember.HometownCity.SafeTrim(), "Hometown");
                                    ListUtil.AddIfTrue(updateList, findMember.HometownAddress.StateId != (newActiveMember.HometownStateId == 0 ? null : (StateIds?)newActiveMember.HometownStateId), "Hometown state");
                                    ListUtil.AddIfTrue(updateList, findMember.HometownAddress.CountryId != (newActiveMember.HometownCountryId == 0 ? null : (CountryIds?)newActiveMember.HometownCountryId), "Hometown country");

                                    findMember.HometownAddress.City = newActiveMember.HometownCity.SafeTrim();
                                    findMember.HometownAddress.County = string.Empty;
                                    findMember.HometownAddress.StateId = newActiveMember.HometownStateId == 0 ? null : (StateIds?)newActiveMember.HometownStateId;
                                    findMember.HometownAddress.CountryId = newActiveMember.HometownCountryId == 0 ? null : (CountryIds?)newActiveMember.HometownCountryId;
                                }

                                // The labels are joined with ", " only when some group changed, so
                                // unchanged entries keep no description.
                                if (nextActiveMemberPartialResult.IsUpdated)
                                {
                                    nextActiveMemberPartialResult.UpdateDescription = updateList.ToMultiLineString(", ");
                                }
                            }

                            // Appended before deactivation runs, because that pass searches these
                            // entries to add its "Set to Inactive" note.
                            saveOperationArgs.PartialDownloadInfo.ActiveMemberPartial.ActiveMemberEntries.Add(nextActiveMemberPartialResult);

                            // An existing member matched by several downloads is counted as
                            // updated only once.
                            if (nextActiveMemberPartialResult.IsUpdated)
                            {
                                if (!actualUpdatedMemberIds.Contains(findMember.MemberId))
                                {
                                    actualUpdatedMemberIds.Add(findMember.MemberId);
                                }
                            }

                        }

                        //Process deletions of losers
                        //Set to inactive rather than delete, akin to the admin function, since it was deemed safer.
                        List<Member> deleteTheseLosers = existingMembers.Where(x => (!findExistingMemberIDs.Contains(x.MemberId)) && (x.Active == true)).ToList();

                        // Deactivation covers only members that were loaded as active and matched
                        // no download, so members already inactive are left as they are.
                        if ((deleteTheseLosers != null) && (deleteTheseLosers.Count > 0))
                        {
                            // Each such member is set inactive; if some match entry has the same
                            // card type and member number, that entry is pointed at this member
                            // and gets "Set to Inactive" appended to its change text.
                            deleteTheseLosers.ForEach(x =>
                            {
                                //If there was already a match, just update that match.
                                DownloadToLocalMatchModel<ScoreService.Entity.ActiveMemberData, Member> nextActiveMemberPartialResult = saveOperationArgs.PartialDownloadInfo.ActiveMemberPartial.ActiveMemberEntries.FirstOrDefault(y => y.DownloadedEntry.CardTypeId == x.CardTypeId && y.DownloadedEntry.MemberNumber == x.MemberNumber);

                                if (nextActiveMemberPartialResult != null)
                                {
                                    nextActiveMemberPartialResult.LocalEntry = x;
                                    nextActiveMemberPartialResult.LocalEntryDescription = PartialDescription.GetPartialDescription(x);
                                    nextActiveMemberPartialResult.IsUpdated = true;
                                    nextActiveMemberPartialResult.UpdateDescription = (!string.IsNullOrWhiteSpace(nextActiveMemberPartialResult.UpdateDescription) ? nextActiveMemberPartialResult.UpdateDescription + ", " : "") +
                                        "Set to Inactive";
                                }

                                // The member is only marked inactive, not removed, so the Deleted
                                // count below stays zero.
                                x.Active = false;

                                // Deactivated members are counted in Updated, together with
                                // members whose fields changed.
                                if (!actualUpdatedMemberIds.Contains(x.MemberId))
                                {
                                    actualUpdatedMemberIds.Add(x.MemberId);
                                }
                            });
                        }

                        // In preview the new members are never added and SaveChanges is skipped,
                        // so only the partial results and summary reflect the download.
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            //Always part of transaction, if we Preview, no write, just discard uow.
                            if ((newMemberEntries != null) && (newMemberEntries.Count > 0))
                            {
                                // New members are added only here, just before SaveChanges, so
                                // they never appear in the context during preview.
                                this.UnitOfWork.Members.AddRange(newMemberEntries);
                            }

                            // Saves the added members along with the edits made to existing
                            // members during the loop and deactivation.
                            this.UnitOfWork.SaveChanges();
                        }

                        // The summary is filled in preview and real runs alike, so a preview shows
                        // the same counts a save would produce.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.ActiveMembers.PreviewOnly = saveOperationArgs.PreviewOnly;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.ActiveMembers.New = newMemberEntries != null ? newMemberEntries.Count : 0;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.ActiveMembers.Updated = actualUpdatedMemberIds != null ? actualUpdatedMemberIds.Count : 0;
                        // Zero because unmatched members are deactivated and counted as Updated
                        // instead.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.ActiveMembers.Deleted = 0;
                        // Unchanged counts matched existing IDs absent from the updated set, once
                        // for each download that matched them.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.ActiveMembers.Unchanged = findExistingMemberIDs.Count(x => !actualUpdatedMemberIds.Contains(x));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a missing organization on a card type, ends the whole
                // list and is recorded against the current rodeo's ID; edits made before the
                // failure are not saved.
                this.CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Active Member List:");
            }

            // The base Response carries either success or the error recorded above.
            return this.Response;
        }
    }

}
