using System;
using Jalranor.Common.Data.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading.Tasks;


namespace Jalranor.SecretarySystem.Data.Local.Contracts
{
  /// <summary>
  /// The unit-of-work contract over the local database. It exposes the context configuration,
  /// transaction control, change tracking and one DbSet for each local table.
  /// The unit of work is disposed by its callers.
  /// </summary>
  public interface ISecretarySystemUnitOfWork : IUnitOfWork, IDisposable
  {
    DbContextConfiguration Configuration { get; }

    /// <summary>
    /// Creates a transaction, but all SaveChanges calls auto commit.
    /// If you want a transaction, call Commit explicitly after calling this method.
    /// </summary>
    /// <remarks>
    /// You shouldn't have to this, but keeping it here just in case.
    /// </remarks>
    /// <returns>DbContextTransaction</returns>
    DbContextTransaction BeginTransaction();

    /// <summary>
    /// This method allows you begin a transaction with a specific isolation level.
    /// http://www.mssqltips.com/sqlservertip/2632/understanding-sql-server-snapshot-isolation-levels/
    /// </summary>
    /// <remarks>
    /// You shouldn't have to this, but keeping it here just in case.
    /// </remarks>
    DbContextTransaction BeginTransaction(IsolationLevel isolationLevel);

    /// <summary>
    /// This is not a database commit but in context with the database, it will actually commit a transaction.
    /// When the context is instantiated, you can access the database directly and start a transaction on the database context. 
    /// If you then call the SaveChanges method outside that transaction, then the Changes are made to the database, but not 
    /// committed. If you instantiated within a transaction, then it would be committed to the context, but not the database. 
    /// If you do not leverage transactions, but rather rely on the normal context object, then you really do not need to call 
    /// Commit. However, Commit here is more like, "Commit" all the changes in the context to the database. At this point you 
    /// could continue executing more SaveChanges against the context then finally Commit all changes to the database. This is 
    /// really how the Context object was designed to be used. Hence why the SaveChanges is public and outside of this are not.
    /// </summary>
    /// <remarks>
    /// The reason to keep an eye on Commit, is if you call SaveChanges multiple times in a single context instantiation, and have 
    /// not called Commit, all of your changes are in effect, cached in a list, and submitted to the database in a single batch 
    /// execution. If one fails, you can Rollback() and none of it will be committed.
    /// </remarks>
    void Commit();

    /// <summary>
    /// This calls the base Dispose which technically rollsback anything committed. This in association with calling Commit allows us to auto rollback. 
    /// </summary>
    /// <remarks>
    /// This is just here in case you ever want to actually call Rollback. You shouldn't have to do that because we already omitted calling Rollback in
    /// the Dispose method. So if Dispose is called without Commit having been called first, really it acts the same thing as a Rollback, but it is the 
    /// default behavior.
    /// </remarks>
    void Rollback();

    /// <summary>
    /// Commit and Rollback only matter after BeginTransaction. Without a transaction, each
    /// SaveChanges call is committed to the database by itself.
    /// </summary>
    void RefreshContextCollection();

    /// <summary>
    /// Set&lt;T&gt; gives access to entity types that have no named DbSet below. T must be a class
    /// that the context maps.
    /// </summary>
    DbSet<T> Set<T>() where T : class;
    /// <summary>
    /// Database gives direct access to the underlying connection and to raw SQL. Work done through
    /// it bypasses the change tracker, so tracked entities can become stale.
    /// </summary>
    Database Database { get; }
    /// <summary>
    /// ChangeTracker exposes the entries the context holds. Setting an entry's State, as the seed
    /// does, decides what the next SaveChanges writes.
    /// </summary>
    DbChangeTracker ChangeTracker { get; }

    /// <summary>
    /// The SQL runs directly against the database and returns the affected row count. Pass values
    /// through parameters rather than building them into the SQL text.
    /// </summary>
    Task<int> ExecuteSqlCommandAsync(string sql, params object[] parameters);

