/*
 * Checks database start-up and context refresh against a real database. The first test migrates an
 * empty database and checks the seeded rows and the single history row, then runs the migrator
 * again to show the second run adds nothing. The second test edits a tracked entity while raw SQL
 * changes the stored row, then refreshes the context.
 */
using System.Data.Entity.Migrations;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Migrations;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Start-up: the splash screen creates the schema through the program's automatic migrations and
    /// fills it through its Seed.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class DatabaseMigrationTests
    {
        [Fact]
        public void Migrator_OnEmptyDatabase_CreatesAndSeeds_AndSecondRunChangesNothing()
        {
            TestDatabase.CreateEmpty();

            TestDatabase.Migrate();

            int states;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The state count is kept so the second migration run below can be checked for
                // added rows.
                states = unitOfWork.States.Count();
                Assert.Equal("Queensland", unitOfWork.States.Single(s => s.StateId == StateIds.AU_Queensland).Description);
                Assert.Equal(CountryIds.United_States, unitOfWork.States.Single(s => s.StateId == StateIds.Texas).CountryId);
                Assert.Equal("BB", unitOfWork.Events.Single(e => e.EventId == EventIds.BB).Code);
                // The retired event 10 is removed by the seed.
                Assert.False(unitOfWork.Events.Any(e => e.EventId == EventIds.TR));
                Assert.Equal("Standard Rodeo", unitOfWork.RodeoTypes.Single(r => r.RodeoTypeId == RodeoTypeIds.Standard).Name);
                // One row in __MigrationHistory means the whole schema came from a single
                // migration entry.
                Assert.Equal(1, unitOfWork.Database.SqlQuery<int>("SELECT COUNT(*) FROM __MigrationHistory").Single());
            }

            var migrator = new DbMigrator(new SecretarySystemConfiguration());
            // With no pending migrations, Update has no migration to apply, so the checks below
            // test only what the rerun adds.
            Assert.Empty(migrator.GetPendingMigrations());
            migrator.Update();

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The same state count and a single history row after Update show that the rerun
                // added neither seed rows nor a history entry.
                Assert.Equal(states, unitOfWork.States.Count());
                Assert.Equal(1, unitOfWork.Database.SqlQuery<int>("SELECT COUNT(*) FROM __MigrationHistory").Single());
            }
        }

        [Fact]
        public void RefreshContextCollection_GivesAnEditedEntityTheStoredValues()
        {
            TestDatabase.CreateFresh();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var state = unitOfWork.States.Single(s => s.StateId == StateIds.Texas);
                state.Description = "Edited";
                // The raw SQL changes the row behind the context's back, so the tracked entity
                // ("Edited") and the database ("Stored") now disagree.
                unitOfWork.Database.ExecuteSqlCommand("UPDATE State SET Description = @p0 WHERE StateId = @p1", "Stored", (int)StateIds.Texas);

                unitOfWork.RefreshContextCollection();

                Assert.Equal("Stored", state.Description);
                // After the refresh the tracked entity matches the store, so the earlier in-memory
                // edit no longer counts as a pending change.
                Assert.False(unitOfWork.ContextHasChanges());
            }
        }
    }
}
