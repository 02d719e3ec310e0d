/*
 * Seeds and reconciles the catalogue of report definitions and their input parameters held in the
 * unit of work's Reports and ReportParameters sets. One static method builds the desired catalogue
 * in memory and then makes the database match it: repeated and obsolete report rows are deleted,
 * stored parameters the catalogue no longer declares are deleted, and the remaining reports and
 * parameters are inserted or updated in place. Reports are identified by Name alone, and
 * parameters by the pair of owning ReportId and parameter Name, so those keys decide whether a run
 * updates, inserts or deletes a row. SaveChanges runs after each phase, so each later query sees
 * the earlier deletions, and every report carries its stored ReportId before its parameters are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local.Entity.Enum;


namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        /// <summary>
        /// Runs eight phases in a fixed order: seed images, build the list, drop repeated names
        /// from the list, delete repeated report rows, delete reports absent from the list, delete
        /// parameters absent from the list, upsert reports, then upsert parameters. The order
        /// carries the logic. Duplicate rows must be gone before AddOrUpdate looks reports up by
        /// Name. Reports must be saved before their ReportId is copied onto parameters. Parameter
        /// deletion compares stored rows against the final, de-duplicated list.
        /// </summary>
        private static void SeedReports(ISecretarySystemUnitOfWork context)
        {
            // Called first, ahead of every query, RemoveRange and SaveChanges on report rows in
            // this method.
            SeedReportImages(context);

            // This list is the single source of truth for the tables. Any stored report whose Name
            // is absent here is deleted below, and so is any stored parameter whose pair of report
            // Name and parameter Name is absent here. Name is the only identity, so renaming an
            // entry deletes the old row as obsolete and inserts a new one rather than updating it.
            // The literal "MediaWorldAllAround.rdlc" entry appears twice, and the grouping after
            // the list keeps only the first. Parameter defaults are stored as strings. The Paid
            // Fees "@ToDate" default is computed from DateTime.Today each time the seed runs, so
            // it holds that day with a time part of 00:00:00.000 in the given format.
            var reports = new List<Report>
            {
                new Report
                {
                    // Category takes one of four values across this list: Media, Financial, Event
                    // or Rodeo. AddOrUpdate below finds the stored row by Name and overwrites its
                    // values, so changing Category, Title or FileName here changes the existing
                    // row on the next seed without creating a new one. Entries whose Name comes
                    // from ReportType constants rather than a literal are matched the same way, by
                    // the string those constants hold.
                    Category = ReportCategory.Media,
                    Name = "TopGunReport.rdlc",
                    Title = "Top Gun Report",
                    FileName = "Top Gun Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.WhatIf(2),
                        new ReportParameter
                        {
                            Name = "@PlaceCount",
                            Title = "Places",
                            Order = 3,
                            ParameterType = ReportParameterType.Integer,
                            DefaultValue = "20"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = "WorldAllAroundReport.rdlc",
                    Title = "World All Around Report",
                    FileName = "World All Around Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.WhatIf(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "GoRoundReport.rdlc",
                    Title = "Go-Round/Payout Report",
                    FileName = "Go-Round Payout Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.CompetitionId(3),
                        ReportParameterFactory.GoNumber(4),
                        ReportParameterFactory.WhatIf(5),
                        new ReportParameter
                        {
                            Name = "@ShowAllContestants",
                            Title = "Show All Contestants",
                            Order = 5,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowAggregateData",
                            Title = "Show Aggregate Data",
                            Order = 6,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowMemberNumber",
                            Title = "Show Member Number",
                            Order = 7,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowPayoff",
                            Title = "Show Payoff",
                            Order = 8,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "True"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowWorldEarnings",
                            Title = "Show World Earnings",
                            Order = 9,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowAllBracketPayouts",
                            Title = "Show All Bracket Payouts",
                            Order = 10,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "AggregateReport.rdlc",
                    Title = "Aggregate Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.WhatIf(3),
                        new ReportParameter
                        {
                            Name = "@ShowAllContestants",
                            Title = "Show All Contestants",
                            Order = 4,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowMemberNumber",
                            Title = "Show Member Number",
                            Order = 5,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowPayoff",
                            Title = "Show Payoff",
                            Order = 6,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "True"
                        },
                        new ReportParameter
                        {
                            Name = "@HideCompetition",
                            Title = "Show Competition Drop Down",
                            Order = 7,
                            ParameterType = ReportParameterType.Hidden,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@HideGo",
                            Title = "Show Go Drop Down",
                            Order = 8,
                            ParameterType = ReportParameterType.Hidden,
                            DefaultValue = "False"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = "NfrGoRoundReport.rdlc",
                    Title = "NFR Go-Round Report",
                    FileName = "NFR Go-Round Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.WhatIf(4)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = "NfrPrinterReport.rdlc",
                    Title = "NFR Printer Report",
                    FileName = "NFR Printer Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.WhatIf(4)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = "MediaWorldAllAround.rdlc",
                    Title = "Media All Around Update",
                    FileName = "Media All Around Update",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2),
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = ReportType.MediaDaysheet,
                    Title = "Media Daysheet",
                    FileName = "Media Daysheet",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = ReportType.MediaProgramReport,
                    Title = "Media Program Report",
                    FileName = "Media Program Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Media,
                    Name = "MediaWorldAllAround.rdlc",
                    Title = "Media All Around Update",
                    FileName = "Media All Around Update",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2),
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "LongSheetReport.rdlc",
                    Title = "Long Sheet Report",
                    FileName = "Long Sheet Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "StockRunReport.rdlc",
                    Title = "Stock Run Report",
                    FileName = "Stock Run Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "PositionReport.rdlc",
                    Title = "Position Report",
                    FileName = "Position Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.CompetitionId(4),
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "JudgesSheetReport.rdlc",
                    Title = "Judges Sheet Report",
                    FileName = "Judges Sheet Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.CompetitionId(4)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "ProgramReport.rdlc",
                    Title = "Program Report",
                    FileName = "Program Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "StockListReport.rdlc",
                    Title = "Stock List Report",
                    FileName = "Stock List Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        new ReportParameter
                        {
                            Name = "@OrderBy",
                            Title = "Order By",
                            Order = 3,
                            ParameterType = ReportParameterType.ComboBox,
                            ChoiceValues = "StockSortOrder",
                            DefaultValue = "Brand"
                        },
                        ReportParameterFactory.EventSelections(2),
                        new ReportParameter
                        {
                            Name = "@ShowNumbers",
                            Title = "Show Line Numbers",
                            Order = 4,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "true"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "RodeoRecapReport.rdlc",
                    Title = "Rodeo Recap Report",
                    FileName = "Rodeo Recap Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "StockRankingReport.rdlc",
                    Title = "Stock Ranking Report",
                    FileName = "Stock Ranking Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelections(2)

                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "PaidFeesReport.rdlc",
                    Title = "Paid Fees Report",
                    FileName = "Paid Fees Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        new ReportParameter
                        {
                            Name = "@FromDate",
                            Title = "From Date",
                            Order = 2,
                            ParameterType = ReportParameterType.Date,
                            DefaultValue = "StartDate"
                        },
                        new ReportParameter
                        {
                            Name = "@ToDate",
                            Title = "To Date",
                            Order = 3,
                            ParameterType = ReportParameterType.Date,
                            DefaultValue = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "UnpaidFeesReport.rdlc",
                    Title = "Unpaid Fees Report",
                    FileName = "Unpaid Fees Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "CreditDueReport.rdlc",
                    Title = "Credit Due Report",
                    FileName = "Credit Due Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "WalkupUnofficialReport.rdlc",
                    Title = "Walkup Unofficial Report",
                    FileName = "Walkup Unofficial Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "RodeoAllAroundReport.rdlc",
                    Title = "Rodeo All Around Report",
                    FileName = "Rodeo All Around Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.WhatIf(2)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "StandingsReport.rdlc",
                    Title = "Rodeo Standings",
                    FileName = "Rodeo Standings",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.CompetitionId(4),
                        new ReportParameter
                        {
                            Name = "@ShowAggregate",
                            Title = "Show Aggregate",
                            Order = 5,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@StandingsReport",
                            Title = "Standings Radios",
                            Order = 6,
                            ParameterType = ReportParameterType.StandingsReport,
                            DefaultValue = "10"
                        },
                        new ReportParameter
                        {
                            Name = "@SortOrder",
                            Title = "Sort Order",
                            Order = 7,
                            ParameterType = ReportParameterType.ComboBox,
                            ChoiceValues = "StandingsSortOrder"
                        },
                        new ReportParameter
                        {
                            Name = "@HideCompetition",
                            Title = "Show Competition Drop Down",
                            Order = 8,
                            ParameterType = ReportParameterType.Hidden,
                            DefaultValue = "False"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "ContractPersonnelReport.rdlc",
                    Title = "Contract Personnel Report",
                    FileName = "Contract Personnel Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "PayoffValueReport.rdlc",
                    Title = "Payoff Value Report",
                    FileName = "Payoff Value Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.WhatIf(3),
                        new ReportParameter
                        {
                            Name = "@ShowAllContestants",
                            Title = "Show All Contestants",
                            Order = 4,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowMemberNumber",
                            Title = "Show Member Number",
                            Order = 5,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowPayoff",
                            Title = "Show Payoff",
                            Order = 6,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "True"
                        },
                        new ReportParameter
                        {
                            Name = "@ShowWorldEarnings",
                            Title = "Show World Earnings",
                            Order = 7,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        },
                        ReportParameterFactory.GoNumber(8),
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "RodeoFinancialReport.rdlc",
                    Title = "Rodeo Financial Report",
                    FileName = "Rodeo Financial Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "DayMoneyReport.rdlc",
                    Title = "Day Money Report",
                    FileName = "Day Money Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.CompetitionId(3),
                        ReportParameterFactory.WhatIf(4),
                        ReportParameterFactory.GoNumber(5)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "RodeoConfigurationReport.rdlc",
                    Title = "Rodeo Configuration Report",
                    FileName = "Rodeo Configuration Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "SecretaryUseReport.rdlc",
                    Title = "Secretary Use Sheet",
                    FileName = "Secretary Use Sheet",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "StockChargeSummaryReport.rdlc",
                    Title = "Stock Charge Summary",
                    FileName = "Stock Charge Summary",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "ContestantListReport.rdlc",
                    Title = "Contestant List Report",
                    FileName = "Contestant List Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "PointsEntryReport.rdlc",
                    Title = "Points Entry Report",
                    FileName = "Points Entry Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.CompetitionId(4)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "PaymentReceipt.rdlc",
                    Title = "Payment Receipt Report",
                    FileName = "Payment Receipt Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        new ReportParameter
                        {
                            Name = "@PaymentId",
                            Title = "Payment Id",
                            Order = 2,
                            ParameterType = ReportParameterType.Text,
                            DefaultValue = null
                        },
                        new ReportParameter
                        {
                            Name = "@DisplayComment",
                            Title = "Display Comment",
                            Order = 3,
                            ParameterType = ReportParameterType.Text,
                            DefaultValue = null
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "ContestantFinancialReport.rdlc",
                    Title = "Contestant Financial Schedule",
                    FileName = "Contestant Financial Schedule",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Rodeo,
                    Name = "ContestantReleaseReport.rdlc",
                    Title = "First Go DR/DO/VR Report",
                    FileName = "First Go DR DO VR Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                },
                new Report
                {
                    Category = ReportCategory.Event,
                    Name = "HorizontalPlacementReport.rdlc",
                    Title = "Performance Placement Report",
                    FileName = "Performance Placement Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1),
                        ReportParameterFactory.EventSelectionId(2),
                        ReportParameterFactory.GoNumber(3),
                        ReportParameterFactory.CompetitionId(4),
                        new ReportParameter
                        {
                            Name = "@ShowAggregate",
                            Title = "Show Aggregate",
                            Order = 5,
                            ParameterType = ReportParameterType.Text,
                            DefaultValue = "False"
                        },
                        new ReportParameter
                        {
                            Name = "@StandingsReport",
                            Title = "Standings Radios",
                            Order = 6,
                            ParameterType = ReportParameterType.Text,
                            DefaultValue = "10"
                        },
                        new ReportParameter
                        {
                            Name = "@SortOrder",
                            Title = "Sort Order",
                            Order = 7,
                            ParameterType = ReportParameterType.Text,
                            ChoiceValues = "StandingsSortOrder"
                        },
                        new ReportParameter
                        {
                            Name = "@HighlightTurnouts",
                            Title = "Highlight Turnouts",
                            Order = 8,
                            ParameterType = ReportParameterType.Boolean,
                            DefaultValue = "False"
                        }
                    }
                },
                new Report
                {
                    Category = ReportCategory.Financial,
                    Name = "MultiEventDrawoutReport.rdlc",
                    Title = "Multi-Event DO/DR Report",
                    FileName = "Multi Event DO DR Report",
                    Parameters = new List<ReportParameter>
                    {
                        ReportParameterFactory.RodeoId(1)
                    }
                }

            };
            // Only the first declaration of each Name is used.
            reports = reports.GroupBy(g => g.Name).Select(g => g.First()).ToList();

            // Finds stored report rows that share a Name with another row. The grouping and the
            // Count() > 1 filter run in the database. AsEnumerable then moves to memory so Skip(1)
            // can be applied inside each group, keeping one row per name and returning the rest.
            // Example: three rows named "PositionReport.rdlc" form one group of count 3, and
            // Skip(1) yields two rows to remove. The query has no ordering, so the row that
            // survives is whichever one the provider returns first. This must happen before
            // AddOrUpdate, which throws when its Name lookup matches more than one row.
            var duplicateReports =
                context.Reports
                    .GroupBy(grp => grp.Name)
                    .Where(w => w.Count() > 1)
                    .AsEnumerable()
                    .SelectMany(sm => sm.Skip(1)).ToList();
            // Only marks the surplus rows as Deleted in the change tracker; nothing reaches the
            // database until the next SaveChanges. An empty list changes nothing.
            context.Reports.RemoveRange(duplicateReports);
            // Committing now means the obsolete-report query and the later AddOrUpdate both see at
            // most one row per Name.
            context.SaveChanges();

            // Taken from the de-duplicated list, so each catalogue name appears once.
            var reportNames = reports.Select(s => s.Name).ToList();
            // Contains on an in-memory list of strings is translated into an IN test inside the
            // SQL query. The query returns every stored report whose Name is not a catalogue name.
            // Example: a stored "OldReport.rdlc" row is returned and removed. The comparison runs
            // in the database, so its case rules are the database's, unlike the in-memory
            // parameter comparison further down.
            var obsolete = context.Reports.Where(w => !reportNames.Contains(w.Name)).ToList();
            // Reports already reduced to one per name by the previous phase are removed here only
            // if their name has left the catalogue.
            context.Reports.RemoveRange(obsolete);
            // Commits the obsolete-report deletions on their own, before parameter rows are read,
            // so the parameter query below runs against the table as it stands after this delete.
            context.SaveChanges();

            // Flattens the catalogue into one pair of report Name and parameter Name per declared
            // parameter. Example: the Go-Round entry contributes eleven pairs, five from factory
            // calls and six from inline parameters such as ("GoRoundReport.rdlc", "@ShowPayoff").
            // Top Gun contributes three, one of them ("TopGunReport.rdlc", "@PlaceCount").
            var allCurrentReportParameters =
                reports.SelectMany(sm => sm.Parameters.Select(s => new { ReportName = sm.Name, ParameterName = s.Name }))
                    .ToList();
            // Projects every stored parameter to its id plus the owning report's Name, read
            // through the Report navigation in a single query. Because the result is an anonymous
            // projection, no ReportParameter entity enters the change tracker. That lets the loop
            // below attach stub entities with these same keys without clashing with an already
            // tracked instance.
            var dbReportParameters =
                context.ReportParameters.Select(
                    s => new { s.ReportParameterId, ReportName = s.Report.Name, ParameterName = s.Name }).ToList();
            // Performs a left anti-join in memory. GroupJoin pairs each stored parameter with the
            // catalogue pairs that have the same report Name and parameter Name. DefaultIfEmpty
            // turns an empty match into a single null, and the Where keeps only those nulls,
            // leaving the ids of stored parameters the catalogue no longer declares. Both key
            // selectors build anonymous types with the same property names and types, so they
            // compare by value, and the strings compare ordinally and case-sensitively. Example: a
            // stored "@ShowPayoff" on the Go-Round report matches and is kept, but a stored
            // "@showpayoff" would not match and its id would be returned.
            var toDelete =
                dbReportParameters.GroupJoin(allCurrentReportParameters, rp => new { rp.ReportName, rp.ParameterName },
                    srp => new { srp.ReportName, srp.ParameterName },
                    (rp, lsrp) => new { rp, lsrp })
                    .SelectMany(e => e.lsrp.DefaultIfEmpty(), (e, srp) => new { e, srp })
                    .Where(e => e.srp == null)
                    .Select(e => e.e.rp.ReportParameterId).ToList();

            // Deletes by key without loading full rows; an empty id list leaves the tracker
            // untouched.
            foreach (var c in toDelete)
            {
                // Only the key is set on the stub. A Deleted entity needs nothing more for Entity
                // Framework to issue a DELETE for that id.
                var parameter = new ReportParameter { ReportParameterId = c };
                // Setting State on the entry of an untracked object attaches it and marks it
                // Deleted in one step. The step works because the projection above left no tracked
                // instance holding the same key.
                context.Entry(parameter).State = EntityState.Deleted;
            }
            // Commits the parameter deletions before any upsert, so the AddOrUpdate lookups below
            // query a table that no longer holds the removed rows.
            context.SaveChanges();

            // Upserts every catalogue report keyed on Name. A stored row with that Name has its
            // values overwritten by the entry's, and an entry with no stored match is inserted.
            // The earlier purge of repeated names guarantees this lookup finds at most one row per
            // Name.
            context.Reports.AddOrUpdate(r => r.Name, reports.ToArray());
            // After this save, each entry in reports holds the ReportId of its stored row,
            // including rows inserted by this call, and the loop below copies that id. Moving the
            // loop before the save would copy ids onto parameters before newly inserted reports
            // have them.
            context.SaveChanges();
            // Works one report at a time, so each parameter set is stamped with its own owner's id
            // before being written.
            foreach (var report in reports)
            {
                // Every declared parameter of the report gets the same ReportId, so the composite
                // lookup below matches it against rows of that report only.
                foreach (var reportParameter in report.Parameters)
                {
                    //this pumps in the report id that was just used to create/update the reports
                    reportParameter.ReportId = report.ReportId;
                }

                // Upserts keyed on ReportId and Name together, so the same parameter name on
                // different reports is a separate row. For example, "@ShowPayoff" on the Go-Round,
                // Aggregate and Payoff Value reports makes three rows. A matched row has its
                // Title, Order, ParameterType, DefaultValue and ChoiceValues overwritten with the
                // entry's values, and an unmatched entry is inserted. Renaming a parameter
                // therefore inserts a new row here, while the old name was already deleted by the
                // anti-join.
                context.ReportParameters.AddOrUpdate(rp => new { rp.ReportId, rp.Name }, report.Parameters.ToArray());
            }
            // One save writes the parameter inserts and updates for all reports together, after
            // every ReportId has been assigned.
            context.SaveChanges();
        }
    }
}