    /// <summary>
    /// Each DbSet below maps to one table of the local database. Some property names differ from
    /// their entity type: StockContractors holds Contractor and Rides holds RideResult.
    /// </summary>
    DbSet<AddedWinnings> AddedWinnings { get; set; }
    DbSet<AddedItemsByUser> AddedItemsByUsers { get; set; }
    DbSet<AggregateData> AggregateData { get; set; }
    DbSet<AnimalType> AnimalTypes { get; set; }
    DbSet<ApplicationLog> ApplicationLog { get; set; }
    DbSet<ApplicationLogDetail> ApplicationLogDetails { get; set; }
    DbSet<TurnoutTradeProcessLog> TurnoutTradeProcessLogs { get; set; }
    DbSet<ApplicationSetting> ApplicationSettings { get; set; }
    DbSet<EmailReportSetting> EmailReportSettings { get; set; }
    DbSet<EmailReportCollectionSetting> EmailReportCollectionSettings { get; set; }
    DbSet<CardLevel> CardLevels { get; set; }
    DbSet<CardType> CardTypes { get; set; }
    DbSet<Circuit> Circuits { get; set; }
    DbSet<CircuitEventConfiguration> CircuitEventConfigurations { get; set; }
    DbSet<Competition> Competitions { get; set; }
    DbSet<CompetitionEvent> CompetitionEvents { get; set; }
    DbSet<CompetitionEventFlow> CompetitionEventFlows { get; set; }
    DbSet<CompetitionEventFlowOverride> CompetitionEventFlowOverrides { get; set; }
    DbSet<CompetitionFlow> CompetitionFlows { get; set; }
    DbSet<ContestantEvent> ContestantEvents { get; set; }
    DbSet<Contractor> StockContractors { get; set; }
    DbSet<ContractPersonnel> ContractPersonnel { get; set; }
    DbSet<RodeoStockContractorEventConfiguration> RodeoStockContractorEventConfiguration { get; set; }
    DbSet<ContractPersonnelType> ContractPersonnelTypes { get; set; }
    DbSet<Country> Countries { get; set; }
    DbSet<PaymentOption> PaymentOptions { get; set; }
    DbSet<Event> Events { get; set; }
    DbSet<EventConfiguration> EventConfigurations { get; set; }
    DbSet<StoredPayoutCalculationParameter> StoredPayoutCalculationParameters { get; set; }
    DbSet<EventEntry> EventEntries { get; set; }
    DbSet<EventFeeConfiguration> EventFeeConfigurations { get; set; }
    DbSet<EventMoneyConfiguration> EventMoneyConfigurations { get; set; }
    DbSet<EventSelection> EventSelections { get; set; }
    DbSet<EventSelectionOverride> EventSelectionOverrides { get; set; }
    DbSet<EventSelectionLink> EventSelectionLinks { get; set; }
    DbSet<ExhibitEntry> ExhibitEntries { get; set; }
    DbSet<Fee> Fees { get; set; }
    DbSet<FeeAdjustmentConfiguration> FeeAdjustmentConfigurations { get; set; }
    DbSet<FeeCode> FeeCodes { get; set; }
    DbSet<Member> Members { get; set; }
    DbSet<MemberMaster> MemberMasters { get; set; }
    DbSet<MoneyCode> MoneyCodes { get; set; }
    DbSet<Organization> Organizations { get; set; }
    DbSet<Payment> Payments { get; set; }
    DbSet<RulesetPayoffOverride> RulesetPayoffOverrides { get; set; }
    DbSet<Phone> Phones { get; set; }
    DbSet<RealTimeScoringItem> RealTimeScoringItems { get; set; }
    DbSet<ReplacementHistory> ReplacementHistories { get; set; }
    DbSet<Report> Reports { get; set; }
    /// <summary>
    /// Report images whose RodeoId and ReportId are both null act as the default logo that the
    /// migration seed keeps to a single row.
    /// </summary>
    DbSet<ReportImage> ReportImages { get; set; }
    /// <summary>
    /// Report parameters are created through the factory in the migrations configuration. Their
    /// Name values must match the @-prefixed parameters of the report queries.
    /// </summary>
    DbSet<ReportParameter> ReportParameters { get; set; }
    DbSet<RerideCode> RerideCodes { get; set; }
    DbSet<RerideEntry> RerideEntries { get; set; }
    DbSet<RerideHistory> RerideHistories { get; set; }
    DbSet<RideCode> RideCodes { get; set; }
    DbSet<RideResult> Rides { get; set; }
    DbSet<Rodeo> Rodeos { get; set; }
    DbSet<RodeoSeason> RodeoSeasons { get; set; }
    DbSet<RodeoStock> RodeoStock { get; set; }
    DbSet<RodeoStockContractor> RodeoStockContractors { get; set; }
    DbSet<RodeoType> RodeoTypes { get; set; }
    DbSet<RodeoTypePayoffMaster> RodeoTypePayoffMasters { get; set; }
    DbSet<RuleSetPayoffPercentage> RuleSetPayoffPercentages { get; set; }
    DbSet<RuleSetPayoffPlaces> RuleSetPayoffPlaces { get; set; }
    DbSet<RuleSetPayoffMasterOverride> RuleSetPayoffMastersOverride { get; set; }
    DbSet<RuleSetPayoffPercentageOverride> RuleSetPayoffPercentagesOverride { get; set; }
    DbSet<RuleSetPayoffPlacesOverride> RuleSetPayoffPlacesOverride { get; set; }
    DbSet<Standing> Standings { get; set; }
    DbSet<StandingType> StandingTypes { get; set; }
    DbSet<StandingTypeEvent> StandingTypeEvents { get; set; }
    DbSet<State> States { get; set; }
    DbSet<Stock> Stock { get; set; }
    DbSet<Team> Teams { get; set; }
    DbSet<TeamMember> TeamMembers { get; set; }
    DbSet<TeamType> TeamTypes { get; set; }
    DbSet<Tour> Tours { get; set; }
    DbSet<TradeHistory> TradeHistories { get; set; }
    DbSet<TurnoutCode> TurnoutCodes { get; set; }
    DbSet<UserSetting> UserSettings { get; set; }
    DbSet<EmailMessage> EmailMessages { get; set; }
    DbSet<EmailAttachment> EmailAttachments { get; set; }
    DbSet<ReplacementContestant> ReplacementContestants { get; set; }
    DbSet<Address> Addresses { get; set; }
    DbSet<RuleSet> RuleSets { get; set; }
    DbSet<RuleSetGoPositionDefault> RuleSetGoPositionDefaults { get; set; }
    DbSet<RuleSetEventBracketConfiguration> RuleSetEventBracketConfigurations { get; set; }
  }
}
