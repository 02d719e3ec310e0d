/*
 * Supplies judges-sheet rows of type JudgesSheetData to the reporting framework and holds helpers
 * that reshape those rows. Reride rows are cloned and moved into a given section. Contestants on a
 * non-Hotshot team get that team's name appended to their names. Team-event rows are collapsed
 * into one row per team, with each member's name and number stacked on separate lines. Standalone
 * rows get their brand recalculated from the turnout fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{

    public partial class JudgesSheetDataSource : IDataSource
    {
        private Rodeo _rodeo;

        public Type DataType
        {
            get => typeof(JudgesSheetData);
        }

        /// <summary>
        /// The service argument is ignored; the call is forwarded to the single-argument GetData
        /// overload.
        /// </summary>
        public Task<IEnumerable> GetData(Report report,  ServiceBase service)
        {
            return GetData(report);
        }

        /// <summary>
        /// Changes Section on copies made through ICloneable.Clone rather than on the items passed
        /// in, and returns those copies as a new list.
        /// </summary>
        private  List<JudgesSheetData> UpdateRerideSections(List<JudgesSheetData> rerides, int section)
        {
            var nl   = Clone(rerides).ToList();
            foreach (var re in nl) re.Section = section;
            return nl;
        }

        /// <summary>
        /// Each element is cloned in order and the results are collected into a new List, so the
        /// returned list has the same count as the input.
        /// </summary>
        public IList<T> Clone<T>(IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Calls the team service once per row. rodeoId must have a value, because Value throws
        /// InvalidOperationException on null. Only empty or null names are left unchanged: a
        /// PublishName of "Smith" with team "Blue" becomes "Smith - Blue".
        /// </summary>
        static void ProcessSpecialTeams(List<JudgesSheetData> judgeSheetData, ITeamService TeamService, int? rodeoId)
        {
            foreach (var record in judgeSheetData)
            {
               
                var teams = TeamService.GetTeamsForMember(rodeoId.Value, record.MemberId);
                // The first team whose type is not Hotshot wins, so a member on several such teams
                // is labelled with only one of them.
                var team = teams.FirstOrDefault(t => t.TeamTypeId != TeamTypeIds.Hotshot);
                if (team != null)
                {
                    if (!String.IsNullOrEmpty(record.PublishName))
                    {
                        record.PublishName = record.PublishName  + " - " + team.Name;
                    }
                    if (!String.IsNullOrEmpty(record.Fullname ))
                    {
                        record.Fullname = record.Fullname + " - " + team.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Rows without a TeamId are passed through. Team rows are merged so the result holds one
        /// row per TeamId, built from the first row met for that team.
        /// </summary>
        static async Task<List<JudgesSheetData>> ProcessEventTeams(List<JudgesSheetData> judgeSheetData, ITeamService TeamService, int rodeoId)
        {
            List<JudgesSheetData> tempSheet = new List<JudgesSheetData>();
            foreach (var record in judgeSheetData)
            {
                if (record.TeamId.HasValue)
                {
                   var members =  await TeamService.GetTeamMembersForTeam(record.TeamId, null);

                    var first = true;
                    // The copy becomes the combined team row; its per-contestant text fields are
                    // blanked so the member loop can rebuild them by appending.
                    var tempRecord = record.Copy<JudgesSheetData, JudgesSheetData>(true);
                    
                    tempRecord.ContestantNumber = tempRecord.TurnoutCode = tempRecord.Fullname = tempRecord.PublishName = string.Empty;


                    // Later rows of a team already in tempSheet add nothing, because their TeamId
                    // is already present.
                    if (tempSheet.TrueForAll(t => t.TeamId != tempRecord.TeamId))
                    { 
                        foreach (var member in members)
                    {
                        // A member with no row of their own on this team gets a placeholder row
                        // built from their contestant event and a teammate's row.
                        var teamRecord = judgeSheetData.FirstOrDefault(t => (t.MemberId == member.MemberId) && (t.TeamId == record.TeamId));
                        if (teamRecord == null)
                        {
                            var ContestantEventService = IoC.Get<IContestantEventService>();
                            teamRecord = new JudgesSheetData();


                            var ContestantEvent = await ContestantEventService.GetByMemberIds(rodeoId, new List<int> { member.MemberId });
                            // First() throws if the service returns no contestant event for the
                            // member.
                            teamRecord.ContestantNumber = ContestantEvent.First().ContestantNumber.ToString();

                            // The brand and turnout colour of the placeholder are borrowed from
                            // another member of the same team.
                            var metmber = members.Where(x => x.MemberId != member.MemberId).FirstOrDefault();
                            var idItem = judgeSheetData.FirstOrDefault(t => (t.MemberId == metmber.MemberId) && (t.TeamId == record.TeamId));

                            teamRecord.TurnoutCode = "";

                            teamRecord.Brand = idItem?.Brand;
                            teamRecord.TurnoutColor = idItem?.TurnoutColor;

                        }

                        var number = teamRecord.ContestantNumber;
                        // Separators go before every member except the first. Members "A" and "B"
                        // with numbers 12 and 34 give "A\nB" and "12\nB" style stacks such as
                        // "12\n34", with no trailing newline.
                        if (!first)
                        {
                            tempRecord.PublishName += Environment.NewLine;
                            tempRecord.Fullname += Environment.NewLine;
                            tempRecord.ContestantNumber += Environment.NewLine;
                            tempRecord.TurnoutCode += Environment.NewLine;
                        }
                        tempRecord.PublishName += member.Member.GetName();
                        tempRecord.Fullname += member.Member.GetName();
                        tempRecord.ContestantNumber += number;
                        tempRecord.TurnoutCode += teamRecord.TurnoutCode;

                        
                        // The combined row keeps its first non-empty turnout colour; the member
                        // row only fills it when it is still empty.
                        tempRecord.TurnoutColor = GetTeamTurnoutColor(tempRecord, teamRecord);
                        tempRecord.Brand = GetTeamStockBrand(tempRecord);

                        // Falls back to the member row's brand when the combined row yields none.
                        if (String.IsNullOrEmpty(tempRecord.Brand))
                        {
                            tempRecord.Brand = GetTeamStockBrand(teamRecord);
                        }
                            
                        first = false;
                    }
                        tempSheet.Add(tempRecord);
                    }
                }
                else
                {
                    if (record.EventType == EventType.StandardEvent.ToString())
                    {
                        record.Brand = GetTeamStockBrand(record);
                    }
                    tempSheet.Add(record);
                }
            }

            return tempSheet;
        }

        /// <summary>
        /// Returns the record's colour first, then the team record's colour, and an empty string
        /// when neither is set.
        /// </summary>
        private static String GetTeamTurnoutColor(JudgesSheetData record, JudgesSheetData teamRecord)
        {
            if (!String.IsNullOrEmpty(record.TurnoutColor))
                return record.TurnoutColor;

            if (teamRecord !=null && !String.IsNullOrEmpty(teamRecord.TurnoutColor))
                return teamRecord.TurnoutColor;

            return string.Empty;

        }

        /// <summary>
        /// A non-empty turnout colour makes the turnout code serve as the brand; otherwise the
        /// existing Brand is returned unchanged, even if null.
        /// </summary>
        private static String GetTeamStockBrand(JudgesSheetData record)
        {
            if (!String.IsNullOrEmpty(record.TurnoutColor))
                return record.TurnoutCode;

            return record.Brand ;

        }



    }
}
