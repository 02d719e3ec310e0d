/*
 * Plain data shapes for teams and related records: team definitions and types, two identically
 * shaped per-person team link records keyed by ZensavanEventIds, a roster link keyed by the legacy
 * EventIds, a request holding a single key, and a ranked earnings row. None of them has behavior;
 * each is a set of auto-properties, and all but the last two derive from ZensavanModelBase.
 */
namespace Jalranor.Common.Models {
    public class TeamDetailModel : ZensavanModelBase {
        public int TeamDetailId { get; set; }

        public int TeamId { get; set; }

        /// <summary>
        /// Nullable, unlike TeamId and PersonId, so a link row can exist without a rodeo; when it
        /// is unset it reads as null rather than 0.
        /// </summary>
        public int? RodeoId { get; set; }

        public int PersonId { get; set; }

        /// <summary>
        /// Uses ZensavanEventIds, whereas TeamRosterModel and TurnoutCodeModel use EventIds;
        /// LegacyUtil.ToEventId converts between the two.
        /// </summary>
        public Enum.ZensavanEventIds? EventId { get; set; }

        public bool Active { get; set; }

        public int SequenceNumber { get; set; }
    }

    /// <summary>
    /// Same properties and types as TeamDetailModel, including the ZensavanEventIds-typed EventId,
    /// so values map field for field between the two.
    /// </summary>
    public class TeamMemberModel : ZensavanModelBase {
        public int TeamMemberId { get; set; }

        public int TeamId { get; set; }

        public int? RodeoId { get; set; }

        public int PersonId { get; set; }

        public Enum.ZensavanEventIds? EventId { get; set; }

        public bool Active { get; set; }

        public int SequenceNumber { get; set; }
    }

    public class TeamModel : ZensavanModelBase {
        public int TeamId { get; set; }

        public int RodeoSeasonId { get; set; }

        public Enum.ZENSAVANTeamTypeCodes TeamTypeId { get; set; }

        public int? Number { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string SponsorInfo { get; set; }

        public decimal InitialPoints { get; set; }

        public string LogoUrl { get; set; }

        public string Uniform { get; set; }

        /// <summary>
        /// ParentTeamId and SubstitutionTeamId are non-nullable, so when they are not set both read
        /// as 0 rather than null.
        /// </summary>
        public int ParentTeamId { get; set; }

        public int SubstitutionTeamId { get; set; }
    }

    public class TeamRosterModel : ZensavanModelBase {
        public int TeamRosterId { get; set; }

        public int TeamId { get; set; }

        public int PersonId { get; set; }

        /// <summary>
        /// The legacy EventIds enum, not ZensavanEventIds as on TeamMemberModel.
        /// </summary>
        public Enum.EventIds? EventId { get; set; }

        public bool Active { get; set; }
    }

    public class TeamTypeModel : ZensavanModelBase {
        public int TeamTypeId { get; set; }

        public int Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    public class TokenRequestModel {
        public string RequestKey { get; set; }
    }

    public class TopGunRecord {
        public int BackNumber { get; set; }

        public string Name { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Description { get; set; }

        public decimal Earnings { get; set; }

        /// <summary>
        /// Rank is held as text, so sorting on it compares strings and puts "10" before "9".
        /// </summary>
        public string Rank { get; set; }
    }
}
