/*
 * Builds world standings and all-around standings for one rodeo by adding the money won at the
 * rodeo to stored season earnings. The money comes from three sources: ride payoffs, aggregate
 * payoffs, and added winnings other than appearance fees. Each public method opens its own unit of
 * work and loads these three lists first, each keyed by member and event. It then hands them to a
 * static query builder and, after the unit of work is disposed, joins the result with members,
 * events or teams in memory to fill names and sort. GetEventsInFinalGo stands apart and only reads
 * contestant events.
 */
namespace Jalranor.SecretarySystem.Services
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;
    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local.Contracts;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Models;
    using Jalranor.SecretarySystem.Services.Reporting;

    #endregion

    /// <summary>
    /// Defines the <see cref="WorldStandingsService" />
    /// </summary>
    public partial class WorldStandingsService : ServiceBase, IWorldStandingsService
    {
        #region Public Methods

        /// <summary>
        /// The GetWorldStandingsForEvent
        /// </summary>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <param name="eventIds">The eventIds<see cref="List{EventIds}"/></param>
        /// <param name="isTopGun">The isTopGun<see cref="bool"/></param>
        /// <param name="isWhatIf">The isWhatIf<see cref="bool"/></param>
        /// <returns>The <see cref="Task{List{WorldStandingModel}}"/></returns>
        public Task<List<WorldStandingModel>> GetWorldStandingsForEvent(
            int rodeoId,
            List<EventIds> eventIds,
            bool isTopGun = false,
            bool isWhatIf = false)
            => this.GetWorldStandingsForEvent(rodeoId, eventIds, isTopGun, isWhatIf, false);

        /// <summary>
        /// The GetLiveWorldStandingsForEvent
        /// </summary>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <param name="eventIds">The eventIds<see cref="List{EventIds}"/></param>
        /// <param name="isTopGun">The isTopGun<see cref="bool"/></param>
        /// <returns>The <see cref="Task{List{WorldStandingModel}}"/></returns>
        public Task<List<WorldStandingModel>> GetLiveWorldStandingsForEvent(
            int rodeoId,
            List<EventIds> eventIds,
            bool isTopGun)
            => this.GetWorldStandingsForEvent(rodeoId, eventIds, isTopGun, false, true);

        /// <summary>
        /// Defines the <see cref="GetWorldStandingsForEvent(int, List{EventIds}, bool, bool, bool)" />.
        /// </summary>
        private async Task<List<WorldStandingModel>> GetWorldStandingsForEvent(
            int rodeoId,
            List<EventIds> eventIds,
            bool isTopGun,
            bool isWhatIf,
            bool includeIncompleteGos)
        {
            // Declared outside the using block so the results outlive the unit of work; the final
            // name and team join runs in memory after it is disposed.
            List<Data.Local.Entity.Member> members;
            List<TeamMember> teamMembers;
            List<WorldStandingModel> winnings;

            using (var uow = this.CreateUnitOfWork())
            {
                // The three money lists are loaded once and passed into whichever builder runs, so
                // both builders read the same per member and event totals.
                var rides = await this.GetElectronicRideResults(rodeoId, uow);
                var aggregate = await this.GetAggregateResults(rodeoId, uow);
                var addedWinnings = await this.GetIndividualAddedWinnings(rodeoId, false, uow);

                // isTopGun picks the builder: top gun rows are one per member and event with no
                // season money, while world rows are one per member with season earnings from
                // stored standings.
                winnings = isTopGun
                    ? await WorldStandingsService.GetTopGunStandings(
                        rodeoId, eventIds, uow, rides, aggregate, addedWinnings)
                    : await WorldStandingsService.GetWorldStandings(
                        rodeoId, eventIds, uow, rides, aggregate, addedWinnings);

                // Every member is loaded; the inner join below drops any standings row whose
                // member has no record.
                members = await uow.Members.ToListAsync();
                // Team members are limited to teams of this rodeo; members with no team row are
                // kept by the left join and get TeamId 0.
                teamMembers = await uow.TeamMembers
                    .Where(tm => tm.Team.RodeoId == rodeoId)
                    .ToListAsync();
            }

            // The left join yields one output row per matching team row, so a member on two teams
            // of this rodeo appears twice.
            var q = from s in winnings
                    join m in members on s.MemberId equals m.MemberId
                    join tm in teamMembers on s.MemberId equals tm.MemberId into tms
                    from tm in tms.DefaultIfEmpty()
                    where s.RodeoId == rodeoId
                    select new WorldStandingModel
                    {
                        // A non-empty nickname replaces the first name, e.g. nickname "Buck" and
                        // last name "Reyes" give "Buck Reyes". TotalWinnings is computed here
                        // because both builders leave it at zero.
                        RodeoId = s.RodeoId,
                        MemberId = m.MemberId,
                        EventId = s.EventId,
                        TeamId = tm != null ? tm.TeamId : 0,
                        ContestantNumber = s.ContestantNumber,
                        ContestantName = m.Nickname != string.Empty && m.Nickname != null
                                             ? m.Nickname + " " + m.LastName
                                             : m.FirstName + " " + m.LastName,
                        SeasonWinnings = s.SeasonWinnings,
                        RodeoWinnings = s.RodeoWinnings,
                        TotalWinnings = s.SeasonWinnings + s.RodeoWinnings
                    };

            // Highest total first; equal totals fall back to name order.
            return q
                .OrderByDescending(a => a.TotalWinnings)
                .ThenBy(a => a.ContestantName)
                .ToList();
        }

        /// <summary>
        /// The GetEventsInFinalGo
        /// </summary>
        /// <returns>The <see cref="List{EventIds}"/></returns>
        internal static async Task<List<EventIds>> GetEventsInFinalGo(ISecretarySystemUnitOfWork uow, int rodeoId)
        {
            // The highest go number per event at the rodeo, whether or not that go has scores;
            // rows without an event are skipped.
            var lastGos = await uow.ContestantEvents
                .Where(c => c.RodeoId == rodeoId && c.EventId.HasValue)
                .GroupBy(c => c.EventId.Value)
                .Select(g => new { EventId = g.Key, LastGo = g.Max(c => c.GoNumber) })
                .ToListAsync();

            // Each distinct event and go pair that has at least one score.
            var scoredGos = await uow.ContestantEvents
                .Where(c => c.RodeoId == rodeoId && c.EventId.HasValue && c.Score.HasValue)
                .Select(c => new { EventId = c.EventId.Value, c.GoNumber })
                .Distinct()
                .ToListAsync();

            // An event is returned once its last go has any score. Example: gos 1 to 3 with scores
            // only in gos 1 and 2 leave it out; one score in go 3 brings it in.
            return lastGos
                .Where(l => scoredGos.Any(s => s.EventId == l.EventId && s.GoNumber == l.LastGo))
                .Select(l => l.EventId)
                .ToList();
        }

        /// <summary>
        /// The GetWorldStandings
        /// </summary>
        private static async Task<List<WorldStandingModel>> GetWorldStandings(
            int rodeoId,
            List<EventIds> eventIds,
            ISecretarySystemUnitOfWork uow,
            List<PayoffInfo> rides,
            List<PayoffInfo> aggregate,
            List<PayoffInfo> addedWinnings)
        {
            // The rodeo row is loaded so each contestant row can be joined to its rodeo type and
            // season.
            var rodeos = await uow.Rodeos
                .Where(r => r.RodeoId == rodeoId)
                .ToListAsync();

            // Filtering runs in memory after loading every contestant row of the rodeo. A null
            // EventId is compared as the enum default, and EventIds.AA in the list lets every row
            // through.
            var scored = (await uow.ContestantEvents
                    .Where(c => c.RodeoId == rodeoId)
                    .ToListAsync())
                .Where(c => eventIds.Contains(c.EventId.GetValueOrDefault())
                            || eventIds.Contains(EventIds.AA));

            // The outer source is an in-memory sequence, so every join here, including the one
            // with uow.Standings, runs in memory. Each join to the money lists is a left join, so
            // a contestant with no money still gets a row.
            var query =
                from c in scored
                join r in rodeos on c.RodeoId equals r.RodeoId
                join rr in rides
                    on new { c.MemberId, EventId = c.EventId.GetValueOrDefault() }
                    equals new { rr.MemberId, rr.EventId } into rg
                from rr in rg.DefaultIfEmpty()
                join a in aggregate
                    on new { c.MemberId, EventId = c.EventId.GetValueOrDefault() }
                    equals new { a.MemberId, a.EventId } into ag
                from a in ag.DefaultIfEmpty()
                join w in addedWinnings
                    on new { c.MemberId, EventId = c.EventId.GetValueOrDefault() }
                    equals new { w.MemberId, w.EventId } into wg
                from w in wg.DefaultIfEmpty()
                join s in uow.Standings
                    on new
                    {
                        // For a rodeo whose type IsWorldStandingsFinals, the previous season's
                        // standings are used, e.g. season 12 reads season 11; any other rodeo
                        // reads its own season.
                        StandingTypeId = StandingTypeIds.WorldStandings,
                        RodeoSeasonId = RodeoTypeExtensions.IsWorldStandingsFinals(r.RodeoTypeId)
                            ? r.RodeoSeasonId - 1
                            : r.RodeoSeasonId,
                        c.MemberId,
                        EventId = c.EventId.GetValueOrDefault()
                    }
                    equals new
                    {
                        // These fields must match the left-hand anonymous type in name, type and
                        // order for the composite key join to compile and match.
                        s.StandingTypeId,
                        s.RodeoSeasonId,
                        s.MemberId,
                        s.EventId
                    } into sg
                from s in sg.DefaultIfEmpty()
                group new { c, rr, a, w, s } by new { r.RodeoId, c.MemberId } into g
                select new WorldStandingModel
                {
                    // Rows are grouped per member, so EventId is the member's lowest event.
                    // Season, added and aggregate money repeat on every contestant row of an
                    // event, so each is taken once per event with Min and summed over events. Ride
                    // money is summed over every row. Example with one row per event: season 1000
                    // and 500, ride 300, aggregate 200 give Season 1500 and Rodeo 500.
                    RodeoId = g.Key.RodeoId,
                    MemberId = g.Key.MemberId,
                    EventId = g.Min(x => x.c.EventId.GetValueOrDefault()),
                    TeamId = 0,
                    ContestantNumber = g.Min(x => x.c.ContestantNumber),
                    ContestantName = string.Empty,
                    SeasonWinnings = g.GroupBy(x => x.c.EventId.GetValueOrDefault())
                        .Sum(eg => eg.Min(x => x.s != null ? x.s.Earnings : 0m)),
                    RodeoWinnings = g.Sum(x => x.rr != null ? x.rr.PayoffMoney : 0m)
                                    + g.GroupBy(x => x.c.EventId.GetValueOrDefault())
                                        .Sum(eg => eg.Min(x => x.w != null ? x.w.PayoffMoney : 0m))
                                    + g.GroupBy(x => x.c.EventId.GetValueOrDefault())
                                        .Sum(eg => eg.Min(x => x.a != null ? x.a.PayoffMoney : 0m)),
                    TotalWinnings = 0m
                };

            return query.ToList();
        }

        /// <summary>
        /// The GetTopGunStandings
        /// </summary>
        private static async Task<List<WorldStandingModel>> GetTopGunStandings(
            int rodeoId,
            List<EventIds> eventIds,
            ISecretarySystemUnitOfWork uow,
            List<PayoffInfo> rides,
            List<PayoffInfo> aggregate,
            List<PayoffInfo> addedWinnings)
        {
            // Every event is loaded for the inner join; a contestant row with a null or unknown
            // EventId is dropped by it.
            var events = await uow.Events.ToListAsync();

            // Contestant rows are loaded once and the query below runs in memory.
            var scored = await uow.ContestantEvents
                .Where(c => c.RodeoId == rodeoId)
                .ToListAsync();

            // The group key includes the event, so unlike GetWorldStandings each result row is one
            // member in one event.
            var query =
                from c in scored
                join e in events on c.EventId equals (EventIds?)e.EventId
                join rr in rides
                    on new { c.MemberId, e.EventId }
                    equals new { rr.MemberId, rr.EventId } into rg
                from rr in rg.DefaultIfEmpty()
                join a in aggregate
                    on new { c.MemberId, e.EventId }
                    equals new { a.MemberId, a.EventId } into ag
                from a in ag.DefaultIfEmpty()
                join w in addedWinnings
                    on new { c.MemberId, e.EventId }
                    equals new { w.MemberId, w.EventId } into wg
                from w in wg.DefaultIfEmpty()
                where c.RodeoId == rodeoId
                      && (c.EventId.HasValue && eventIds.Contains(c.EventId.Value)
                          || eventIds.Contains(EventIds.AA))
                group new { c, rr, a, w } by new { c.RodeoId, c.MemberId, e.EventId } into g
                select new WorldStandingModel
                {
                    // c.EventId.Value cannot be null here because the inner join with events
                    // already dropped such rows. Added and aggregate money repeat on each
                    // contestant row of the group, so Min takes them once; ride money is summed.
                    // SeasonWinnings stays 0, so top gun totals are rodeo money only.
                    RodeoId = g.Key.RodeoId,
                    MemberId = g.Key.MemberId,
                    EventId = g.Min(x => x.c.EventId.Value),
                    TeamId = 0,
                    ContestantNumber = g.Min(x => x.c.ContestantNumber),
                    ContestantName = string.Empty,
                    SeasonWinnings = 0m,
                    RodeoWinnings = g.Sum(x => x.rr != null ? x.rr.PayoffMoney : 0m)
                                    + g.Min(x => x.w != null ? x.w.PayoffMoney : 0m)
                                    + g.Min(x => x.a != null ? x.a.PayoffMoney : 0m),
                    TotalWinnings = 0m
                };

            return query.ToList();
        }

        /// <summary>
        /// The GetWorldAllAroundStandings
        /// </summary>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <param name="whatIf">The whatIf<see cref="bool"/></param>
        /// <returns>The <see cref="Task{List{WorldAllAroundData}}"/></returns>
        public Task<List<WorldAllAroundData>> GetWorldAllAroundStandings(
            int rodeoId,
            bool whatIf)
            => this.GetWorldAllAroundStandings(rodeoId, whatIf, false);

        /// <summary>
        /// The GetLiveWorldAllAroundStandings
        /// </summary>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <returns>The <see cref="Task{List{WorldAllAroundData}}"/></returns>
        public Task<List<WorldAllAroundData>> GetLiveWorldAllAroundStandings(
            int rodeoId)
            => this.GetWorldAllAroundStandings(rodeoId, false, true);

        /// <summary>
        /// The GetWorldAllAroundStandingsReport
        /// </summary>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <param name="whatIf">The whatIf<see cref="bool"/></param>
        /// <returns>The <see cref="Task{List{WorldAllAroundData}}"/></returns>
        public async Task<List<WorldAllAroundData>> GetWorldAllAroundStandingsReport(int rodeoId, bool whatIf)
        {
            // Rows come back per member and event, so a member in three events has three rows.
            var standings = await this.GetWorldAllAroundStandings(rodeoId, whatIf);

            // No rows at the rodeo gives an empty list before any placing is done.
            if (standings.Count == 0)
            {
                return new List<WorldAllAroundData>();
            }

            // Assign standings
            var totals = standings
                .GroupBy(a => a.MemberId)
                .Select(g => new { MemberId = g.Key, Winnings = g.Sum(i => i.TotalWinnings) })
                .OrderByDescending(x => x.Winnings)
                .ToList();

            // Competition ranking: tied totals share a place and the next place skips, e.g. totals
            // 900, 700, 700, 500 give places 1, 2, 2, 4. w starts null so the first member always
            // opens place 1.
            int n = 0;
            decimal? w = null;
            var places = new Dictionary<int, int>();

            for (int c = 0; c < totals.Count; c++)
            {
                if (w != totals[c].Winnings)
                {
                    w = totals[c].Winnings;
                    n = c + 1;
                }

                // Keyed by member, so each member gets a single place from the sum over all their
                // event rows.
                places[totals[c].MemberId] = n;
            }

            // The lookup always finds the member because totals were built from these same rows;
            // every event row of a member carries the member's place.
            standings.ForEach(a => a.Place = places[a.MemberId]);

            // OrderBy is stable, so rows within a place keep the name, then event display order
            // set by GetWorldAllAroundStandings.
            return standings.OrderBy(a => a.Place).ToList();
        }

        /// <summary>
        /// The season standings of the events: the world standings stored for this rodeo, for its
        /// season (the previous season for a World Standings Finals rodeo), best place first.
        /// </summary>
        /// <param name="eventIds">The eventIds<see cref="List{EventIds}"/></param>
        /// <param name="rodeoId">The rodeoId<see cref="int"/></param>
        /// <returns>The <see cref="List{PlacementModel}"/></returns>
        public List<PlacementModel> GetSeasonStandings(List<EventIds> eventIds, int rodeoId)
        {
            // Runs synchronously, unlike the other public methods.
            using (var uow = this.CreateUnitOfWork())
            {
                // An unknown rodeo gives an empty list.
                var rodeo = uow.Rodeos.FirstOrDefault(r => r.RodeoId == rodeoId);
                if (rodeo == null)
                {
                    return new List<PlacementModel>();
                }

                // Same season rule as the standings builders: a World Standings Finals rodeo reads
                // the previous season.
                var seasonId = RodeoTypeExtensions.IsWorldStandingsFinals(rodeo.RodeoTypeId)
                    ? rodeo.RodeoSeasonId - 1
                    : rodeo.RodeoSeasonId;

                // Filtering and sorting by place run in the database; the projection runs in
                // memory after ToList. Place and Position both take the stored place.
                return uow.Standings
                    .Where(s => s.RodeoId == rodeoId
                                && s.StandingTypeId == StandingTypeIds.WorldStandings
                                && s.RodeoSeasonId == seasonId
                                && eventIds.Contains(s.EventId))
                    .OrderBy(s => s.Place)
                    .ToList()
                    .Select(s => new PlacementModel
                    {
                        MemberId = s.MemberId,
                        IsFeatured = false,
                        Place = s.Place,
                        Position = s.Place,
                        Winnings = s.Earnings,
                        EventId = s.EventId
                    })
                    .ToList();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A unit of work of its own, which the caller disposes.
        /// </summary>
        private ISecretarySystemUnitOfWork CreateUnitOfWork()
        {
            // Callers in this class wrap the result in a using block and pass it down to the
            // static builders instead of resolving another.
            return IoC.Get<ISecretarySystemUnitOfWork>();
        }

        /// <summary>
        /// The money each member won on the rides of the rodeo (go payoff, day money and ground
        /// money), per event. Only judges sheet 1 is read, so a ride is counted once.
        /// </summary>
        private async Task<List<PayoffInfo>> GetElectronicRideResults(int rodeoId, ISecretarySystemUnitOfWork uow)
        {
            // Null day, ground or payoff money counts as zero, e.g. payoff 250, day money null,
            // ground money 50 give 300. Rides without a competition event are skipped.
            var rides = await uow.Rides
                .Where(r => r.RodeoId == rodeoId && r.JudgesSheetNumber == 1 && r.CompetitionEventId.HasValue)
                .Select(r => new
                {
                    r.MemberId,
                    r.CompetitionEvent.EventId,
                    Money = (r.PayoffMoney ?? 0m) + (r.DayMoney ?? 0m) + (r.GroundMoney ?? 0m)
                })
                .ToListAsync();

            // Grouping sums several rides of a member in one event into one row, so each standings
            // join finds at most one match per member and event.
            return rides
                .GroupBy(r => new { r.MemberId, r.EventId })
                .Select(g => new PayoffInfo { MemberId = g.Key.MemberId, EventId = g.Key.EventId, PayoffMoney = g.Sum(r => r.Money) })
                .ToList();
        }

        /// <summary>
        /// The average (aggregate) money each member won at the rodeo, per event.
        /// </summary>
        private async Task<List<PayoffInfo>> GetAggregateResults(int rodeoId, ISecretarySystemUnitOfWork uow)
        {
            // Null ground money counts as zero; PayoffMoney is added as it is.
            var aggregates = await uow.AggregateData
                .Where(a => a.RodeoId == rodeoId)
                .Select(a => new { a.MemberId, a.EventId, Money = a.PayoffMoney + (a.GroundMoney ?? 0m) })
                .ToListAsync();

            // One row per member and event, as the standings joins expect.
            return aggregates
                .GroupBy(a => new { a.MemberId, a.EventId })
                .Select(g => new PayoffInfo { MemberId = g.Key.MemberId, EventId = g.Key.EventId, PayoffMoney = g.Sum(a => a.Money) })
                .ToList();
        }

        /// <summary>
        /// The winnings added to single members at the rodeo, per event. Appearance fees are paid
        /// for coming, not won, so they count only when includeAppearanceFees is set.
        /// </summary>
        private async Task<List<PayoffInfo>> GetIndividualAddedWinnings(int rodeoId, bool includeAppearanceFees, ISecretarySystemUnitOfWork uow)
        {
            // Rows without a member or event are skipped. Both callers in this class pass false,
            // so appearance fees are left out of every standings result here.
            var added = await uow.AddedWinnings
                .Where(w => w.RodeoId == rodeoId && w.MemberId.HasValue && w.EventId.HasValue
                            && (includeAppearanceFees || w.AddedWinningsTypeId != AddedWinningsType.AppearanceFee))
                .Select(w => new { MemberId = w.MemberId.Value, EventId = w.EventId.Value, w.Amount })
                .ToListAsync();

            // Several added amounts for one member and event are summed into one row.
            return added
                .GroupBy(w => new { w.MemberId, w.EventId })
                .Select(g => new PayoffInfo { MemberId = g.Key.MemberId, EventId = g.Key.EventId, PayoffMoney = g.Sum(w => w.Amount) })
                .ToList();
        }

        /// <summary>
        /// One row per member and event at the rodeo: the season's world earnings in the event plus
        /// the money won in it at this rodeo. The report form sums the rows per member and places
        /// them.
        /// </summary>
        private async Task<List<WorldAllAroundData>> GetWorldAllAroundStandings(
            int rodeoId,
            bool whatIf,
            bool includeIncompleteGos)
        {
            // Declared outside the using block so the data outlives the unit of work; the join
            // below runs in memory.
            List<WorldStandingModel> winnings;
            List<Standing> seasonStandings;
            List<Data.Local.Entity.Member> members;
            List<Event> events;

            using (var uow = this.CreateUnitOfWork())
            {
                var rides = await this.GetElectronicRideResults(rodeoId, uow);
                var aggregate = await this.GetAggregateResults(rodeoId, uow);
                var addedWinnings = await this.GetIndividualAddedWinnings(rodeoId, false, uow);

                // The top gun rows are the rodeo winnings per member and event, over every event.
                winnings = await WorldStandingsService.GetTopGunStandings(
                    rodeoId, new List<EventIds> { EventIds.AA }, uow, rides, aggregate, addedWinnings);

                // A missing rodeo gives season 0. A World Standings Finals rodeo in season 8 reads
                // season 7.
                var rodeo = await uow.Rodeos.FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
                var seasonId = rodeo != null && RodeoTypeExtensions.IsWorldStandingsFinals(rodeo.RodeoTypeId)
                    ? rodeo.RodeoSeasonId - 1
                    : rodeo?.RodeoSeasonId ?? 0;
                // Only world standings stored for this rodeo and season are read.
                seasonStandings = await uow.Standings
                    .Where(s => s.RodeoId == rodeoId && s.StandingTypeId == StandingTypeIds.WorldStandings && s.RodeoSeasonId == seasonId)
                    .ToListAsync();
                // Only members with a winnings row are loaded.
                var memberIds = winnings.Select(w => w.MemberId).Distinct().ToList();
                members = await uow.Members.Where(m => memberIds.Contains(m.MemberId)).ToListAsync();
                // Events supply the code and display order of each row.
                events = await uow.Events.ToListAsync();
            }

            // Inner joins drop rows whose member or event is missing. Season earnings are summed
            // over matching standings and are 0 when none match, e.g. season 4000 and rodeo 600
            // give a total of 4600.
            return (from w in winnings
                    join m in members on w.MemberId equals m.MemberId
                    join e in events on w.EventId equals e.EventId
                    let season = seasonStandings.Where(s => s.MemberId == w.MemberId && s.EventId == w.EventId).Sum(s => s.Earnings)
                    select new WorldAllAroundData
                    {
                        // The whatIf flag is copied onto each row.
                        RodeoId = rodeoId,
                        WhatIf = whatIf,
                        MemberId = w.MemberId,
                        ContestantNumber = w.ContestantNumber,
                        ContestantName = m.GetName(),
                        EventOrder = e.DisplayOrder,
                        Events = e.Code,
                        EventId = w.EventId,
                        SeasonWinnings = season,
                        RodeoWinnings = w.RodeoWinnings,
                        TotalWinnings = season + w.RodeoWinnings
                    })
                .OrderBy(a => a.ContestantName)
                .ThenBy(a => a.EventOrder)
                .ToList();
        }

        #endregion
    }
}
