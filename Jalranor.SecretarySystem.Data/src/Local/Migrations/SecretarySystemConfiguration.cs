/*
 * Sets up Entity Framework 6 migrations for the secretary-system unit of work and loads reference
 * data after each update. Seed calls SeedData, which runs the seeders in a fixed order with saves
 * between groups; Seed's own final save writes whatever remains pending.
 */
namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    using Jalranor.Common.Enum;
    using System.Data.Entity.Migrations;

    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        public SecretarySystemConfiguration()
        {
            // The schema follows the model without explicit migration classes, and the next line
            // lets such updates drop columns or tables that hold data.
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(SecretarySystemUnitOfWork context)
        {
            // Seed runs after each migration update, so the seeders may meet rows that already
            // exist.
            SeedData(context);
            context.SaveChanges();
        }

        private void SeedData(SecretarySystemUnitOfWork context)
        {
            SeedCountries(context);
            // Saving here writes pending inserts so that database queries in later seeders can see
            // them; seeders with no save right after them, such as SeedFeeCodes, are written by
            // the next SaveChanges.
            context.SaveChanges();

            SeedStates(context);
            context.SaveChanges();

            SeedEvents(context);
            context.SaveChanges();

            SeedEventSelection(context);
            context.SaveChanges();

            SeedEventSelectionLink(context);
            context.SaveChanges();

            SeedRodeoTypes(context);
            context.SaveChanges();

            SeedRuleSetPayoffMasters(context, RodeoTypeIds.Pca, false);
            SeedRuleSetPayoffPlaces(context, RodeoTypeIds.Pca, false);

            SeedFeeCodes(context);
            SeedMoneyCodes(context);

            SeedOrganizations(context);
            context.SaveChanges();

            SeedAnimalTypes(context);
            SeedCardTypes(context);
            SeedCardLevels(context);

            SeedCreditCodes(context);
            context.SaveChanges();

            SeedRideCodes(context);
            context.SaveChanges();

            SeedRerideCodes(context);
            context.SaveChanges();

            SeedTeamTypes(context);
            SeedContractorTypes(context);

            SeedTurnoutCodes(context);
            context.SaveChanges();

            SeedCircuits(context);
            context.SaveChanges();

            SeedCircuitEventConfigurations(context);

            SeedReports(context);

            SeedTours(context);
            SeedStandingTypes(context);

            SeedRodeoSeason(context);
            context.SaveChanges();

			SeedJudgesDrawStock(context);

			SeedStandings(context);
			context.SaveChanges();

			UpdateRideResult(context);
			context.SaveChanges();
		}

		private void UpdateRideResult(SecretarySystemUnitOfWork context)
        {
			// This runs at once, outside the change tracker; only rows still at 0 match, so a row
			// set to 1 is skipped on later seeds.
			string sql = "UPDATE RideResult SET JudgesSheetNumber = 1 WHERE JudgesSheetNumber = 0";

			context.Database.ExecuteSqlCommand(sql);
		}
	}
}
