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
            // Rows are matched on CardLevelId: existing rows are updated and missing ones
            // inserted, and rows not listed here are left in place. FreedomPermit and
            // SportsmanPermit share the Description "Permit", so only Code tells them apart.
            context.CardLevels.AddOrUpdate(
                c => c.CardLevelId,
                new CardLevel
                {
                    CardLevelId = CardLevelIds.FreedomPermit,
                    Description = "Permit",
                    Code = "FP"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.SportsmanPermit,
                    Description = "Permit",
                    Code = "SP"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Rookie,
                    Description = "Rookie",
                    Code = "R"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Full,
                    Description = "Full",
                    Code = "F"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Life,
                    Description = "Life",
                    Code = "L"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Silver,
                    Description = "Silver",
                    Code = "S"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Gold,
                    Description = "Gold",
                    Code = "G"
                },
                new CardLevel
                {
                    CardLevelId = CardLevelIds.Honorary,
                    Description = "Honorary",
                    Code = "H"
                });
            }

        /// <summary>
        /// Seed credit codes
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCreditCodes(SecretarySystemUnitOfWork context)
        {
            // Matched on PaymentOptionId; each run overwrites Code and Description of existing
            // rows with these values.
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
                    PaymentOptionId = PaymentOptionIds.NoCheck,
                    Code = "NOCHECK",
                    Description = "No Checks"
                },
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.NoCredit,
                    Code = "NOCREDIT",
                    Description = "No Credit Cards"
                },
                new PaymentOption
                {
                    PaymentOptionId = PaymentOptionIds.Cash,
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
            // Matched on RodeoTypeId. StandardRodeo and WorldsToughestSanctionedEvent both have
            // SortOrder 10, so this value alone does not order those two, and no type uses 13.
            context.RodeoTypes.AddOrUpdate(
                c => c.RodeoTypeId,
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.StandardRodeo,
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
                    RodeoTypeId = RodeoTypeIds.BarebackHorizonSanctionedEvent,
                    Description = "Bareback Horizon",
                    Name = "Bareback Horizon",
                    SortOrder = 1,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XtremeBullsSanctionedEvent,
                    Description = "Xtreme Bulls",
                    Name = "Xtreme Bulls",
                    SortOrder = 16,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.SteerRopingWorldsSanctionedEvent,
                    Description = "Steer Roping",
                    Name = "Steer Roping",
                    SortOrder = 11,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XtremeBroncsSanctionedEvent,
                    Description = "Xtreme Broncs",
                    Name = "Xtreme Broncs",
                    SortOrder = 15,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.WorldsToughestSanctionedEvent,
                    Description = "Worlds Toughest",
                    Name = "Worlds Toughest",
                    SortOrder = 10,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.TimedEventSanctionedEvent,
                    Description = "Timed Event",
                    Name = "Timed Event",
                    SortOrder = 12,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.LegacySteerRopingSanctionedEvent,
                    Description = "Legacy Steer Roping",
                    Name = "Legacy Steer Roping",
                    SortOrder = 7,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.CircuitFinalsSanctionedEvent,
                    Description = "Circuit Finals",
                    Name = "Circuit Finals",
                    SortOrder = 4,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.FinaleSanctionedEvent,
                    Description = "Finale",
                    Name = "Finale",
                    SortOrder = 5,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.BreakawaySanctionedEvent,
                    Description = "Breakaway",
                    Name = "Breakaway",
                    SortOrder = 2,
                }, 
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.CanadaCoSanctionedEvent,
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
                    RodeoTypeId = RodeoTypeIds.TeamRopingSanctionedEvent,
                    Description = "Team Roping",
                    Name = "Team Roping",
                    SortOrder = 17,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.TieDownSanctionedEvent,
                    Description = "Tie-down Roping",
                    Name = "Tie-down Roping",
                    SortOrder = 18,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.RolloverSanctionedEvent,
                    Description = "Rollover",
                    Name = "Rollover",
                    SortOrder = 19,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.ChampionsChallengeSanctionedEvent,
                    Description = "Champions Challenge",
                    Name = "Champions Challenge",
                    SortOrder = 20,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.SteerWrestlingSanctionedEvent,
                    Description = "Steer Wrestling",
                    Name = "Steer Wrestling",
                    SortOrder = 21,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.XtremeBarebackSanctionedEvent,
                    Description = "Xtreme Bareback",
                    Name = "Xtreme Bareback",
                    SortOrder = 14,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.NFRSanctionedEvent,
                    Description = "NFR",
                    Name = "NFR",
                    SortOrder = 22,
                },
                new RodeoType
                {
                    RodeoTypeId = RodeoTypeIds.NFSRSanctionedEvent,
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
            // Matched on TeamTypeId; only Description is set, so other columns of a new row keep
            // their defaults.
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
                }
                );
        }


        /// <summary>
        /// Seed ride codes
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedRideCodes(SecretarySystemUnitOfWork context)
        {
            // Matched on RideCodeId. Global codes carry no EventId; some Stock codes are tied to
            // one event through EventId, while others such as Bucked Off, Missed Out and Reride
            // leave it unset. Codes without a Shortcut, such as Competed and Turnout, leave it
            // unset too. Every code here sets StockCanGetScore to true.
            context.RideCodes.AddOrUpdate(
                //Global ride codes
                c => c.RideCodeId,
                new RideCode
                {
                    RideCodeId = RideCodeIds.Competed,
                    Description = "Competed",
                    Code = "C",
                    EventType = EventType.Global,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Injured,
                    Description = "Injured",
                    Code = "INJ",
                    Shortcut = "I",
                    EventType = EventType.Global,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Disqualified,
                    Description = "Disqualified",
                    Code = "DQ",
                    Shortcut = "Q",
                    EventType = EventType.Global,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Late,
                    Description = "Not Ready When Called",
                    Code = "Late",
                    Shortcut = "L",
                    EventType = EventType.Global,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Turnout,
                    Description = "Turnout",
                    Code = "TO",
                    EventType = EventType.Global,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.SB_Stirrup_Loss,
                    Description = "Lost Stirrup (SB)",
                    Code = "Stirrup",
                    EventId = EventIds.SaddleBroncRiding,
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Bull_Spur_Loop,
                    Description = "Lodged Spurs in Rope (BR)",
                    Code = "Loop",
                    Shortcut = "G",
                    EventId = EventIds.BullRiding,
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Tuck,
                    Description = "Finger Tuck (BB)",
                    Code = "Tuck",
                    Shortcut = "T",
                    EventId = EventIds.BarebackRiding,
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Hang_Up,
                    Description = "Hanging Up (BB)",
                    Code = "Hang-Up",
                    Shortcut = "H",
                    EventId = EventIds.BarebackRiding,
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Bucked_Off,
                    Description = "Bucked Off",
                    Code = "Bucked",
                    Shortcut = "O",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Missed_Out,
                    Description = "Missed Out",
                    Code = "MO",
                    Shortcut = "M",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Double_Grabbed,
                    Description = "Double Grabbed",
                    Code = "DG",
                    Shortcut = "D",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Slapped,
                    Description = "Touched with Free Hand",
                    Code = "Slapped",
                    Shortcut = "S",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Rein,
                    Description = "Lost or Changed Hand on Rein",
                    Code = "Rein",
                    Shortcut = "R",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.BB_Bell,
                    Description = "Bell Required (BR)",
                    Code = "Bell",
                    Shortcut = "B",
                    EventId = EventIds.BullRiding,
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.Reride,
                    Description = "Reride",
                    Code = "RR",
                    EventType = EventType.Stock,
                    StockCanGetScore = true
                },
                new RideCode
                {
                    RideCodeId = RideCodeIds.RerideOther,
                    Description = "Other Codes Not Listed",
                    Shortcut = "X",
                    EventType = EventType.Global,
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
            // Matched on RerideCodeId; only Description is set. Some descriptions differ from the
            // id names, so lookups should go by id.
            context.RerideCodes.AddOrUpdate(
                c => c.RerideCodeId,
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_Inferior,
                    Description = "Inferior Performance"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_StockInjured,
                    Description = "Stock Injured Prior"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_StockFell,
                    Description = "Stock Fell"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_StockUnavailable,
                    Description = "Stock Unavailable"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_Flank,
                    Description = "Flank"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_OutsideAssistance,
                    Description = "Outside Assistance"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_BrokeEquipment,
                    Description = "Fouled"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_TippedMaterial,
                    Description = "Improperly Tipped"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_JudgeAwarded,
                    Description = "Judge Awarded"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_HookBroke,
                    Description = "Backed Out"
                },
                new RerideCode
                {
                    RerideCodeId = RerideCodeIds.ReRide_NotApplicable,
                    Description = "Not Applicable"
                });
        }

        /// <summary>
        /// Seed circuit information
        /// </summary>
        /// <param name="context">The unit of work</param>
        private void SeedCircuits(SecretarySystemUnitOfWork context)
        {
            // Matched on CircuitId. The letter in parentheses in Name is not the same as Code for
            // several circuits, for example Code "CR" with "(Y)". Code is what
            // SeedCircuitEventConfigurations compares against.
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
            // Events and circuits are read back from the database, so both lists must already be
            // stored before this runs; entities only staged by AddOrUpdate in this context do not
            // show up in these queries.
            var events = context.Events.ToList();
            // Event codes given a configuration row for every circuit; their order fixes the inner
            // part of each generated id.
            var evts = new List<string> { "BB", "SB", "TD", "TRHD", "TRHL", "SW", "GB", "BR","SR" };
            var circuits = context.Circuits.ToList();
            // Circuit codes that hold steer roping; "99" is the code seeded for the N/A circuit.
            var srCircuits = new List<string> { "CR", "MS", "T", "LS", "P", "F", "BL", "99" };

            // Ids come from a running counter over the loop order, not from the circuit or event
            // ids. With the 16 circuits seeded above and 9 event codes there are 144 rows: the
            // circuit at position i and event code at position j get id i * 9 + j + 1, so the 2nd
            // circuit's "TD" row is 1 * 9 + 2 + 1 = 12. Changing the order of either list, or the
            // number of circuits, shifts which pair an existing id stands for.
            int id = 1;
            // The circuit query has no OrderBy, so the loop order, and with it every id, follows
            // whatever order the database returns.
            foreach (var c in circuits)
            {
                foreach (var evt in evts)
                {
                    // First() throws InvalidOperationException if no stored event has this code,
                    // so every code in evts must exist among the seeded events.
                    var config = new CircuitEventConfiguration
                    {
                        CircuitEventConfigurationId = id++,
                        CircuitId = c.CircuitId,
                        EventId = events.Where(x => x.Code == evt).First().EventId,
                        HasEvent = true
                    };

                    // Steer roping is the only event listed per circuit. Circuits outside
                    // srCircuits still get an "SR" row, with HasEvent false rather than no row at
                    // all.
                    if (evt == "SR")
                    {
                        // Matched on the circuit Code, not CircuitId, so the codes in srCircuits
                        // must stay equal to the Code values seeded in SeedCircuits.
                        config.HasEvent = srCircuits.Contains(c.Code);
                    }

                    // AddOrUpdate matches on the generated id alone, so an existing row with the
                    // same id is overwritten with this circuit, event and HasEvent value.
                    context.CircuitEventConfigurations.AddOrUpdate(
                        cec => cec.CircuitEventConfigurationId,
                        config);
                }
            }
        }
    }
}
