/*
 * Seeds fixed lookup data for the secretary system: contract personnel types, turnout codes,
 * tours, standing types, and the mapping of standing types to events. Each private method takes
 * the unit of work it is given and calls AddOrUpdate on one or two of its sets, keyed by an id
 * constant or, for the event mapping, by a literal integer. None of these methods calls
 * SaveChanges, so they only queue inserts and updates, and the caller decides when they are
 * written. Because each row is matched by its key, running the seed again updates rows in place
 * instead of duplicating them.
 */
using System;
using System.Data.Entity.Migrations;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        /// <summary>
        /// Upserts the nineteen contract personnel types that the system offers. Sequence runs
        /// without gaps from 1 to 19 and gives the display order. Each Code is a unique
        /// three-letter value, so a new type should take Sequence 20 and a code not already in use.
        /// The Code for the Clown entry is "BAR", not a form of its id name.
        /// </summary>
        private void SeedContractorTypes(SecretarySystemUnitOfWork context)
        {
            // AddOrUpdate matches on ContractPersonnelTypeId alone. An existing row with the same
            // id has its Code, Description and Sequence overwritten by the values here. An id not
            // found is inserted. A type removed from this list stays in the database, because
            // AddOrUpdate never deletes rows.
            context.ContractPersonnelTypes.AddOrUpdate(c => c.ContractPersonnelTypeId,
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.RodeoSecretary,
                    Code = "SEC",
                    Description = "Rodeo Secretary",
                    Sequence = 1,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Judges,
                    Code = "JUD",
                    Description = "Judge",
                    Sequence = 2,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Timers,
                    Code = "TIM",
                    Description = "Timer",
                    Sequence = 3,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Announcers,
                    Code = "ANN",
                    Description = "Announcer",
                    Sequence = 4,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.SpecialtyActs,
                    Code = "SPC",
                    Description = "Specialty Act",
                    Sequence = 5,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.MusicDirector,
                    Code = "MUS",
                    Description = "Music Director/Provider",
                    Sequence = 6,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Clown,
                    Code = "BAR",
                    Description = "Clown/Barrelman",
                    Sequence = 7,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Photographer,
                    Code = "PHO",
                    Description = "Photographer",
                    Sequence = 8,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Bullfighter,
                    Code = "BLF",
                    Description = "Bullfighter",
                    Sequence = 9,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.PickupMen,
                    Code = "PUM",
                    Description = "Pickup Man",
                    Sequence = 10,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.Flankmen,
                    Code = "FLM",
                    Description = "Flankman",
                    Sequence = 11,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.ChuteBoss,
                    Code = "CHB",
                    Description = "Chute Boss",
                    Sequence = 12,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.FreestyleBullfighter,
                    Code = "FBL",
                    Description = "Freestyle Bullfighter",
                    Sequence = 13,
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.OtherLaborer,
                    Code = "OTH",
                    Description = "Other (Laborer)",
                    Sequence = 14
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.TEStockContractor,
                    Code = "TEC",
                    Description = "TE Stock Contractor",
                    Sequence = 15
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.TDStockContractor,
                    Code = "TDC",
                    Description = "TD Stock Contractor",
                    Sequence = 16
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.SWStockContractor,
                    Code = "SWC",
                    Description = "SW Stock Contractor",
                    Sequence = 17
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.TRStockContractor,
                    Code = "TRC",
                    Description = "TR Stock Contractor",
                    Sequence = 18
                },
                new ContractPersonnelType
                {
                    ContractPersonnelTypeId = ContractPersonnelTypeIds.SRStockContractor,
                    Code = "SRC",
                    Description = "SR Stock Contractor",
                    Sequence = 19
                }

                );
        }

        /// <summary>
        /// Upserts six turnout codes. AdjustsPayoff is true only for DrawOut, DoctorRelease and
        /// GBRelease, and false for the three notified, non-notified and visible-injury codes.
        /// CodeUsedAtCD is "B" only for DrawOut and "S" for the other five. EventId is null for
        /// five codes, which leaves them unbound to any event. GBRelease is the only code tied to
        /// an event, EventIds.GB. Its stored Code is "VR", and that value is what gets saved,
        /// whatever the id is named.
        /// </summary>
        private void SeedTurnoutCodes(SecretarySystemUnitOfWork context)
        {
            // Rows are matched on TurnoutCodeId, so changing any other field here, such as
            // AdjustsPayoff, rewrites the stored row on the next seed run. Changing an id inserts
            // a new row and leaves the old one in place.
            context.TurnoutCodes.AddOrUpdate(c => c.TurnoutCodeId,
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.DrawOut,
                    Code = "DO",
                    Description = "Draw Out",
                    AdjustsPayoff = true,
                    CodeUsedAtCD = "B",
                    EventId = null
                },
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.DoctorRelease,
                    Code = "DR",
                    Description = "Doctor Release",
                    AdjustsPayoff = true,
                    CodeUsedAtCD = "S",
                    EventId = null
                },
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.NonNotifiedAtRodeo,
                    Code = "NNTO",
                    Description = "Non-Notified Turnout at Rodeo",
                    AdjustsPayoff = false,
                    CodeUsedAtCD = "S",
                    EventId = null
                },
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.NotifiedAtProcom,
                    Code = "NTO",
                    Description = "Notified Turnout At Procom",
                    AdjustsPayoff = false,
                    CodeUsedAtCD = "S",
                    EventId = null
                },
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.VisibleInjury,
                    Code = "VI",
                    Description = "Visible Injury",
                    AdjustsPayoff = false,
                    CodeUsedAtCD = "S",
                    EventId = null
                },
                new TurnoutCode
                {
                    TurnoutCodeId = TurnoutCodeIds.GBRelease,
                    Code = "VR",
                    Description = "GB Release",
                    AdjustsPayoff = true,
                    CodeUsedAtCD = "S",
                    EventId = EventIds.GB
                }
                );
        }

        /// <summary>
        /// Upserts ten tours. TourCode runs from 1 to 10 in list order and is a separate value from
        /// TourId. A new tour should take the next code, 11, as well as its own id constant.
        /// IsSeries is false for every tour listed. Heartland is the only tour whose start and end
        /// fall in the same year. Each of the others shares one common end date.
        /// </summary>
        private void SeedTours(SecretarySystemUnitOfWork context)
        {
            // Keyed on TourId, so editing a tour's dates or TourCode here updates the existing
            // row. Each DateTime.Parse call takes a fixed year-month-day string. The result is
            // midnight at the start of that day, with DateTimeKind.Unspecified. Callers comparing
            // against EndDate therefore see the last day begin at midnight, not end at it.
            context.Tours.AddOrUpdate(t => t.TourId,
                new Tour
                {
                    TourId = TourIds.Heartland,
                    TourCode = 1,
                    Name = "Heartland",
                    Description = "Heartland",
                    StartDate = DateTime.Parse("2009-01-01"),
                    EndDate = DateTime.Parse("2009-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.Tour,
                    TourCode = 2,
                    Name = "Tour",
                    Description = "Main Tour",
                    StartDate = DateTime.Parse("2009-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.XtremeBulls,
                    TourCode = 3,
                    Name = "Xtreme Bulls",
                    Description = "Xtreme Bulls",
                    StartDate = DateTime.Parse("2009-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.AllAmerican,
                    TourCode = 4,
                    Name = "All American",
                    Description = "All American",
                    StartDate = DateTime.Parse("2010-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.Gold,
                    TourCode = 5,
                    Name = "Gold",
                    Description = "Gold",
                    StartDate = DateTime.Parse("2010-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.Silver,
                    TourCode = 6,
                    Name = "Silver",
                    Description = "Silver",
                    StartDate = DateTime.Parse("2010-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.ChampionsChallenge,
                    TourCode = 7,
                    Name = "Champions Challenge",
                    Description = "Champions Challenge",
                    StartDate = DateTime.Parse("2014-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.XtremeBullsDiv1,
                    TourCode = 8,
                    Name = "Xtreme Bulls Div 1",
                    Description = "Xtreme Bulls Div 1",
                    StartDate = DateTime.Parse("2014-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.XtremeBullsDiv2,
                    TourCode = 9,
                    Name = "Xtreme Bulls Div 2",
                    Description = "Xtreme Bulls Div 2",
                    StartDate = DateTime.Parse("2014-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                },
                new Tour
                {
                    TourId = TourIds.XtremeBullsDiv3,
                    TourCode = 10,
                    Name = "Xtreme Bulls Div 3",
                    Description = "Xtreme Bulls Div 3",
                    StartDate = DateTime.Parse("2014-01-01"),
                    EndDate = DateTime.Parse("2030-12-31"),
                    IsSeries = false
                }
                );
        }

        /// <summary>
        /// Seeds the standing types first, then the mapping that lists which events each standing
        /// counts. StandingTypeEvent rows use literal integer keys rather than enum ids. Those keys
        /// are what AddOrUpdate matches on, so they must stay unique across the whole list and must
        /// not be renumbered. Renumbering would insert new rows and leave the old ones in place, so
        /// an event could be counted twice. Keys run from 1 to 56; 9 and 50 are not used (the bull
        /// rider bonus and the Champions Challenge, which are no events). Team roping counts as
        /// headers and heelers: the heelers' rows 51 to 56 are placed inside their groups, after the
        /// headers' rows, not at the end. A new row should take the next unused number, 57,
        /// not the one after its neighbour. ChampionsChallengeTeam, CircuitStandings, TourStandings
        /// and AllAround get no event rows here. For XtremeBulls, only bull riding is listed.
        /// ShowRodeoCount is set to true only for the All American series.
        /// </summary>
        private void SeedStandingTypes(SecretarySystemUnitOfWork context)
        {
            // The eleven standing types are keyed on StandingTypeId. SortOrder runs from 1 to 11
            // in list order, and IsActive is true for all of them. A seed run overwrites Name,
            // SortOrder, IsActive and ShowRodeoCount on any existing row with a matching id. The
            // StandingTypeEvent rows below refer to these ids through StandingTypeId. Removing a
            // standing type from this list does not delete its row or its event rows.
            context.StandingTypes.AddOrUpdate(st =>st.StandingTypeId,
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.WorldStandings,
                    IsActive = true,
                    Name = "JALRANOR World Standings", 
                    SortOrder = 1,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                    IsActive = true,
                    Name = "Wrangler Million Dollar Tour",
                    SortOrder = 2,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.AllAmerican,
                    IsActive = true,
                    Name = "All American ProRodeo Series",
                    SortOrder = 3,
                    ShowRodeoCount = true

                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.XtremeBulls,
                    IsActive = true,
                    Name = "Xtreme Bulls",
                    SortOrder = 4,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.ChampionsChallengeTeam,
                    IsActive = true,
                    Name = "Champions Challenge Team",
                    SortOrder = 5,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                    IsActive = true,
                    Name = "Champions Challenge Individual",
                    SortOrder = 6,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.Rookie,
                    IsActive = true,
                    Name = "Rookie",
                    SortOrder = 7,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.Permit,
                    IsActive = true,
                    Name = "Permit",
                    SortOrder = 8,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.CircuitStandings,
                    IsActive = true,
                    Name = "Circuit Standings",
                    SortOrder = 9,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.TourStandings,
                    IsActive = true,
                    Name = "Tour Standings",
                    SortOrder = 10,
                    ShowRodeoCount = false
                },
                new StandingType
                {
                    StandingTypeId = StandingTypeIds.AllAround,
                    IsActive = true,
                    Name = "All-Around",
                    SortOrder = 11,
                    ShowRodeoCount = false
                });

            // StandingTypeEvents
            context.StandingTypeEvents.AddOrUpdate(ste =>ste.StandingTypeEventId, 
               // JALRANORWorldStandings
               new StandingTypeEvent
               {
                   StandingTypeEventId = 1,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.BR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 2,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.BB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 3,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.SB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 4,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.SR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 5,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.TRHD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 51,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.TRHL
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 6,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.TD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 7,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.GB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 8,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.SW
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 10,
                   StandingTypeId = StandingTypeIds.WorldStandings,
                   EventId = EventIds.LB
               },
                          // WranglerMillionDollarTour
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 11,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.BR
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 12,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.BB
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 13,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.SB
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 14,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.SR
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 15,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.TRHD
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 52,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.TRHL
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 16,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.TD
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 17,
                              StandingTypeId = StandingTypeIds.WranglerMillionDollarTour,
                              EventId = EventIds.SW
                          },
                          // AllAmericanProRodeoSeries
                          new StandingTypeEvent
               {
                   StandingTypeEventId = 18,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.BR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 19,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.BB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 20,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.SB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 21,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.SR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 22,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.TRHD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 53,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.TRHL
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 23,
                   StandingTypeId = StandingTypeIds.AllAmerican,
                   EventId = EventIds.TD
               },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 24,
                              StandingTypeId = StandingTypeIds.AllAmerican,
                              EventId = EventIds.SW
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 25,
                              StandingTypeId = StandingTypeIds.AllAmerican,
                              EventId = EventIds.LB
                          },
                          // XtremeBulls
                          new StandingTypeEvent
               {
                   StandingTypeEventId = 26,
                   StandingTypeId = StandingTypeIds.XtremeBulls,
                   EventId = EventIds.BR
               },
               // ChampionsChallengeIndividual
               new StandingTypeEvent
               {
                   StandingTypeEventId = 27,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.BR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 28,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.BB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 29,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.SB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 30,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.SR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 31,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.TRHD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 54,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.TRHL
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 32,
                   StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                   EventId = EventIds.TD
               },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 33,
                              StandingTypeId = StandingTypeIds.ChampionsChallengeIndividual,
                              EventId = EventIds.SW
                          },
                          // Rookie
                          new StandingTypeEvent
               {
                   StandingTypeEventId = 34,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.BR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 35,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.BB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 36,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.SB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 37,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.SR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 38,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.TRHD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 55,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.TRHL
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 39,
                   StandingTypeId = StandingTypeIds.Rookie,
                   EventId = EventIds.TD
               },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 40,
                              StandingTypeId = StandingTypeIds.Rookie,
                              EventId = EventIds.SW
                          },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 41,
                              StandingTypeId = StandingTypeIds.Rookie,
                              EventId = EventIds.LB
                          },
                          // Permit
                          new StandingTypeEvent
               {
                   StandingTypeEventId = 42,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.BR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 43,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.BB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 44,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.SB
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 45,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.SR
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 46,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.TRHD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 56,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.TRHL
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 47,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.TD
               },
               new StandingTypeEvent
               {
                   StandingTypeEventId = 48,
                   StandingTypeId = StandingTypeIds.Permit,
                   EventId = EventIds.SW
               },
                          new StandingTypeEvent
                          {
                              StandingTypeEventId = 49,
                              StandingTypeId = StandingTypeIds.Permit,
                              EventId = EventIds.LB
                          }
               );
        }
    }
}
