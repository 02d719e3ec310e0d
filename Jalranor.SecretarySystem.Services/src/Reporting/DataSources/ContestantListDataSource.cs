/*
 * Builds the filtered and sorted contestant list for one rodeo. Filter choices arrive as named
 * report parameters: dictionaries of selected prefixes, events, circuits and options, plus
 * card-number and contestant-number ranges. Each contestant returned by IContestantService for the
 * rodeo is run through every filter in turn, and the outcome is recorded in instance fields. The
 * computed isInList combines those fields, which decides whether fees are looked up and whether
 * the row is kept. Kept rows carry their total fees and are then ordered by the "@SortString"
 * parameter.
 */
namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Contracts;
    using Data.Local.Contracts;
    using Data.Local.Entity;
    using Models;

    public class ContestantListDataSource : IDataSource
    {
        /// <summary>
        /// These six flags hold the filter results for the contestant currently being examined.
        /// They are instance fields, so every loop pass reassigns all of them before isInList is
        /// read.
        /// </summary>
        private bool inPrefix;
        private bool inCircuits;
        private bool inEvents;
        private bool isMiscIncluded;
        private bool cardInRange;
        private bool contestantInRange;

        public Type DataType => typeof(ContestantListData);

        /// <summary>
        /// True only when all six filters pass. It is read part-way through the loop, so it
        /// reflects whichever flags have been set for the current contestant at that point.
        /// </summary>
        private bool isInList => inPrefix && inCircuits && inEvents && isMiscIncluded && cardInRange && contestantInRange;
        
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value as int?;
            var selectedPrefixes = report.Parameters.FirstOrDefault(p => p.Name == "@SelectedPrefixes")?.Value as Dictionary<string, bool>;
            var selectedEvents = report.Parameters.FirstOrDefault(p => p.Name == "@SelectedEvents")?.Value as Dictionary<string, bool>;
            var selectedCircuits = report.Parameters.FirstOrDefault(p => p.Name == "@SelectedCircuits")?.Value as Dictionary<string, bool>;
            var selectedOptions = report.Parameters.FirstOrDefault(p => p.Name == "@SelectedOptions")?.Value as Dictionary<string, bool>;
            // Missing or non-int limits fall back to wide defaults, so an unset range filters
            // nothing out. For example, card numbers default to 0 through 9999999 and contestant
            // numbers to 0 through 9999.
            var cardLowerLimit = report.Parameters.FirstOrDefault(p => p.Name == "@CardLowerLimit")?.Value as int? ?? 0;
            var cardUpperLimit = report.Parameters.FirstOrDefault(p => p.Name == "@CardUpperLimit")?.Value as int? ?? 9999999;
            var contestantLowerLimit = report.Parameters.FirstOrDefault(p => p.Name == "@ContestantLowerLimit")?.Value as int? ?? 0;
            var contestantUpperLimit = report.Parameters.FirstOrDefault(p => p.Name == "@ContestantUpperLimit")?.Value as int? ?? 9999;

            var contestantList = new List<ContestantListData>();

            // Without a rodeo id there is nothing to query, so an empty list is returned rather
            // than an error.
            if (!rodeoId.HasValue || rodeoId == null)
            {
                return contestantList;
            }

            var contestantService = IoC.Get<IContestantService>();
            var rodeoService = IoC.Get<IRodeoService>();
            var feeMaintenanceService = IoC.Get<IFeeMaintenanceService>();

            var contestants = contestantService.GetContestantsAtRodeo(await rodeoService.Get(rodeoId.Value));

            foreach(var contestant in contestants)
            {
                // A null prefix dictionary admits everyone. Otherwise GetValueOrDefault returns
                // false for a prefix that is absent from the dictionary, so an unlisted prefix is
                // excluded, not included.
                inPrefix = selectedPrefixes == null || selectedPrefixes.GetValueOrDefault(contestant.Contestant.CardType.LegacyPrefix);
                
                // A contestant with no circuit, or any contestant when no circuit selection was
                // given, passes the circuit filter.
                inCircuits = true;
                if(contestant.Contestant.Circuit != null && selectedCircuits != null)
                {
                    inCircuits = selectedCircuits.GetValueOrDefault(contestant.Contestant.Circuit.Code);
                }

                inEvents = false;
                if(selectedEvents != null)
                {
                    // The query's result is never used; the loop only sets inEvents when at least
                    // one of the contestant's events has a true entry in selectedEvents.
                    foreach(var add in from Event contEvent in contestant.ContestantEventList where selectedEvents.GetValueOrDefault(contEvent.Code) select new { })
                    {
                        inEvents = true;
                    }
                }
                else
                {
                    inEvents = true;
                }

                // This option can let a contestant with an empty event list through, even after
                // the event filter has rejected them.
                if(selectedOptions.GetValueOrDefault("Include Contestants with No Events") && contestant.ContestantEventList.Count == 0)
                {
                    inEvents = true;
                }

                isMiscIncluded = true;

                // The two turnout options work as a pair. If both are off, every contestant fails
                // this step; if both are on, turnout status excludes no one.
                if(!selectedOptions.GetValueOrDefault("Include Contestants with Turnouts") && contestant.HasTurnout)
                {
                    isMiscIncluded = false;
                }

                if(!selectedOptions.GetValueOrDefault("Include Contestants with NO Turnouts") && !contestant.HasTurnout)
                {
                    isMiscIncluded = false;
                }

                if (selectedOptions.GetValueOrDefault("Only Contestants with More than One Event") && contestant.ContestantEventList.Count < 2)
                {
                    isMiscIncluded = false;
                }

                // Both ranges are inclusive. With limits 100 and 200, member numbers 100 and 200
                // pass, while 99 and 201 fail.
                cardInRange = contestant.Contestant.MemberNumber >= cardLowerLimit && contestant.Contestant.MemberNumber <= cardUpperLimit;
                contestantInRange = contestant.ContestantNumber >= contestantLowerLimit && contestant.ContestantNumber <= contestantUpperLimit;

                // The fee lookup runs only for contestants who have passed every filter so far,
                // which avoids a service call for rows that are already rejected. A contestant
                // passes only if they have at least one Procom fee that has not been refunded.
                if (selectedOptions.GetValueOrDefault("Only Contestants with Procom Fee") && isInList)
                {
                    if(!(await feeMaintenanceService.GetFeesForContestant(rodeoId.Value, contestant.Contestant.MemberId, true)).Fees.Where(x => x.FeeCodeId == Jalranor.Common.Enum.FeeCodeIds.Procom).Where(y => !y.Refunded).Any())
                    {
                        isMiscIncluded = false;
                    }
                }

                if (selectedOptions.GetValueOrDefault("Only Contestants with Refunding Turnout") && isInList)
                {
                    // The check is a substring match: a turnout description containing "DR", "DO"
                    // or "VR" anywhere in it passes.
                    if(!new string[]{ "DR","DO","VR" }.Any(contestant.TurnoutDesc.Contains))
                    {
                        isMiscIncluded = false;
                    }
                }

                if(isInList)
                {
                    // Fees are fetched here with the last argument false, unlike the Procom check
                    // above, and the resulting TotalFees is stored on the row.
                    var fees = await feeMaintenanceService.GetFeesForContestant(rodeoId.Value, contestant.Contestant.MemberId, false);
                    if(isMiscIncluded)
                    {
                        contestantList.Add(new ContestantListData
                        {
                            ContestantModel = contestant,
                            TotalFees = fees.TotalFees,
                            DoDetailedTurnout = !selectedOptions.GetValueOrDefault("Print Detailed Turnout Information"),
                            DoCircuitCode = !selectedOptions.GetValueOrDefault("Include Circuit Codes")
                        });
                    }
                }
                
            }

            // Any sort value that matches none of the branches, including the default "Cont #",
            // leaves the rows in the order GetContestantsAtRodeo returned them.
            var sortString = report.Parameters.FirstOrDefault(p => p.Name == "@SortString")?.Value as string ?? "Cont #";
            List<ContestantListData> returnList;

            if (sortString == "Card #")
            {
                returnList = contestantList.OrderBy(o => o.Contestant.MemberNumber).ToList();
            }
            else if(sortString == "Name")
            {
                returnList = contestantList.OrderBy(o => o.ContestantName).ToList();
            }
            else if (sortString == "Event")
            {
                returnList = contestantList.OrderBy(o => o.EventList).ToList();
            }
            else if (sortString == "Turnout")
            {
                returnList = contestantList.OrderBy(o => o.TurnoutCode).ToList();
            }
            else if (sortString == "Circuit")
            {
                // Contestants without a circuit have a null key, and the default string comparer
                // places those rows first.
                returnList = contestantList.OrderBy(o => o.Contestant.Circuit?.Code).ToList();
            }
            else
            {
                returnList = contestantList;
            }

            return returnList;
        }
    }
}
