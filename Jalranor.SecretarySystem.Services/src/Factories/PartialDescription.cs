using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Factories.Download;
using Jalranor.ScoreService.Entity;
using SsContractor = Jalranor.SecretarySystem.Data.Local.Entity.Contractor;
using DlContractor = Jalranor.ScoreService.Entity.Contractor;
using SsStock =  Jalranor.SecretarySystem.Data.Local.Entity.Stock;
using DlStock =  Jalranor.ScoreService.Entity.Stock;

namespace Jalranor.SecretarySystem.Services.Factories
{
    /// <summary>
    /// Builds one-line labels for rodeo records, with one overload per downloaded type and one per
    /// local entity type. A null primary record yields NotInDownloadString for downloaded types and
    /// NotInLocalDatabaseString for local ones.
    /// </summary>
    public static class PartialDescription
    {
        /// <summary>
        /// These fields are public and not readonly, so any caller can replace the marker text for
        /// every overload at once.
        /// </summary>
        public static string NotInDownloadString = "Not in Download";
        public static string NotInLocalDatabaseString = "Not in Local Database";

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="member">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(ActiveMemberData member)
        {
            return member == null ? NotInDownloadString : string.Format("#{0} {1} {2}", member.MemberNumber, member.FirstName.SafeTrim(), member.LastName.SafeTrim());
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="member">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.Member member)
        {
            return member == null ? NotInLocalDatabaseString : string.Format("#{0} {1} {2}", member.MemberNumber, member.FirstName.SafeTrim(), member.LastName.SafeTrim());
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="contestantEvent">Record</param>
        /// <param name="member">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(ContestantEvent contestantEvent, ActiveMemberData member)
        {
            // A null member is described by the member overload, which returns the marker text.
            return contestantEvent == null ? NotInDownloadString : string.Format("{0} {1}", contestantEvent.EventId.GetEventCode(), GetPartialDescription(member));
        }

        public static string GetPartialDescription(Data.Local.Entity.ContestantEvent contestantEvent, Data.Local.Entity.Member member)
        {
            // A null local EventId leaves the code slot empty, so the label starts with a space,
            // as in " #12 Ann Lee".
            return contestantEvent == null ? NotInLocalDatabaseString : string.Format("{0} {1}", contestantEvent.EventId.HasValue ? contestantEvent.EventId.Value.GetEventCode() : string.Empty , GetPartialDescription(member));
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="member">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Member member)
        {
            return member == null ? NotInLocalDatabaseString : string.Format("#{0} {1} {2}", member.MemberNumber, member.FirstName.SafeTrim(), member.LastName.SafeTrim());
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rsc">RodeoStockContractor</param>
        /// <param name="contractor">Contractor</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(RodeoStockContractor rsc, DlContractor contractor)
        {
            if (rsc == null)
            {
                return NotInDownloadString;
            }
            // If the contractor record itself is missing, the label falls back to the raw ID, as
            // in "Contractor ID 42", instead of a not-found marker.
            return contractor != null ? GetPartialDescription(contractor) : string.Format("Contractor ID {0}", rsc.ContractorID);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rsc">RodeoStockContractor</param>
        /// <param name="contractor">Contractor</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.RodeoStockContractor rsc, SsContractor contractor)
        {
            if (rsc == null)
            {
                return NotInLocalDatabaseString;
            }
            // This has the same fallback as the downloaded overload, but it reads ContractorId
            // from the local entity.
            return contractor != null ? GetPartialDescription(contractor) : string.Format("Contractor ID {0}", rsc.ContractorId);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="contractor">Contractor</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(DlContractor contractor)
        {
            // Initials and name are joined with a single space, so empty initials leave a leading
            // space.
            return contractor == null ? NotInDownloadString : contractor.Initials.SafeTrim() + " " + contractor.Name.SafeTrim();
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="contractor">Contractor</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(SsContractor contractor)
        {
            return contractor == null ? NotInLocalDatabaseString : contractor.Initials.SafeTrim() + " " + contractor.Name.SafeTrim();
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="stock">Record</param>
        /// <param name="contractor">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(DlStock stock, DlContractor contractor)
        {
            // Horses and mules get no type prefix, so the label starts with a space. The trailing
            // part is ": Name" only when a contractor is given, for example " BR5 Cyclone :
            // Smith". The separators stay in place even when a piece is empty.
            return stock == null ? NotInDownloadString : (stock.AnimalTypeId != AnimalTypeIds.Horse && stock.AnimalTypeId != AnimalTypeIds.Mule ? stock.AnimalTypeId.GetDescription() : string.Empty) + " " + stock.Brand.SafeTrim() + " " + stock.Name.SafeTrim() + " " + (contractor != null ? ": " + contractor.Name.SafeTrim() : string.Empty);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="stock">Record</param>
        /// <param name="contractor">Record</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(SsStock stock, SsContractor contractor)
        {
            // This is the local-entity twin of the downloaded stock label and uses the same horse
            // and mule rule and the same spacing.
            return stock == null ? NotInLocalDatabaseString : (stock.AnimalTypeId != AnimalTypeIds.Horse && stock.AnimalTypeId != AnimalTypeIds.Mule ? stock.AnimalTypeId.GetDescription() : string.Empty) + " " + stock.Brand.SafeTrim() + " " + stock.Name.SafeTrim() + " " + (contractor != null ? ": " + contractor.Name.SafeTrim() : string.Empty);
        }
        #region " Entry Descriptions "

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rerideEntry">The reride entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(RerideEntry rerideEntry, CompetitionEvent competitionEvent, DlStock stock, DlContractor contractor)
        {
            // A null reride returns the marker. Otherwise a missing competition event still gives
            // the stock label, not a marker.
            if(rerideEntry == null)        {
                return NotInDownloadString;
            }
            // A "Bracket N " prefix appears only for BracketId > 0, as in "Bracket 2 BB Go 1 ...".
            // Bracket 0 or negative adds nothing.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} {3}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rerideEntry">The reride entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.RerideEntry rerideEntry, Data.Local.Entity.CompetitionEvent competitionEvent, SsStock stock, SsContractor contractor)
        {
            if(rerideEntry == null)        {
                return NotInLocalDatabaseString;
            }
            // This uses the same layout as the downloaded reride label, with the local stock and
            // contractor overloads.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} {3}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="eventEntry">The event entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <param name="contestant">The contestant.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(EventEntry eventEntry, CompetitionEvent competitionEvent, DlStock stock, DlContractor contractor, Member contestant)
        {
            if (eventEntry == null)
            {
                // This overload takes downloaded types but returns NotInLocalDatabaseString on
                // null, unlike the other downloaded overloads.
                return NotInLocalDatabaseString;
            }
            // Contestant and stock parts are left out when null. Without a competition event the
            // result is "contestant stock", joined by one space even if both are empty.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3} {4} {5}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, eventEntry.GoPosition, contestant != null ? GetPartialDescription(contestant) : string.Empty, stock != null ? GetPartialDescription(stock, contractor) : string.Empty) : (contestant != null ? GetPartialDescription(contestant) : string.Empty) + " " + (stock != null ? GetPartialDescription(stock, contractor) : string.Empty);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="eventEntry">The event entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <param name="contestant">The contestant.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.EventEntry eventEntry, Data.Local.Entity.CompetitionEvent competitionEvent, SsStock stock, SsContractor contractor, Data.Local.Entity.Member contestant)
        {
            if (eventEntry == null)
            {
                return NotInLocalDatabaseString;
            }
            // The layout matches the downloaded entry label. Stock is checked for null here, but
            // the contractor may be null.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3} {4} {5}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, eventEntry.GoPosition, contestant != null ? GetPartialDescription(contestant) : string.Empty, stock != null ? GetPartialDescription(stock, contractor) : string.Empty) : (contestant != null ? GetPartialDescription(contestant) : string.Empty) + " " + (stock != null ? GetPartialDescription(stock, contractor) : string.Empty);
        }
        #endregion

        #region " History Descriptions "

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rerideHistory">The reride history.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(RerideHistory rerideHistory, CompetitionEvent competitionEvent, DlStock stock, DlContractor contractor)
        {
            if (rerideHistory == null)
            {
                return NotInDownloadString;
            }
            // History labels add the position and "On" before the stock, as in "BB Go 2 Position 3
            // On ...".
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3} On {4}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, rerideHistory.GoPosition, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="rerideHistory">The reride history.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.RerideHistory rerideHistory, Data.Local.Entity.CompetitionEvent competitionEvent, SsStock stock, SsContractor contractor)
        {
            if (rerideHistory == null)
            {
                return NotInLocalDatabaseString;
            }
            // This uses the same "Position N On stock" layout as the downloaded history label.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3} On {4}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, rerideHistory.GoPosition, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }
        #endregion

        #region " Result Description "

        /// <summary>
        /// Gets the partial description.
        /// </summary>
        /// <param name="ride">The ride.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <param name="contestant">The contestant.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(RideResult ride, CompetitionEvent competitionEvent, DlStock stock, DlContractor contractor, Member contestant)
        {
            if (ride == null)
            {
                return NotInDownloadString;
            }
            // With a competition event, this downloaded result label has no contestant or stock,
            // only the bracket, event, go and position.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, ride.GoPosition) : (contestant != null ? GetPartialDescription(contestant) : string.Empty) + " " + GetPartialDescription(stock, contractor);
        }

        /// <summary>
        /// Gets the partial description.
        /// </summary>
        /// <param name="ride">The ride.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <param name="contestant">The contestant.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.RideResult ride, Data.Local.Entity.CompetitionEvent competitionEvent, SsStock stock, SsContractor contractor, Data.Local.Entity.Member contestant)
        {
            if (ride == null)
            {
                return NotInLocalDatabaseString;
            }
            // Unlike the downloaded result label, this local one appends the contestant after the
            // position when a competition event is present.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} Position {3} {4}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, ride.GoPosition, contestant != null ? GetPartialDescription(contestant) : string.Empty) : (contestant != null ? GetPartialDescription(contestant) : string.Empty) + " " + GetPartialDescription(stock, contractor);
        }
        #endregion

        #region " Exhibition Description "

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="exhibitEntry">The exhibit entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(ExhibitEntry exhibitEntry, CompetitionEvent competitionEvent, DlStock stock, DlContractor contractor)
        {
            if(exhibitEntry == null)
            {
                return NotInDownloadString;
            }
            // An exhibition label has no position. It is the event header followed by the stock
            // label.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} {3}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }

        /// <summary>
        /// Get the String for the partial description.
        /// </summary>
        /// <param name="exhibitEntry">The exhibit entry.</param>
        /// <param name="competitionEvent">The competition event.</param>
        /// <param name="stock">The stock.</param>
        /// <param name="contractor">The contractor.</param>
        /// <returns>String or Not Available</returns>
        public static string GetPartialDescription(Data.Local.Entity.ExhibitEntry exhibitEntry, Data.Local.Entity.CompetitionEvent competitionEvent, SsStock stock, SsContractor contractor)
        {
            if(exhibitEntry == null)
            {
                return NotInLocalDatabaseString;
            }
            // This matches the downloaded exhibition layout and uses the local stock and
            // contractor overloads.
            return competitionEvent != null ? string.Format("{0}{1} Go {2} {3}", competitionEvent.BracketId > 0 ? "Bracket " + competitionEvent.BracketId + " " : string.Empty, competitionEvent.EventId.GetEventCode(), competitionEvent.GoNumber, GetPartialDescription(stock, contractor)) : GetPartialDescription(stock, contractor);
        }
        #endregion
    }
}
