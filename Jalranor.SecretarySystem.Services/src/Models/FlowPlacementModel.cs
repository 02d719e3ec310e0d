/*
 * Gives flow rules from two entity types a single shape: advancement type, fill order, placement
 * type, back-to-back flag and advance values. One constructor copies a flow override row,
 * including its flow number, source bracket, position and destination fields. The other copies a
 * competition flow and, beyond the shared rule fields, sets only CompetitionFlowId. Consumers can
 * tell the two apart because CompetitionFlowId is null only for override rows.
 */
using Gt = Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;
using System;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class FlowPlacementModel
    {
        public Int32? CompetitionFlowId { get; set; }
        public Int32 RodeoId { get; set; }
        public Int32 FlowNumber { get; set; }

        public BracketAdvanceType AdvancementType { get; set; }
        public OrderOfFillType FillOrder { get; set; }
        public PlacementType PlacementType { get; set; }
        public Boolean BackToBack { get; set; }
        public Int32 AdvanceTopN { get; set; }
        public decimal AdvanceValue { get; set; }

        public Int32? SourceBracketId { get; set; }

        public Int32? Place { get; set; }

        // The following values are only used by flow override rows:

        public Int32? DestinationBracketId { get; set; }
        public Int32? DestinationPosition { get; set; }
        public Int32? DestinationTotalEntries { get; set; }

        /// <summary>
        /// A missing flow number becomes 0. The row's Position is stored as Place, and
        /// CompetitionFlowId stays null.
        /// </summary>
        public FlowPlacementModel(Gt.CompetitionEventFlowOverride cef)
        {
            RodeoId = cef.RodeoId;
            FlowNumber = cef.FlowNumber.GetValueOrDefault();
            AdvancementType = cef.AdvancementType;
            FillOrder = cef.FillOrder;
            PlacementType = cef.PlacementType;
            BackToBack = cef.BackToBack;
            AdvanceTopN = cef.AdvanceTopN;
            AdvanceValue = cef.AdvanceValue;
            SourceBracketId = cef.SourceBracketId;
            Place = cef.Position;
            DestinationBracketId = cef.DestinationBracketId;
            DestinationPosition = cef.DestinationPosition;
            DestinationTotalEntries = cef.DestinationTotalEntries;
        }

        /// <summary>
        /// FlowNumber stays 0, and SourceBracketId, Place and the three destination fields stay
        /// null, since this entity supplies none of them.
        /// </summary>
        public FlowPlacementModel(Gt.CompetitionFlow cf)
        {
            CompetitionFlowId = cf.CompetitionFlowId;
            RodeoId = cf.RodeoId;
            AdvancementType = cf.AdvancementType;
            FillOrder = cf.FillOrder;
            PlacementType = cf.PlacementType;
            BackToBack = cf.BackToBack;
            AdvanceTopN = cf.AdvanceTopN;
            AdvanceValue = cf.AdvanceValue;
        }
    }
}
