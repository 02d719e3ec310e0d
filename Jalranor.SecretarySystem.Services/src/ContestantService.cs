using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// This is for service logic for everything that has to do with contestants
    /// </summary>
    public class ContestantService : ServiceBase, IContestantService
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public ContestantService(IContestantEventService contestantEventService, IFeeMaintenanceService feeMaintenanceService)
        {
            ContestantEventService = contestantEventService;
            FeeMaintenanceService = feeMaintenanceService;
        }

        /// <summary>
        /// Contestant event service dependency
        /// </summary>
        private IContestantEventService ContestantEventService { get; }

        /// <summary>
        /// Fee maintenance service dependency
        /// </summary>
        private IFeeMaintenanceService FeeMaintenanceService { get; }

        /// <summary>
        /// Get a list of contestants at a rodeo
        /// </summary>
        /// <param name="rodeo"></param>
        /// <returns></returns>
        public List<RodeoContestantModel> GetContestantsAtRodeo(Rodeo rodeo)
        {
            var retval = new List<RodeoContestantModel>();

            // Trying to eliminate duplicate entries in the case of multiple member records
            // Join contestant events and member to get something like:
            // ContestantEvent c9/Member RD (1) "Rodeo Dad"
            // ContestantEvent c214/Member IPRA (1) "Rodeo Dad"
            // ContestantEvent c215/Member RD (2) "Child Star"
            // Use a sub IGrouping and choose the first member in the IGrouping to display.
            // Will then get something like:
            // Member RD (1) "Rodeo Dad"
            // Member RD (2) "Child Star"
            var uow = UnitOfWork;
            var contestantEvents = uow.ContestantEvents.OrderBy(c => c.MemberId)
                .Include(c => c.Member)
                .Include(c => c.Member.Circuit)
                .Include(c => c.Event)
                .Where(c => c.RodeoId == rodeo.RodeoId);

            // Grouping on the member entity together with the contestant number gives one group
            // per member and number, and each group holds that member's events. ToList runs the
            // query here, so later steps work on loaded rows.
            var eventGroupings =
                contestantEvents.GroupBy(c => new { c.Member, c.ContestantNumber }, c => c.Event).ToList();

            // Get the circuits and card types
            var circuits = uow.Circuits.ToList();
            var cardTypes = uow.CardTypes.ToList();

            // memberIds is built from the in-memory groupings, so the Contains below turns into a
            // fixed list of ids in the event entry query.
            var memberIds = eventGroupings.Select(ce => ce.Key.Member.MemberId);

            // Now get the EventEntry data. They are read untracked, so each load shows the entries
            // as stored now, also after other services turned out, moved or traded them.
            var eventEntries = uow.EventEntries.AsNoTracking().Include(x => x.TurnoutData)
                                    .Include(x => x.TurnoutData.Event)
                                    .Include(x => x.CompetitionEvent)
                                    .Include(x => x.CompetitionEvent.Competition)
                                    .Where(x => x.RodeoId == rodeo.RodeoId && x.MemberId != null && memberIds.Contains(x.MemberId.Value)).ToList();

            foreach (var c in eventGroupings)
            {
                var contestant = c.Key;

                var rodeoContestant = new RodeoContestantModel
                {
                    Contestant = contestant.Member,
                    ContestantNumber = contestant.ContestantNumber,
                    // The balance the fees dialog shows, read on a pool thread so that a caller
                    // on the UI thread does not wait on the call's own continuations.
                    FeesBalance = Task.Run(() => FeeMaintenanceService.GetFeesForContestant(contestant.Member.MemberId, rodeo, true)).Result.Balance
                };

                // Select the event entries
                rodeoContestant.EventEntryData = eventEntries.Where(ee => ee.MemberId == contestant.Member.MemberId).ToList();

                // The circuit is taken from the list loaded above and set on the member entity, so
                // every contestant gets one without a query per member. The entity is tracked, so
                // a later save in the same unit of work will see this assignment.
                rodeoContestant.Contestant.Circuit = circuits.FirstOrDefault(t => t.CircuitId == contestant.Member.CircuitId);

                // Every event in this member-and-number group goes into the contestant's event
                // list.
                rodeoContestant.ContestantEventList.AddRange(c);

                retval.Add(rodeoContestant);
            }

            // Also get the replacement contestants
            var ids = eventEntries.Select(e => e.MemberId);
            // Replacement contestants only get a row when they have no event entries at this
            // rodeo, so nobody is listed twice. ToList runs the query before Select, which means
            // the models are built in memory and not translated to SQL.
            var replacementRodeoContestants = uow.ReplacementContestants.Include(c => c.Member).Where(c => c.RodeoId == rodeo.RodeoId && !ids.Contains(c.MemberId)).ToList().Select(c =>
                new RodeoContestantModel
                {
                    RodeoId = rodeo.RodeoId,
                    Contestant = c.Member,
                    ContestantEventList = new List<Event>(),
                    ContestantNumber = 0,
                    EventEntryData = new List<EventEntry>()
                });

            // Add the replacement contestants
            retval.AddRange(replacementRodeoContestants);

            // Sort the retval by name (Last, then first)
            retval = retval
                .OrderBy(o => o.Contestant.LastName)
                .ThenBy(o => o.Contestant.FirstName)
                .ToList();

            return retval;
        }

        #region Add/Update

        public void ClearChanges()
        {
            // Refreshing the context collection discards changes that are pending but not yet
            // saved in this unit of work.
            UnitOfWork.RefreshContextCollection();
        }

        /// <summary>
        /// Update a contestant given their modified RodeoContestantModel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task UpdateContestant(RodeoContestantModel model)
        {
            LoggerService.Instance.Audit(string.Format("Updating contestant with id {0}", model.Contestant.MemberId), model);
            var uow = UnitOfWork;

            // A missing member ends with an ApplicationException and nothing is saved.
            var contestant = uow.Members.FirstOrDefault(m => m.MemberId == model.Contestant.MemberId);
            if (contestant == null)
            {
                LoggerService.Instance.Warn(string.Format("Contestant Not found with id: {0}", model.Contestant.MemberId));
                throw new ApplicationException("Contestant not found");
            }

            // Copy the values
            CopyModelToEntity(model, contestant);

            contestant.CardTypeId = model.Contestant.CardTypeId;
            // The contestant number is updated through the contestant event service before the
            // member save below. The two writes are separate steps.
            await ContestantEventService.UpdateContestantNumberAsync(model.RodeoId, model.Contestant.MemberId, model.ContestantNumber);

            await uow.SaveChangesAsync();
        }

        public Task UpdateMemberNickname(Member member)
        {
            LoggerService.Instance.Audit(string.Format("Updating nickname for member with id {0}", member.MemberId), member);
            var uow = UnitOfWork;
            var contestant = uow.Members.FirstOrDefault(m => m.MemberId == member.MemberId);
            if (contestant == null)
            {
                LoggerService.Instance.Warn(string.Format("Contestant Not found with id: {0}", member.MemberId));
                throw new ApplicationException("Contestant not found");
            }
            // Only the nickname is copied from the given member. Every other field stays as it is
            // stored.
            contestant.Nickname = member.Nickname;
            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Add a contestant given their modified ContestantModel
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<Member> AddContestant(int rodeoId, RodeoContestantModel model)
        {
            LoggerService.Instance.Audit(string.Format("Adding contestant with member number {0}", model.Contestant.MemberNumber), model);

            var uow = UnitOfWork;

            if (model == null || model.Contestant == null || model.Contestant.MemberNumber == 0)
            {
                LoggerService.Instance.Warn("Error adding contestant, no member information sent in");
                throw new ApplicationException("Error adding contestant, no member information sent in");
            }

            // Members are copied per rodeo, so only a member with this number in this rodeo blocks
            // the add.
            var contestant = uow.Members
                .FirstOrDefault(m => m.MemberNumber == model.Contestant.MemberNumber && m.RodeoId == rodeoId);


            // Is this member already in this rodeo
            if (contestant != null)
            {
                LoggerService.Instance.Warn(string.Format(
                    "Contestant already found with Member #: {0}, cannot add", model.Contestant.MemberNumber));
                throw new ApplicationException("Member already exists");
            }

            // Copy the values
            contestant = CopyModelToEntity(model, contestant);
            contestant.RodeoId = rodeoId;

            uow.Members.Add(contestant);

            await uow.SaveChangesAsync();

            return contestant;
        }

        /// <summary>
        /// Add a replacement contestant given their modified RodeoContestantModel
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<ReplacementContestant> AddReplacementContestant(int rodeoId, ContestantModel model)
        {
            LoggerService.Instance.Audit(string.Format("Adding replacement contestant with member number {0}", model.MemberNumber), model);

            var uow = UnitOfWork;

            // A replacement needs both a member number and a MemberId, because the new row is
            // keyed on MemberId.
            if (model == null || model == null || model.MemberNumber == 0 || !model.MemberId.HasValue)
            {
                LoggerService.Instance.Warn("Error adding replacement contestant, no member information sent in");
                throw new ApplicationException("Error adding replacement contestant, no member information sent in");
            }

            // An existing replacement row for this member and rodeo is returned unchanged, so a
            // second call does not insert a duplicate.
            var replacement = uow.ReplacementContestants.Where(p => p.MemberId == model.MemberId && p.RodeoId == rodeoId).FirstOrDefault();
            if (replacement != null)
            {
                return replacement; // already added
            }
            var rp = new ReplacementContestant
            {
                MemberId = model.MemberId.Value,
                RodeoId = rodeoId
            };

            uow.ReplacementContestants.Add(rp);

            try
            {
                await uow.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown to the caller.
                LoggerService.Instance.Error("Error adding replacement contestant: " + ex.Message);
                throw ex;
            }

            return rp;
        }

        /// <summary>
        /// Copy the PersonModel to the MemberMaster entity
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="contractPersonnelTypes"></param>
        public static MemberMaster CopyPersonToMemberMaster(PersonModel source, MemberMaster destination, List<ContractPersonnelType> contractPersonnelTypes)
        {
            // A new MemberMaster is created when none is given, so the caller must use the
            // returned object.
            if (destination == null)
            {
                destination = new MemberMaster();
            }

            destination.Active = true;
            destination.ZensavanPersonId = source.ZensavanId;
            destination.PaymentOptionId = source.PaymentOptionId;
            destination.HometownCity = source.HometownCity;
            destination.HometownStateId = source.HometownStateId;

            // Convert permanent individual and district judges to
            // organization and lifetime (a JALRANOR card at the life level is default)
            if (destination.CardLevelId == CardLevelIds.PermanentIndividualJudge ||
                destination.CardLevelId == CardLevelIds.DistrictJudge)
            {
                destination.CardTypeId = destination.OrganizationId == OrganizationIds.JALRANOR ? CardTypeIds.JalranorLifetimePermit : CardTypeIds.IpraLifetimePermit;
            }

            // Error checking, set to default if 0
            if (destination.CardTypeId == CardTypeIds.Unknown)
            {
                if (destination.OrganizationId == OrganizationIds.ICMRA)
                {
                    destination.CardTypeId = CardTypeIds.WmaLifetimeMembership;
                    destination.CardLevelId = CardLevelIds.CardLife;
                }
                else
                {
                    destination.CardTypeId = CardTypeIds.JALRANORCard;
                    destination.CardLevelId = CardLevelIds.CardLife;
                }
            }

            destination.PaymentOptionId = source.PaymentOptionId;
            if (destination.ContractPersonnelTypes == null)
            {
                destination.ContractPersonnelTypes = new List<ContractPersonnelType>();
            }

            // The contract personnel types are cleared and rebuilt, so the source's id list
            // replaces the old set completely.
            destination.ContractPersonnelTypes.Clear();

            if (source != null && source.ContractPersonnelTypeIds.Any())
            {
                // Only ids found in the supplied contractPersonnelTypes list are added. Unknown
                // ids are dropped without an error, and an empty list leaves no types.
                foreach (var contractPersonnelTypeId in source.ContractPersonnelTypeIds)
                {
                    var type = contractPersonnelTypes.FirstOrDefault(c => c.ContractPersonnelTypeId == contractPersonnelTypeId);
                    if (type != null)
                    {
                        destination.ContractPersonnelTypes.Add(type);
                    }
                }
            }

            return destination;
        }

        /// <summary>
        /// Copy a PersonModel into a Member entity (includes RodeoId, not in MemberMaster)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="contractPersonnelTypes"></param>
        /// <param name="rodeoId"></param>
        /// <returns></returns>
        public static Member CopyPersonToMember(PersonModel source, Member destination, List<ContractPersonnelType> contractPersonnelTypes, int? rodeoId)
        {
            var retval = CopyPersonToMemberType(source, destination, contractPersonnelTypes);
            // A null rodeo id is stored as 0.
            retval.RodeoId = rodeoId ?? 0;
            return retval;
        }

        /// <summary>
        /// Copy the PersonModel over to the Member (destination)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="contractPersonnelTypes"></param>
        /// <returns></returns>
        private static Member CopyPersonToMemberType(PersonModel source, Member destination, List<ContractPersonnelType> contractPersonnelTypes)
        {
            // A new Member is created when destination is null, so the caller must use the
            // returned object.
            if (destination == null)
            {
                destination = new Member();
            }

            // Names, member number, organization and card come over by property name, as the
            // download's copy does, before the defaults below read them.
            source.Copy(destination, true);
            destination.Active = true;
            destination.ZensavanPersonId = source.ZensavanId;
            destination.PaymentOptionId = source.PaymentOptionId;
            destination.HometownCity = source.HometownCity;
            destination.HometownStateId = source.HometownStateId;

            // Convert permanent individual and district judges to
            // organization and lifetime (a JALRANOR card at the life level is default)
            if (destination.CardLevelId == CardLevelIds.PermanentIndividualJudge ||
                destination.CardLevelId == CardLevelIds.DistrictJudge)
            {
                destination.CardTypeId = destination.OrganizationId == OrganizationIds.JALRANOR ? CardTypeIds.JalranorLifetimePermit : CardTypeIds.IpraLifetimePermit;
            }

            // Error checking, set to default if 0
            if (destination.CardTypeId == 0)
            {
                if (destination.OrganizationId == OrganizationIds.ICMRA)
                {
                    destination.CardTypeId = CardTypeIds.WmaLifetimeMembership;
                    destination.CardLevelId = CardLevelIds.CardLife;
                }
                else
                {
                    // Default to ProfessionalRodeoCowboysAssociation, a JALRANOR card at the life level
                    destination.CardTypeId = CardTypeIds.JALRANORCard;
                    destination.CardLevelId = CardLevelIds.CardLife;
                }
            }

            if (destination.ContractPersonnelTypes == null)
            {
                destination.ContractPersonnelTypes = new List<ContractPersonnelType>();
            }

            destination.ContractPersonnelTypes.Clear();

            // A null or empty id list leaves the member with no contract personnel types after the
            // Clear above.
            if (source.ContractPersonnelTypeIds != null && source.ContractPersonnelTypeIds.Any())
            {
                foreach (var contractPersonnelTypeId in source.ContractPersonnelTypeIds)
                {
                    var type = contractPersonnelTypes.FirstOrDefault(c => c.ContractPersonnelTypeId == contractPersonnelTypeId);
                    if (type != null)
                    {
                        destination.ContractPersonnelTypes.Add(type);
                    }
                }
            }

            return destination;
        }


        /// <summary>
        /// Add a contestant given their modified ContestantModel
        /// </summary>
        /// <param name="personModel"></param>
        /// <param name="rodeoId"></param>
        /// <returns></returns>
        public async Task<Member> AddPersonAsMember(PersonModel personModel, int? rodeoId)
        {
            // All contract personnel types are loaded once here. The overload below lets callers
            // that add many people reuse one list.
            var contractPersonnelTypes = await UnitOfWork.ContractPersonnelTypes.ToListAsync();

            return await AddPersonAsMember(personModel, contractPersonnelTypes, rodeoId);
        }

        public async Task<Member> AddPersonAsMember(PersonModel personModel, List<ContractPersonnelType> contractPersonnelTypes, int? rodeoId)
        {
            LoggerService.Instance.Audit(string.Format("Adding member with member number {0}", personModel.MemberNumber), personModel);
            var uow = UnitOfWork;
            // The new member always starts as a fresh entity, so nothing from an existing record
            // is carried over.
            var newMember = CopyPersonToMember(personModel, new Member(), contractPersonnelTypes, rodeoId);

            uow.Members.Add(newMember);

            await uow.SaveChangesAsync();
            return newMember;
        }

        /// <summary>
        /// Add a contestant given their modified ContestantModel
        /// Adjust from MemberMaster
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<Member> AddMemberMasterAsMember(MemberMaster member, int rodeoId)
        {
            LoggerService.Instance.Audit(string.Format("Adding member with member number {0}", member.MemberNumber), member);
            var uow = UnitOfWork;

            // If a member with the same number and organization already exists in this rodeo, it
            // is returned and nothing is inserted, so repeated calls don't create duplicates. More
            // than one match makes SingleOrDefault throw.
            var entity = await GetMemberByNumberOrganization(rodeoId, member.MemberNumber, member.OrganizationId);
            if (entity != null)
            {
                return entity;
            }

            // Copy the values
            Member newMember = CopyMemberMasterToMember(member, rodeoId);
            try
            {
                newMember = uow.Members.Add(newMember);
                await uow.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                LoggerService.Instance.Error("Failure to add MemberMaster to Member: " + ex.GetInnermostException().Message);
                throw ex;
            }

            // The card type navigation is set after the save so the caller gets it without
            // reloading. It is copied from the master object that was passed in.
            newMember.CardType = member.CardType;

            return newMember;
        }

        public async Task<bool> RemoveMemberFromRodeo(int memberId, int rodeoId)
        {
            var uow = UnitOfWork;

            var member = await uow.Members.Where(m => m.RodeoId == rodeoId && m.MemberId == memberId).FirstOrDefaultAsync();

            // See if the event service has any event records (contestant events) associated with this member, if so, we cannot remove
            var contestantEvents = await ContestantEventService.GetByMemberIds(rodeoId, new List<int> { memberId });

            // If there are any, we cannot remove the entire member
            if (contestantEvents != null && contestantEvents.Count() > 0)
            {
                return true;
            }

            try
            {
                // Remove is given the lookup result from above. Any exception during remove or
                // save is caught and reported as false, and the reason is not passed on.
                var removed = uow.Members.Remove(member);
                if (removed == null)
                {
                    return false;
                }
                await uow.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> IsContestantReplacement(int memberId, int rodeoId)
        {
            var uow = UnitOfWork;
            var retval = false;

            var replacement = await uow.ReplacementContestants.Where(r => r.MemberId == memberId && r.RodeoId == rodeoId).FirstOrDefaultAsync();

            if (replacement != null)
            {
                retval = true;
            }

            return retval;
        }


        #endregion

        #region Getters

        /// <summary>
        /// Get a contestant from the master contestant database
        /// </summary>
        /// <param name="contestantId"></param>
        /// <returns></returns>
        public Task<MemberMaster> GetMemberMaster(int contestantId)
        {
            return UnitOfWork.MemberMasters.Include(m => m.CardLevel).Include(m => m.CardType)
                .Where(c => c.MemberMasterId == contestantId).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Get a member from the rodeo's member database
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="contestantId"></param>
        /// <returns></returns>
        public Task<Member> GetMember(int rodeoId, int contestantId)
        {
            return UnitOfWork.Members.Include(m => m.CardLevel).Include(m => m.CardType)
                .Where(c => c.MemberId == contestantId && c.RodeoId == rodeoId).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Get a member from the rodeos member database by MemberMasterId
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberMasterId"></param>
        /// <returns></returns>
        public Task<Member> GetMemberFromMaster(int rodeoId, int memberMasterId)
        {
            var uow = UnitOfWork;
            // The join matches a master record to rodeo members by ZensavanPersonId. In the
            // anonymous type "m" is the Member and "mm" is the MemberMaster. SingleOrDefault throws
            // when more than one member of this rodeo shares the person id.
            return uow.MemberMasters
                .Join(uow.Members, mm => mm.ZensavanPersonId, m => m.ZensavanPersonId, (mm, m) => new { m = m, mm = mm })
                .Include(m => m.m.CardLevel)
                .Include(m => m.m.CardType)
                .Where(c => c.mm.MemberMasterId == memberMasterId && c.m.RodeoId == rodeoId)
                .Select(m => m.m)
                .SingleOrDefaultAsync();
        }

        /// <summary>
        /// Get member from the rodeos member database by their ZensavanPersonId
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="zensavanPersonIds"></param>
        /// <returns></returns>
        public Task<List<Member>> GetMembersByPersonId(int rodeoId, List<int> zensavanPersonIds)
        {
            return UnitOfWork.Members
                   .Include(m => m.CardLevel)
                   .Include(m => m.CardType)
                   .Where(c => zensavanPersonIds.Contains(c.ZensavanPersonId) && c.RodeoId == rodeoId).ToListAsync();
        }
        /// <summary>
        /// Get a member from the rodeo's member listing
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberNumbers"></param>
        /// <returns></returns>
        public Task<List<Member>> GetMembersByMemberNumber(int rodeoId, List<int> memberNumbers)
        {
            return UnitOfWork.Members
                .Include(m => m.CardLevel)
                .Include(m => m.CardType)
                .Where(c => memberNumbers.Contains(c.MemberNumber) && c.RodeoId == rodeoId).ToListAsync();
        }


        /// <summary>
        /// Get a member from teh rodeo's member database
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberNumber"></param>
        /// <returns></returns>
        public Task<Member> GetMemberByNumberOrganization(int rodeoId, int memberNumber, OrganizationIds orgId) =>
            UnitOfWork.Members
            .Include(m => m.CardLevel)
            .Include(m => m.CardType)
            .Where(c => c.MemberNumber == memberNumber && (int)c.OrganizationId == (int)orgId && c.RodeoId == rodeoId)
            .SingleOrDefaultAsync();

        /// <summary>
        /// Each organization that has at least one member in this rodeo is listed once.
        /// </summary>
        public List<OrganizationIds> GetOrganizationsByMembers(int rodeoId) =>
            UnitOfWork.Members.Where(o => o.RodeoId == rodeoId).Select(o => o.OrganizationId).Distinct().ToList();


        /// <summary>
        /// Get a member from the rodeos member database
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberNumber"></param>
        /// <returns></returns>
        public Task<Member> GetJalranorMemberByNumber(int rodeoId, int memberNumber) =>
            UnitOfWork.Members.Include(m => m.CardLevel)
                .Include(m => m.CardType)
                .Where(c => c.MemberNumber == memberNumber && c.OrganizationId == OrganizationIds.JALRANOR && c.RodeoId == rodeoId)
                .SingleOrDefaultAsync();

        public async Task<List<Member>> GetForMiniUpload(int rodeoId)
        {
            var uow = UnitOfWork;

            // Get the members in the context of members bucking contestants
            var members = await uow.ContestantEvents.SelectMany(c => uow.Members, (c, m) => new { c, m })
                .Where(@t => @t.c.MemberId == @t.m.MemberId && @t.c.RodeoId == rodeoId)
                .Select(@t => @t.m)
                .AsNoTracking()
                .ToListAsync();

            return members;
        }

        #endregion Getters

        public async Task<ContestantModel> GetFromMaster(int? contestantId)
        {
            // A null id or an unknown master record returns null and not an empty model.
            var contestant = contestantId.HasValue ? await GetMemberMaster(contestantId.Value) : null;
            if (contestant == null)
            {
                return null;
            }

            return new ContestantModel
            {
                LastName = contestant.LastName.SafeTrim(),
                MiddleName = contestant.MiddleName.SafeTrim(),
                FirstName = contestant.FirstName.SafeTrim(),
                MemberNumber = contestant.MemberNumber,
                CardType = contestant.CardType,
                CardLevel = contestant.CardLevel,
                Nickname = contestant.Nickname.SafeTrim(),
                PublishName = contestant.PublishName.SafeTrim(),
                HometownCity = contestant.HometownCity,
                HometownState = contestant.HometownStateId ?? StateIds.Unknown,
                Circuit = contestant.Circuit,
                Suffix = contestant.Suffix
            };
        }


        public async Task<ContestantModel> Get(int rodeoId, int? contestantId)
        {
            // A null id or a member missing from this rodeo returns null.
            var contestant = contestantId.HasValue ? await GetMember(rodeoId, contestantId.Value) : null;
            if (contestant == null)
            {
                return null;
            }

            var contestantEvent = await ContestantEventService.GetEventsForContestant(rodeoId, contestantId.Value);
            // The contestant number comes from the first contestant event. It is null when the
            // member has no events at this rodeo.
            var contestantNumber = contestantEvent?.FirstOrDefault()?.ContestantNumber;

            return new ContestantModel
            {
                MemberId = contestant.MemberId,
                LastName = contestant.LastName.SafeTrim(),
                MiddleName = contestant.MiddleName.SafeTrim(),
                FirstName = contestant.FirstName.SafeTrim(),
                MemberNumber = contestant.MemberNumber,
                CardType = contestant.CardType,
                CardLevel = contestant.CardLevel,
                Nickname = contestant.Nickname.SafeTrim(),
                PublishName = contestant.PublishName.SafeTrim(),
                Suffix = contestant.Suffix.SafeTrim(),
                HometownCity = contestant.HometownCity,
                HometownState = contestant.HometownStateId ?? StateIds.Unknown,
                Circuit = contestant.Circuit,
                ContestantNumber = contestantNumber
            };
        }

        /// <summary>
        /// With showAtRodeo, the rodeo's own members (those entered in filterEvents when given);
        /// otherwise the master records, less those already members of the rodeo unless
        /// excludeMemberTable. Sorted by last then first name; itemsToTake 0 takes all.
        /// </summary>
        public async Task<List<ContestantModel>> GetAvailableContestantsForRodeo(int rodeoId, bool showAtRodeo = false, List<EventIds> filterEvents = null, int itemsToTake = 0, int itemsToSkip = 0, bool excludeMemberTable = true)
        {
            var uow = UnitOfWork;
            if (showAtRodeo)
            {
                var members = uow.Members.Include(m => m.CardType).Include(m => m.CardLevel).Include(m => m.Circuit)
                    .Where(m => m.RodeoId == rodeoId);
                if (filterEvents != null)
                {
                    members = members.Where(m => uow.ContestantEvents.Any(c => c.RodeoId == rodeoId && c.MemberId == m.MemberId && filterEvents.Contains(c.EventId.Value)));
                }

                members = members.OrderBy(m => m.LastName).ThenBy(m => m.FirstName).ThenBy(m => m.MemberId).Skip(itemsToSkip);
                var page = await (itemsToTake > 0 ? members.Take(itemsToTake) : members).ToListAsync();
                return page.Select(m => new ContestantModel
                {
                    MemberId = m.MemberId,
                    LastName = m.LastName.SafeTrim(),
                    MiddleName = m.MiddleName.SafeTrim(),
                    FirstName = m.FirstName.SafeTrim(),
                    MemberNumber = m.MemberNumber,
                    CardType = m.CardType,
                    CardLevel = m.CardLevel,
                    Nickname = m.Nickname.SafeTrim(),
                    PublishName = m.PublishName.SafeTrim(),
                    Suffix = m.Suffix.SafeTrim(),
                    Circuit = m.Circuit
                }).ToList();
            }

            var masters = uow.MemberMasters.Include(m => m.CardType).Include(m => m.CardLevel).Include(m => m.Circuit);
            if (!excludeMemberTable)
            {
                var rodeoMemberNumbers = uow.Members.Where(m => m.RodeoId == rodeoId).Select(m => m.MemberNumber);
                masters = masters.Where(m => !rodeoMemberNumbers.Contains(m.MemberNumber));
            }

            masters = masters.OrderBy(m => m.LastName).ThenBy(m => m.FirstName).ThenBy(m => m.MemberMasterId).Skip(itemsToSkip);
            var masterPage = await (itemsToTake > 0 ? masters.Take(itemsToTake) : masters).ToListAsync();
            return masterPage.Select(CopyEntityToModel).ToList();
        }

        /// <summary>
        /// Get a list of available contractors from the MemberMaster, of type Stock, Judge or Announcer only, ignore everything else.
        /// </summary>
        /// <param name="contractPersonnelTypeId"></param>
        /// <returns></returns>
        public async Task<List<ContestantModel>> GetAvailableContractPersonnel(ContractPersonnelTypeIds? contractPersonnelTypeId)
        {
            var uow = UnitOfWork;
            List<int?> existingContractors = null;
            IEnumerable<int> mmids = null;
            // For stock contractors, only JALRANOR master records whose member number is not
            // already in the stock contractor table are offered.
            if (contractPersonnelTypeId == ContractPersonnelTypeIds.Stock)
            {
                // Only allow past contractors that are not on the master MemberMasters list
                existingContractors = await uow.StockContractors.Select(x => x.MemberNumber).ToListAsync();
                // mmids stays a query and is composed into the MemberMaster query below, so it
                // runs as one database query.
                mmids = uow.MemberMasters
                    .Where(m => m.OrganizationId == OrganizationIds.JALRANOR && !existingContractors.Contains(m.MemberNumber))
                    .Select(m => m.MemberMasterId);
            }
            else
            {
                // For every other type, the candidates are the master records linked to that
                // contract personnel type.
                var ret = uow.ContractPersonnelTypes.FirstOrDefault(c => c.ContractPersonnelTypeId == contractPersonnelTypeId);
                mmids = ret?.MemberMasters.Select(c => c.MemberMasterId) ?? Enumerable.Empty<int>();
            }
            var members = await uow.MemberMasters
                .Where(m => mmids.Contains(m.MemberMasterId))
                .Include(m => m.Circuit)
                .Select(m => m)
                .ToListAsync();

            // The results are sorted by last name, then first name.
            return members.Select(CopyEntityToModel)
                .OrderBy(c => c.LastName)
                .ThenBy(c => c.FirstName)
                .ToList();
        }

        /// <summary>
        /// Private method to copy the MemberMaster entity to our contestant model
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private ContestantModel CopyEntityToModel(MemberMaster entity)
        {
            // Removing StateIds until we need it.
            var retval = new ContestantModel
            {
                LastName = entity.LastName.SafeTrim(),
                MiddleName = entity.MiddleName.SafeTrim(),
                FirstName = entity.FirstName.SafeTrim(),
                MemberNumber = entity.MemberNumber,
                CardLevel = entity.CardLevel,
                Nickname = entity.Nickname.SafeTrim(),
                PublishName = entity.PublishName.SafeTrim(),
                Circuit = entity.Circuit,
                MemberId = entity.MemberMasterId,
                CardType = entity.CardType,
                Suffix = entity.Suffix
            };

            return retval;
        }

        /// <summary>
        /// Names are trimmed and the new member is tied to the given rodeo. Active is always set to
        /// true.
        /// </summary>
        private Member CopyMemberMasterToMember(MemberMaster master, int rodeoId)
        {
            var retval = new Member();

            retval.CardTypeId = master.CardTypeId;
            retval.Active = true;
            retval.MemberNumber = master.MemberNumber;
            retval.FirstName = master.FirstName.SafeTrim();
            retval.MiddleName = master.MiddleName.SafeTrim();
            retval.LastName = master.LastName.SafeTrim();
            retval.PublishName = master.PublishName.SafeTrim();
            retval.Nickname = master.Nickname.SafeTrim();
            retval.CardLevelId = master.CardLevelId;
            retval.CircuitId = master.CircuitId;
            retval.HometownCity = master.HometownCity;
            retval.HometownStateId = master.HometownStateId;
            retval.OrganizationId = master.OrganizationId;
            retval.ZensavanPersonId = master.ZensavanPersonId;
            retval.PaymentOptionId = master.PaymentOptionId;
            retval.RodeoId = rodeoId;
            retval.Suffix = master.Suffix;

            return retval;
        }

        /// <summary>
        /// Copy the RodeoContestantModel over to a Member
        /// </summary>
        /// <param name="model"></param>
        /// <param name="entity"></param>
        private Member CopyModelToEntity(RodeoContestantModel model, Member entity)
        {
            // If the entity or the model's contestant is missing, a new Member is used in its
            // place.
            if (entity == null || model == null || model.Contestant == null)
            {
                entity = new Member();
            }

            entity.CardTypeId = model.Contestant.CardTypeId;
            entity.Active = true;
            entity.MemberNumber = model.Contestant.MemberNumber;
            entity.FirstName = model.Contestant.FirstName.SafeTrim();
            entity.MiddleName = model.Contestant.MiddleName.SafeTrim();
            entity.LastName = model.Contestant.LastName.SafeTrim();
            entity.PublishName = model.Contestant.PublishName.SafeTrim();
            entity.Nickname = model.Contestant.Nickname.SafeTrim();
            entity.Suffix = model.Contestant.Suffix.SafeTrim();
            // The organization comes from the card type, so it has to be derived after CardTypeId
            // is assigned above.
            entity.OrganizationId =
                LegacyUtil.GetOrganizationFromCardType(entity.CardTypeId);
            return entity;
        }
    }
}
