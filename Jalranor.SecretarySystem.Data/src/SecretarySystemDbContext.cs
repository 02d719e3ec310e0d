/*
 * Defines the Entity Framework context that serves as the application's unit of work over the
 * local database, plus the configuration that hooks the SQL timing interceptor into Entity
 * Framework. Model building gives tables singular names, fixes decimal precision and turns off
 * cascading deletes on several relationships. Saves go through overrides that count each
 * successful save in a static counter and turn validation failures into one readable message.
 * Other members wrap transactions, raw SQL and change-tracker queries, so callers can undo,
 * refresh or inspect pending changes through the interface.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Data
{
    /// <summary>
    /// Makes Entity Framework use SecretarySystemDbConfiguration for this context; that
    /// configuration registers the SQL timing interceptor.
    /// </summary>
    [DbConfigurationType(typeof(SecretarySystemDbConfiguration))]
    public class SecretarySystemUnitOfWork : DbContext, ISecretarySystemUnitOfWork
    {
        public SecretarySystemUnitOfWork()
            : this("SecSysLocal")
        {
            //set the command timeout to 120 seconds because the 30 second default wasn't long enough when persisting the databases
            this.Database.CommandTimeout = 120;
        }

        /// <summary>
        /// A null name falls back to the same connection name the parameterless constructor uses.
        /// Only the parameterless constructor raises CommandTimeout, so a context built here keeps
        /// the default timeout.
        /// </summary>
        public SecretarySystemUnitOfWork(string DatabaseName)
            : base(DatabaseName ?? "SecSysLocal")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Table names follow the class names as written, so Phone maps to a table named Phone
            // rather than Phones.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Deleting a Rodeo does not cascade to its competition flows or events. Those rows
            // must go first, or the database rejects the delete on the foreign key. The stock
            // contractor link below works the same way.
            modelBuilder.Entity<CompetitionFlow>().HasRequired(c => c.Rodeo).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<CompetitionEvent>().HasRequired(c => c.Rodeo).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<RodeoStockContractorEventConfiguration>().HasRequired(c => c.RodeoStockContractor).WithMany().WillCascadeOnDelete(false);
            // Precision 18 and scale 3 allow up to 15 digits before the decimal point and 3 after
            // it, so a value such as 12.345 fits exactly.
            modelBuilder.Entity<RideResult>().Property(e => e.TotalTime).HasPrecision(18, 3);
            modelBuilder.Entity<RideResult>().Property(e => e.RideElapseTime).HasPrecision(18, 3);
            modelBuilder.Entity<AggregateData>().Property(e => e.SummaryScore).HasPrecision(18, 3);
            // Both team self-references are optional and do not cascade, so deleting a team does
            // not delete the teams that point to it as parent or substitution.
            modelBuilder.Entity<Team>().HasOptional(e => e.ParentTeam).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<Team>().HasOptional(e => e.SubstitutionTeam).WithMany().WillCascadeOnDelete(false);
            modelBuilder.Entity<CompetitionFlow>().HasMany(e => e.CompetitionEventFlows);

        }

        /// <summary>
        /// Undoes pending edits in memory only, without reading the database. Added entities are
        /// detached, so they will not be inserted. Modified ones get their original values copied
        /// back and are marked Unchanged. Deleted ones are marked Unchanged, so they stay.
        /// </summary>
        public void CancelChanges()
        {
            foreach (var entry in this.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged))
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;

                    case EntityState.Modified:
                        // The values must be restored before the state changes. Marking the entry
                        // Unchanged alone would keep the edited values in the object.
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        break;

                    case EntityState.Deleted:
                        entry.State = EntityState.Unchanged;
                        break;
                }
            }
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The counter moves only after the base save returns, so any failed save leaves
                // SaveCount as it was. Interlocked keeps increments made by units on different
                // threads from being lost.
                var saved = await base.SaveChangesAsync(cancellationToken);
                Interlocked.Increment(ref _saveCount);
                return saved;
            }
            catch (DbEntityValidationException exception)
            {
                //This is the best we can do at this time while viewing each tracked entity and checking the Errors Collection
                var sbValidationErrors = new StringBuilder();
                // Builds one block per failing entity. Each block starts with the entity's full
                // type name followed by "failed validation", then has one "- Property : message"
                // line per property error. The original exception is kept as the inner exception.
                foreach (var failure in exception.EntityValidationErrors)
                {
                    sbValidationErrors.AppendFormat("{0} failed validation\n", failure.Entry.Entity.GetType());
                    foreach (var error in failure.ValidationErrors)
                        sbValidationErrors.Append($"- {error.PropertyName} : {error.ErrorMessage}\n");
                }

                throw new DbEntityValidationException($"Entity Validation Failed - errors follow:\n{sbValidationErrors}",
                    exception);
            }
        }

        /// <summary>
        /// How many saves the units of work have made; a service compares it to tell whether the
        /// unit it holds may hold rows that were saved through another unit since.
        /// </summary>
        public static int SaveCount => _saveCount;

        private static int _saveCount;

        public override Task<int> SaveChangesAsync()
        {
            // Routes the tokenless overload through the override above, so the save count and the
            // validation message apply to it too.
            return SaveChangesAsync(CancellationToken.None);
        }

        public override int SaveChanges()
        {
            try
            {
                var saved = base.SaveChanges();
                Interlocked.Increment(ref _saveCount);
                return saved;
            }
            catch (DbEntityValidationException ex)
            {
                //This is the best we can do at this time while viewing each tracked entity and checking the Errors Collection
                var sbValidationErrors = new StringBuilder();
                foreach (var failure in ex.EntityValidationErrors)
                {
                    sbValidationErrors.AppendFormat("{0} failed validation\n", failure.Entry.Entity.GetType());
                    foreach (var error in failure.ValidationErrors)
                        sbValidationErrors.Append($"- {error.PropertyName} : {error.ErrorMessage}\n");
                }

                throw new DbEntityValidationException($"Entity Validation Failed - errors follow:\n{sbValidationErrors}", ex);
            }
        }

        public DbContextTransaction BeginTransaction()
        {
            // Commit and Rollback below act on whatever transaction the Database currently holds,
            // which is the one started here.
            return this.Database.BeginTransaction();
        }

        public DbContextTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            return this.Database.BeginTransaction(isolationLevel);
        }

        public void Commit()
        {
            // With no transaction started, the null check makes this a no-op. SaveChanges outside
            // a transaction has already committed on its own.
            this.Database.CurrentTransaction?.Commit();
        }

        public void Rollback()
        {
            // Also a no-op when no transaction is open, so changes saved without one are not
            // undone.
            this.Database.CurrentTransaction?.Rollback();
        }

        #region Entity versus Context methods

        /// <summary>
        /// These wrappers expose the EntityQueryHelper checks through the unit of work, with this
        /// context as the one inspected.
        /// </summary>
        public bool EntityExists<TEntity>(TEntity entity) where TEntity : class
        {
            return this.Exists(entity);
        }

        public bool ContextHasChanges()
        {
            return this.HasChanges();
        }

        public bool EntityHasChanges<TEntity>(TEntity entity) where TEntity : class
        {
            return this.EntityIsModified(entity);
        }

        public int GetEntityStateValue<T>(T entity) where T : class
        {
            // Returns the EntityState flag value: 1 for Detached, 2 for Unchanged, 4 for Added and
            // 16 for Modified.
            return (int)this.GetEntityState(entity);
        }

        #endregion Entity versus Context methods

        #region Miscelaneous

        public Task<int> ExecuteSqlCommandAsync(string sql, params object[] parameters)
        {
            // Runs the SQL directly against the database and returns the affected-row count.
            // Entities already tracked are not updated to match.
            return this.Database.ExecuteSqlCommandAsync(sql, parameters);
        }

        public void RefreshContextCollection()
        {
            // The changed entries are listed before their states are reset, so Refresh gets them.
            var entities = this.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList();
            foreach (var entity in entities)
            {
                // Marking these Unchanged drops pending inserts, updates and deletes. The
                // StoreWins refresh that follows then overwrites each listed entity with the
                // values now in the database. Entities that had no changes are not refreshed.
                entity.State = EntityState.Unchanged;
            }

            var objectContext = ((IObjectContextAdapter)this).ObjectContext;
            objectContext.Refresh(System.Data.Entity.Core.Objects.RefreshMode.StoreWins, entities.Select(e => e.Entity));
        }

        public List<object> GetModifiedOrAddedEntities()
        {
            // Deleted entries are left out. The list holds the entity objects themselves rather
            // than their entries, and it is built at call time.
            var query =
                this.ChangeTracker.Entries()
                    .Where(x => x.State == EntityState.Modified || x.State == EntityState.Added)
                    .Select(x => x.Entity);
            return query.ToList();
        }

        #endregion Miscelaneous

        #region Database layer entities

        /// <summary>
        /// Each set maps an entity type to a table named after its class, because pluralizing is
        /// turned off above. The property name only names the set.
        /// </summary>
        public DbSet<Phone> Phones { get; set; }
        public DbSet<RodeoSeason> RodeoSeasons { get; set; }
        public DbSet<Standing> Standings { get; set; }
        public DbSet<StandingType> StandingTypes { get; set; }
        public DbSet<StandingTypeEvent> StandingTypeEvents { get; set; }
        public DbSet<Tour> Tours { get; set; }
        public DbSet<Member> Members { get; set; }
        public DbSet<MemberMaster> MemberMasters { get; set; }
        public DbSet<Team> Teams { get; set; }
        public DbSet<TeamMember> TeamMembers { get; set; }

        public DbSet<Fee> Fees { get; set; }
        public DbSet<Payment> Payments { get; set; }
        public DbSet<EventFeeConfiguration> EventFeeConfigurations { get; set; }
        public DbSet<EventMoneyConfiguration> EventMoneyConfigurations { get; set; }
        public DbSet<AddedWinnings> AddedWinnings { get; set; }

        public DbSet<EventEntry> EventEntries { get; set; }
        /// <summary>
        /// RideResult rows are reached through Rides; the precision settings in OnModelCreating
        /// apply to this type.
        /// </summary>
        public DbSet<RideResult> Rides { get; set; }

        public DbSet<AggregateData> AggregateData { get; set; }
        public DbSet<RerideEntry> RerideEntries { get; set; }
        public DbSet<ExhibitEntry> ExhibitEntries { get; set; }
        public DbSet<RerideHistory> RerideHistories { get; set; }
        public DbSet<TradeHistory> TradeHistories { get; set; }
        public DbSet<ContestantEvent> ContestantEvents { get; set; }
        public DbSet<RulesetPayoffOverride> RulesetPayoffOverrides { get; set; }

        public DbSet<Competition> Competitions { get; set; }

        public DbSet<CompetitionEvent> CompetitionEvents { get; set; }
        public DbSet<CompetitionFlow> CompetitionFlows { get; set; }
        public DbSet<CompetitionEventFlow> CompetitionEventFlows { get; set; }
        public DbSet<CompetitionEventFlowOverride> CompetitionEventFlowOverrides { get; set; }

        public DbSet<EventConfiguration> EventConfigurations { get; set; }
        public DbSet<StoredPayoutCalculationParameter> StoredPayoutCalculationParameters { get; set; }

        /* Rodeo Personnel */
        public DbSet<Rodeo> Rodeos { get; set; }

        public DbSet<ContractPersonnel> ContractPersonnel { get; set; }
        public DbSet<RodeoStockContractorEventConfiguration> RodeoStockContractorEventConfiguration { get; set; }
        public DbSet<Stock> Stock { get; set; }
        public DbSet<RodeoStock> RodeoStock { get; set; }
        /// <summary>
        /// The set is named StockContractors, but it holds Contractor entities.
        /// </summary>
        public DbSet<Contractor> StockContractors { get; set; }
        public DbSet<RodeoStockContractor> RodeoStockContractors { get; set; }
        public DbSet<EventSelection> EventSelections { get; set; }
        public DbSet<EventSelectionOverride> EventSelectionOverrides { get; set; }
        public DbSet<EventSelectionLink> EventSelectionLinks { get; set; }

        #endregion Database layer entities

        #region Logging

        public DbSet<ApplicationLog> ApplicationLog { get; set; }
        public DbSet<ApplicationLogDetail> ApplicationLogDetails { get; set; }
        public DbSet<TurnoutTradeProcessLog> TurnoutTradeProcessLogs { get; set; }

        #endregion Logging

        #region Settings

        public DbSet<ApplicationSetting> ApplicationSettings { get; set; }
        public DbSet<EmailReportSetting> EmailReportSettings { get; set; }
        public DbSet<EmailReportCollectionSetting> EmailReportCollectionSettings { get; set; }
        public DbSet<UserSetting> UserSettings { get; set; }

        #endregion Settings

        #region DnsEmail

        public DbSet<EmailMessage> EmailMessages { get; set; }
        public DbSet<EmailAttachment> EmailAttachments { get; set; }

        #endregion DnsEmail

        #region Lookup entities

        public DbSet<AnimalType> AnimalTypes { get; set; }
        public DbSet<CardType> CardTypes { get; set; }
        public DbSet<CardLevel> CardLevels { get; set; }
        public DbSet<PaymentOption> PaymentOptions { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<State> States { get; set; }
        public DbSet<TeamType> TeamTypes { get; set; }
        public DbSet<Event> Events { get; set; }
        public DbSet<FeeCode> FeeCodes { get; set; }
        public DbSet<FeeAdjustmentConfiguration> FeeAdjustmentConfigurations { get; set; }
        public DbSet<MoneyCode> MoneyCodes { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<RodeoType> RodeoTypes { get; set; }
        public DbSet<RideCode> RideCodes { get; set; }
        public DbSet<RerideCode> RerideCodes { get; set; }
        public DbSet<Circuit> Circuits { get; set; }
        public DbSet<CircuitEventConfiguration> CircuitEventConfigurations { get; set; }
        public DbSet<ContractPersonnelType> ContractPersonnelTypes { get; set; }
        public DbSet<TurnoutCode> TurnoutCodes { get; set; }
        public DbSet<RodeoTypePayoffMaster> RodeoTypePayoffMasters { get; set; }
        public DbSet<RuleSetPayoffPercentage> RuleSetPayoffPercentages { get; set; }
        public DbSet<RuleSetPayoffPlaces> RuleSetPayoffPlaces { get; set; }
        public DbSet<RuleSetPayoffMasterOverride> RuleSetPayoffMastersOverride { get; set; }
        public DbSet<RuleSetPayoffPercentageOverride> RuleSetPayoffPercentagesOverride { get; set; }
        public DbSet<RuleSetPayoffPlacesOverride> RuleSetPayoffPlacesOverride { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<ReportImage> ReportImages { get; set; }
        public DbSet<ReportParameter> ReportParameters { get; set; }
        public DbSet<RealTimeScoringItem> RealTimeScoringItems { get; set; }
        public DbSet<ReplacementHistory> ReplacementHistories { get; set; }
        public DbSet<AddedItemsByUser> AddedItemsByUsers { get; set; }
        public DbSet<ReplacementContestant> ReplacementContestants { get; set; }
        public DbSet<Address> Addresses { get; set; }
        public DbSet<RuleSet> RuleSets { get; set; }
        public DbSet<RuleSetGoPositionDefault> RuleSetGoPositionDefaults { get; set; }
        public DbSet<RuleSetEventBracketConfiguration> RuleSetEventBracketConfigurations { get; set; }

        #endregion Lookup entities

        #region Interface explicit implementations

        /// <summary>
        /// These interface members are implemented explicitly and forward to the context's own
        /// properties, so a caller holding only the interface reaches the same configuration,
        /// database and change tracker.
        /// </summary>
        DbContextConfiguration ISecretarySystemUnitOfWork.Configuration => this.Configuration;

        Database ISecretarySystemUnitOfWork.Database => this.Database;

        DbChangeTracker ISecretarySystemUnitOfWork.ChangeTracker => this.ChangeTracker;

        /// <summary>
        /// Entry is declared on IUnitOfWork, so it is implemented against that interface.
        /// </summary>
        DbEntityEntry<T> IUnitOfWork.Entry<T>(T entity) => this.Entry(entity);

        #endregion Interface explicit implementations
    }

    public class SecretarySystemDbConfiguration : DbConfiguration
    {
        public SecretarySystemDbConfiguration()
        {
            // DbInterception.Add registers the interceptor for the whole process, so it times
            // commands from every context. Each time this configuration is constructed, another
            // interceptor is added.
            DbInterception.Add(new AppInsightsInterceptor());
        }
    }
}
