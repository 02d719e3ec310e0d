/*
 * Holds one judges-sheet line for a team: its members, contestant events, event entries, rides and
 * reride histories. The collection getters reorder the stored lists by each member's
 * SequenceNumber and then ContestantNumber, mostly through inner joins on MemberId. The First*
 * properties and the flags read those ordered views, so "first" always means first in that order.
 * The penalty strings show only when ShowPenalties allows them. The per-column element lists and
 * the turnout-button flag are set from outside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PointsLineItemModel : INotifyPropertyChanged
    {
        public int JudgesSheet { get; set; }

        private Team _team;
        public Team Team
        {
            get { return _team; }
            set { _team = value; }
        }

        private List<ContestantEvent> _contestantEvents = null;
        private ICollection<EventEntry> _eventEntries = null;
        private List<RideResult> _rides = null;
        /// <summary>
        /// Created lazily by the RerideHistories getter, so callers never receive null unless null
        /// is assigned through the setter.
        /// </summary>
        private List<RerideHistory> _rerideHistories;

        public List<RerideHistory> RerideHistories
        {
            get
            {
                if (_rerideHistories == null)
                {
                    _rerideHistories = new List<RerideHistory>();
                }
                return _rerideHistories;
            }
            set { _rerideHistories = value; }
        }

        public List<TeamMember> OrderedTeamMembers
        {
            get
            {
                // The join is an inner join: a member with no contestant event is left out, and a
                // member with two contestant events appears twice. With no contestant events, the
                // members are ordered by SequenceNumber alone.
                if (_contestantEvents != null && _contestantEvents.Any()
                    && Team != null && Team.Members != null && Team.Members.Any())
                {
                    return (from i in Team.Members
                            join o in _contestantEvents on i.MemberId equals o.MemberId
                            orderby i.SequenceNumber, o.ContestantNumber
                            select i).ToList();
                }

                if (Team?.Members != null && Team.Members.Any())
                {
                    return Team.Members.OrderBy(x => x.SequenceNumber).ToList();
                }

                // Reached when Team is null or has no members, so the result is either null or the
                // team's own empty list.
                return Team?.Members;
            }
        }

        public List<ContestantEvent> ContestantEvents
        {
            get
            {
                // When the join applies, each get builds a new list, and events whose MemberId
                // matches no team member are dropped. Changing the returned list then leaves the
                // stored one untouched.
                if (_contestantEvents != null && _contestantEvents.Any() && Team != null && Team.Members != null && Team.Members.Any())
                {
                    return (from i in Team.Members
                            join ce in _contestantEvents on i.MemberId equals ce.MemberId
                            orderby i.SequenceNumber, ce.ContestantNumber
                          select ce).ToList();
                }
                return _contestantEvents;
            }
            set
            {
                _contestantEvents = value;
            }
        }

        public ICollection<EventEntry> EventEntries
        {
            get
            {
                // The join also reads _contestantEvents, so entries set without contestant events
                // come back as set.
                if (_eventEntries != null && _eventEntries.Any() && _contestantEvents != null && Team != null && Team.Members != null && Team.Members.Any())
                {
                    // Both joins multiply rows. For example, a member with two contestant events
                    // and one entry yields that entry twice. If _contestantEvents is an empty
                    // list, the result is empty.
                    return (from i in Team.Members
                           join ce in _contestantEvents on i.MemberId equals ce.MemberId
                           join ee in _eventEntries on i.MemberId equals ee.MemberId
                           orderby i.SequenceNumber, ce.ContestantNumber
                      select ee).ToList();
                }
                return _eventEntries;

            }
            set
            {
                _eventEntries = value;
            }
        }

        public List<RideResult> Rides
        {
            get
            {
                // With one member or fewer there is nothing to reorder, so the stored list is
                // returned as is. Otherwise each get builds and sorts a new list.
                if (_rides == null || _rides.Count == 0 || Team?.Members == null || Team.Members.Count <= 1)
                {
                    return _rides;
                }

                var membersDict = new Dictionary<int, TeamMember>(Team.Members.Count);
                foreach (var member in Team.Members)
                {
                    // The indexer overwrites, so if two members share a MemberId the later one
                    // wins.
                    membersDict[member.MemberId] = member;
                }
                var contestantEventsDict = new Dictionary<int, int>();
                if (_contestantEvents != null)
                {
                    foreach (var contestantEvent in _contestantEvents)
                    {
                        // Only the first contestant event per member supplies its ContestantNumber
                        // for sorting.
                        if (!contestantEventsDict.ContainsKey(contestantEvent.MemberId))
                        {
                            contestantEventsDict[contestantEvent.MemberId] = contestantEvent.ContestantNumber;
                        }
                    }
                }

                var orderedRides = new List<RideResult>(_rides.Count);
                foreach (var ride in _rides)
                {
                    // Rides for a MemberId outside the team are left out of the result.
                    if (membersDict.ContainsKey(ride.MemberId))
                    {
                        orderedRides.Add(ride);
                    }
                }

                // Example: members A (sequence 1) and B (sequence 2) with rides stored as [B, A]
                // come back as [A, B]. List.Sort is not stable, so rides with equal keys may swap
                // places.
                orderedRides.Sort((a, b) =>
                {
                    int orderCompare = membersDict[a.MemberId].SequenceNumber.CompareTo(membersDict[b.MemberId].SequenceNumber);
                    if (orderCompare != 0)
                        return orderCompare;
                    // A member with no contestant event sorts as contestant number 0, ahead of
                    // others with the same SequenceNumber.
                    int contestantA = contestantEventsDict.TryGetValue(a.MemberId, out int aVal) ? aVal : 0;
                    int contestantB = contestantEventsDict.TryGetValue(b.MemberId, out int bVal) ? bVal : 0;
                    return contestantA.CompareTo(contestantB);
                });

                return orderedRides;
            }
            set
            {
                _rides = value;
            }
        }

        public RideResult FirstRide
        {
            get
            {
                // Each read of Rides rebuilds the ordered list, so this getter sorts up to three
                // times.
                if (Rides == null || !Rides.Any())
                {
                    return null;
                }
                return Rides[0];
            }
        }

        public EventEntry FirstEventEntry
        {
            get
            {
                if (EventEntries == null || !EventEntries.Any())
                {
                    return null;
                }

                return EventEntries.First();
            }
        }

        public ContestantEvent FirstContestantEvent
        {
            get
            {
                if (ContestantEvents == null || !ContestantEvents.Any())
                {
                    return null;
                }

                return ContestantEvents[0];
            }
        }

        public List<Stock> DistinctStockList
        {
            get
            {
                // When rerides exist and there are entries, only the stock of the earliest reride
                // is returned, as a one-item list.
                if (RerideHistories.Any() 
                    && EventEntries != null && EventEntries.Any())
                {
                    return RerideHistories.OrderBy(x => x.RerideTime).Select(x => x.Stock).Distinct().Take(1).ToList();
                }

                // This is used only when the first ordered ride has stock with a positive StockId.
                // Distinct then relies on Stock's own equality.
                if (Rides != null && Rides.Any() && Rides[0].Stock != null && Rides[0].Stock.StockId > 0)
                {
                    return Rides.Select(x => x.Stock).Distinct().ToList();
                }

                if (EventEntries != null && EventEntries.Any() && EventEntries.First().Stock != null && EventEntries.First().Stock.StockId > 0)
                {
                    return EventEntries.Select(x => x.Stock).Distinct().ToList();
                }

                // Null, not an empty list, means no stock was found.
                return null;
            }
        }

        public bool HasTurnout
        {
            get
            {
                if (EventEntries != null)
                {
                    // A null turnout code or the Unknown code does not count as a turnout.
                    return EventEntries.Any(x=> x.TurnoutCodeId.HasValue && x.TurnoutCodeId != TurnoutCodeIds.Unknown);
                }
                return false;
            }
        }

        public bool HasTurnoutAffectsPayout
        {
            get
            {
                // A turnout counts here only if it has a nonzero code and adjusts the payoff.
                // HasTurnoutNotAffectsPayout below is the same test with AdjustsPayoff negated.
                return FirstTurnout != null && FirstTurnout.TurnoutCodeId != 0 && FirstTurnout.AdjustsPayoff;
            }
        }

        public bool HasInjury
        {
            get
            {
                if (Rides != null)
                {
                    return Rides.Any(x => x.RideCodeId == RideCodeIds.Injured);
                }
                return false;
            }
        }

        public bool HasTurnoutNotAffectsPayout
        {
            get
            {
                return FirstTurnout != null && FirstTurnout.TurnoutCodeId != 0 && !FirstTurnout.AdjustsPayoff;
            }
        }

        public bool HasDQRideCode
        {
            get
            {
                if (Rides != null)
                {
                    // Any ride code other than Unknown, Competed, Reride and Disqualified makes
                    // this true, so an Injured ride counts too.
                    return Rides.Any(x => x.RideCodeId.HasValue &&
                                          x.RideCodeId != RideCodeIds.Unknown &&
                                          x.RideCodeId != RideCodeIds.Competed &&
                                          x.RideCodeId != RideCodeIds.Reride &&
                                          x.RideCodeId != RideCodeIds.Disqualified);
                }
                return false;
            }
        }

        public bool HasReride
        {
            get
            {
                if (Rides != null)
                {
                    return Rides.Any(x => x.RideCodeId == RideCodeIds.Reride);
                }
                return false;
            }
        }

        public TurnoutCode FirstTurnout
        {
            get
            {
                if(HasTurnout)
                {
                    // The test is the same as in HasTurnout, so the entry found is the first
                    // turnout in ordered entry order. The result is that entry's TurnoutData.
                    return EventEntries?.FirstOrDefault(x => x.TurnoutCodeId.HasValue && x.TurnoutCodeId != TurnoutCodeIds.Unknown)
                        ?.TurnoutData;
                }

                return null;
            }
        }

        public RideCode FirstRideCode
        {
            get
            {
                if(Rides != null)
                {
                    // Returns the RideCode of the first ordered ride whose code is set and is not
                    // Unknown.
                    if (Rides.Any(x=>x.RideCodeId.HasValue && x.RideCodeId != RideCodeIds.Unknown))
                    {
                        return Rides?.FirstOrDefault(x => x.RideCodeId.HasValue && x.RideCodeId != RideCodeIds.Unknown)?.RideCode;
                    }
                }

                return null;
            }
        }

        public bool HasRidePoints
        {
            get
            {
                var hasRidingPoints = false;
                if (Rides != null && Rides.Any())
                {
                    // A null RideCodeId passes both inequality tests, so a ride with no code at
                    // all counts as having points.
                    hasRidingPoints = Rides.Count(x => x.RideCodeId != RideCodeIds.Unknown && x.RideCodeId != RideCodeIds.Reride) > 0; 
                }

                return hasRidingPoints;
            }
        }

        public bool HasRidePointsOrTurnout
        {
            get
            {
                var hasRidingPointsOrTurnout = HasRidePoints;

                if (!hasRidingPointsOrTurnout && EventEntries != null && EventEntries.Any())
                {
                    // The turnout fallback applies the same filter as HasTurnout.
                    hasRidingPointsOrTurnout = EventEntries.Count(x => x.TurnoutCodeId.HasValue && x.TurnoutCodeId != TurnoutCodeIds.Unknown) > 0;
                }

                return hasRidingPointsOrTurnout;
            }
        }

        public bool RerideAllowed
        {
            get
            {
                // Rerides are allowed only when the first ordered entry belongs to a
                // JackpotProgressiveReride event. A missing link in that chain gives false.
                return FirstEventEntry != null && FirstEventEntry.CompetitionEvent != null && FirstEventEntry.CompetitionEvent.Event != null && FirstEventEntry.CompetitionEvent.Event.EventType == EventType.JackpotProgressiveReride;
            }
        }

        public bool ShowPenalties
        {
            // Penalties are hidden for turnouts and rerides, and when there is no ride to read
            // them from.
            get { return !HasTurnout && !HasReride && FirstRide != null; }
        }

        public string FieldPenaltyValue
        {
            get
            {
                if (!ShowPenalties)
                {
                    return string.Empty;    
                }
                // A null penalty reads as "N". When penalties are hidden, the result is an empty
                // string rather than "N".
                return (FirstRide.FieldPenalty.GetValueOrDefault()) ? "Y" : "N";
            }
        }

        public string BarrierPenaltyValue
        {
            get
            {
                if (!ShowPenalties)
                {
                    return string.Empty;
                }
                return (FirstRide.BarrierPenalty.GetValueOrDefault()) ? "Y" : "N";
            }
        }

        public string JerkDownPenaltyValue
        {
            get
            {
                if (!ShowPenalties)
                {
                    return string.Empty;
                }
                return (FirstRide.JerkDownPenalty.GetValueOrDefault()) ? "Y" : "N";
            }
        }

        public string BarrelPenaltyValue
        {
            get
            {
                if (!ShowPenalties)
                {
                    return string.Empty;
                }
                // A null barrel count shows as "0".
                return FirstRide.BarrelPenaltyCount.GetValueOrDefault().ToString();
            }
        }

        /// <summary>
        /// These element lists are only stored here; nothing in this class fills or reads them.
        /// </summary>
        public List<PointsLineItemElementModel<string>> ContestantNumberList { get; set; }
        public List<PointsLineItemElementModel<string>> ContestantNameList { get; set; }
        public List<PointsLineItemElementModel<string>> ContestantResultList { get; set; }
        public List<PointsLineItemElementModel<string>> ContestantContractorList { get; set; }
        public List<PointsLineItemElementModel<string>> ContestantStockList { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool EnableTurnoutButton { get; set; }

        /// <summary>
        /// Raises PropertyChanged with the given property name, if anyone has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String p){
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }
    }
}
