/*
 * One contestant's row for a rodeo: the member, the contestant number, the events entered and the
 * event entries, plus display text built from them. Both lists are created empty on first read, so
 * the derived properties never see a null list. TurnoutDesc and HasTurnout look only at entries
 * that have TurnoutData. Each Is* property returns its event code when the contestant entered that
 * event, or a single space when not.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class RodeoContestantModel
    {
        /// <summary>
        /// This is a public field, not a property, so Copy's reflection loop skips it; that is why
        /// Copy sets RodeoId separately in the initializer.
        /// </summary>
        public int RodeoId;
        public Member Contestant { get; set; }
        public int ContestantNumber { get; set; }
        /// <summary>
        /// Reading through the getter stores a new empty list, so assigning null simply resets the
        /// list to empty on the next read.
        /// </summary>
        public List<Event> ContestantEventList { get { return _contestantEventList ?? (_contestantEventList = new List<Event>()); } set { _contestantEventList = value; } }
        private List<Event> _contestantEventList { get; set; }
        public List<EventEntry> EventEntryData { get { return _eventEntries ?? (_eventEntries = new List<EventEntry>()); } set { _eventEntries = value; } }
        private List<EventEntry> _eventEntries { get; set; }
        public string TurnoutDesc
        {
            get
            {
                string turnoutText = "";
                // Each entry with TurnoutData adds
                // "(EventCode)TurnoutCode:CompetitionDescription", separated by spaces, for
                // example "(BR)X:Long Go". Without a CompetitionEvent the prefix is dropped and
                // OriginalCompetitionEvent supplies the description; with neither, the text
                // "[CompetitionEvent not found]" is used.
                foreach (var eventEntry in EventEntryData)
                {
                    if (eventEntry.TurnoutData != null)
                    {
                        if (turnoutText != string.Empty)
                        {
                            turnoutText += " ";
                        }
                        turnoutText += (eventEntry.CompetitionEvent != null ? "(" + eventEntry.CompetitionEvent.Event.Code + ")" : string.Empty) + eventEntry.TurnoutData.Code + ":";
                        turnoutText += (eventEntry.CompetitionEvent ?? eventEntry.OriginalCompetitionEvent) != null ?(eventEntry.CompetitionEvent ?? eventEntry.OriginalCompetitionEvent).Competition.Description : "[CompetitionEvent not found]";
                    }
                }
                return turnoutText;
            }
        }
        public bool HasTurnout
        {
            get
            {
                foreach (var eventEntry in EventEntryData)
                {
                    if (eventEntry.TurnoutData != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public decimal FeesBalance { get; set; }
        public string IsTRHL { get { return GetEventCodeForEventList("TRHL"); } }
        public string IsTRHD { get { return GetEventCodeForEventList("TRHD"); } }
        public string IsSW { get { return GetEventCodeForEventList("SW"); } }
        public string IsBR { get { return GetEventCodeForEventList("BR"); } }
        public string IsBB { get { return GetEventCodeForEventList("BB"); } }
        public string IsSB { get { return GetEventCodeForEventList("SB"); } }
        public string IsTD { get { return GetEventCodeForEventList("TD"); } }
        public string IsGB { get { return GetEventCodeForEventList("GB"); } }
        public string IsLB { get { return GetEventCodeForEventList("LB"); } }
        public string IsSR { get { return GetEventCodeForEventList("SR"); } }
        public int? TeamId { get; set; }

        /// <summary>
        /// A shallow copy of the row, as Member.Copy makes one: the same Contestant, lists and
        /// values; with skipLetters the string properties are left unset.
        /// </summary>
        public RodeoContestantModel Copy(bool skipLetters)
        {
            var retval = new RodeoContestantModel { RodeoId = RodeoId };
            // The lists are read through their getters, so a null list on this row is first
            // created empty here and then shared with the copy.
            foreach (var property in typeof(RodeoContestantModel).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                if (skipLetters && property.PropertyType == typeof(string))
                {
                    continue;
                }

                property.SetValue(retval, property.GetValue(this));
            }

            return retval;
        }

        public override string ToString()
        {
            // For contestant number 12 with no Contestant, both member parts are empty and the
            // result is "12::".
            return $"{ContestantNumber}:{Contestant?.MemberId}:{Contestant?.MemberNumber}";
        }
        private string GetEventCodeForEventList(string code)
        {
            // Matches Code exactly and case-sensitively, ignoring null events: IsBR gives "BR"
            // when any listed event has Code "BR", and " " otherwise.
            return ContestantEventList.Any(c => c != null && c.Code == code) ? code : " ";
        }
    }
}
