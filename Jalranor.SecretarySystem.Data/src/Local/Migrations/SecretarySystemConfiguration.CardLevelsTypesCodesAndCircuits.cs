/*
 * Seeds the fixed lookup rows of the secretary system: card levels, payment options, rodeo types,
 * team types, ride codes, reride codes, circuits and the per-circuit event settings. Each method
 * passes a fixed set of entities to AddOrUpdate. Most methods match on the table's id, so a rerun
 * adds missing rows and rewrites matching rows to these values instead of inserting duplicates. No
 * method here calls SaveChanges, so all changes stay in the context until the caller saves it.
 * SeedCircuitEventConfigurations is the exception to the fixed lists: it reads Events and Circuits
 * back from the database and crosses them with a list of event codes, so both tables must already
 * hold saved rows when it runs.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    /// <summary>
    /// Secretary system data configuration
    /// </summary>
    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        /// <summary>
        /// Seed card levels
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCardLevels(SecretarySystemUnitOfWork context)
        {
            // AddOrUpdate looks up each row by CardLevelId. A match has its Description and Code
            // overwritten with these values, so edits made to these rows elsewhere are undone on
            // the next seed. No match means an insert. FirstPermit and SecondPermit share the
            // Description "Permit" and differ only in Code (FP and SP), which the id-based match
            // allows.
            context.CardLevels.AddOrUpdate(
                c => c.CardLevelId,
                new CardLevel
                {
                    CardLevelId = CardLevelIds.FirstPermit,
                    Description = "Permit",
                    Code = "FP"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.SecondPermit,
                    Description = "Permit",
                    Code = "SP"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardFirstYear,
                    Description = "Rookie",
                    Code = "R"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardFull,
                    Description = "Full",
                    Code = "F"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardLife,
                    Description = "Life",
                    Code = "L"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardSilver,
                    Description = "Silver",
                    Code = "S"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardGold,
                    Description = "Gold",
                    Code = "G"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.CardHonorary,
                    Description = "Honorary",
                    Code = "H"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.NonMemberNonQualifying,
                    Description = "Non-Member Non-Qualifying",
                    Code = "NNQ"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.NonMemberQualifying,
                    Description = "Non-Member Qualifying",
                    Code = "NQ"
                });
            }

        /// <summary>
        /// Seed credit codes
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCreditCodes(SecretarySystemUnitOfWork context)
        {
            // Rows are matched on PaymentOptionId. Code holds an upper-case token such as
            // NOCREDIT, and Description holds the readable text; for OK both are the same string.
            // Only these four options are written, and a row stored under any other id is neither
            // matched nor removed by this call.
            context.PaymentOptions.AddOrUpdate(
                c => c.PaymentOptionId,
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.OK,
                    Code = "OK",
                    Description = "OK"
                },
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.NoChecks,
                    Code = "NOCHECK",
                    Description = "No Checks"
                },
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.NoCreditCards,
                    Code = "NOCREDIT",
                    Description = "No Credit Cards"
                },
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.CashOnly,
                    Code = "CASHONLY",
                    Description = "Cash Only"
                });
            }

        /// <summary>
        /// Seed rodeo types
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedRodeoTypes(SecretarySystemUnitOfWork context)
        {
            // The order of the list sets nothing; only SortOrder carries an order. For example,
            // BarebackHorizon is fourth in the list but has SortOrder 1, and NFSR has 23, the
            // largest value here. Standard and WorldsToughest both have SortOrder 10. Name and
            // Description hold the same text for every entry except CanadaCoSanction, whose Name
            // reads "Canadian Co-Sanctioned". Each match on RodeoTypeId rewrites all three fields.
            context.RodeoTypes.AddOrUpdate(
                c => c.RodeoTypeId,
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.Standard,
                    Description = "Standard Rodeo",
                    Name = "Standard Rodeo",
                    SortOrder = 10,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.PermitSection,
                    Description = "Permit Section",
                    Name = "Permit Section",
                    SortOrder = 8,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.PermitSession,
                    Description = "Permit Session",
                    Name = "Permit Session",
                    SortOrder = 9,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.BarebackHorizon,
                    Description = "Bareback Horizon",
                    Name = "Bareback Horizon",
                    SortOrder = 1,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XBulls,
                    Description = "Xtreme Bulls",
                    Name = "Xtreme Bulls",
                    SortOrder = 16,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.SteerRoping,
                    Description = "Steer Roping",
                    Name = "Steer Roping",
                    SortOrder = 11,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XBroncs,
                    Description = "Xtreme Broncs",
                    Name = "Xtreme Broncs",
                    SortOrder = 15,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.WorldsToughest,
                    Description = "Worlds Toughest",
                    Name = "Worlds Toughest",
                    SortOrder = 10,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.TimedEvent,
                    Description = "Timed Event",
                    Name = "Timed Event",
                    SortOrder = 12,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.LegacySR,
                    Description = "Legacy Steer Roping",
                    Name = "Legacy Steer Roping",
                    SortOrder = 7,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.CircuitFinals,
                    Description = "Circuit Finals",
                    Name = "Circuit Finals",
                    SortOrder = 4,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.Finale,
                    Description = "Finale",
                    Name = "Finale",
                    SortOrder = 5,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.Breakaway,
                    Description = "Breakaway",
                    Name = "Breakaway",
                    SortOrder = 2,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.CanadaCoSanction,
                    Description = "Canada Co-Sanction",
                    Name = "Canadian Co-Sanctioned",
                    SortOrder = 3,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.GBRodeo,
                    Description = "GB Rodeos",
                    Name = "GB Rodeos",
                    SortOrder = 6,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.TeamRoping,
                    Description = "Team Roping",
                    Name = "Team Roping",
                    SortOrder = 17,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.TDRoping,
                    Description = "Tie-down Roping",
                    Name = "Tie-down Roping",
                    SortOrder = 18,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.Rollover,
                    Description = "Rollover",
                    Name = "Rollover",
                    SortOrder = 19,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.ChampionsChallenge,
                    Description = "Champions Challenge",
                    Name = "Champions Challenge",
                    SortOrder = 20,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.SteerWrestling,
                    Description = "Steer Wrestling",
                    Name = "Steer Wrestling",
                    SortOrder = 21,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XBareback,
                    Description = "Xtreme Bareback",
                    Name = "Xtreme Bareback",
                    SortOrder = 14,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.NFR,
                    Description = "NFR",
                    Name = "NFR",
                    SortOrder = 22,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.NFSR,
                    Description = "NFSR",
                    Name = "NFSR",
                    SortOrder = 23,
                });
            }

        /// <summary>
        /// Seed team types
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedTeamTypes(SecretarySystemUnitOfWork context)
        {
            // Only TeamTypeId and Description are set, and rows are matched on TeamTypeId.
            // Changing a Description here therefore renames the stored row on the next seed rather
            // than adding a second one. The expanded and one-line initializers below store the
            // same fields.
            context.TeamTypes.AddOrUpdate(
                c => c.TeamTypeId,
                new TeamType
                {
                    TeamTypeId = TeamTypeIds.Event,
                    Description = "Event Team"
                },
                new TeamType
                {
                    TeamTypeId = TeamTypeIds.MixedEvent,
                    Description = "Mixed Event Team"
                },
                new TeamType
                {
                    TeamTypeId = TeamTypeIds.ChampionsChallenge,
                    Description = "Champions Challenge Team"
                },
                new TeamType
                {
                    TeamTypeId = TeamTypeIds.Circuit,
                    Description = "Circuit Team"
                },
                // Teams of these types are written by the download (ZENSAVAN), the contestant editor
                // (Special) and team configuration (CrossFire), or tested for by the screens.
                new TeamType { TeamTypeId = TeamTypeIds.ZENSAVAN, Description = "ZENSAVAN Team" },
                new TeamType { TeamTypeId = TeamTypeIds.Hotshot, Description = "Hotshot Team" },
                new TeamType { TeamTypeId = TeamTypeIds.Default, Description = "Default Team" },
                new TeamType { TeamTypeId = TeamTypeIds.Relay, Description = "Relay Team" },
                new TeamType { TeamTypeId = TeamTypeIds.NitroIndividual, Description = "Nitro Individual Team" },
                new TeamType { TeamTypeId = TeamTypeIds.Special, Description = "Special Team" },
                new TeamType { TeamTypeId = TeamTypeIds.CrossFire, Description = "CrossFire Team" }
                );
        }


        /// <summary>
        /// Seed ride codes
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedRideCodes(SecretarySystemUnitOfWork context)
        {
            // Rows are matched on RideCodeId. EventType is AllEvents for the general codes and
            // Riding for the rest. The entries that also set EventId are tied to one event:
            // LostStirrup to SB, LodgedSpursInRope and BellRequired to BR, and FingerTuck and
            // HangingUp to BB. Shortcut is a single letter, and the thirteen letters set here are
            // all different. Competed, Turnout, LostStirrup and Reride set no Shortcut, so when
            // they are updated their stored Shortcut becomes null. Every entry sets
            // StockCanGetScore to true.
            context.RideCodes.AddOrUpdate(
                //Global ride codes
                c => c.RideCodeId,
                new RideCode
                {
                    RideCodeId = RideCodeIds.Competed,
                    Description = "Competed",
                    Code = "C",
                    EventType = EventType.AllEvents,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Injured,
                    Description = "Injured",
                    Code = "INJ",
                    Shortcut = "I",
                    EventType = EventType.AllEvents,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Disqualified,
                    Description = "Disqualified",
                    Code = "DQ",
                    Shortcut = "Q",
                    EventType = EventType.AllEvents,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.NotReadyWhenCalled,
                    Description = "Not Ready When Called",
                    Code = "Late",
                    Shortcut = "L",
                    EventType = EventType.AllEvents,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Turnout,
                    Description = "Turnout",
                    Code = "TO",
                    EventType = EventType.AllEvents,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.LostStirrup,
                    Description = "Lost Stirrup (SB)",
                    Code = "Stirrup",
                    EventId = EventIds.SB,
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.LodgedSpursInRope,
                    Description = "Lodged Spurs in Rope (BR)",
                    Code = "Loop",
                    Shortcut = "G",
                    EventId = EventIds.BR,
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.FingerTuck,
                    Description = "Finger Tuck (BB)",
                    Code = "Tuck",
                    Shortcut = "T",
                    EventId = EventIds.BB,
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.HangingUp,
                    Description = "Hanging Up (BB)",
                    Code = "Hang-Up",
                    Shortcut = "H",
                    EventId = EventIds.BB,
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BuckedOff,
                    Description = "Bucked Off",
                    Code = "Bucked",
                    Shortcut = "O",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.MissedOut,
                    Description = "Missed Out",
                    Code = "MO",
                    Shortcut = "M",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.DoubleGrabbed,
                    Description = "Double Grabbed",
                    Code = "DG",
                    Shortcut = "D",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.TouchedWithFreeHand,
                    Description = "Touched with Free Hand",
                    Code = "Slapped",
                    Shortcut = "S",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.LostOrChangedHandOnRein,
                    Description = "Lost or Changed Hand on Rein",
                    Code = "Rein",
                    Shortcut = "R",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BellRequired,
                    Description = "Bell Required (BR)",
                    Code = "Bell",
                    Shortcut = "B",
                    EventId = EventIds.BR,
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Reride,
                    Description = "Reride",
                    Code = "RR",
                    EventType = EventType.Riding,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Other,
                    Description = "Other Codes Not Listed",
                    Shortcut = "X",
                    EventType = EventType.AllEvents,
                    Code = "Other",
                    StockCanGetScore = true
                });
        }

        /// <summary>
        /// Seed reride codes
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedRerideCodes(SecretarySystemUnitOfWork context)
        {
            // Reride codes carry only an id and a Description, with no short Code, and are matched
            // on RerideCodeId. NotApplicable is stored as an ordinary row like the ten others.
            context.RerideCodes.AddOrUpdate(
                c => c.RerideCodeId,
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.InferiorPerformance,
                    Description = "Inferior Performance"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.StockInjuredPrior,
                    Description = "Stock Injured Prior"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.StockFell,
                    Description = "Stock Fell"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.StockUnavailable,
                    Description = "Stock Unavailable"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.Flank,
                    Description = "Flank"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.OutsideAssistance,
                    Description = "Outside Assistance"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.Fouled,
                    Description = "Fouled"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ImproperlyTipped,
                    Description = "Improperly Tipped"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.JudgeAwarded,
                    Description = "Judge Awarded"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.BackedOut,
                    Description = "Backed Out"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.NotApplicable,
                    Description = "Not Applicable"
                });
        }

        /// <summary>
        /// Seed circuit information
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCircuits(SecretarySystemUnitOfWork context)
        {
            // Rows are matched on CircuitId, and Code and Name are rewritten on each run.
            // SeedCircuitEventConfigurations compares Code against its srCircuits list. Changing a
            // Code here, for example Texas's LS, therefore also changes whether that circuit's SR
            // row gets HasEvent true. The letter in parentheses in Name does not always equal
            // Code; Columbia River has Code CR and Y in its Name. Brazil's Code BR is the same
            // text as event code BR, but the two live in separate tables.
            context.Circuits.AddOrUpdate(
                c => c.CircuitId,
                new Circuit
                {
                    CircuitId = CircuitIds.ColumbiaRiver,
                    Code = "CR",
                    Name = "Columbia River (Y)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Sierra,
                    Code = "S",
                    Name = "Sierra (S)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Wilderness,
                    Code = "W",
                    Name = "Wilderness (W)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Montana,
                    Code = "M",
                    Name = "Montana (M)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.MountainStates,
                    Code = "MS",
                    Name = "Mountain States (R)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Turquoise,
                    Code = "T",
                    Name = "Turquoise (H)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Texas,
                    Code = "LS",
                    Name = "Texas (L)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Prairie,
                    Code = "P",
                    Name = "Prairie (P)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.GreatLakes,
                    Code = "GL",
                    Name = "Great Lakes (A)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Southeastern,
                    Code = "SE",
                    Name = "Southeastern (K)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.FirstFrontier,
                    Code = "NE",
                    Name = "First Frontier (U)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Canada,
                    Code = "F",
                    Name = "Canada (F)"
                },
                new Circuit
                {
                    CircuitId = CircuitIds.Badlands,
                    Code = "BL",
                    Name = "Badlands (X)"
                },
                new Circuit { 
                    CircuitId = CircuitIds.NA,
                    Code = "99",
                    Name = "N/A"
                },
                new Circuit { 
                    CircuitId = CircuitIds.Mexico,
                    Code = "MX",
                    Name = "Mexico"
                },
                new Circuit { 
                    CircuitId = CircuitIds.Brazil,
                    Code = "BR",
                    Name = "Brazil"
                }
                );
        }

        /// <summary>
        /// Circuit event configurations
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCircuitEventConfigurations(SecretarySystemUnitOfWork context)
        {
            // Loads every event into memory once, so the inner loop resolves codes without another
            // query. These queries go to the database, so events or circuits that were added to
            // the context but not yet saved are not seen here. If two events share a code, First
            // takes whichever one this unordered list holds first.
            var events = context.Events.ToList();
            // These event codes are configured for every circuit. Each code must match an
            // Event.Code; otherwise First throws InvalidOperationException and the seed stops. A
            // code's position in this list affects only which ids its new rows draw from the
            // counter.
            var evts = new List<string> { "BB", "SB", "TD", "TRHD", "TRHL", "SW", "GB", "BR","SR" };
            // Every stored circuit is included, not only the ones written by SeedCircuits, so a
            // circuit added by other means also gets one row for each of the nine codes.
            var circuits = context.Circuits.OrderBy(x => x.CircuitId).ToList();
            // These rows are read only to find the highest stored id; matching against stored rows
            // is left to AddOrUpdate.
            var existingConfigs = context.CircuitEventConfigurations.ToList();
            // These circuit codes are compared with Circuit.Code, not Event.Code, and decide which
            // circuits get HasEvent true on their SR row. Every other circuit still gets an SR
            // row, with HasEvent false. For example, Sierra (code S) is absent from the list and
            // gets false, while Texas (code LS) gets true.
            var srCircuits = new List<string> { "CR", "MS", "T", "LS", "P", "F", "BL", "99" };

            // Ids for new rows come from a running counter that starts after the highest stored
            // id. Rows already stored keep their own id, because rows are matched on circuit and
            // event rather than on the generated id.
            int id = existingConfigs.Any() ? existingConfigs.Max(x => x.CircuitEventConfigurationId) + 1 : 1;
            // Circuits are taken in CircuitId order, so the loop order does not depend on the
            // order the database returns.
            foreach (var c in circuits)
            {
                // Crosses each circuit with each of the nine codes. For example, with 16 stored
                // circuits and no stored configurations, 144 rows are written with ids 1 to 144.
                // On a rerun every pair already exists, so the counter still advances by 144 but
                // none of the new ids is stored.
                foreach (var evt in evts)
                {
                    // The counter advances for every pair, whether it is matched or not, so a new
                    // row's id depends on its place in the loop and gaps appear. For example, if
                    // the highest stored id is 144 and one new circuit sorts last among 17, the
                    // counter starts at 145, the 144 existing pairs use up 145 to 288, and the new
                    // circuit's nine rows take ids 289 to 297.
                    var config = new CircuitEventConfiguration
                    {
                        CircuitEventConfigurationId = id++,
                        CircuitId = c.CircuitId,
                        EventId = events.Where(x => x.Code == evt).First().EventId,
                        HasEvent = true
                    };

                    // Only SR depends on the circuit. Every other code keeps HasEvent true for
                    // every circuit, so a stored false for those codes is set back to true on each
                    // run.
                    if (evt == "SR")
                    {
                        // Contains compares exact, case-sensitive strings, so a circuit code
                        // stored as "cr" would get HasEvent false.
                        config.HasEvent = srCircuits.Contains(c.Code);
                    }

                    // AddOrUpdate matches on circuit and event, so an existing row for the same
                    // pair keeps its id and only its HasEvent value is updated.
                    context.CircuitEventConfigurations.AddOrUpdate(
                        cec => new { cec.CircuitId, cec.EventId },
                        config);
                }
            }
        }
    }
}
