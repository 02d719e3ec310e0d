/*
 * Seeds reference rows into the migration context: a fixed table of rodeo seasons and a single
 * placeholder stock record used for judges' draws. Each seeding method takes the same
 * SecretarySystemUnitOfWork and only stages changes on it; none of them calls SaveChanges, so the
 * rows reach the database only when the context is saved. SeedRodeoSeason first upserts the season
 * rows and then stages removal of any stored season whose id is 0. SeedJudgesDrawStock upserts one
 * stock row matched by its brand. The three methods do not call each other and share nothing but
 * the context passed in.
 */
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;

namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        /// <summary>
        /// Upserts 25 seasons, SeasonYear 2008 through 2032, then clears a stray id-0 row. Ids are
        /// fixed and not contiguous (1, 2, 3, 23, 43, 44, 45, then 47 to 64), so any code or data
        /// that refers to a season by id must use these exact values. Seasons whose ids are not in
        /// this list are left untouched. For ids 23 onward, season N runs from October 1 of year
        /// N-1 through September 30 of year N; for example, 2011 spans 2010-10-01 to 2011-09-30.
        /// The first three seasons instead start on September 28. Only ids 59 to 64 (2027 to 2032)
        /// are seeded with InStandings set to true.
        /// </summary>
        private void SeedRodeoSeason(SecretarySystemUnitOfWork context)
        {
            // AddOrUpdate matches each object to a stored row by RodeoSeasonId. A match is
            // overwritten with every value given here, and an object with no match is inserted, so
            // running the seed again keeps one row per id instead of duplicating them. For
            // example, on a database that already holds id 45, the 2014 dates below replace
            // whatever that row held. On an empty table, all 25 rows are added. Editing a value
            // below changes the stored row on the next seed run, even if someone changed it in the
            // database meanwhile.
            context.RodeoSeasons.AddOrUpdate(rs => rs.RodeoSeasonId,
                new RodeoSeason {
                    RodeoSeasonId = 1, SeasonYear = 2008,
                    StartDate = DateTime.Parse("2007-09-28"), EndDate = DateTime.Parse("2008-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2007-09-19 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2007-09-17 18:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2007-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2007-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 2, SeasonYear = 2009,
                    StartDate = DateTime.Parse("2008-09-28"), EndDate = DateTime.Parse("2009-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2008-09-19 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2008-09-17 18:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2008-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2008-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 3, SeasonYear = 2010,
                    StartDate = DateTime.Parse("2009-09-28"), EndDate = DateTime.Parse("2010-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2009-09-19 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2009-09-17 18:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2009-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2009-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 23, SeasonYear = 2011,
                    StartDate = DateTime.Parse("2010-10-01"), EndDate = DateTime.Parse("2011-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2010-09-18 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2010-09-16 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2010-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2010-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 43, SeasonYear = 2012,
                    StartDate = DateTime.Parse("2011-10-01"), EndDate = DateTime.Parse("2012-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2011-09-17 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2011-09-21 18:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2011-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2011-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 44, SeasonYear = 2013,
                    StartDate = DateTime.Parse("2012-10-01"), EndDate = DateTime.Parse("2013-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2012-09-22 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2012-09-24 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2012-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2012-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 45, SeasonYear = 2014,
                    StartDate = DateTime.Parse("2013-10-01"), EndDate = DateTime.Parse("2014-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2013-09-20 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2013-09-22 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2013-11-27 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2013-05-31 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 47, SeasonYear = 2015,
                    StartDate = DateTime.Parse("2014-10-01"), EndDate = DateTime.Parse("2015-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2014-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2014-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2014-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2014-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 48, SeasonYear = 2016,
                    StartDate = DateTime.Parse("2015-10-01"), EndDate = DateTime.Parse("2016-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2015-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2015-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2015-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2015-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 49, SeasonYear = 2017,
                    StartDate = DateTime.Parse("2016-10-01"), EndDate = DateTime.Parse("2017-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2016-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2016-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2016-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2016-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 50, SeasonYear = 2018,
                    StartDate = DateTime.Parse("2017-10-01"), EndDate = DateTime.Parse("2018-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2017-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2017-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2017-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2017-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 51, SeasonYear = 2019,
                    StartDate = DateTime.Parse("2018-10-01"), EndDate = DateTime.Parse("2019-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2018-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2018-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2018-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2018-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 52, SeasonYear = 2020,
                    StartDate = DateTime.Parse("2019-10-01"), EndDate = DateTime.Parse("2020-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 53, SeasonYear = 2021,
                    StartDate = DateTime.Parse("2020-10-01"), EndDate = DateTime.Parse("2021-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 54, SeasonYear = 2022,
                    StartDate = DateTime.Parse("2021-10-01"), EndDate = DateTime.Parse("2022-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 55, SeasonYear = 2023,
                    StartDate = DateTime.Parse("2022-10-01"), EndDate = DateTime.Parse("2023-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 56, SeasonYear = 2024,
                    StartDate = DateTime.Parse("2023-10-01"), EndDate = DateTime.Parse("2024-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 57, SeasonYear = 2025,
                    StartDate = DateTime.Parse("2024-10-01"), EndDate = DateTime.Parse("2025-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 58, SeasonYear = 2026,
                    StartDate = DateTime.Parse("2025-10-01"), EndDate = DateTime.Parse("2026-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = false
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 59, SeasonYear = 2027,
                    StartDate = DateTime.Parse("2026-10-01"), EndDate = DateTime.Parse("2027-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 60, SeasonYear = 2028,
                    StartDate = DateTime.Parse("2027-10-01"), EndDate = DateTime.Parse("2028-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 61, SeasonYear = 2029,
                    StartDate = DateTime.Parse("2028-10-01"), EndDate = DateTime.Parse("2029-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 62, SeasonYear = 2030,
                    StartDate = DateTime.Parse("2029-10-01"), EndDate = DateTime.Parse("2030-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 63, SeasonYear = 2031,
                    StartDate = DateTime.Parse("2030-10-01"), EndDate = DateTime.Parse("2031-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                },
                new RodeoSeason
                {
                    RodeoSeasonId = 64, SeasonYear = 2032,
                    StartDate = DateTime.Parse("2031-10-01"), EndDate = DateTime.Parse("2032-09-30"),
                    RodeoRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    RodeoRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverStart = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    PointsRolloverEnd = DateTime.Parse("2019-12-02 00:00:00.0000000"),
                    InStandings = true
                }
            );

            // Looks for a season stored with RodeoSeasonId 0. None of the objects above uses id 0,
            // so this can only find a row that was already in the database. FirstOrDefault returns
            // null when no such row exists, and the method then ends without change.
            var ignoreItem = context.RodeoSeasons.Where(x => x.RodeoSeasonId == 0).FirstOrDefault();

            // The null check is needed because Remove cannot be given a missing entity. On a
            // database with no id-0 row, this branch is skipped.
            if (ignoreItem != null)
            {
                // Marks the tracked id-0 row as Deleted on the context. The actual delete is
                // issued only when the context's changes are saved, in the same batch as the
                // season upserts above.
                context.RodeoSeasons.Remove(ignoreItem);
            }
        }

        /// <summary>
        /// The body is empty, so calling this leaves the context unchanged and seeds no standings
        /// data.
        /// </summary>
        private void SeedStandings(SecretarySystemUnitOfWork context)
        {
        }

        /// <summary>
        /// Upserts a single stock record named JUDGESDRAW that is identified by its brand string
        /// rather than by a key column. It carries Unknown event and animal types, an Unassigned
        /// delivery type and no contractor or stock identifier, so it is not tied to any real
        /// contractor or animal.
        /// </summary>
        private void SeedJudgesDrawStock(SecretarySystemUnitOfWork context)
        {
            // The match key is Brand, so an existing stock row with Brand "XXXX" has all of these
            // values written over it, including ZensavanId 72384 and Active true. If no such row
            // exists, a new one is inserted. Because of this, any other stock given the brand
            // "XXXX" would be taken over by this record on the next seed. With Entity Framework 6,
            // if more than one stored row shares that brand, the lookup finds several matches and
            // AddOrUpdate throws instead of choosing one.
            context.Stock.AddOrUpdate(s => s.Brand,
                new Stock { ZensavanId = 72384, Name = "JUDGESDRAW", Brand = "XXXX", EventId = Jalranor.Common.Enum.EventIds.Unknown, DeliveryType = Jalranor.Common.Enum.DeliveryType.Unassigned, ContractorId = null, 
                    AnimalTypeId = Jalranor.Common.Enum.AnimalTypeIds.Unknown, StockIdentifier = null, Active = true });
        }
    }
}
