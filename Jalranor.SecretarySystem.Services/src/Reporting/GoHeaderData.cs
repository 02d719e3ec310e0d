/*
 * Header flags and labels for one go-round report. The go label and the score column title are
 * derived from the go type and event type.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class GoHeaderData
    {
        public int RodeoId { get; set; }
        public bool WhatIf { get; set; }
        public bool ShowAggregateData { get; set; }
        public bool ShowMemberNumber { get; set; }
        public bool ShowPayoff { get; set; }
        public bool ShowWorldEarnings { get; set; }
        public bool ShowAllContestants { set; get; }
        public EventType EventType { get; set; }
        public string EventName { get; set; }
        public GoType GoType { get; set; }
        public int GoNumber { get; set; }

        public string GoDescription
        {
            get
            {
                // For a Semi, GoNumber 2 gives "Semis (2)". Final ignores the number and gives
                // "Finals". Any other go type gives the number alone, such as "3".
                switch (GoType)
                {
                    case GoType.Semi:
                        return $"Semis ({GoNumber.ToString()})";
                    case GoType.Final:
                        return "Finals";
                    default:
                        return GoNumber.ToString();
                }
            }
        }

        public string ScoreName
        {
            get
            {
                // Timed events title the column "Time" and riding events "Score". Any other event
                // type shows "Unknown".
                switch (EventType)
                {
                    case EventType.Timed:
                        return "Time";
                    case EventType.Riding:
                        return "Score";
                    default:
                        return "Unknown";
                }
            }
        }
        public bool GoComplete { get; set; }
        public bool PerfComplete { get; set; }
    }
}
