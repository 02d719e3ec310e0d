/*
 * Lists the contestant numbers of a team standing in team order, separated by "/". Each team
 * member is looked up among the standing's contestant events by member id, and its contestant
 * number is used when found. When no event matches, the text "Contestant ID #" plus the member id
 * is used instead. Standings without a team, or with no members, give an empty string.
 */
using System;
using System.Linq;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class StandingContestantNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsStandingModel = value as StandingModel;
            if (valueAsStandingModel == null)
            {
                return "";
            }

            if (valueAsStandingModel.Team != null)
            {
                if (valueAsStandingModel.Team.Members != null && valueAsStandingModel.Team.Members.Count > 0)
                {
                    //Need to sort team members by sequence number
                    valueAsStandingModel.Team.Members.Sort((member1, member2) => member1.SequenceNumber.CompareTo(member2.SequenceNumber));

                    var teamAsString = string.Empty;

                    foreach (var tm in valueAsStandingModel.Team.Members)
                    {
                        // Only the first contestant event for the member is used; with no
                        // contestant events every member falls back to the id text.
                        var ceMatchLoop = valueAsStandingModel.ContestantEvents != null ? valueAsStandingModel.ContestantEvents.FirstOrDefault(x => x.MemberId == tm.MemberId) : null;
                        string memberStr;

                        if (ceMatchLoop != null)
                        {
                            memberStr = ceMatchLoop.ContestantNumber.ToString();
                        }
                        else
                        {
                            memberStr = "Contestant ID #" + tm.MemberId;
                        }

                        // The separator is added only after some text exists, so contestant
                        // numbers 14 and 27 give "14/27".
                        teamAsString = teamAsString + (!string.IsNullOrWhiteSpace(teamAsString) ? "/" : "") + memberStr;
                    }

                    return teamAsString;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
