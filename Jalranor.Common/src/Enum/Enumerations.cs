namespace Jalranor.Common.Enum
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Qualification types are the BB and SW Entries added to stock to extend the flow.
    /// </summary>
    public enum AddedItemTypes
    {
        /// <summary>
        /// The item stock is unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The item stock is a Team.
        /// </summary>
        [Description("Team")]
        Team = 1
    }

    /// <summary>
    /// The added winnings type.
    /// </summary>
    public enum AddedWinningsType
    {
        /// <summary>
        /// The added winnings type is unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The added winnings type is Appearance Fee.
        /// </summary>
        [Description("Appearance Fee")]
        AppearanceFee = 1,

        /// <summary>
        /// Miscellaneous.
        /// </summary>
        [Description("Miscellaneous")]
        Miscellaneous = 2,
        Markup = 3
    }

    /// <summary>
    /// Ids for stock animal kinds. Zero is Unknown, so an unset value maps here. NA is a separate
    /// id (5) from Unknown.
    /// </summary>
    public enum AnimalTypeIds
    {
        /// <summary>
        /// The item stock type is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The item stock type is Horse.
        /// </summary>
        Horse = 1,

        /// <summary>
        /// The item stock type is Bull.
        /// </summary>
        Bull = 2,

        /// <summary>
        /// The item stock type is Steer.
        /// </summary>
        Steer = 3,

        /// <summary>
        /// The item stock type is Calf
        /// </summary>
        Calf = 4,

        /// <summary>
        /// The item stock type is NA
        /// </summary>
        NA = 5,

        /// <summary>
        /// Cattle (market beef).
        /// </summary>
        Cattle = 6,
        Mixed = 7,
        Bison = 8,
        Goat = 9,
        Other = 10
    }

    /// <summary>
    /// Application log types.
    /// </summary>
    public enum ApplicationLogType
    {
        /// <summary>
        /// The error.
        /// </summary>
        Error = 0,

        /// <summary>
        /// The information.
        /// </summary>
        Info = 1,

        /// <summary>
        /// The debug.
        /// </summary>
        Debug = 2
    }

    /// <summary>
    /// The JALRANOR application version status.
    /// </summary>
    public enum ApplicationVersionStatus
    {
        /// <summary>
        /// The invalid version.
        /// </summary>
        InvalidVersion = 0,

        /// <summary>
        /// The update available.
        /// </summary>
        UpdateAvailable = 1,

        /// <summary>
        /// The up to date.
        /// </summary>
        UpToDate = 2,

        /// <summary>
        /// The offline.
        /// </summary>
        Offline = 3
    }

    /// <summary>
    /// The bracket advance type.
    /// </summary>
    public enum BracketAdvanceType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Top N Average
        /// </summary>
        [Description("Top N Average")]
        TopNAverage = 1,

        /// <summary>
        /// Top N Money
        /// </summary>
        [Description("Top N Money")]
        TopNMoney = 2,

        /// <summary>
        /// The winnings exceed.
        /// </summary>
        [Description("Winnings Exceed")]
        WinningsExceed = 3,

        /// <summary>
        /// The all others.
        /// </summary>
        [Description("All Others")]
        AllOthers = 4,
        
        /// <summary>
        /// The World Standings.
        /// </summary>
        [Description("World Standings")]
        WorldStandings = 5,

        /// <summary>
        /// The World and Rodeo Standings.
        /// </summary>
        [Description("World and Rodeo Standings")]
        WorldAndRodeoStandings = 6,

        /// <summary>
        /// The Team World Standings.
        /// </summary>
        [Description("Team World Standings")]
        TeamWorldStandings = 7,

        /// <summary>
        /// The Team World and Rodeo Standings.
        /// </summary>
        [Description("Team World and Rodeo Standings")]
        TeamWorldAndRodeoStandings = 8,

        /// <summary>
        /// Top Percent.
        /// </summary>
        [Description("Top Percent")]
        TopPercent = 9,

        /// <summary>
        /// Standard Top.
        /// </summary>
        [Description("Standard Top")]
        StandardTop = 10,

        /// <summary>
        /// Money Place.
        /// </summary>
        [Description("Money Place")]
        MoneyPlace = 11,

        /// <summary>
        /// Top Stats.
        /// </summary>
        [Description("Top Stats")]
        TopStats = 12,

        /// <summary>
        /// Top Team Stats.
        /// </summary>
        [Description("Top Team Stats")]
        TopTeamStats = 13,
        Bottom = 14
    }

    /// <summary>
    /// The card level ids.
    /// </summary>
    public enum CardLevelIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The first permit.
        /// </summary>
        FirstPermit = 1,

        /// <summary>
        /// The second permit.
        /// </summary>
        SecondPermit = 2,

        /// <summary>
        /// The card first year.
        /// </summary>
        CardFirstYear = 3,

        /// <summary>
        /// The card full.
        /// </summary>
        CardFull = 4,

        /// <summary>
        /// The card life.
        /// </summary>
        CardLife = 5,

        /// <summary>
        /// The card silver.
        /// </summary>
        CardSilver = 6,

        /// <summary>
        /// The card gold.
        /// </summary>
        CardGold = 7,

        /// <summary>
        /// The card honorary.
        /// </summary>
        CardHonorary = 8,

        /// <summary>
        /// District Judge.
        /// </summary>
        DistrictJudge = 9,

        /// <summary>
        /// Farm Producer.
        /// </summary>
        FarmProducer = 10,

        /// <summary>
        /// Permanent Individual Judge.
        /// </summary>
        PermanentIndividualJudge = 11,
        NonMemberNonQualifying = 12,
        NonMemberQualifying = 13
    }

    /// <summary>
    /// The card type ids.
    /// </summary>
    public enum CardTypeIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The JALRANOR Card.
        /// </summary>
        [Description("JALRANOR Card")]
        JALRANORCard = 1,

        /// <summary>
        /// The JALRANOR Permit.
        /// </summary>
        [Description("JALRANOR Permit")]
        JALRANORPermit = 2,

        /// <summary>
        /// The WPRA Card.
        /// </summary>
        [Description("WPRA Card")]
        WPRACard = 3,

        /// <summary>
        /// The WPRA Permit.
        /// </summary>
        [Description("WPRA Permit")]
        WPRAPermit = 4,

        /// <summary>
        /// The CPRA Card.
        /// </summary>
        [Description("CPRA Card")]
        CPRACard = 5,

        /// <summary>
        /// The CPRA Permit.
        /// </summary>
        [Description("CPRA Permit")]
        CPRAPermit = 6,

        /// <summary>
        /// The MRF Card.
        /// </summary>
        [Description("MRF Card")]
        MRFCard = 7,

        /// <summary>
        /// The MRF Permit.
        /// </summary>
        [Description("MRF Permit")]
        MRFPermit = 8,

        /// <summary>
        /// The Local Entrant Card.
        /// </summary>
        [Description("Local Entrant")]
        LocalEntrant = 9,

        /// <summary>
        /// The First Year.
        /// </summary>
        [Description("First Year")]
        JALRANORFirstYear = 10,

        /// <summary>
        /// Active.
        /// </summary>
        [Description("Active")]
        Active = 11,

        /// <summary>
        /// Complimentary.
        /// </summary>
        [Description("Complimentary")]
        Complimentary = 12,

        /// <summary>
        /// Contestant.
        /// </summary>
        [Description("Contestant")]
        Contestant = 13,

        /// <summary>
        /// Contestant or Member.
        /// </summary>
        [Description("Contestant or Member")]
        ContestantOrMember = 14,

        /// <summary>
        /// Goat.
        /// </summary>
        [Description("Goat")]
        Goat = 15,

        /// <summary>
        /// Headstall.
        /// </summary>
        [Description("Headstall")]
        Headstall = 16,

        /// <summary>
        /// Headstall Permit.
        /// </summary>
        [Description("Headstall Permit")]
        HeadstallPermit = 17,

        /// <summary>
        /// IPRA Lifetime Permit.
        /// </summary>
        [Description("IPRA Lifetime Permit")]
        IpraLifetimePermit = 18,

        /// <summary>
        /// JALRANOR Belt Buckle Lifetime.
        /// </summary>
        [Description("JALRANOR Belt Buckle Lifetime")]
        JalranorBeltBuckleLifetime = 19,

        /// <summary>
        /// JALRANOR Lifetime Permit.
        /// </summary>
        [Description("JALRANOR Lifetime Permit")]
        JalranorLifetimePermit = 20,

        /// <summary>
        /// PROCA Member.
        /// </summary>
        [Description("PROCA Member")]
        ProcaMember = 21,

        /// <summary>
        /// PROCA Member and RCA Cardholder.
        /// </summary>
        [Description("PROCA Member and RCA Cardholder")]
        ProcaMemberAndRcaCardholder = 22,

        /// <summary>
        /// RSS.
        /// </summary>
        [Description("RSS")]
        RSS = 23,

        /// <summary>
        /// Rodeo Secretary.
        /// </summary>
        [Description("Rodeo Secretary")]
        Rodeo_Secretary = 24,

        /// <summary>
        /// Stick and Reins State.
        /// </summary>
        [Description("Stick and Reins State")]
        StickAndReinsState = 25,

        /// <summary>
        /// Stick and Reins Will.
        /// </summary>
        [Description("Stick and Reins Will")]
        StickAndReinsWill = 26,

        /// <summary>
        /// Unsanctioned.
        /// </summary>
        [Description("Unsanctioned")]
        Unsanctioned = 27,

        /// <summary>
        /// WPCA.
        /// </summary>
        [Description("WPCA")]
        WPCA = 28,

        /// <summary>
        /// WPCA Permit.
        /// </summary>
        [Description("WPCA Permit")]
        WPCAPermit = 29,

        /// <summary>
        /// WMA Lifetime Membership.
        /// </summary>
        [Description("WMA Lifetime Membership")]
        WmaLifetimeMembership = 30,

        /// <summary>
        /// Purchase.
        /// </summary>
        Purchase = 31,

        /// <summary>
        /// Team purchase.
        /// </summary>
        TeamPurchase = 32,
        PBRMember = 33,
        PBRContractPerformer = 34,
        PermittedPerformer = 35
    }

    /// <summary>
    /// The circuit ids.
    /// </summary>
    public enum CircuitIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The columbia river.
        /// </summary>
        ColumbiaRiver = 1,

        /// <summary>
        /// The sierra.
        /// </summary>
        Sierra = 2,

        /// <summary>
        /// The wilderness.
        /// </summary>
        Wilderness = 3,

        /// <summary>
        /// The montana.
        /// </summary>
        Montana = 4,

        /// <summary>
        /// The mountain states.
        /// </summary>
        MountainStates = 5,

        /// <summary>
        /// The turquoise.
        /// </summary>
        Turquoise = 6,

        /// <summary>
        /// The texas.
        /// </summary>
        Texas = 7,

        /// <summary>
        /// The prairie.
        /// </summary>
        Prairie = 8,

        /// <summary>
        /// The great lakes.
        /// </summary>
        GreatLakes = 9,

        /// <summary>
        /// The southeastern.
        /// </summary>
        Southeastern = 10,

        /// <summary>
        /// The first frontier.
        /// </summary>
        FirstFrontier = 11,

        /// <summary>
        /// The canada.
        /// </summary>
        Canada = 12,

        /// <summary>
        /// The badlands.
        /// </summary>
        Badlands = 13,

        /// <summary>
        /// The NA.
        /// </summary>
        NA = 14,

        /// <summary>
        /// The mexico.
        /// </summary>
        Mexico = 15,

        /// <summary>
        /// The brazil.
        /// </summary>
        Brazil = 16
    }

    /// <summary>
    ///  This represents the contestant signup types.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum CompetitionType
    {
        /// <summary>
        /// The Unknown type, this should never happen.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The contestants signup for a specific performance.
        /// </summary>
        [Description("Performance")]
        Performance = 1,

        /// <summary>
        /// The contestants sign up for where they want to ride when they want to avail.
        /// </summary>
        [Description("Slack")]
        Slack = 2,

        /// <summary>
        /// The contestant signup type is only special sections.
        /// </summary>
        [Description("Special Section")]
        SpecialSection = 3,

        /// <summary>
        /// The championship round.
        /// </summary>
        [Description("Championship")]
        Championship = 4,

        /// <summary>
        /// The finals.
        /// </summary>
        [Description("Finals")]
        Finals = 5,

        /// <summary>
        /// The shoot out.
        /// </summary>
        [Description("ShootOut")]
        ShootOut = 6,

        /// <summary>
        /// Extended performance.
        /// </summary>
        ExtendedPerformance = 7,
        Meadow = 8
    }

    /// <summary>
    /// The contract personnel type ids.
    /// </summary>
    public enum ContractPersonnelTypeIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The rodeo secretary.
        /// </summary>
        [Description("Rodeo Secretary")]
        RodeoSecretary = 1,

        /// <summary>
        /// The judges.
        /// </summary>
        [Description("Judge")]
        Judges = 2,

        /// <summary>
        /// The timers.
        /// </summary>
        [Description("Timer")]
        Timers = 3,

        /// <summary>
        /// The announcers.
        /// </summary>
        [Description("Announcer")]
        Announcers = 4,

        /// <summary>
        /// The specialty acts.
        /// </summary>
        [Description("Specialty Act")]
        SpecialtyActs = 5,

        /// <summary>
        /// The clown.
        /// </summary>
        [Description("Clown")]
        Clown = 6,

        /// <summary>
        /// The bullfighter.
        /// </summary>
        [Description("Bullfighter")]
        Bullfighter = 7,

        /// <summary>
        /// The clownbarrelman.
        /// </summary>
        [Description("Clown/Barrelman")]
        ClownBarrelman = 8,

        /// <summary>
        /// The chute boss.
        /// </summary>
        [Description("ChuteBoss")]
        ChuteBoss = 9,

        /// <summary>
        /// The flankmen.
        /// </summary>
        [Description("Flankmen")]
        Flankmen = 10,

        /// <summary>
        /// The pickup men.
        /// </summary>
        [Description("PickupMan")]
        PickupMen = 11,

        /// <summary>
        /// The photographer.
        /// </summary>
        [Description("Photographer")]
        Photographer = 12,

        /// <summary>
        /// The music director.
        /// </summary>
        [Description("Music Director")]
        MusicDirector = 13,
        
        /// <summary>
        /// The Freestyle Bullfighter.
        /// </summary>
        [Description("Freestyle Bullfighter")]
        FreestyleBullfighter = 16,

        /// <summary>
        /// The TD Stock Contractor
        /// </summary>
        [Description("TD Stk Contractor")]
        TDStockContractor = 17,

        /// <summary>
        /// The Stock Contractor
        /// </summary>
        [Description("SW Stk Contractor")]
        SWStockContractor = 18,

        /// <summary>
        /// The TR Stock Contractor
        /// </summary>
        [Description("TR Stk Contractor")]
        TRStockContractor = 19,

        /// <summary>
        /// The SR Stock Contractor
        /// </summary>
        [Description("SR Stk Contractor")]
        SRStockContractor = 20,

        /// <summary>
        /// The Laborer
        /// </summary>
        [Description("Other (Laborer)")]
        OtherLaborer = 21,

        /// <summary>
        /// The TE Stock Contractor
        /// </summary>
        [Description("TE Stk Contractor")]
        TEStockContractor = 22,

        /// <summary>
        /// Stock Contractor.
        /// </summary>
        [Description("Stock Contractor")]
        Stock = 23,

        /// <summary>
        /// BackupRider.
        /// </summary>
        BackupRider = 24,

        /// <summary>
        /// BackupJudge.
        /// </summary>
        BackupJudge = 25,
        JudgeTie = 26,
        Mailman = 27
    }

    /// <summary>
    /// The country ids.
    /// </summary>
    public enum CountryIds
    {
        /// <summary>
        /// The unassigned.
        /// </summary>
        Unassigned = 0,

        /// <summary>
        /// The afghanistan.
        /// </summary>
        Afghanistan = 1,

        /// <summary>
        /// The åland islands.
        /// </summary>
        Aland_Islands = 2,

        /// <summary>
        /// The albania.
        /// </summary>
        Albania = 3,

        /// <summary>
        /// The algeria.
        /// </summary>
        Algeria = 4,

        /// <summary>
        /// The american samoa.
        /// </summary>
        American_Samoa = 5,

        /// <summary>
        /// The andorra.
        /// </summary>
        Andorra = 6,

        /// <summary>
        /// The angola.
        /// </summary>
        Angola = 7,

        /// <summary>
        /// The anguilla.
        /// </summary>
        Anguilla = 8,

        /// <summary>
        /// The antarctica.
        /// </summary>
        Antarctica = 9,

        /// <summary>
        /// The antigua barbuda.
        /// </summary>
        Antigua_Barbuda = 10,

        /// <summary>
        /// The argentina.
        /// </summary>
        Argentina = 11,

        /// <summary>
        /// The armenia.
        /// </summary>
        Armenia = 12,

        /// <summary>
        /// The aruba.
        /// </summary>
        Aruba = 13,

        /// <summary>
        /// The australia.
        /// </summary>
        Australia = 14,

        /// <summary>
        /// The austria.
        /// </summary>
        Austria = 15,

        /// <summary>
        /// The azerbaijan.
        /// </summary>
        Azerbaijan = 16,

        /// <summary>
        /// The bahamas.
        /// </summary>
        Bahamas = 17,

        /// <summary>
        /// The bahrain.
        /// </summary>
        Bahrain = 18,

        /// <summary>
        /// The bangladesh.
        /// </summary>
        Bangladesh = 19,

        /// <summary>
        /// The barbados.
        /// </summary>
        Barbados = 20,

        /// <summary>
        /// The belarus.
        /// </summary>
        Belarus = 21,

        /// <summary>
        /// The belgium.
        /// </summary>
        Belgium = 22,

        /// <summary>
        /// The belize.
        /// </summary>
        Belize = 23,

        /// <summary>
        /// The benin.
        /// </summary>
        Benin = 24,

        /// <summary>
        /// The bermuda.
        /// </summary>
        Bermuda = 25,

        /// <summary>
        /// The bhutan.
        /// </summary>
        Bhutan = 26,

        /// <summary>
        /// The bolivia.
        /// </summary>
        Bolivia = 27,

        /// <summary>
        /// The bosnia  herzegovina.
        /// </summary>
        Bosnia_Herzegovina = 28,

        /// <summary>
        /// The botswana.
        /// </summary>
        Botswana = 29,

        /// <summary>
        /// The bouvet island.
        /// </summary>
        Bouvet_Island = 30,

        /// <summary>
        /// The brazil.
        /// </summary>
        Brazil = 31,

        /// <summary>
        /// The british indian ocean territory.
        /// </summary>
        British_Indian_Ocean_Territory = 32,

        /// <summary>
        /// The brunei  darussalam.
        /// </summary>
        Brunei_Darussalam = 33,

        /// <summary>
        /// The bulgaria.
        /// </summary>
        Bulgaria = 34,

        /// <summary>
        /// The burkina faso.
        /// </summary>
        Burkina_Faso = 35,

        /// <summary>
        /// The burundi.
        /// </summary>
        Burundi = 36,

        /// <summary>
        /// The cambodia.
        /// </summary>
        Cambodia = 37,

        /// <summary>
        /// The cameroon.
        /// </summary>
        Cameroon = 38,

        /// <summary>
        /// The canada.
        /// </summary>
        Canada = 39,

        /// <summary>
        /// The cape verde.
        /// </summary>
        Cape_Verde = 40,

        /// <summary>
        /// The cayman islands.
        /// </summary>
        Cayman_Islands = 41,

        /// <summary>
        /// The central african republic.
        /// </summary>
        Central_African_Republic = 42,

        /// <summary>
        /// The chad.
        /// </summary>
        Chad = 43,

        /// <summary>
        /// The chile.
        /// </summary>
        Chile = 44,

        /// <summary>
        /// The china.
        /// </summary>
        China = 45,

        /// <summary>
        /// The christmas island.
        /// </summary>
        Christmas_Island = 46,

        /// <summary>
        /// The cocos islands.
        /// </summary>
        Cocos_Islands = 47,

        /// <summary>
        /// The colombia.
        /// </summary>
        Colombia = 48,

        /// <summary>
        /// The comoros.
        /// </summary>
        Comoros = 49,

        /// <summary>
        /// The congo.
        /// </summary>
        Congo = 50,

        /// <summary>
        /// The democratic republic of the congo.
        /// </summary>
        Democratic_Republic_of_the_Congo = 51,

        /// <summary>
        /// The cook islands.
        /// </summary>
        Cook_Islands = 52,

        /// <summary>
        /// The costa rica.
        /// </summary>
        Costa_Rica = 53,

        /// <summary>
        /// The ivory coast.
        /// </summary>
        Ivory_Coast = 54,

        /// <summary>
        /// The croatia.
        /// </summary>
        Croatia = 55,

        /// <summary>
        /// The cuba.
        /// </summary>
        Cuba = 56,

        /// <summary>
        /// The cyprus.
        /// </summary>
        Cyprus = 57,

        /// <summary>
        /// The czech republic.
        /// </summary>
        Czech_Republic = 58,

        /// <summary>
        /// The denmark.
        /// </summary>
        Denmark = 59,

        /// <summary>
        /// The djibouti.
        /// </summary>
        Djibouti = 60,

        /// <summary>
        /// The dominican republic.
        /// </summary>
        Dominican_Republic = 61,

        /// <summary>
        /// The dominica.
        /// </summary>
        Dominica = 62,

        /// <summary>
        /// The ecuador.
        /// </summary>
        Ecuador = 63,

        /// <summary>
        /// The egypt.
        /// </summary>
        Egypt = 64,

        /// <summary>
        /// The el salvador.
        /// </summary>
        El_Salvador = 65,

        /// <summary>
        /// The equatorial guinea.
        /// </summary>
        Equatorial_Guinea = 66,

        /// <summary>
        /// The eritrea.
        /// </summary>
        Eritrea = 67,

        /// <summary>
        /// The estonia.
        /// </summary>
        Estonia = 68,

        /// <summary>
        /// The ethiopia.
        /// </summary>
        Ethiopia = 69,

        /// <summary>
        /// The falkland islands.
        /// </summary>
        Falkland_Islands = 70,

        /// <summary>
        /// The faroe islands.
        /// </summary>
        Faroe_Islands = 71,

        /// <summary>
        /// The fiji.
        /// </summary>
        Fiji = 72,

        /// <summary>
        /// The finland.
        /// </summary>
        Finland = 73,

        /// <summary>
        /// The france.
        /// </summary>
        France = 74,

        /// <summary>
        /// The french guiana.
        /// </summary>
        French_Guiana = 75,

        /// <summary>
        /// The french polynesia.
        /// </summary>
        French_Polynesia = 76,

        /// <summary>
        /// The french southern territories.
        /// </summary>
        French_Southern_Territories = 77,

        /// <summary>
        /// The gabon.
        /// </summary>
        Gabon = 78,

        /// <summary>
        /// The gambia.
        /// </summary>
        Gambia = 79,

        /// <summary>
        /// The georgia.
        /// </summary>
        Georgia = 80,

        /// <summary>
        /// The germany.
        /// </summary>
        Germany = 81,

        /// <summary>
        /// The ghana.
        /// </summary>
        Ghana = 82,

        /// <summary>
        /// The gibraltar.
        /// </summary>
        Gibraltar = 83,

        /// <summary>
        /// The greece.
        /// </summary>
        Greece = 84,

        /// <summary>
        /// The greenland.
        /// </summary>
        Greenland = 85,

        /// <summary>
        /// The grenada.
        /// </summary>
        Grenada = 86,

        /// <summary>
        /// The guadeloupe.
        /// </summary>
        Guadeloupe = 87,

        /// <summary>
        /// The guam.
        /// </summary>
        Guam = 88,

        /// <summary>
        /// The guatemala.
        /// </summary>
        Guatemala = 89,

        /// <summary>
        /// The guernsey.
        /// </summary>
        Guernsey = 90,

        /// <summary>
        /// The guinea.
        /// </summary>
        Guinea = 91,

        /// <summary>
        /// The guinea bissau.
        /// </summary>
        Guinea_Bissau = 92,

        /// <summary>
        /// The guyana.
        /// </summary>
        Guyana = 93,

        /// <summary>
        /// The haiti.
        /// </summary>
        Haiti = 94,

        /// <summary>
        /// The heard island mcdonald islands.
        /// </summary>
        Heard_Island_Mcdonald_Islands = 95,

        /// <summary>
        /// The vatican city.
        /// </summary>
        Vatican_City = 96,

        /// <summary>
        /// The honduras.
        /// </summary>
        Honduras = 97,

        /// <summary>
        /// The hong kong.
        /// </summary>
        Hong_Kong = 98,

        /// <summary>
        /// The hungary.
        /// </summary>
        Hungary = 99,

        /// <summary>
        /// The iceland.
        /// </summary>
        Iceland = 100,

        /// <summary>
        /// The india.
        /// </summary>
        India = 101,

        /// <summary>
        /// The indonesia.
        /// </summary>
        Indonesia = 102,

        /// <summary>
        /// The iran.
        /// </summary>
        Iran = 103,

        /// <summary>
        /// The iraq.
        /// </summary>
        Iraq = 104,

        /// <summary>
        /// The ireland.
        /// </summary>
        Ireland = 105,

        /// <summary>
        /// The isle of man.
        /// </summary>
        Isle_of_Man = 106,

        /// <summary>
        /// The israel.
        /// </summary>
        Israel = 107,

        /// <summary>
        /// The italy.
        /// </summary>
        Italy = 108,

        /// <summary>
        /// The jamaica.
        /// </summary>
        Jamaica = 109,

        /// <summary>
        /// The japan.
        /// </summary>
        Japan = 110,

        /// <summary>
        /// The jersey.
        /// </summary>
        Jersey = 111,

        /// <summary>
        /// The jordan.
        /// </summary>
        Jordan = 112,

        /// <summary>
        /// The kazakhstan.
        /// </summary>
        Kazakhstan = 113,

        /// <summary>
        /// The kenya.
        /// </summary>
        Kenya = 114,

        /// <summary>
        /// The kiribati.
        /// </summary>
        Kiribati = 115,

        /// <summary>
        /// The north korea.
        /// </summary>
        North_Korea = 116,

        /// <summary>
        /// The south korea.
        /// </summary>
        South_Korea = 117,

        /// <summary>
        /// The kuwait.
        /// </summary>
        Kuwait = 118,

        /// <summary>
        /// The kyrgyzstan.
        /// </summary>
        Kyrgyzstan = 119,

        /// <summary>
        /// The laos.
        /// </summary>
        Laos = 120,

        /// <summary>
        /// The latvia.
        /// </summary>
        Latvia = 121,

        /// <summary>
        /// The lebanon.
        /// </summary>
        Lebanon = 122,

        /// <summary>
        /// The lesotho.
        /// </summary>
        Lesotho = 123,

        /// <summary>
        /// The liberia.
        /// </summary>
        Liberia = 124,

        /// <summary>
        /// The libya.
        /// </summary>
        Libya = 125,

        /// <summary>
        /// The liechtenstein.
        /// </summary>
        Liechtenstein = 126,

        /// <summary>
        /// The lithuania.
        /// </summary>
        Lithuania = 127,

        /// <summary>
        /// The luxembourg.
        /// </summary>
        Luxembourg = 128,

        /// <summary>
        /// The macao.
        /// </summary>
        Macao = 129,

        /// <summary>
        /// The republic macedonia.
        /// </summary>
        Republic_Macedonia = 130,

        /// <summary>
        /// The madagascar.
        /// </summary>
        Madagascar = 131,

        /// <summary>
        /// The malawi.
        /// </summary>
        Malawi = 132,

        /// <summary>
        /// The malaysia.
        /// </summary>
        Malaysia = 133,

        /// <summary>
        /// The maldives.
        /// </summary>
        Maldives = 134,

        /// <summary>
        /// The mali.
        /// </summary>
        Mali = 135,

        /// <summary>
        /// The malta.
        /// </summary>
        Malta = 136,

        /// <summary>
        /// The marshall islands.
        /// </summary>
        Marshall_Islands = 137,

        /// <summary>
        /// The martinique.
        /// </summary>
        Martinique = 138,

        /// <summary>
        /// The mauritania.
        /// </summary>
        Mauritania = 139,

        /// <summary>
        /// The mauritius.
        /// </summary>
        Mauritius = 140,

        /// <summary>
        /// The mayotte.
        /// </summary>
        Mayotte = 141,

        /// <summary>
        /// The mexico.
        /// </summary>
        Mexico = 142,

        /// <summary>
        /// The micronesia.
        /// </summary>
        Micronesia = 143,

        /// <summary>
        /// The moldova.
        /// </summary>
        Moldova = 144,

        /// <summary>
        /// The monaco.
        /// </summary>
        Monaco = 145,

        /// <summary>
        /// The mongolia.
        /// </summary>
        Mongolia = 146,

        /// <summary>
        /// The montenegro.
        /// </summary>
        Montenegro = 147,

        /// <summary>
        /// The montserrat.
        /// </summary>
        Montserrat = 148,

        /// <summary>
        /// The morocco.
        /// </summary>
        Morocco = 149,

        /// <summary>
        /// The mozambique.
        /// </summary>
        Mozambique = 150,

        /// <summary>
        /// The myanmar.
        /// </summary>
        Myanmar = 151,

        /// <summary>
        /// The namibia.
        /// </summary>
        Namibia = 152,

        /// <summary>
        /// The nauru.
        /// </summary>
        Nauru = 153,

        /// <summary>
        /// The nepal.
        /// </summary>
        Nepal = 154,

        /// <summary>
        /// The netherlands.
        /// </summary>
        Netherlands = 155,

        /// <summary>
        /// The netherlands antilles.
        /// </summary>
        Netherlands_Antilles = 156,

        /// <summary>
        /// The new caledonia.
        /// </summary>
        New_Caledonia = 157,

        /// <summary>
        /// The new zealand.
        /// </summary>
        New_Zealand = 158,

        /// <summary>
        /// The nicaragua.
        /// </summary>
        Nicaragua = 159,

        /// <summary>
        /// The niger.
        /// </summary>
        Niger = 160,

        /// <summary>
        /// The nigeria.
        /// </summary>
        Nigeria = 161,

        /// <summary>
        /// The niue.
        /// </summary>
        Niue = 162,

        /// <summary>
        /// The norfolk island.
        /// </summary>
        Norfolk_Island = 163,

        /// <summary>
        /// The northern mariana islands.
        /// </summary>
        Northern_Mariana_Islands = 164,

        /// <summary>
        /// The norway.
        /// </summary>
        Norway = 165,

        /// <summary>
        /// The oman.
        /// </summary>
        Oman = 166,

        /// <summary>
        /// The pakistan.
        /// </summary>
        Pakistan = 167,

        /// <summary>
        /// The palau.
        /// </summary>
        Palau = 168,

        /// <summary>
        /// The palestinian territory.
        /// </summary>
        Palestinian_Territory = 169,

        /// <summary>
        /// The panama.
        /// </summary>
        Panama = 170,

        /// <summary>
        /// The papua new guinea.
        /// </summary>
        Papua_New_Guinea = 171,

        /// <summary>
        /// The paraguay.
        /// </summary>
        Paraguay = 172,

        /// <summary>
        /// The peru.
        /// </summary>
        Peru = 173,

        /// <summary>
        /// The philippines.
        /// </summary>
        Philippines = 174,

        /// <summary>
        /// The pitcairn.
        /// </summary>
        Pitcairn = 175,

        ///<summary>
        /// The Poland.
        ///</summary>
        Poland = 176,

        /// <summary>
        /// The portugal.
        /// </summary>
        Portugal = 177,

        /// <summary>
        /// The puerto rico.
        /// </summary>
        Puerto_Rico = 178,

        /// <summary>
        /// The qatar.
        /// </summary>
        Qatar = 179,

        /// <summary>
        /// The reunion.
        /// </summary>
        Réunion = 180,

        /// <summary>
        /// The romania.
        /// </summary>
        Romania = 181,

        /// <summary>
        /// The russian federation.
        /// </summary>
        Russian_Federation = 182,

        /// <summary>
        /// The rwanda.
        /// </summary>
        Rwanda = 183,

        /// <summary>
        /// The saint barthelemy.
        /// </summary>
        Saint_Barthelemy = 184,

        /// <summary>
        /// The saint helena.
        /// </summary>
        Saint_Helena = 185,

        /// <summary>
        /// The saint kitts and nevis.
        /// </summary>
        Saint_Kitts_and_Nevis = 186,

        /// <summary>
        /// The saint lucia.
        /// </summary>
        Saint_Lucia = 187,

        /// <summary>
        /// The saint martin.
        /// </summary>
        Saint_Martin = 188,

        /// <summary>
        /// The saint pierre and miquelon.
        /// </summary>
        Saint_Pierre_And_Miquelon = 189,

        /// <summary>
        /// The saint vincents grenadines.
        /// </summary>
        Saint_Vincents_Grenadines = 190,

        /// <summary>
        /// The samoa.
        /// </summary>
        Samoa = 191,

        /// <summary>
        /// The san marino.
        /// </summary>
        San_Marino = 192,

        /// <summary>
        /// The sao tome principe.
        /// </summary>
        Sao_Tome_Principe = 193,

        /// <summary>
        /// The saudi arabia.
        /// </summary>
        Saudi_Arabia = 194,

        /// <summary>
        /// The senegal.
        /// </summary>
        Senegal = 195,

        /// <summary>
        /// The serbia.
        /// </summary>
        Serbia = 196,

        /// <summary>
        /// The seychelles.
        /// </summary>
        Seychelles = 197,

        /// <summary>
        /// The sierra leone.
        /// </summary>
        Sierra_Leone = 198,

        /// <summary>
        /// The singapore.
        /// </summary>
        Singapore = 199,

        /// <summary>
        /// The slovak republic.
        /// </summary>
        Slovak_Republic = 200,

        /// <summary>
        /// The slovenia.
        /// </summary>
        Slovenia = 201,

        /// <summary>
        /// The solomon islands.
        /// </summary>
        Solomon_Islands = 202,

        /// <summary>
        /// The somalia.
        /// </summary>
        Somalia = 203,

        /// <summary>
        /// The south africa.
        /// </summary>
        South_Africa = 204,

        /// <summary>
        /// The south georgia.
        /// </summary>
        South_Georgia = 205,

        /// <summary>
        /// The spain.
        /// </summary>
        Spain = 206,

        /// <summary>
        /// The sri lanka.
        /// </summary>
        Sri_Lanka = 207,

        /// <summary>
        /// The sudan.
        /// </summary>
        Sudan = 208,

        /// <summary>
        /// The suriname.
        /// </summary>
        Suriname = 209,

        /// <summary>
        /// The svalbard jan mayen.
        /// </summary>
        Svalbard_Jan_Mayen = 210,

        /// <summary>
        /// The swaziland.
        /// </summary>
        Swaziland = 211,

        /// <summary>
        /// The sweden.
        /// </summary>
        Sweden = 212,

        /// <summary>
        /// The switzerland.
        /// </summary>
        Switzerland = 213,

        /// <summary>
        /// The syria.
        /// </summary>
        Syria = 214,

        /// <summary>
        /// The taiwan.
        /// </summary>
        Taiwan = 215,

        /// <summary>
        /// The tajikistan.
        /// </summary>
        Tajikistan = 216,

        /// <summary>
        /// The tanzania.
        /// </summary>
        Tanzania = 217,

        /// <summary>
        /// The thailand.
        /// </summary>
        Thailand = 218,

        /// <summary>
        /// The timor leste.
        /// </summary>
        Timor_Leste = 219,

        /// <summary>
        /// The togo.
        /// </summary>
        Togo = 220,

        /// <summary>
        /// The tokelau.
        /// </summary>
        Tokelau = 221,

        /// <summary>
        /// The tonga.
        /// </summary>
        Tonga = 222,

        /// <summary>
        /// The trinidad tobago.
        /// </summary>
        Trinidad_Tobago = 223,

        /// <summary>
        /// The tunisia.
        /// </summary>
        Tunisia = 224,

        /// <summary>
        /// The turkey.
        /// </summary>
        Turkey = 225,

        /// <summary>
        /// The turkmenistan.
        /// </summary>
        Turkmenistan = 226,

        /// <summary>
        /// The turks caicos islands.
        /// </summary>
        Turks_Caicos_Islands = 227,

        /// <summary>
        /// The tuvalu.
        /// </summary>
        Tuvalu = 228,

        /// <summary>
        /// The uganda.
        /// </summary>
        Uganda = 229,

        /// <summary>
        /// The ukraine.
        /// </summary>
        Ukraine = 230,

        /// <summary>
        /// The united arab emirates.
        /// </summary>
        United_Arab_Emirates = 231,

        /// <summary>
        /// The united kingdom.
        /// </summary>
        United_Kingdom = 232,

        /// <summary>
        /// The united states.
        /// </summary>
        United_States = 233,

        /// <summary>
        /// The united states islands.
        /// </summary>
        United_States_Islands = 234,

        /// <summary>
        /// The uruguay.
        /// </summary>
        Uruguay = 235,

        /// <summary>
        /// The uzbekistan.
        /// </summary>
        Uzbekistan = 236,

        /// <summary>
        /// The vanuatu.
        /// </summary>
        Vanuatu = 237,

        /// <summary>
        /// The venezuela.
        /// </summary>
        Venezuela = 238,

        /// <summary>
        /// The vietnam.
        /// </summary>
        Vietnam = 239,

        /// <summary>
        /// The virgin islands uk.
        /// </summary>
        Virgin_Islands_UK = 240,

        /// <summary>
        /// The virgin islands us.
        /// </summary>
        Virgin_Islands_US = 241,

        /// <summary>
        /// The wallis futuna.
        /// </summary>
        Wallis_Futuna = 242,

        /// <summary>
        /// The western sahara.
        /// </summary>
        Western_Sahara = 243,

        /// <summary>
        /// The yemen.
        /// </summary>
        Yemen = 244,

        /// <summary>
        /// The zambia.
        /// </summary>
        Zambia = 245,

        /// <summary>
        /// The zimbabwe.
        /// </summary>
        Zimbabwe = 246,

        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 247,
    }

    /// <summary>
    /// The credit code ids.
    /// </summary>
    public enum CreditCodeIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The permit.
        /// </summary>
        Permit = 1,

        /// <summary>
        /// The first year.
        /// </summary>
        FirstYear = 2,

        /// <summary>
        /// The no checks.
        /// </summary>
        NoChecks = 3,

        /// <summary>
        /// Old member credit checks passed, credit checks are not required for members who use this credit code.
        /// </summary>
        CombinedCreditHolds = 4,
    }

    /// <summary>
    /// The delivery type.
    /// </summary>
    public enum DeliveryType
    {
        /// <summary>
        /// The unassigned.
        /// </summary>
        [Description("NA")]
        Unassigned = 0,

        /// <summary>
        /// The left.
        /// </summary>
        [Description("L")]
        Left = 1,

        /// <summary>
        /// The right.
        /// </summary>
        [Description("R")]
        Right = 2,

        /// <summary>
        /// The either.
        /// </summary>
        [Description("E")]
        Either = 3,
        Dropped = 4,
        Gathered = 5,
        Gate = 6
    }

    /// <summary>
    /// The numbers are exchanged with the server, so each member keeps its number wherever it sits
    /// in the list. Standing is 40, not the next free number; renumbering any member would change
    /// what incoming values mean.
    /// </summary>
    public enum DownloadAction
    {
        // Skips a download action
        ClearData = -2,

        // Ignores the download action list when executing a Full Java Escrow File Download.
        NotApplicable = -1,

        /// <summary>
        /// The unknown.
        /// </summary>
        /// <remarks>
        /// This is always the first value so that if a bad value is sent by the server this will keep everything from falling apart.
        /// </remarks>
        Unknown = 0,

        /// <summary>
        /// The database a rodeo.
        /// </summary>
        Rodeo = 1,

        /// <summary>
        /// The database rodeo season.
        /// </summary>
        RodeoSeason = 2,

        /// <summary>
        /// The database member.
        /// </summary>
        Member = 3,

        /// <summary>
        /// Earned money added and deducted prior to rodeo start.
        /// </summary>
        Standing = 40,

        /// <summary>
        /// The database stock.
        /// </summary>
        Stock = 4,

        /// <summary>
        /// The database contractor.
        /// </summary>
        Contractor = 5,

        /// <summary>
        /// The database country.
        /// </summary>
        Country = 6,

        /// <summary>
        /// The database state.
        /// </summary>
        State = 7,

        /// <summary>
        /// The database event type.
        /// </summary>
        Event = 8,

        /// <summary>
        /// The database rodeo type.
        /// </summary>
        RodeoType = 9,

        /// <summary>
        /// The database rule set payoff master.
        /// </summary>
        RuleSetPayoffMaster = 10,

        /// <summary>
        /// The database rule set payoff percentage.
        /// </summary>
        RuleSetPayoffPercentage = 11,

        /// <summary>
        /// The database rule set payoff places.
        /// </summary>
        RuleSetPayoffPlaces = 12,

        /// <summary>
        /// The database contestant event.
        /// </summary>
        ContestantEvent = 13,

        /// <summary>
        /// The database competition.
        /// </summary>
        Competition = 14,

        /// <summary>
        /// The database event fee configuration.
        /// </summary>
        EventFeeConfiguration = 15,

        /// <summary>
        /// The database competition flow.
        /// </summary>
        CompetitionFlow = 16,

        /// <summary>
        /// The database competition event.
        /// </summary>
        CompetitionEvent = 17,

        /// <summary>
        /// The database competition event flow.
        /// </summary>
        CompetitionEventFlow = 18,

        /// <summary>
        /// The database competition event flow override.
        /// </summary>
        CompetitionEventFlowOverride = 19,

        /// <summary>
        /// The database fee.
        /// </summary>
        Fee = 20,

        /// <summary>
        /// The database fee code.
        /// </summary>
        FeeCode = 21,

        /// <summary>
        /// The database team.
        /// </summary>
        Team = 22,

        /// <summary>
        /// The database event entry.
        /// </summary>
        EventEntry = 23,

        /// <summary>
        /// The database event configuration.
        /// </summary>
        EventConfiguration = 24,

        /// <summary>
        /// The database team type.
        /// </summary>
        TeamType = 25,

        /// <summary>
        /// The database team member.
        /// </summary>
        TeamMember = 26,

        /// <summary>
        /// The database team roster.
        /// </summary>
        TeamRoster = 27,

        /// <summary>
        /// The database team detail.
        /// </summary>
        TeamDetail = 28,

        /// <summary>
        /// The database payment.
        /// </summary>
        Payment = 29,

        /// <summary>
        /// The database fee adjustment configuration.
        /// </summary>
        FeeAdjustmentConfiguration = 30,

        /// <summary>
        /// The database reride entry.
        /// </summary>
        RerideEntry = 31,

        /// <summary>
        ///  The database replacement contestant.
        /// </summary>
        ReplacementContestant = 32,

        /// <summary>
        /// The turnouts and trades.
        /// </summary>
        TradeAndTurnoutList = 33,

        /// <summary>
        /// The member master.
        /// </summary>
        MemberMaster = 34,

        /// <summary>
        /// The placement trade list.
        /// </summary>
        PlacementTradeList = 35,

        /// <summary>
        /// The database rule set payoff master override.
        /// </summary>
        RuleSetPayoffMasterOverride = 36,

        /// <summary>
        /// The database rule set payoff places override.
        /// </summary>
        RuleSetPayoffPlacesOverride = 37,

        /// <summary>
        /// The database rule set payoff percentage override.
        /// </summary>
        RuleSetPayoffPercentageOverride = 38,

        /// <summary>
        /// The database rule set payoff places override.
        /// </summary>
        RulesetPayoffOverride = 39,

        /// <summary>
        /// The added winnings and aggregate (winnings) data.
        /// </summary>
        Winnings = 41,

        /// <summary>
        /// Application logs and application settings.
        /// </summary>
        All = 42,

        /// <summary>
        /// The rodeo contract personnel.
        /// </summary>
        ContractPersonnel = 43,

        /// <summary>
        /// The event money configuration.
        /// </summary>
        EventMoneyConfiguration = 44,

        /// <summary>
        /// The exhibit (bench show) entries.
        /// </summary>
        BenchShow = 45,

        /// <summary>
        /// The replacement history.
        /// </summary>
        ReplacementHistories = 46,

        /// <summary>
        /// The reride history.
        /// </summary>
        RerideHistory = 47,

        /// <summary>
        /// The ride results.
        /// </summary>
        RideResults = 48,

        /// <summary>
        /// The rodeo stock contractor event configuration.
        /// </summary>
        RodeoStockContractorEventDataDownload = 49,

        /// <summary>
        /// The rule sets.
        /// </summary>
        RuleSet = 50,

        /// <summary>
        /// The rule set event bracket configuration.
        /// </summary>
        RuleSetEventBracketConfiguration = 51,

        /// <summary>
        /// The rule set go position defaults.
        /// </summary>
        RuleSetGoPositionDefaults = 52,

        /// <summary>
        /// The active trade history.
        /// </summary>
        DownloadActiveTradeHistory = 53,

        /// <summary>
        /// The turnout and trade process log.
        /// </summary>
        TurnoutTradeProcessLog = 54,

        /// <summary>
        /// The user settings.
        /// </summary>
        UserSettingsSnapshots = 55
    }

    /// <summary>
    /// The download type.
    /// </summary>
    public enum DownloadType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Unknown")]
        [Display(Name = "Unknown")]
        Unknown = 0,

        /// <summary>
        /// The Full Download from the server.
        /// </summary>
        [Description("Full Download")]
        [Display(Name = "Full Download")]
        Full = 1,

        /// <summary>
        /// The Active Members Download from the server.
        /// </summary>
        [Description("Active Members")]
        [Display(Name = "Active Members")]
        ActiveMemberList = 2,

        /// <summary>
        /// Partial Rodeo Configuration & Flow.
        /// </summary>
        [Description("Rodeo Configuration & Flow")]
        [Display(Name = "Rodeo Configuration & Flow")]
        PartialRodeoConfigurationAndFlow = 10,

        /// <summary>
        /// Partial Fee Configuration.
        /// </summary>
        [Description("Fee Configuration")]
        [Display(Name = "Fee Configuration")]
        PartialFeeConfiguration = 20,

        /// <summary>
        /// Partial Contestant Data Download from the server.
        /// </summary>
        [Description("Contestants")]
        [Display(Name = "Contestants")]
        PartialContestants = 30,

        /// <summary>
        /// Partial Stock Data Download from the server that includes Stock, Stock Contractor, and Rodeo Stock data.
        /// </summary>
        [Description("Stock / Stock Contractors")]
        [Display(Name = "Stock / Stock Contractors")]
        PartialStock = 40,

        /// <summary>
        /// The partial rodeo contract personnel.
        /// </summary>
        [Description("Rodeo Contract Personnel")]
        [Display(Name = "Rodeo Contract Personnel")]
        PartialRodeoContractPersonnel = 50,

        /// <summary>
        /// Partial Teams Data Download from the server.
        /// </summary>
        [Description("Teams")]
        [Display(Name = "Teams")]
        PartialTeams = 60,

        /// <summary>
        /// Partial Turnouts Download from the server.
        /// </summary>
        [Description("Turnouts")]
        [Display(Name = "TurnoutsAndTrades")]
        PartialTurnoutsAndTrades = 70,

        /// <summary>
        /// Partial Trade List Download from the server.
        /// </summary>
        [Description("Trade List")]
        [Display(Name = "TradeList")]
        PartialPlacementTradeList = 80,

        /// <summary>
        /// Partial Standings Download from the server.
        /// </summary>
        [Description("Standings")]
        [Display(Name = "Standings")]
        PartialStandings = 90,

        /// <summary>
        /// Application data, winnings and aggregate data.
        /// </summary>
        All = 91,

        /// <summary>
        /// The event entries.
        /// </summary>
        AllReadyEvents = 92,

        /// <summary>
        /// The ride results.
        /// </summary>
        AllSeason = 93,

        /// <summary>
        /// The rodeo season.
        /// </summary>
        AllStandings = 94,

        /// <summary>
        /// Association designation.
        /// </summary>
        AssocDesignation = 95,

        /// <summary>
        /// The rodeo stock contractors.
        /// </summary>
        Bucksheet = 96,

        /// <summary>
        /// The data file: payments and replacement contestants.
        /// </summary>
        Datafile = 97,

        /// <summary>
        /// Standings and payoff places overrides.
        /// </summary>
        Download = 98,

        /// <summary>
        /// Event replacement contestants.
        /// </summary>
        Event = 99,

        /// <summary>
        /// Event money configuration and exhibit entries.
        /// </summary>
        EventRODEO = 100,

        /// <summary>
        /// Competitions, competition events and their flows.
        /// </summary>
        ExternalToLocal = 101,

        /// <summary>
        /// The rodeo stock.
        /// </summary>
        Get = 102,

        /// <summary>
        /// Rule set payoff masters, percentages and overrides.
        /// </summary>
        Incremental = 103,

        /// <summary>
        /// Competition flows, flow overrides and contestant events.
        /// </summary>
        Initial = 104,

        /// <summary>
        /// No download; downloaders that apply to it are never picked by type.
        /// </summary>
        None = 105,

        /// <summary>
        /// The rule set go position defaults.
        /// </summary>
        Pcs = 106,

        /// <summary>
        /// Fee codes and fee configuration.
        /// </summary>
        PreRODEO = 107,

        /// <summary>
        /// The reride entries.
        /// </summary>
        RerideEntryHistory = 108,

        /// <summary>
        /// The reride history.
        /// </summary>
        RerideHistory = 109,

        /// <summary>
        /// Resend of the Q10 messages; sent only when asked for.
        /// </summary>
        ResendQ10Messages = 110,

        /// <summary>
        /// Resend of the Q40 messages; sent only when asked for.
        /// </summary>
        ResendQ40Messages = 111,

        /// <summary>
        /// Rodeo data: rule sets, histories, turnout codes and user settings.
        /// </summary>
        Rodeo = 112,

        /// <summary>
        /// The rodeo type payoff masters.
        /// </summary>
        RodeoTypes = 113,

        /// <summary>
        /// Members, member master and fees.
        /// </summary>
        SecretarySystem = 114,

        /// <summary>
        /// The member master for results.
        /// </summary>
        SecretarySystemResults = 115,

        /// <summary>
        /// Rule set payoff places and percentage overrides.
        /// </summary>
        SecretarySystemRodeo = 116,

        /// <summary>
        /// The stock contractors.
        /// </summary>
        StockContractor = 117,

        /// <summary>
        /// The rodeo stock only, keeping local changes.
        /// </summary>
        StockOnly = 118,

        /// <summary>
        /// Standings for the world standings finals.
        /// </summary>
        WorldStandingsFinals = 119,

        /// <summary>
        /// OCE.
        /// </summary>
        OCE = 120,

        /// <summary>
        /// WorldFinals.
        /// </summary>
        WorldFinals = 121,
        PartialDownload = 122,
        DownloadWithdrawalsContestants = 123,
        DownloadWithdrawalsEntries = 124
    }

    /// <summary>
    /// The download warning type.
    /// </summary>
    public enum DownloadWarningType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The flow and event config mismatch.
        /// </summary>
        [Description("Flow and Event Configuration Mismatch")]
        FlowAndEventConfigMismatch = 1,

        /// <summary>
        /// The TR contestant not assigned HD or HL.
        /// </summary>
        [Description("TR Contestants not assigned to Team")]
        TRContestantNotAssignedHDorHL = 2,

        /// <summary>
        /// Invalid rule set.
        /// </summary>
        [Description("RuleSet not defined")]
        UnknownRuleSet = 3,

        /// <summary>
        /// The ZENSAVAN person not found.
        /// </summary>
        [Description("ZENSAVAN Contestant Info not found in Database")]
        ZENSAVANPersonNotFound = 4,

        /// <summary>
        /// The ZENSAVAN contestant not found because the person exists in the people download data set but the contestant
        /// row does not.
        /// </summary>
        [Description("ZENSAVAN Contestant Info not found in Download Data")]
        ContestantNotFoundInDownload = 5,

        /// <summary>
        /// The TR team contestant not found in download.
        /// </summary>
        [Description("TR Contestant assigned to team not found")]
        TRTeamContestantNotFoundInDownload = 6,

        /// <summary>
        /// The TR contestant header or heeler unknown.
        /// </summary>
        [Description("TR Header or Heeler unknown")]
        TRContestantHeaderOrHeelerUnknown = 7,

        /// <summary>
        /// The TR team not found in download.
        /// </summary>
        [Description("TR Team not found")]
        TRTeamNotFoundInDownload = 8,

        /// <summary>
        /// The stock contractor not found.
        /// </summary>
        [Description("Stock Contractor not found on Server")]
        ContractorNotFoundOnServer = 9,

        /// <summary>
        /// The stock contractor not found because the contractor exists in the download data set but the rodeo
        /// contractor row does not.
        /// </summary>
        [Description("Stock Contractor not found in download data")]
        ContractorNotFoundInDownload = 10,

        /// <summary>
        /// The competition not found in download.
        /// </summary>
        [Description("Competition not found in download data")]
        CompetitionNotFoundInDownload = 11,

        /// <summary>
        /// The contestant download Error.
        /// </summary>
        [Description("Error retrieving Contestant List")]
        ContestantDownloadError = 12,

        /// <summary>
        /// The teams download error.
        /// </summary>
        [Description("Error retrieving Teams Data")]
        TeamsDownloadError = 13,

        /// <summary>
        /// The save server data error.
        /// </summary>
        [Description("Error saving download data on server")]
        SaveServerDataError = 14,

        /// <summary>
        /// The retrieve restore data error.
        /// </summary>
        [Description("Error retrieving Restore data from server")]
        RetrieveRestoreDataError = 15,

        /// <summary>
        /// Rule Set
        /// </summary>
        [Description("Error retrieving Rule Set data from server")]
        RetrieveRuleSetDataError = 16,

        /// <summary>
        /// Error retrieving bracket from server
        /// </summary>
        [Description("Error retrieving Bracket data from server")]
        RetrieveBracketDataError = 17,

        /// <summary>
        /// The fees download error.
        /// </summary>
        [Description("Error retrieving Fees data from server")]
        FeesDownloadError = 18,

        /// <summary>
        /// Flow Download error.
        /// </summary>
        [Description("Error retrieving Flow data from server")]
        FlowDownloadError = 19,

        /// <summary>
        /// The reride entries download error.
        /// </summary>
        [Description("Error retrieving Reride Entries data from server")]
        RerideEntriesDownloadError = 20,

        /// <summary>
        /// The event entries download error.
        /// </summary>
        [Description("Error retrieving Event Entries data from server")]
        EventEntriesDownloadError = 21,

        /// <summary>
        /// The stock download error.
        /// </summary>
        [Description("Error retrieving Stock data from server")]
        StockDownloadError = 22,

        /// <summary>
        /// The fee configuration download error.
        /// </summary>
        [Description("Error retrieving Fee Configuration data from server")]
        FeeConfigurationDownloadError = 23,

        /// <summary>
        /// The competition event config download error.
        /// </summary>
        [Description("Error retrieving Competition and Event Config data from server")]
        CompetitionEventConfigDownloadError = 24,

        /// <summary>
        /// The fix TR to HD or HL download error.
        /// </summary>
        [Description("Error retrieving Header and Heeler data from server")]
        FixTRtoHDorHLDownloadError = 25,

        /// <summary>
        /// The reference data download error.
        /// </summary>
        [Description("Error retrieving Reference data from server")]
        ReferenceDataDownloadError = 26,

        /// <summary>
        /// The verify data integrity download error.
        /// </summary>
        [Description("Error verifying Download Data Integrity")]
        VerifyDataIntegrityDownloadError = 27,

        /// <summary>
        /// Rodeo Type retrieval error
        /// </summary>
        [Description("Error retrieving Rodeo Type")]
        RodeoTypeDownloadError = 28,

        /// <summary>
        /// The download error.
        /// </summary>
        [Description("Error retrieving Download data")]
        DownloadError = 29,

        /// <summary>
        /// The restore error.
        /// </summary>
        [Description("Error retrieving Restore data")]
        RestoreError = 30,
    }

    /// <summary>
    /// The manual event competition selection type.
    /// </summary>
    public enum EventCompetitionSelectionType
    {
        /// <summary>
        /// The init.
        /// </summary>
        Init = 0,

        /// <summary>
        /// The event.
        /// </summary>
        Event = 1,

        /// <summary>
        /// The go.
        /// </summary>
        Go = 2,

        /// <summary>
        /// The competition.
        /// </summary>
        Competition = 3,

        /// <summary>
        /// The event competition selection type section.
        /// </summary>
        Section = 4,

        /// <summary>
        /// The event competition selection type bracket.
        /// </summary>
        Bracket = 5,

        /// <summary>
        /// The whole selection (event, go, competition and section) was loaded at once.
        /// </summary>
        Page = 6,

        /// <summary>
        /// No selection changed.
        /// </summary>
        None = 7,

        /// <summary>
        /// The rodeo changed.
        /// </summary>
        Rodeo = 8
    }

    /// <summary>
    /// The event flow child type.
    /// </summary>
    public enum EventFlowChildType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The source.
        /// </summary>
        Source = 1,

        /// <summary>
        /// The destination.
        /// </summary>
        Destination = 2,

        /// <summary>
        /// The through.
        /// </summary>
        Through = 3
    }

    /// <summary>
    /// The event ids.
    /// </summary>
    public enum EventIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Please Select")]
        Unknown = 0,

        /// <summary>
        /// The bb.
        /// </summary>
        [Description("Bareback Riding")]
        BB = 1,

        /// <summary>
        /// The sw.
        /// </summary>
        [Description("Steer Wrestling")]
        SW = 2,

        /// <summary>
        /// The h d.
        /// </summary>
        [Description("Team Roping (Headers)")]
        TRHD = 3,

        /// <summary>
        /// The h l.
        /// </summary>
        [Description("Team Roping (Heelers)")]
        TRHL = 4,

        /// <summary>
        /// The sb.
        /// </summary>
        [Description("Saddle Bronc Riding")]
        SB = 5,

        /// <summary>
        /// The td.
        /// </summary>
        [Description("Tie - down Roping")]
        TD = 6,

        /// <summary>
        /// The GB.
        /// </summary>
        [Description("Barrel Racing")]
        GB = 7,

        /// <summary>
        /// The br.
        /// </summary>
        [Description("Bull Riding")]
        BR = 8,

        /// <summary>
        /// The AA.
        /// </summary>
        [Description("All-Around")]
        AA = 9,
		
        /// <summary>
        /// The TR.
        /// </summary>
        [Description("Team Roping")]
        TR = 10,

		/// <summary>
        /// The SR.
        /// </summary>
        [Description("Steer Roping")]
        SR = 11,
		
		/// <summary>
        /// The LB.
        /// </summary>
        [Description("Breakaway Roping")]
        LB = 12,

        /// <summary>
        /// Abr (no event row is seeded for it).
        /// </summary>
        [Description("Abr")]
        Abr = 13,

        /// <summary>
        /// Aggregate (no event row is seeded for it).
        /// </summary>
        [Description("Aggregate")]
        Aggregate = 14,

        /// <summary>
        /// Animal Team Roping Header (no event row is seeded for it).
        /// </summary>
        [Description("Animal Team Roping Header")]
        AnimalTeamRopingHeader = 15,

        /// <summary>
        /// Average (no event row is seeded for it).
        /// </summary>
        [Description("Average")]
        Average = 16,

        /// <summary>
        /// Bull Rider Bonus (no event row is seeded for it).
        /// </summary>
        [Description("Bull Rider Bonus")]
        BullRiderBonus = 17,

        /// <summary>
        /// Calves (no event row is seeded for it).
        /// </summary>
        [Description("Calves")]
        Calves = 18,

        /// <summary>
        /// Calves Sync (no event row is seeded for it).
        /// </summary>
        [Description("Calves Sync")]
        CalvesSync = 19,

        /// <summary>
        /// Champions Challenge (no event row is seeded for it).
        /// </summary>
        [Description("Champions Challenge")]
        ChampionsChallenge = 20,

        /// <summary>
        /// Horse Team Roping Header (no event row is seeded for it).
        /// </summary>
        [Description("Horse Team Roping Header")]
        HorseTeamRopingHeader = 21,

        /// <summary>
        /// Roping Calf Header (no event row is seeded for it).
        /// </summary>
        [Description("Roping Calf Header")]
        RopingCalfHeader = 22,

        /// <summary>
        /// Steer Riding (no event row is seeded for it).
        /// </summary>
        [Description("Steer Riding")]
        SteerRiding = 23,

        /// <summary>
        /// Steer Riding Go (no event row is seeded for it).
        /// </summary>
        [Description("Steer Riding Go")]
        SteerRidingGo = 24,

        /// <summary>
        /// Team (no event row is seeded for it).
        /// </summary>
        [Description("Team")]
        Team = 25,

        /// <summary>
        /// Team Ribbon Roping (no event row is seeded for it).
        /// </summary>
        [Description("Team Ribbon Roping")]
        TeamRibbonRoping = 26,

        /// <summary>
        /// Team Roping Go (no event row is seeded for it).
        /// </summary>
        [Description("Team Roping Go")]
        TeamRopingGo = 27,

        /// <summary>
        /// Goat Tying.
        /// </summary>
        [Description("Goat Tying")]
        GoatTying = 28,

        /// <summary>
        /// Pole Bending.
        /// </summary>
        [Description("Pole Bending")]
        PoleBending = 29,

        /// <summary>
        /// Mounted Shooting.
        /// </summary>
        [Description("Mounted Shooting")]
        MountedShooting = 30,

        /// <summary>
        /// Team Penning.
        /// </summary>
        [Description("Team Penning")]
        TeamPenning = 31,

        /// <summary>
        /// Wild Horse Race.
        /// </summary>
        [Description("Wild Horse Race")]
        WildHorseRace = 32,

        /// <summary>
        /// Long Go.
        /// </summary>
        [Description("Long Go")]
        LongGo = 33,

        /// <summary>
        /// Unknown Position Event.
        /// </summary>
        [Description("Unknown Position Event")]
        UnknownPositionEvent = 34,

        /// <summary>
        /// Raggedy JALRANOR Rigged Position.
        /// </summary>
        [Description("Raggedy JALRANOR Rigged Position")]
        RaggedyJalranorRiggedPosition = 35,

        /// <summary>
        /// Raggedy ACHA Rigged Position.
        /// </summary>
        [Description("Raggedy ACHA Rigged Position")]
        RaggedyAchaRiggedPosition = 36,

        /// <summary>
        /// Bus riding (no event row is seeded for it).
        /// </summary>
        Bus = 37,

        /// <summary>
        /// Derby (no event row is seeded for it).
        /// </summary>
        Derby = 38,

        /// <summary>
        /// Double performance stake (no event row is seeded for it).
        /// </summary>
        DoublePerformanceStake = 39,

        /// <summary>
        /// Performance stake (no event row is seeded for it).
        /// </summary>
        PerformanceStake = 40,

        /// <summary>
        /// Stake (no event row is seeded for it).
        /// </summary>
        Stake = 41,

        /// <summary>
        /// Reride points (no event row is seeded for it).
        /// </summary>
        ReridePoints = 42,

        /// <summary>
        /// Reride points and competition points (no event row is seeded for it).
        /// </summary>
        ReridePointsAndCompetitionPoints = 43,

        /// <summary>
        /// Steer (no event row is seeded for it).
        /// </summary>
        Steer = 44,

        /// <summary>
        /// Barrel (no event row is seeded for it).
        /// </summary>
        Barrel = 45,

        /// <summary>
        /// Cow horse (no event row is seeded for it).
        /// </summary>
        CowHorse = 46,

        /// <summary>
        /// Score card (no event row is seeded for it).
        /// </summary>
        ScoreCard = 47,

        /// <summary>
        /// Miscellaneous income (no event row is seeded for it).
        /// </summary>
        MiscellaneousIncome = 48,

        /// <summary>
        /// Notes (no event row is seeded for it).
        /// </summary>
        Notes = 49,

        /// <summary>
        /// EventTeamRoping.
        /// </summary>
        EventTeamRoping = 50,

        /// <summary>
        /// Event2VTeamRoping.
        /// </summary>
        Event2VTeamRoping = 51,

        /// <summary>
        /// EventTabTeamRoping.
        /// </summary>
        EventTabTeamRoping = 52,
        ModifiedTallyHighPointWinners = 53,
        ModifiedTallyMoneyWon = 54,
        FlagRacing = 55,
        DateChange = 56,
        Exhibition = 57,
        Test = 58,
        Riding = 59,
        Rough_Stock = 60,
        Wild_Cow_Milking = 61,
        Tiedown_and_Gup = 62
    }

    /// <summary>
    /// Type used in the Escrow map Penalties for Barriers or Field Breaks
    /// </summary>
    public enum EventPenaltyTypeIds
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        [Description("")]
        Unknown = 0,

        /// <summary>
        /// Barrier breaks
        /// </summary>
        [Description("Barrier")]
        Barrier = 1,

        /// <summary>
        /// Field breaks
        /// </summary>
        [Description("Field")]
        Field = 2,

        /// <summary>
        /// Barrel Knockover or Blowover.
        /// </summary>
        [Description("Barrel")]
        Barrel = 3,

        /// <summary>
        /// Barrel Racing flag drop.
        /// </summary>
        [Description("Jerk Down")]
        JerkDown = 4,

    }

    /// <summary>
    /// Identifies the ids of the four events that contain event money.
    /// This is a speical version of the EventIds as Over-core individual events were broken out.
    /// </summary>
    public enum EventSelectionIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Please Select")]
        Unknown = 0,

        /// <summary>
        /// The bb.
        /// </summary>
        [Description("Bareback Riding")]
        BB = 1,

        /// <summary>
        /// The sw.
        /// </summary>
        [Description("Steer Wrestling")]
        SW = 2,

        /// <summary>
        /// The team roping.
        /// </summary>
        [Description("Team Roping")]
        TR = 3,

        /// <summary>
        /// The sb.
        /// </summary>
        [Description("Saddle Bronc Riding")]
        SB = 4,

        /// <summary>
        /// The tie-down.
        /// </summary>
        [Description("Tie-down Roping")]
        TD = 5,

        /// <summary>
        /// The g b.
        /// </summary>
        [Description("Barrel Racing")]
        GB = 6,

        /// <summary>
        /// The S R.
        /// </summary>
        [Description("Steer Roping")]
        SR = 7,

        /// <summary>
        /// The br.
        /// </summary>
        [Description("Bull Riding")]
        BR = 8,

		/// <summary>
        /// The l b.
        /// </summary>
        [Description("Breakway Roping")]
        LB = 9,

        /// <summary>
        /// No event selection has been read yet; below zero, so no lookup is made for it.
        /// </summary>
        Undefined = -1,
    }

    /// <summary>
    /// The event status.
    /// </summary>
    public enum EventStatus
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Complete data available to further process the event in Escrow.
        /// </summary>
        [Description("Complete Event Available")]
        EventComplete = 1,

        /// <summary>
        /// Stock not available therefore the event cannot perform payouts.
        /// </summary>
        [Description("Partial Event Data No Stock")]
        EventDataIncompleteNoStock = 2
    }

    /// <summary>
    /// The event type.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The timed.
        /// </summary>
        [Display(Name = "Timed Event")]
        Timed = 1,

        /// <summary>
        /// The riding.
        /// </summary>
        [Display(Name = "Riding Event")]
        Riding = 2,

        /// <summary>
        /// The all around.
        /// </summary>
        [Display(Name = "All Around")]
        AllAround = 3,

        /// <summary>
        /// The event as listed on the go.
        /// </summary>
        [Display(Name = "All Events")]
        AllEvents = 4,

        /// <summary>
        /// A rodeo view (breed only, no contractor initials).
        /// </summary>
        Rodeo = 5,

        /// <summary>
        /// StandardEvent.
        /// </summary>
        StandardEvent = 6,

        /// <summary>
        /// Average.
        /// </summary>
        Average = 7,

        /// <summary>
        /// Jackpot progressive reride.
        /// </summary>
        JackpotProgressiveReride = 8
    }

    /// <summary>
    /// Fee code defining what the fee is for.
    /// Warning: There was one-point in time when this was an
    /// enumeration that started with a true unknown, though unused value.
    /// </summary>
    public enum FeeCodeIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The entry.
        /// </summary>
        [Description("Entry Fee")]
        Entry = 1,

        /// <summary>
        /// The stock.
        /// </summary>
        [Description("Stock Charge")]
        StockCharge = 2,

        /// <summary>
        /// The day money.
        /// </summary>
        [Description("Day Money")]
        DayMoney = 3,

        /// <summary>
        /// The mount money.
        /// </summary>
        [Description("Mount Money")]
        MountMoney = 4,

        /// <summary>
        /// The procom.
        /// </summary>
        [Description("ProCom")]
        Procom = 5,

        /// <summary>
        /// The electric eye.
        /// </summary>
        [Description("Electric Eye")]
        ElectricEye = 6,

        /// <summary>
        /// The insurance.
        /// </summary>
        [Description("Insurance")]
        Insurance = 7,

        /// <summary>
        /// The circuit fee.
        /// </summary>
        [Description("Circuit")]
        Circuit = 8,

        /// <summary>
        /// The finals fee.
        /// </summary>
        [Description("Finals")]
        Finals = 9,

        /// <summary>
        /// Additional competition fee.
        /// </summary>
        [Description("Additional Competition")]
        AdditionalCompetition = 10,

        /// <summary>
        /// The GB Ground Fee.
        /// </summary>
        [Description("Ground Fee")]
        GBGroundFee = 11,

        /// <summary>
        /// Background.
        /// </summary>
        [Description("Background")]
        Background = 12,

        /// <summary>
        /// Go Fee.
        /// </summary>
        [Description("Go Fee")]
        GoFee = 13,

        /// <summary>
        /// Nomination Fee.
        /// </summary>
        [Description("Nomination Fee")]
        NominationFee = 14,

        /// <summary>
        /// Stock Fee for Short Go.
        /// </summary>
        [Description("Stock Fee for Short Go")]
        StockFeeForShortGo = 16,

        /// <summary>
        /// Judge.
        /// </summary>
        [Description("Judge")]
        Judge = 17,

        /// <summary>
        /// Secretary.
        /// </summary>
        [Description("Secretary")]
        Secretary = 18,

        /// <summary>
        /// NSSA.
        /// </summary>
        [Description("NSSA")]
        NSSA = 19,

        /// <summary>
        /// Parking Fee.
        /// </summary>
        [Description("Parking Fee")]
        ParkingFee = 20,

        /// <summary>
        /// Rodeo Fees.
        /// </summary>
        [Description("Rodeo Fees")]
        RodeoFees = 21,

        /// <summary>
        /// Aggregate Entry Fees.
        /// </summary>
        [Description("Aggregate Entry Fees")]
        AggregateEntryFees = 22,

        /// <summary>
        /// Membership Share Competition Event.
        /// </summary>
        [Description("Membership Share Competition Event")]
        MembershipShareCompetitionEvent = 23,

        /// <summary>
        /// Entries.
        /// </summary>
        [Description("Entries")]
        Entries = 24,

        /// <summary>
        /// Early entry.
        /// </summary>
        EarlyEntry = 25,

        /// <summary>
        /// Trailer Block.
        /// </summary>
        [Description("Trailer Block")]
        TrailerBlock = 26,

        /// <summary>
        /// Trailer Decal.
        /// </summary>
        [Description("Trailer Decal")]
        TrailerDecal = 27,

        /// <summary>
        /// Trailer Block and Decals.
        /// </summary>
        [Description("Trailer Block and Decals")]
        TrailerBlockAndDecals = 28,
        EventTeam = 29,
        EventTeamNonMember = 30
    }

    /// <summary>
    /// The Final Type enumeration.
    /// </summary>
    [TypeConverter(typeof(EnumCombineDescriptionTypeConverter))]
    public enum FinalType
    {
        /// <summary>
        /// An empty description leaves Unknown with no display text in the combined-description
        /// converter.
        /// </summary>
        [Description("")]
        Unknown = 0,

        /// <summary>
        /// The description is the display text the converter shows for this member; keep it in step
        /// with what callers show or parse.
        /// </summary>
        [Description("Use Finals Payout Factor %")]
        G = 1,

        /// <summary>
        /// A finals total given as one purse figure.
        /// </summary>
        [Description("Total Purse")]
        T = 2,

        /// <summary>
        /// A finals amount worked out per entrant.
        /// </summary>
        [Description("Per Entrant")]
        P = 3,

        /// <summary>
        /// Marks that no finals are held; zero stays reserved for Unknown.
        /// </summary>
        [Description("No Finals")]
        N = 4,
        Slack = 5
    }

    /// <summary>
    /// The go type.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum GoType
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The long go.
        /// </summary>
        [Description("Long Go")]
        LongGo = 1,

        /// <summary>
        /// The progressive.
        /// </summary>
        [Description("Progressive")]
        Progressive = 2,

        /// <summary>
        /// The final.
        /// </summary>
        [Description("Final")]
        Final = 3,

        /// <summary>
        /// The wild card.
        /// </summary>
        [Description("Wild Card")]
        WildCard = 4,

        /// <summary>
        /// The shoot out.
        /// </summary>
        [Description("ShootOut")]
        ShootOut = 5,

        /// <summary>
        /// The short go.
        /// </summary>
        [Description("Short Go")]
        Short = 6,

        /// <summary>
        /// The semi final go.
        /// </summary>
        [Description("Semi")]
        Semi = 7,

        /// <summary>
        /// Stock Short.
        /// </summary>
        [Description("Stock Short")]
        StockShort = 8,

        /// <summary>
        /// After Go 1 Back.
        /// </summary>
        [Description("After Go 1 Back")]
        AfterGo1Back = 9,

        /// <summary>
        /// Go Rounds.
        /// </summary>
        [Description("Go Rounds")]
        GoRounds = 10,

        /// <summary>
        /// Timed.
        /// </summary>
        [Description("Timed")]
        Timed = 11,

        /// <summary>
        /// Riding.
        /// </summary>
        [Description("Riding")]
        Riding = 12,

        /// <summary>
        /// Riding and Timed.
        /// </summary>
        [Description("Riding and Timed")]
        RidingAndTimed = 13,

        /// <summary>
        /// AroundGo.
        /// </summary>
        AroundGo = 14,

        /// <summary>
        /// ChampionShip.
        /// </summary>
        ChampionShip = 15,

        /// <summary>
        /// Average go.
        /// </summary>
        Average = 16,

        /// <summary>
        /// Average runoff go.
        /// </summary>
        AverageRunoff = 17,

        /// <summary>
        /// Brackets go.
        /// </summary>
        Brackets = 18,

        /// <summary>
        /// Breakaway go.
        /// </summary>
        Breakaway = 19,

        /// <summary>
        /// Roughstock go.
        /// </summary>
        Roughstock = 20,

        /// <summary>
        /// Jalranor go.
        /// </summary>
        Jalranor = 21,

        /// <summary>
        /// Result round.
        /// </summary>
        ResultRd = 22,

        /// <summary>
        /// Final showdown go.
        /// </summary>
        FinalShowdown = 23,
        Advanced = 24,
        SecondaryGo = 25,
        TieBreaker4Head = 26,
        TieBreakerOther = 27,
        WinnerOnlyServesMedium = 28
    }

    /// <summary>
    /// Generic enumeration to define how contestants should be held back in relation to other
    /// contestants.  For example a holdback time for contestant X could include contestants
    /// ahead, behind, or be the same time.  Think of speedup contestants and the barrel racing
    /// defensive driving tie.
    /// </summary>
    public enum HoldBackContestant
    {
        /// <summary>
        /// Windows dependency property bug. Please use -1 to interpret as before and substitute for HoldBackContestant.Before.
        /// </summary>
        Before = 0,

        /// <summary>
        /// Windows dependency property bug. Please use 1 to interpret as after and substitute for HoldBackContestant.After.
        /// </summary>
        After = 1,

        /// <summary>
        /// Code uses array reference 0, 1, 2 directly.  Please use 2 to interpret as add and substitute for HoldBackContestant.Add.
        /// </summary>
        Add = 2,

        /// <summary>
        /// The end of the go.
        /// </summary>
        EndOfGo = 3,
        First = 4
    }

    /// <summary>
    /// The money code ids.
    /// </summary>
    public enum MoneyCodeIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The committee purse.
        /// </summary>
        CommitteePurse = 1,

        /// <summary>
        /// The sponsor purse.
        /// </summary>
        SponsorPurse = 2,

        /// <summary>
        /// The finals amount.
        /// </summary>
        FinalsAmount = 3,

        /// <summary>
        /// The committee event money.
        /// </summary>
        CommitteeEventMoney = 4,

        /// <summary>
        /// The additional compensation.
        /// </summary>
        AdditionalCompensation = 5
    }

    /// <summary>
    /// ZENSAVAN team type codes.
    /// </summary>
    public enum ZENSAVANTeamTypeCodes
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The sponsored challengers challenge.
        /// </summary>
        SponsoredChampionsChallenge = 1,

        /// <summary>
        /// The jalranor challengers challenge.
        /// </summary>
        JalranorChampionsChallenge = 2,

        /// <summary>
        /// The event.
        /// </summary>
        Event = 3,

        /// <summary>
        /// The mixed event.
        /// </summary>
        MixedEvent = 4,

        /// <summary>
        /// The circuit.
        /// </summary>
        Circuit = 5
    }

    /// <summary>
    /// Order of fill types to add contestants to go rounds.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum OrderOfFillType
    {
        /// <summary>
        /// The unknown order of fill type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Top to bottom display order fill type.
        /// </summary>
        [Description("Top to Bottom")]
        TopToBottom = 1,

        /// <summary>
        /// Bottom to top display order fill type.
        /// </summary>
        [Description("Bottom to Top")]
        BottomToTop = 2,

        /// <summary>
        /// Rotating fill order.
        /// </summary>
        Rotating = 3
    }

    /// <summary>
    /// The organization ids.
    /// </summary>
    public enum OrganizationIds
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The primary sanctioning organization.
        /// </summary>
        [Display(Name = "Cowhand Sports League")]
        JALRANOR = 1,

        /// <summary>
        /// The women's professional rodeo association.
        /// </summary>
        [Display(Name = "Women's Professional Rodeo Association")]
        WPRA = 2,

        /// <summary>
        /// The canadian professional rodeo association.
        /// </summary>
        [Display(Name = "Canadian Professional Rodeo Association")]
        CPRA = 3,

        /// <summary>
        /// The mexican rodeo federation.
        /// </summary>
        [Display(Name = "Mexican Rodeo Federation")]
        MRF = 4,
        
        /// <summary>
        /// The local entrant organization.
        /// </summary>
        [Display(Name = "Local Entrants")]
        LocalEntrants = 5,

        /// <summary>
        /// Headstall.
        /// </summary>
        Headstall = 6,

        /// <summary>
        /// ICMRA.
        /// </summary>
        ICMRA = 7,

        /// <summary>
        /// RSS.
        /// </summary>
        RSS = 8,

        /// <summary>
        /// WPCA.
        /// </summary>
        WPCA = 9,

        /// <summary>
        /// RMCPRA.
        /// </summary>
        RMCPRA = 10,
        PBR = 11
    }
}
