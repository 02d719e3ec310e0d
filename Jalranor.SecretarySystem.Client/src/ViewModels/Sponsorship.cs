/*
 * Builds the display models for a contestant's event entries, turnouts and context menus.
 * TurnoutEventItem flattens one EventEntry and its RideResult into bindable fields: the event
 * code, go number, performance, partner and turnout, plus whether a turnout is still possible.
 * ContestantViewModel announces changes to its contestant and event text through Caliburn.Micro,
 * while its States collection is set without notification.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class TurnoutEventItem
    {
            /// <summary>
            /// All values are read once here, so later edits to the entry or ride do not reach
            /// these properties. hasMultiple only sets ShowName.
            /// </summary>
            public TurnoutEventItem(EventEntry entry, RideResult ride, Boolean hasMultiple)
            {
                ContestantName = entry.Member.GetName();
                ContestantId = entry.Member.MemberId;
                ShowName = hasMultiple;
                EventEntryId = entry.EventEntryId;
                Event = entry.CompetitionEvent.Event.Code;
                Go = entry.CompetitionEvent.GoNumber.ToString();
                EventId = entry.CompetitionEvent.Event.EventId;
                Performance = entry.CompetitionEvent.Competition.Description;
                CompetitionEventId = entry.CompetitionEventId;
                Ride = ride;
                TurnoutCode = entry.TurnoutData;
                // Turnout holds the turnout description only when TurnoutData exists, and stays
                // null otherwise.
                HasTurnout = entry.TurnoutData != null;
                if (entry.TurnoutData != null)
                {
                    Turnout = entry.TurnoutData.Description;
                }
                if (entry.EventTeam != null)
                {
                    // Takes the first team member who is not this entry's member. With code "A"
                    // and partner last name "B", Event becomes "A/B". With no such member, Event
                    // stays the bare code.
                    var team = entry.EventTeam.Members.Where(x=> x.MemberId != entry.MemberId).FirstOrDefault();
                    if (team != null)
                    {
                        PartnerName = team.Member.LastName;
                        Event += "/";
                        Event += PartnerName;
                    }
                }

                // Counts as competed when the ride has a ride or a ride code. NoTurnoutMessage is
                // set only in that case and stays null otherwise.
                HasCompeted = ride.HasRide() || ride.RideCodeId!= null;
                if (HasCompeted)
                {
                    NoTurnoutMessage = "Participated, No Turnout Possible";
                }
                
            }
        public int ContestantId { get; set; }
        public String ContestantName { get; set; }
        public String PartnerName { get; set; }
        public Boolean ShowName { get; set; }
        public int EventEntryId { get; set; }
        public int? CompetitionEventId { get; set; }
        public string Turnout { get; set; }
        public string Event { get; set; }
        public string Go { get; set; }
        public EventIds EventId { get; set; }
        public string Performance { get; set; }
        public RideResult Ride { get; set; }
        public bool HasCompeted { get; set; }
        public TurnoutCode TurnoutCode { get; set; }
        public Boolean HasTurnout { get; set; }
        public String NoTurnoutMessage { get; set; }
    }

    public class ContestantViewModel : PropertyChangedBase
    {
        private Member _contestant;
        private String _events;

        public Member Contestant
        {
            get { return _contestant; }
            // Raises the notification on every assignment, even when the value is unchanged.
            set
            {
                _contestant = value;
                NotifyOfPropertyChange(() => Contestant);
            }
        }

        public String Events
        {
            get { return _events; }
            set
            {
                _events = value;
                NotifyOfPropertyChange(() => Events);
            }
        }

        public IObservableCollection<State> States { get; set; }
    }

    /// <summary>
    /// These properties raise no change notification, so values changed after binding are not
    /// pushed to the view.
    /// </summary>
    public class ContextMenuViewModel : PropertyChangedBase
    {
        public string Displayname { get; set; }  
        public System.Windows.Input.ICommand MyContextMenuCommand { get; set; }  
    }

}
