/*
 * Declares the contestant operations: listing contestants at a rodeo, adding, updating and
 * removing them, and looking up Member and MemberMaster records by id, member number, organization
 * or zensavan person id. Most lookups are scoped by a rodeoId, but GetFromMaster and
 * GetMemberMaster take none. GetContestantsAtRodeo, ClearChanges and GetOrganizationsByMembers are
 * synchronous; every other member returns a Task.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IContestantService
    {
        List<RodeoContestantModel> GetContestantsAtRodeo(Rodeo rodeo);

        void ClearChanges();

        Task UpdateContestant(RodeoContestantModel model);

        Task<Member> AddContestant(int rodeoId, RodeoContestantModel model);

        Task<Member> AddMemberMasterAsMember(MemberMaster model, int rodeoId);

        Task<bool> RemoveMemberFromRodeo(int memberId, int rodeoId);

        Task<bool> IsContestantReplacement(int memberId, int rodeoId);

        Task UpdateMemberNickname(Member member);

        /// <summary>
        /// Get and GetFromMaster take a nullable contestantId, so a caller with no contestant
        /// selected can still call them.
        /// </summary>
        Task<ContestantModel> Get(int rodeoId, int? contestantId);

        Task<ContestantModel> GetFromMaster(int? contestantId);

        /// <summary>
        /// Paging uses itemsToTake and itemsToSkip, both 0 by default, so a call passing only
        /// rodeoId uses every default, including excludeMemberTable set to true.
        /// </summary>
        Task<List<ContestantModel>> GetAvailableContestantsForRodeo(int rodeoId, bool showAtRodeo = false, List<EventIds> filterEvents = null, int itemsToTake = 0, int itemsToSkip = 0, bool excludeMemberTable = true);

        Task<List<ContestantModel>> GetAvailableContractPersonnel(ContractPersonnelTypeIds? contractPersonnelTypeId);

        Task<Member> GetMember(int rodeoId, int contestantId);
        Task<MemberMaster> GetMemberMaster(int contestantId);

        Task<List<Member>> GetMembersByPersonId(int rodeoId, List<int> zensavanPersonIds);

        Task<List<Member>> GetMembersByMemberNumber(int rodeoId, List<int> memberNumbers);

        Task<Member> GetMemberByNumberOrganization(int rodeoId, int memberNumber, OrganizationIds orgId);

        Task<Member> GetJalranorMemberByNumber(int rodeoId, int memberNumber);

        Task<List<Member>> GetForMiniUpload(int rodeoId);

        Task<ReplacementContestant> AddReplacementContestant(int rodeoId, ContestantModel model);

        List<OrganizationIds> GetOrganizationsByMembers(int rodeoId);

        Task<Member> GetMemberFromMaster(int rodeoId, int memberMasterId);
    }
}
