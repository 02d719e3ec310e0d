/*
 * Builds tab-separated text reports of rodeo results and standings (news releases, go-round and
 * aggregate sheets, world rankings, program pages and day sheets) and returns them as UTF-8 bytes.
 * Each public entry point branches on how many competition events are selected. A single event
 * goes to a per-contestant builder. More than one goes to a TR builder, which groups ride results
 * by EventEntry.TeamId and prints partners together. Every builder returns an empty string when
 * the event configuration lookup yields null; otherwise it appends rows through the shared line
 * helpers. Scores and times pass through FormatDecimals, and hometown states through GetAPState,
 * so precision and state text match across reports.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
  /// <summary>
  /// Holds no state besides the injected services, so each report call fetches its data fresh and
  /// calls do not affect one another.
  /// </summary>
  public class MediaReportService : ServiceBase, IMediaReportService
  {
    /// <summary>
    /// Dependencies are get-only and assigned once in the constructor; the report builders only
    /// read them.
    /// </summary>
    private IRideResultService RideResultService { get; }
    private IEventConfigurationService EventConfigurationService { get; }
    private IAggregateDataService AggregateService { get; }
    private ITeamService TeamService { get; }
    private IWorldStandingsService WorldStandingsService { get; }
    private IContestantEventService ContestantEventService { get; }
    private IStockService StockService { get; }
    private ICompetitionEventService CompetitionEventService { get; }

    /// <summary>
    /// Stores each service exactly as passed; the arguments are not checked here, so a null service
    /// only shows up when a report first calls it.
    /// </summary>
    public MediaReportService(IRideResultService rideResultService,
      IEventConfigurationService eventConfigurationService,
      IAggregateDataService aggregateService,
      ITeamService teamService,
      IWorldStandingsService worldStandingsService,
      IContestantEventService contestantEventService,
      IStockService stockService,
      ICompetitionEventService competitionEventService)
      : base()
    {
      this.RideResultService = rideResultService;
      this.EventConfigurationService = eventConfigurationService;
      this.AggregateService = aggregateService;
      this.TeamService = teamService;
      this.WorldStandingsService = worldStandingsService;
      this.ContestantEventService = contestantEventService;
      this.StockService = stockService;
      this.CompetitionEventService = competitionEventService;
    }

    /// <summary>
    /// Returns the go-round result pack for the selected events. One event gives single-contestant
    /// tables; several give TR tables.
    /// </summary>
    public async Task<byte[]> GetGoRoundData(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents)
    {
      var sb = new StringBuilder();

      // An empty list matches neither branch, so the builder stays empty and a zero-length byte
      // array is returned.
      if (allSelectedCompetitionEvents.Count == 1)
        sb.Append(await this.BuildGoRound(rodeoId, allSelectedCompetitionEvents.First()));
      else if (allSelectedCompetitionEvents.Count > 1)
        sb.Append(await this.BuildTRGoRound(rodeoId, allSelectedCompetitionEvents));

      return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Writes fixed header lines, then the event body from BuildNewsRelease or BuildTRNewsRelease.
    /// </summary>
    public async Task<byte[]> GetNewsRelease(List<CompetitionEvent> allSelectedCompetitionEvents)
    {
      // The go number is taken from the first selected event, so the list must hold at least one
      // item; First throws InvalidOperationException on an empty list.
      var goNumber = allSelectedCompetitionEvents.First().GoNumber;
      var sb = new StringBuilder();
      sb.AppendLine($"Wrangler National Finals Rodeo");
      sb.AppendLine("Thomas and Mack Arena");
      sb.AppendLine($"Las Vegas, Nev.");
      // DateTime.Now is local time, and the "MMM dd yyyy" pattern is rendered in the current
      // culture.
      sb.AppendLine($"{DateTime.Now.ToString("MMM dd yyyy")}");
      sb.AppendLine($"Performance {goNumber} of 10");

      if (allSelectedCompetitionEvents.Count == 1)
        sb.Append(await this.BuildNewsRelease(allSelectedCompetitionEvents.First()));
      else if (allSelectedCompetitionEvents.Count > 1)
        sb.Append(await this.BuildTRNewsRelease(allSelectedCompetitionEvents));

      return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Unlike the other two byte-array entry points, this one returns early on an empty selection.
    /// The result is the same zero-length array either way.
    /// </summary>
    public async Task<byte[]> GetMediaDaySheet(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents)
    {
      if (!allSelectedCompetitionEvents.Any())
        return Encoding.UTF8.GetBytes(string.Empty);

      var sb = new StringBuilder();

      if (allSelectedCompetitionEvents.Count == 1)
        sb.Append(await this.BuildMediaDaySheet(rodeoId, allSelectedCompetitionEvents.First()));
      else if (allSelectedCompetitionEvents.Count > 1)
        sb.Append(await this.BuildTRMediaDaySheet(rodeoId, allSelectedCompetitionEvents));

      return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Builds one event's release: a placed list of this go's results, then the aggregate
    /// standings. Both sections use CreateNewsLine, with the tie state and the first-line flag
    /// threaded through each loop.
    /// </summary>
    private async Task<string> BuildNewsRelease(CompetitionEvent competitionEvent)
    {
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await this.RideResultService.GetByCompetitionEvent(new List<int> { competitionEvent.CompetitionEventId }, null, true);

      // OrderBy on the nullable Place puts unplaced results first, and they print as place 0
      // through GetValueOrDefault.
      rideResults = rideResults.OrderBy(r => r.Place).ToList();
      // Only the first line of a section carries units ("seconds", or "points on" a stock), so
      // this flag is passed by ref and cleared by CreateNewsLine after the first row.
      var first = true;
      var isTimed = competitionEvent.Event.EventType == EventType.Timed;

      sb.AppendLine();
      sb.AppendLine(competitionEvent.Event.Description);
      var inTie = false;

      for (var i = 0; i < rideResults.Count; i++)
      {
        var rideResult = rideResults[i];
        // A tie is found by comparing with the next row only. This works because the list is
        // sorted by place. The last row never starts a tie.
        var tie = i < rideResults.Count - 1 && (rideResult.Place == rideResults[i + 1].Place);
        // Timed events report TotalTime and others TotalScore. A null value later becomes "NT" for
        // timed events and zero otherwise.
        var total = isTimed ? rideResult.TotalTime : rideResult.TotalScore;
        inTie = CreateNewsLine(inTie, sb, rideResult.Place.GetValueOrDefault(), new List<Member> { rideResult.Member }, total, rideResult.Stock, rideResult.PayoffMoney.GetValueOrDefault(), 0, tie, eventConfiguration, false, isTimed, ref first);
      }

      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, false);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      // Both flags are reset so the aggregate section starts with a numbered, unit-bearing first
      // line, just like the go section.
      first = true;

      sb.AppendLine();
      sb.AppendLine($"Aggregate");
      inTie = false;

      for (var i = 0; i < aggregates.Count; i++)
      {
        var aggregate = aggregates[i];
        var tie = i < aggregates.Count - 1 && aggregate.Place == aggregates[i + 1].Place;
        // The stock is null here, which is only acceptable because the isAggregate branch of
        // CreateNewsLine never reads the stock.
        inTie = CreateNewsLine(inTie, sb, aggregate.Place.GetValueOrDefault(), new List<Member> { aggregate.Member }, aggregate.SummaryScore, null, aggregate.PayoffMoney, aggregate.NumberScores, tie, eventConfiguration, true, isTimed, ref first);
      }

      return sb.ToString();
    }

    /// <summary>
    /// TR variant of the release. The configuration comes from the first event, ride results from
    /// every selected event are merged by team, and the aggregate lines pair each listed member
    /// with a teammate.
    /// </summary>
    private async Task<string> BuildTRNewsRelease(List<CompetitionEvent> competitionEvents)
    {
      if (!competitionEvents.Any())
        return string.Empty;

      var competitionEvent = competitionEvents.First();
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await this.RideResultService.GetByCompetitionEvent(competitionEvents.Select(c => c.CompetitionEventId).ToList(), null, true);
      // Each group is one team's rides across the selected events. Groups are ordered by the place
      // of their first ride, and that same ride supplies the place, time and payoff for the line.
      var rows = rideResults.GroupBy(r => r.EventEntry.TeamId).OrderBy(r => r.First().Place).ToList();
      var first = true;

      sb.AppendLine();
      sb.AppendLine("Team Roping");
      var inTie = false;

      for (var i = 0; i < rows.Count; i++)
      {
        var row = rows[i];
        var tie = i < rows.Count - 1 && row.First().Place == rows[i + 1].First().Place;
        var total = row.First().TotalTime;
        // isTimed is forced true, so the stock argument (null) is never dereferenced. All rides in
        // the group become slash-joined names.
        inTie = this.CreateNewsLine(inTie, sb, row.First().Place.GetValueOrDefault(), row.Select(r => r.Member).ToList(), total, null, row.First().PayoffMoney.GetValueOrDefault(), 0, tie, eventConfiguration, false, true, ref first);
      }

      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, false);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      first = true;

      sb.AppendLine();
      sb.AppendLine("Aggregate");
      inTie = false;

      for (var i = 0; i < aggregates.Count; i++)
      {
        var aggregate = aggregates[i];
        // The partner is found by getting the member's team and taking the first team member whose
        // MemberId differs. First throws if the team has no other member.
        var team = this.TeamService.GetTeamForMember(aggregate.RodeoId, aggregate.MemberId, false);
        var heeler = (await this.TeamService.GetTeamMembersForTeam(team.TeamId, null)).First(t => t.MemberId != aggregate.MemberId);
        var members = new List<Member> { aggregate.Member, heeler.Member };
        var tie = i < aggregates.Count - 1 && aggregate.Place == aggregates[i + 1].Place;
        inTie = this.CreateNewsLine(inTie, sb, aggregate.Place.GetValueOrDefault(), members, aggregate.SummaryScore, null, aggregate.PayoffMoney, aggregate.NumberScores, tie, eventConfiguration, true, true, ref first);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Appends one release line and returns the tie state for the next call. Layout: place (or a
    /// tab when continuing a tie), names with hometowns, the score with units on the section's
    /// first line only, then the payoff. Trace for places 1,2,2,4: "1.", then "2.\t(tie) " with
    /// inTie set, then just a tab for the second 2 with inTie cleared because the next place
    /// differs, then "4.".
    /// </summary>
    private bool CreateNewsLine(bool inTie, StringBuilder sb, int place, List<Member> members, decimal? totalScore, Stock stock, decimal payoff, int numberScores, bool tie, EventConfiguration eventConfiguration, bool isAggregate, bool isTimed, ref bool first)
    {
      string headOrRun = "head";

      // Aggregate counts read "head" except for timed events whose configuration EventId is
      // EventIds.SW, which read "run" for exactly one score and "runs" otherwise.
      if (isTimed && eventConfiguration.EventId == EventIds.SW)
        headOrRun = numberScores == 1 ? "run" : "runs";

      if (!inTie)
        sb.AppendFormat("{0}.\t", place);
      else
        sb.Append("\t");

      // "(tie) " is written only on the row that opens a tie. Rows already inside a tie just carry
      // tie forward, so a three-way tie prints the marker once and ends when the following place
      // differs.
      if (tie && !inTie)
      {
        sb.Append("(tie) ");
        inTie = true;
      }
      else
        inTie = tie;

      // A single member is followed by ", " inline. Multiple members are joined with "/" and the
      // trailing ", " is added once after the last member.
      if (members.Count == 1)
        sb.AppendFormat("{0}, {1}, {2}, ", members.First().GetName(), members.First().HometownCity, GetAPState(members.First().HometownState));
      else
      {
        bool multiFirst = true;
        foreach (var member in members)
        {
          if (!multiFirst)
            sb.Append("/");

          sb.AppendFormat("{0}, {1}, {2}", member.GetName(), member.HometownCity, GetAPState(member.HometownState));
          multiFirst = false;
        }

        sb.Append(", ");
      }

      // On the first line, aggregate rows add "seconds" or "points on N head" and go rows add
      // "seconds" or "points on Contractor's Stock". Later lines omit units, except timed
      // aggregates, which keep "on N head". The untimed go branch needs a non-null stock with a
      // Contractor.
      if (first)
      {
        if (isAggregate)
        {
          if (isTimed)
            sb.AppendFormat("{0} seconds on {1} {2}", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, true), StringUtil.GetNumberText(numberScores), headOrRun);
          else
            sb.AppendFormat("{0} points on {1} {2}", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, false), StringUtil.GetNumberText(numberScores), headOrRun);
        }
        else if (isTimed)
          sb.AppendFormat("{0} seconds", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, true));
        else
          sb.AppendFormat("{0} points on {1}'s {2}", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, false), stock.Contractor.Name, stock.Name);

        first = false;
      }
      else if (isTimed & isAggregate)
        sb.AppendFormat("{0} on {1} {2}", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, true), StringUtil.GetNumberText(numberScores), headOrRun);
      else
        sb.AppendFormat("{0}", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, isTimed));

      // A zero payoff is left off entirely. A positive one is written in whole currency units
      // ("C0", current culture), so 1234.56 rounds to a currency string for 1,235.
      if (payoff > 0)
        sb.AppendFormat(", {0}", payoff.ToString("C0"));

      sb.AppendLine();
      // The caller must pass this value back as inTie on the next row, otherwise tie markers and
      // place numbers break.
      return inTie;
    }

    /// <summary>
    /// Builds five tab-separated sections for one event: go-round results, aggregate standings,
    /// world rankings, and the same aggregate and world tables from the calls made with the final
    /// argument true ("What If"). Ride and aggregate data use competitionEvent.RodeoId; world
    /// standings use the rodeoId parameter.
    /// </summary>
    private async Task<string> BuildGoRound(int rodeoId, CompetitionEvent competitionEvent)
    {
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await RideResultService.GetByCompetitionEvent(new List<int> { competitionEvent.CompetitionEventId }, null, true);
      // World standings take a list of event ids; here it holds only this event.
      var eventIds = new List<EventIds> { competitionEvent.EventId };

      rideResults = rideResults.OrderBy(r => r.Place).ToList();
      var isTimed = competitionEvent.Event.EventType == EventType.Timed;

      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine($"{competitionEvent.Event.Description} -- Go-round results");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();
      // Column header; CreateGoRoundLine adds the Draw column only for untimed events.
      sb.AppendLine("Rk\tName\tCity/State\tDraw\tScore\tThis Go");

      foreach (var rideResult in rideResults)
      {
        var total = isTimed ? rideResult.TotalTime : rideResult.TotalScore;
        this.CreateGoRoundLine(sb, rideResult.Place.GetValueOrDefault(), new List<Member> { rideResult.Member }, total, rideResult.Stock, rideResult.PayoffMoney.GetValueOrDefault(), eventConfiguration, isTimed);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine($"{competitionEvent.Event.Description} -- Aggregate Standings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, false);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      // Standings are fetched before the aggregate loop because CreateAggregateLine reads each
      // member's RodeoWinnings from them. The same list then feeds the world ranking table below.
      var worldStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, false);

      sb.AppendLine();
      sb.AppendLine("Av Rk\tName\tAggregate\tAggregate Prize\tTotal NFR Earnings");

      foreach (var aggregate in aggregates)
      {
        this.CreateAggregateLine(sb, aggregate.Place.GetValueOrDefault(), new List<Member> { aggregate.Member }, aggregate.SummaryScore, aggregate.PayoffMoney, aggregate.NumberScores, worldStandings, eventConfiguration);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine($"{competitionEvent.Event.Description} -- World Rankings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();
      sb.AppendLine("Rk\tName\tSeason Winnings\tNFR Earnings\tTotal World Earnings");

      // Rankings print in the order the service returns them; no sorting happens here.
      foreach (var worldStanding in worldStandings)
      {
        this.CreateWorldLine(sb, worldStanding.Place, new List<string> { worldStanding.ContestantName }, worldStanding.SeasonWinnings, worldStanding.RodeoWinnings, worldStanding.TotalWinnings);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine($"{competitionEvent.Event.Description} -- Aggregate What If...");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      // Both aggregates and standings are fetched again with true as the final argument, so the
      // What If tables never mix with the data above.
      aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, true);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      worldStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, true);

      sb.AppendLine();
      sb.AppendLine("Av Rk\tName\tAggregate\tAggregate Prize\tTotal NFR Earnings");

      foreach (var aggregate in aggregates)
      {
        this.CreateAggregateLine(sb, aggregate.Place.GetValueOrDefault(), new List<Member> { aggregate.Member }, aggregate.SummaryScore, aggregate.PayoffMoney, aggregate.NumberScores, worldStandings, eventConfiguration);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine($"{competitionEvent.Event.Description} -- What If World Rankings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();
      sb.AppendLine("Rk\tName\tSeason Winnings\tNFR Earnings\tTotal World Earnings");

      foreach (var worldStanding in worldStandings)
      {
        this.CreateWorldLine(sb, worldStanding.Place, new List<string> { worldStanding.ContestantName }, worldStanding.SeasonWinnings, worldStanding.RodeoWinnings, worldStanding.TotalWinnings);
      }

      return sb.ToString();
    }

    /// <summary>
    /// TR variant of the go-round pack. Go rows are grouped by team, the aggregate tables list each
    /// aggregate member with a teammate, and the world tables are printed separately for each
    /// selected event under that event's description.
    /// </summary>
    private async Task<string> BuildTRGoRound(int rodeoId, List<CompetitionEvent> competitionEvents)
    {
      if (!competitionEvents.Any())
        return string.Empty;

      var competitionEvent = competitionEvents.First();
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);
      // Despite its name, this list holds EventIds, not CompetitionEventIds, which is what the
      // standings service takes.
      var competitionEventIds = competitionEvents.Select(c => c.EventId).ToList();

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await RideResultService.GetByCompetitionEvent(competitionEvents.Select(c => c.CompetitionEventId).ToList(), null, true);
      // Rows are teams (EventEntry.TeamId groups), ordered by the place of each group's first
      // ride.
      var rows = rideResults.GroupBy(r => r.EventEntry.TeamId).OrderBy(r => r.First().Place).ToList();

      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine("Team Roping -- Go-round results");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();
      sb.AppendLine("Rk\tName\tCity/State\tDraw\tScore\tThis Go");

      foreach (var row in rows)
      {
        var total = row.First().TotalTime;
        // Members are ordered by their ride's event id so partners appear in a consistent order.
        // The place, time and payoff come from the group's first ride, and a null stock is safe
        // because isTimed is true.
        this.CreateGoRoundLine(sb, row.First().Place.GetValueOrDefault(), row.OrderBy(r => r.CompetitionEvent.EventId).Select(r => r.Member).ToList(), total, null, row.First().PayoffMoney.GetValueOrDefault(), eventConfiguration, true);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine("Team Roping -- Aggregate Standings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, false);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      // The aggregate tables use standings combined over all selected events, so either partner's
      // earnings can be found by MemberId.
      var rodeoStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, competitionEventIds, false, false);

      sb.AppendLine();
      sb.AppendLine("Av Rk\tName\tAggregate\tAggregate Prize\tTotal NFR Earnings");

      foreach (var aggregate in aggregates)
      {
        // Same teammate lookup as in the TR news release; it throws if the team has no second
        // member.
        var team = TeamService.GetTeamForMember(aggregate.RodeoId, aggregate.MemberId, false);
        var heeler = (await TeamService.GetTeamMembersForTeam(team.TeamId, null)).First(t => t.MemberId != aggregate.MemberId);
        var members = new List<Member> { aggregate.Member, heeler.Member };
        this.CreateAggregateLine(sb, aggregate.Place.GetValueOrDefault(), members, aggregate.SummaryScore, aggregate.PayoffMoney, aggregate.NumberScores, rodeoStandings, eventConfiguration);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine("Team Roping -- World Rankings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();

      // Each selected event gets its own standings call and its own sub-table. rodeoStandings is
      // overwritten here and fetched again before the What If aggregates.
      foreach (var competitionEventEntry in competitionEvents)
      {
        var eventIds = new List<EventIds> { competitionEventEntry.EventId };
        rodeoStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, false);

        sb.AppendLine(competitionEventEntry.Event.Description);
        sb.AppendLine("Rk\tName\tSeason Winnings\tNFR Earnings\tTotal World Earnings");

        foreach (var worldStanding in rodeoStandings)
        {
          this.CreateWorldLine(sb, worldStanding.Place, new List<string> { worldStanding.ContestantName }, worldStanding.SeasonWinnings, worldStanding.RodeoWinnings, worldStanding.TotalWinnings);
        }
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine("Team Roping -- Aggregate What If...");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      // What If data replaces both aggregates and the combined standings before the second
      // aggregate table.
      aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, true);
      aggregates = aggregates.OrderBy(r => r.Place).ToList();
      rodeoStandings = await WorldStandingsService.GetWorldStandingsForEvent(rodeoId, competitionEventIds, false, true);

      sb.AppendLine();
      sb.AppendLine("Av Rk\tName\tAggregate\tAggregate Prize\tTotal NFR Earnings");

      foreach (var aggregate in aggregates)
      {
        var team = TeamService.GetTeamForMember(aggregate.RodeoId, aggregate.MemberId, false);
        var heeler = (await TeamService.GetTeamMembersForTeam(team.TeamId, null)).First(t => t.MemberId != aggregate.MemberId);
        var members = new List<Member> { aggregate.Member, heeler.Member };
        this.CreateAggregateLine(sb, aggregate.Place.GetValueOrDefault(), members, aggregate.SummaryScore, aggregate.PayoffMoney, aggregate.NumberScores, rodeoStandings, eventConfiguration);
      }

      sb.AppendLine();
      sb.AppendLine("Wrangler NFR results");
      sb.AppendLine("Team Roping -- What If World Rankings");
      sb.AppendLine($"Round {competitionEvent.GoNumber}");
      sb.AppendLine();

      foreach (var competitionEventEntry in competitionEvents)
      {
        var eventIds = new List<EventIds> { competitionEventEntry.EventId };
        rodeoStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, true);

        sb.AppendLine(competitionEventEntry.Event.Description);
        sb.AppendLine("Rk\tName\tSeason Winnings\tNFR Earnings\tTotal World Earnings");

        foreach (var worldStanding in rodeoStandings)
        {
          this.CreateWorldLine(sb, worldStanding.Place, new List<string> { worldStanding.ContestantName }, worldStanding.SeasonWinnings, worldStanding.RodeoWinnings, worldStanding.TotalWinnings);
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Writes one go-round row per member. The first member's line starts with the place and ends
    /// with the draw (untimed only), the score and the payoff. Later members get only name and
    /// hometown lines under it.
    /// </summary>
    private void CreateGoRoundLine(StringBuilder sb, int place, List<Member> members, decimal? totalScore, Stock stock, decimal payoff, EventConfiguration eventConfiguration, bool isTimed)
    {
      bool first = true;

      foreach (var member in members)
      {
        if (first)
          sb.AppendFormat("{0}", place);

        // City and state are joined by a comma without a space, unlike the news lines.
        sb.AppendFormat("\t{0}\t{1},{2}\t", member.GetName(), member.HometownCity, GetAPState(member.HometownState));

        if (first)
        {
          // Untimed rows read stock.Name and stock.Contractor.Name, so callers must supply a stock
          // with a contractor whenever isTimed is false.
          if (!isTimed)
            sb.AppendFormat("{0}/{1}\t", stock.Name, stock.Contractor.Name);

          sb.AppendFormat("{0}\t", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, isTimed));

          // The payoff always shows two decimals in the current culture's currency format, zero
          // included.
          sb.AppendFormat("{0}", payoff.ToString("C2"));
        }

        sb.AppendLine();
        first = false;
      }
    }

    /// <summary>
    /// Writes one aggregate row per member: place, "score/count" and payoff on the first member's
    /// line, and two empty cells on partner lines to keep columns aligned. Each line ends with that
    /// member's own earnings from the standings.
    /// </summary>
    private void CreateAggregateLine(StringBuilder sb, int place, List<Member> members, decimal totalScore, decimal payoff, int numberScores, List<WorldStandingModel> rodeoStandings, EventConfiguration eventConfiguration)
    {
      var first = true;
      foreach (var member in members)
      {
        if (first)
          sb.AppendFormat("{0}", place);

        sb.AppendFormat("\t{0}\t", member.GetName());

        if (first)
        {
          // Example: a totalScore of 812.5 with precision 1 and 10 scores gives "812.5/10". Timed
          // is passed as false, so this column never shows "NT".
          sb.AppendFormat("{0}/{1}\t", FormatDecimals(totalScore, eventConfiguration.DecimalPrecision, false), numberScores);
          sb.AppendFormat("{0}\t", payoff.ToString("C2"));
        }
        else
          sb.Append("\t\t");

        // A member missing from the standings yields null, which prints as zero currency rather
        // than failing.
        var rodeoEarnings = rodeoStandings.FirstOrDefault(a => a.MemberId == member.MemberId)?.RodeoWinnings;
        sb.AppendFormat("{0}", rodeoEarnings.GetValueOrDefault().ToString("C2"));
        sb.AppendLine();

        first = false;
      }
    }

    /// <summary>
    /// Writes one world ranking row: place, name, then season, rodeo and world earnings, each
    /// formatted as currency with two decimals. With several names, each name keeps its trailing
    /// tab and later names are prefixed by "/".
    /// </summary>
    private void CreateWorldLine(StringBuilder sb, int place, List<string> members, decimal seasonEarnings, decimal rodeoEarnings, decimal worldEarnings)
    {
      sb.AppendFormat("{0}\t", place);

      if (members.Count == 1)
        sb.AppendFormat("{0}\t", members.First());
      else
      {
        var first = true;

        foreach (var member in members)
        {
          if (!first)
            sb.Append("/");

          sb.AppendFormat("{0}\t", member);
          first = false;
        }
      }

      // The three amounts are written as passed; none is derived from the others here.
      sb.AppendFormat("{0}\t", seasonEarnings.ToString("C2"));
      sb.AppendFormat("{0}\t", rodeoEarnings.ToString("C2"));
      sb.AppendFormat("{0}", worldEarnings.ToString("C2"));
      sb.AppendLine();
    }

    /// <summary>
    /// Produces two program files for the selection, or an empty list when nothing is selected. A
    /// single event builds the per-contestant parts; several events build the TR parts, named with
    /// the go number of the first event.
    /// </summary>
    public async Task<List<MediaReportFile>> GetProgramReports(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents)
    {
      if (!allSelectedCompetitionEvents.Any())
        return new List<MediaReportFile>();

      var reports = new List<MediaReportFile>();

      if (allSelectedCompetitionEvents.Count == 1)
      {
        var competitionEvent = allSelectedCompetitionEvents.First();
        var part1 = await this.BuildProgramReportPart1(rodeoId, competitionEvent);
        var part2 = await this.BuildProgramReportPart2(rodeoId, competitionEvent);

        var code = competitionEvent.Event.Code;
        var goNumber = competitionEvent.GoNumber;

        // The file name is the upper-cased event code plus the go number; for example, code "xy"
        // in go 3 gives XY3PRG1.TXT and XY3PRG2.TXT.
        reports.Add(new MediaReportFile { FileName = $"{code.ToUpper()}{goNumber}PRG1.TXT", Content = Encoding.UTF8.GetBytes(part1) });
        reports.Add(new MediaReportFile { FileName = $"{code.ToUpper()}{goNumber}PRG2.TXT", Content = Encoding.UTF8.GetBytes(part2) });
      }
      else if (allSelectedCompetitionEvents.Count > 1)
      {
        var competitionEvent = allSelectedCompetitionEvents.First();
        var part1 = await this.BuildTRProgramReportPart1(rodeoId, allSelectedCompetitionEvents);
        var part2 = await this.BuildTRProgramReportPart2(rodeoId, allSelectedCompetitionEvents);
        var goNumber = competitionEvent.GoNumber;

        reports.Add(new MediaReportFile { FileName = $"TR{goNumber}PRG1.TXT", Content = Encoding.UTF8.GetBytes(part1) });
        reports.Add(new MediaReportFile { FileName = $"TR{goNumber}PRG2.TXT", Content = Encoding.UTF8.GetBytes(part2) });
      }

      return reports;
    }

    /// <summary>
    /// Lists each contestant with total winnings, highest first, one "name\tamount" line each,
    /// amounts in whole currency units.
    /// </summary>
    private async Task<string> BuildProgramReportPart1(int rodeoId, CompetitionEvent competitionEvent)
    {
      // The configuration is only used as a guard here: if it is null, the part is empty.
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var standings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, new List<EventIds> { competitionEvent.EventId }, false, false);

      foreach (var standing in standings.OrderByDescending(w => w.TotalWinnings).ToList())
      {
        sb.AppendFormat("{0}\t{1}", standing.ContestantName, standing.TotalWinnings.ToString("C0"));
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Builds one program line per contestant entered in this event. Each line holds the contestant
    /// number, name, hometown and total winnings, then ten round slots, then the aggregate total,
    /// count and place. Contestants are ordered by InitialWorldEarnings, highest first.
    /// </summary>
    private async Task<string> BuildProgramReportPart2(int rodeoId, CompetitionEvent competitionEvent)
    {
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      // Every ride of the rodeo is loaded and filtered in memory below; the member id list drives
      // the contestant event lookup.
      var allRides = await this.RideResultService.GetRidesForRodeo(rodeoId);
      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, true);
      var memberIds = allRides.Select(r => r.MemberId).Distinct().ToList();
      var contestantEvents = await this.ContestantEventService.GetByMemberIds(rodeoId, memberIds);
      var worldStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, new List<EventIds> { competitionEvent.EventId }, false, false);

      // ToDictionary throws ArgumentException if a MemberId repeats, so each member may have at
      // most one aggregate and one contestant event for this event.
      var aggregatesDict = aggregates.ToDictionary(a => a.MemberId);
      var contestantEventsDict = contestantEvents.Where(ce => ce.EventId == competitionEvent.EventId).ToDictionary(ce => ce.MemberId);

      // Stocks are gathered for every competition event of this event, not just the current go, so
      // earlier rounds can still show their stock tag numbers.
      var eventCompetitionEvents = await this.CompetitionEventService.GetByEventRodeo(rodeoId, new List<EventIds> { competitionEvent.EventId }, false, false);
      var stocks = await this.StockService.GetByCompetitionEventAsync(eventCompetitionEvents.Select(c => c.CompetitionEventId).ToList());

      var isTimed = competitionEvent.Event.EventType == EventType.Timed;

      // Keeps rides of entered members in this event up to and including the current go, groups
      // them per member, and sorts by the contestant event's InitialWorldEarnings, highest first.
      var groupedRides = allRides.Where(r => contestantEventsDict.ContainsKey(r.MemberId)
        && r.EventId == competitionEvent.EventId
        && r.GoNumber <= competitionEvent.GoNumber)
        .GroupBy(r => r.MemberId)
        .OrderByDescending(r => contestantEventsDict[r.Key].InitialWorldEarnings)
        .ToList();

      foreach (var ride in groupedRides)
      {
        var contestantEvent = contestantEventsDict[ride.Key];
        var aggregate = (aggregatesDict.ContainsKey(ride.Key)) ? aggregatesDict[ride.Key] : null;
        // First throws if a contestant is missing from the world standings.
        var totalWinnings = worldStandings.First(w => w.MemberId == ride.Key).TotalWinnings;

        sb.AppendFormat("{0}\t", contestantEvent.ContestantNumber);
        sb.AppendFormat("{0}\t", ride.First().Member.GetName());
        // The raw state Code is printed here, not the GetAPState form used in the other reports.
        sb.AppendFormat("{0}, {1}\t", ride.First().Member.HometownCity, ride.First().Member.HometownState.Code);
        sb.AppendFormat("{0}\t", totalWinnings.ToString("C0"));

        // Ten slots are always written. Each untimed slot is three cells (stock tag, score, place)
        // and each timed slot is two (time, place), whatever the ride's outcome, so the columns
        // stay aligned.
        for (var roundNum = 1; roundNum <= 10; roundNum++)
        {
          var roundRide = ride.FirstOrDefault(r => r.CompetitionEvent?.GoNumber == roundNum);

          // No ride for that go number means empty cells of the same width.
          if (roundRide == null)
          {
            if (!isTimed)
              sb.AppendFormat("\t\t\t");
            else
              sb.AppendFormat("\t\t");

            continue;
          }

          // A ride with RideCodeIds.Injured shows "INJ" in the score cell. Untimed slots put "-"
          // in the stock cell, and the place cell is left blank.
          if (roundRide.RideCodeId.GetValueOrDefault() == RideCodeIds.Injured)
          {
            if (!isTimed)
              sb.AppendFormat("-\tINJ\t\t");
            else
              sb.AppendFormat("INJ\t\t");

            continue;
          }

          // A zero score with no time prints "0" with a blank place instead of a formatted number.
          if (roundRide.TotalScore == 0 && !roundRide.TotalTime.HasValue)
          {
            if (!isTimed)
              sb.AppendFormat("\t0\t\t");
            else
              sb.AppendFormat("0\t\t");

            continue;
          }

          var score = (isTimed) ? roundRide.TotalTime : roundRide.TotalScore;
          var scoreTxt = this.FormatDecimals(score, eventConfiguration.DecimalPrecision, isTimed);

          if (!isTimed)
          {
            // If no stock matches, the tag cell is left empty instead of failing.
            var stock = stocks.FirstOrDefault(s => s.StockId == roundRide.StockId);
            sb.AppendFormat("{0}\t", stock?.TagNumber);
            sb.AppendFormat("{0}\t", scoreTxt);
          }
          else
            sb.AppendFormat("{0}\t", scoreTxt);

          sb.AppendFormat("{0}\t", roundRide.Place.GetValueOrDefault());
        }

        // A contestant without an aggregate gets FormatDecimals(null): "NT" when timed, otherwise
        // zero at the configured precision. The count and place fall back to 0.
        var aggTotalTxt = this.FormatDecimals(aggregate?.SummaryScore, eventConfiguration.DecimalPrecision, isTimed);
        sb.AppendFormat("{0}/{1}\t", aggTotalTxt, aggregate?.NumberScores ?? 0);
        sb.AppendFormat("{0}", (aggregate?.Place).GetValueOrDefault());
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Same listing as BuildProgramReportPart1, but for the first selected event only.
    /// </summary>
    private async Task<string> BuildTRProgramReportPart1(int rodeoId, List<CompetitionEvent> competitionEvents)
    {
      if (!competitionEvents.Any())
        return string.Empty;

      var competitionEvent = competitionEvents.First();
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      // Only the first event's EventId is passed, so other selected events do not add names to
      // this list.
      var standings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, new List<EventIds> { competitionEvent.EventId }, false, false);

      foreach (var standing in standings.OrderByDescending(w => w.TotalWinnings).ToList())
      {
        sb.AppendFormat("{0}\t{1}", standing.ContestantName, standing.TotalWinnings.ToString("C0"));
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Builds a two-line program entry per team. The first line has both contestant numbers and
    /// names, ten two-cell round slots from the header's rides, and the aggregate total and place.
    /// The second line has both hometowns with each partner's total winnings. Teams are ordered by
    /// the header's InitialWorldEarnings, highest first.
    /// </summary>
    private async Task<string> BuildTRProgramReportPart2(int rodeoId, List<CompetitionEvent> competitionEvents)
    {
      if (!competitionEvents.Any())
        return string.Empty;

      var competitionEvent = competitionEvents.First();
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var allRides = await this.RideResultService.GetRidesForRodeo(rodeoId);
      // Keeps rides of any selected event up to the first event's go number.
      allRides = allRides.Where(r => competitionEvents.Any(ce => ce.EventId == r.EventId) && r.GoNumber <= competitionEvent.GoNumber).ToList();
      // Aggregates come from the first event only and are looked up by the header's MemberId.
      var aggregates = await this.AggregateService.GetAggregates(competitionEvent.RodeoId, competitionEvent.EventId, true);
      var memberIds = allRides.Select(r => r.MemberId).Distinct().ToList();
      var contestantEvents = await this.ContestantEventService.GetByMemberIds(rodeoId, memberIds);
      var groupedRides = allRides.GroupBy(r => r.EventEntry.TeamId).ToList();

      var aggregatesDict = aggregates.ToDictionary(a => a.MemberId);
      // The dictionary is keyed by MemberId across all selected events, so a member with
      // contestant events in two of them makes ToDictionary throw.
      var contestantEventsDict = contestantEvents.Where(ce => competitionEvents.Any(c => c.EventId == ce.EventId)).ToDictionary(ce => ce.MemberId);
      var worldStandings = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, competitionEvents.Select(s => s.EventId).ToList(), false, false);

      // Teams need at least two rides. HeaderRide and HeelerRide are the first rides in
      // EventIds.TRHD and EventIds.TRHL. Teams whose header has no contestant event are dropped
      // before sorting.
      var teamRides = groupedRides.Where(tg => tg.Count() >= 2)
        .Select(tg => new
        {
          Team = tg.Key,
          HeaderRide = tg.FirstOrDefault(t => t.CompetitionEvent.EventId == EventIds.TRHD),
          HeelerRide = tg.FirstOrDefault(t => t.CompetitionEvent.EventId == EventIds.TRHL),
          rides = tg.ToList()
        })
        .Where(tg => contestantEventsDict.ContainsKey(tg.HeaderRide.MemberId))
        .OrderByDescending(tg => contestantEventsDict[tg.HeaderRide.MemberId].InitialWorldEarnings)
        .ToList();

      foreach (var team in teamRides)
      {
        var headerRide = team.HeaderRide;
        var heelerRide = team.HeelerRide;
        var headContestantEvent = contestantEventsDict[headerRide.MemberId];
        var heelContestantEvent = contestantEventsDict[heelerRide.MemberId];
        var aggregate = (aggregatesDict.ContainsKey(headerRide.MemberId)) ? aggregatesDict[headerRide.MemberId] : null;
        sb.AppendFormat("{0}\t", headContestantEvent.ContestantNumber);
        sb.AppendFormat("{0}\t", headerRide.Member.GetName());
        sb.AppendFormat("{0}\t", heelContestantEvent.ContestantNumber);
        sb.AppendFormat("{0}\t", heelerRide.Member.GetName());
        // Round results are read from the header's rides only; both partners share a team line, so
        // one set of slots is written.
        var rides = allRides.Where(r => r.MemberId == headerRide.MemberId).ToList();

        // Each of the ten slots is two cells; missing, injured and zero rides keep the same width
        // as scored ones.
        for (var roundNum = 1; roundNum <= 10; roundNum++)
        {
          var ride = rides.FirstOrDefault(r => r.CompetitionEvent?.GoNumber == roundNum);

          if (ride == null)
          {
            sb.AppendFormat("\t\t");
            continue;
          }

          if (ride.RideCodeId.GetValueOrDefault() == RideCodeIds.Injured)
          {
            sb.AppendFormat("INJ\t\t");
            continue;
          }

          if (ride.TotalScore == 0 && !ride.TotalTime.HasValue)
          {
            sb.AppendFormat("0\t\t");
            continue;
          }

          var total = ride.TotalTime;
          var totalTxt = this.FormatDecimals(total, eventConfiguration.DecimalPrecision, true);
          sb.AppendFormat("{0}\t", totalTxt);
          sb.AppendFormat("{0}\t", ride.Place.GetValueOrDefault());
        }

        // Unlike the single-event program, the aggregate shows no score count. A missing aggregate
        // prints "NT" and place 0.
        var aggTotalTxt = this.FormatDecimals(aggregate?.SummaryScore, eventConfiguration.DecimalPrecision, true);
        sb.AppendFormat("{0}\t", aggTotalTxt);
        sb.AppendFormat("{0}", (aggregate?.Place).GetValueOrDefault());
        sb.AppendLine();
        // The second line holds hometowns with raw state codes and world totals; First throws if
        // either partner is missing from the standings.
        sb.AppendFormat("{0}, {1}\t", headerRide.Member.HometownCity, headerRide.Member.HometownState.Code);
        sb.AppendFormat("{0}\t", worldStandings.First(w => w.MemberId == headerRide.MemberId).TotalWinnings.ToString("C0"));
        sb.AppendFormat("{0}, {1}\t", heelerRide.Member.HometownCity, heelerRide.Member.HometownState.Code);
        sb.AppendFormat("{0}\t", worldStandings.First(w => w.MemberId == heelerRide.MemberId).TotalWinnings.ToString("C0"));
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Lists this go's contestants in place order with back number, name and hometown, and stock
    /// and contractor when a stock is attached.
    /// </summary>
    private async Task<string> BuildMediaDaySheet(int rodeoId, CompetitionEvent competitionEvent)
    {
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await this.RideResultService.GetByCompetitionEvent(new List<int> { competitionEvent.CompetitionEventId }, null, true);

      rideResults = rideResults.OrderBy(r => r.Place).ToList();

      sb.AppendLine(competitionEvent.Event.Description);
      sb.AppendLine("Back #\tContestant/Hometown\tStock\tStock Contractor\tSCORE");

      foreach (var rideResult in rideResults)
      {
        var contestantCity = $"{rideResult.Member.HometownCity}, {GetAPState(rideResult.Member.HometownState)}";
        // The back number cell is EventEntry.GoPosition and stays blank when there is no entry.
        sb.AppendFormat("{0}\t", rideResult.EventEntry?.GoPosition);
        sb.AppendFormat("{0}, {1}\t", rideResult.Member.GetName(), contestantCity);

        // The stock name comes from the ride's StockName and the contractor from Stock.Contractor.
        // Either can print empty. Rides without stock still get two cells.
        if (rideResult.Stock != null)
        {
          sb.AppendFormat("{0}\t", rideResult.StockName ?? "");
          sb.AppendFormat("{0}\t", rideResult.Stock.Contractor?.Name ?? "");
        }
        else
          sb.AppendFormat("\t\t");

        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// TR day sheet: one line per team with header and heeler back numbers, names and hometowns, in
    /// the place order of each team's first ride.
    /// </summary>
    private async Task<string> BuildTRMediaDaySheet(int rodeoId, List<CompetitionEvent> competitionEvents)
    {
      if (!competitionEvents.Any())
        return string.Empty;

      var competitionEvent = competitionEvents.First();
      var eventConfiguration = await this.EventConfigurationService.GetEventConfigForRodeoEventAsync(competitionEvent.RodeoId, competitionEvent.EventId);

      if (eventConfiguration == null)
        return string.Empty;

      var sb = new StringBuilder();
      var rideResults = await this.RideResultService.GetByCompetitionEvent(competitionEvents.Select(c => c.CompetitionEventId).ToList(), null, true);
      var rows = rideResults.GroupBy(r => r.EventEntry.TeamId).OrderBy(r => r.First().Place).ToList();

      sb.AppendLine("Team Roping");
      sb.AppendLine("Back #\tContestant/Hometown - Header\tBack #\tContestant/Hometown - Heeler\tTIME");

      foreach (var row in rows)
      {
        // Sorting the team's rides by event id decides which ride is treated as header (first) and
        // which as heeler (last).
        var rides = row.OrderBy(r => r.CompetitionEvent.EventId).ToList();

        // Teams with a single ride are skipped, so a line always has both partners.
        if (rides.Count < 2)
          continue;

        // With more than two rides, only the first and last after sorting are printed.
        var header = rides.First();
        var heeler = rides.Last();
        var headerContestantCity = $"{header.Member.HometownCity}, {GetAPState(header.Member.HometownState)}";
        var heelerContestantCity = $"{heeler.Member.HometownCity}, {GetAPState(heeler.Member.HometownState)}";

        sb.AppendFormat("{0}\t", header.EventEntry?.GoPosition);
        sb.AppendFormat("{0}, {1}\t", header.Member.GetName(), headerContestantCity);
        sb.AppendFormat("{0}\t", heeler.EventEntry?.GoPosition);
        sb.AppendFormat("{0}, {1}\t", heeler.Member.GetName(), heelerContestantCity);
        sb.AppendLine();
      }

      return sb.ToString();
    }

    /// <summary>
    /// Returns an empty string for a null state; otherwise it maps the state's Code through
    /// StringUtil.StateAbbreviationFromCode.
    /// </summary>
    private static string GetAPState(State stateId)
    {
      if (stateId == null)
        return string.Empty;

      return StringUtil.StateAbbreviationFromCode(stateId.Code);
    }

    /// <summary>
    /// Formats a score or time with a fixed number of decimals in the current culture. A null timed
    /// value becomes "NT"; a null untimed value is treated as zero.
    /// </summary>
    private string FormatDecimals(decimal? inNumber, int precision, bool isTimed = false)
    {
      if (!inNumber.HasValue && isTimed)
        return "NT";

      inNumber = inNumber ?? 0m;
      // Precision 2 builds "0.00", so 8.5 becomes "8.50". Precision 0 or below builds "0", so 8.5
      // rounds to "9" (decimal.ToString rounds half away from zero).
      string formatString = precision > 0 ? "0." + "".PadRight(precision, '0') : "0";
      return inNumber.Value.ToString(formatString);
    }
  }
}
