/*
 * Represents one animal of a stock contractor, optionally as placed at a rodeo, and turns its
 * assignments into display text. The constructor copies identity and contractor fields from a
 * Stock and rodeo placement fields from a RodeoStock; StockRepresentation builds a new Stock from
 * the model again. The assignment properties walk the four entry collections in one fixed order
 * (event, reride, exhibit, reride history) and skip any collection that is null or empty. Nothing
 * in this class sets the entry collections, AttachedToRodeo, HasParticipated or CreatedOrder.
 */
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Extensions;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class StockModel
    {
        public StockModel()
        {
        }
        /// <summary>
        /// Either argument may be null. A null stock leaves the identity fields at their defaults,
        /// and a null rodeoStock leaves RodeoId null.
        /// </summary>
        public StockModel(Stock stock, RodeoStock rodeoStock = null)
        {
            if (stock != null)
            {
                StockId = stock.StockId;
                // A stock with no contractor id gives 0 here, not null, even though ContractorId
                // is nullable.
                ContractorId = stock.ContractorId.GetValueOrDefault();
                Contractor = ContractorModel.FromEntity(stock.Contractor);
                AnimalTypeId = stock.AnimalTypeId;
                Name = stock.Name;
                Brand = stock.Brand;
                DeliveryType = stock.DeliveryType;
                Active = stock.Active;
            }

            if (rodeoStock != null)
            {
                RodeoId = rodeoStock.RodeoId;
                EventId = rodeoStock.EventId;
                Event = rodeoStock.Event;
                AnimalNumber = rodeoStock.TagNumber;
                InspectedStatus = rodeoStock.InspectedStatus;
            }
        }

        /// <summary>
        /// MemberwiseClone copies each field as it is, so the copy shares Contractor, Event and the
        /// entry lists with this model; adding to a list through one is visible through the other.
        /// </summary>
        public StockModel ShallowCopy()
        {
            return (StockModel)this.MemberwiseClone();
        }

        /// <summary>
        /// Builds a new Stock on every read, from the stock fields only. Rodeo placement and
        /// assignment data are not carried over, and the contractor is converted through GetEntity.
        /// </summary>
        public Stock StockRepresentation
        {
            get
            {
                return new Stock
                {
                    StockId = StockId,
                    ContractorId = ContractorId,
                    Contractor = Contractor.GetEntity(),
                    AnimalTypeId = AnimalTypeId,
                    Name = Name,
                    Brand = Brand,
                    DeliveryType = DeliveryType,
                    Active = Active
                };
            }
        }

        /// <summary>
        /// Empty when no contractor is attached; otherwise the contractor's name passed through
        /// SafeTrim.
        /// </summary>
        public string ContractorName
        {
            get
            {
                if (Contractor == null)
                {
                    return string.Empty;
                }

                return Contractor.Name.SafeTrim();
            }
        }

        public string ContractorInitials
        {
            get
            {
                if (Contractor == null)
                {
                    return string.Empty;
                }

                return Contractor.Initials.SafeTrim();
            }
        }

        public string DeliveryText
        {
            get
            {
                return DeliveryType.GetDescription();
            }
        }
        /// <summary>
        /// Joins a label for each non-empty collection with commas. For example, rerides and
        /// exhibit entries alone give "Reride, Exhibit Entry", and no entries at all give an empty
        /// string.
        /// </summary>
        public string CurrentlyAssignedTo
        {
            get
            {
                string result = string.Empty;
                if (EventEntries != null && EventEntries.Count > 0)
                {
                    result = "Event";
                }
                if (RerideEntries != null && RerideEntries.Count > 0)
                {
                    result += ((result == string.Empty) ? string.Empty : ", ") + "Reride";
                }
                if (ExhibitEntries != null && ExhibitEntries.Count > 0)
                {
                    result += ((result == string.Empty) ? string.Empty : ", ") + "Exhibit Entry";
                }
                if (RerideHistories != null && RerideHistories.Count > 0)
                {
                    result += ((result == string.Empty) ? string.Empty : ", ") + "Reride History";
                }
                return result;
            }
        }

        /// <summary>
        /// Produces one "Label - Competition" line per entry. Reride histories reach the
        /// competition through their EventEntry, and a null anywhere along these navigation paths
        /// makes the read throw NullReferenceException.
        /// </summary>
        public List <string> CurrentAssignmentList
        {
            get
            {
                List<string> assignmentList = new List<string>();
                if (EventEntries != null && EventEntries.Count > 0)
                {
                    assignmentList.AddRange(EventEntries.Select(x => string.Format("{0} - {1}", "Event", x.CompetitionEvent.Competition.Description.SafeTrim())).ToList());
                }
                if (RerideEntries != null && RerideEntries.Count > 0)
                {
                    assignmentList.AddRange(RerideEntries.Select(x => string.Format("{0} - {1}", "Reride", x.CompetitionEvent.Competition.Description.SafeTrim())).ToList());
                }
                if (ExhibitEntries != null && ExhibitEntries.Count > 0)
                {
                    assignmentList.AddRange(ExhibitEntries.Select(x => string.Format("{0} - {1}", "Exhibit Entry", x.CompetitionEvent.Competition.Description.SafeTrim())).ToList());
                }
                if (RerideHistories != null && RerideHistories.Count > 0)
                {
                    assignmentList.AddRange(RerideHistories.Select(x => string.Format("{0} - {1}", "Reride History", x.EventEntry.CompetitionEvent.Competition.Description.SafeTrim())).ToList());
                }
                return assignmentList;
            }
        }
        /// <summary>
        /// Walks the same collections in the same order as CurrentAssignmentList, so item i in both
        /// lists describes the same entry. For example, an event at position 3 gives "3" and reride
        /// 2 gives "Reride # 2".
        /// </summary>
        public List<string> CurrentAssignmentPositionList
        {
            get
            {
                List<string> assignmentList = new List<string>();
                if (EventEntries != null && EventEntries.Count > 0)
                {
                    assignmentList.AddRange(EventEntries.Select(x => string.Format("{0}", x.CompetitionPosition)).ToList());
                }
                if (RerideEntries != null && RerideEntries.Count > 0)
                {
                    assignmentList.AddRange(RerideEntries.Select(x => string.Format("Reride # {0}", x.RerideNumber)).ToList());
                }
                if (ExhibitEntries != null && ExhibitEntries.Count > 0)
                {
                    assignmentList.AddRange(ExhibitEntries.Select(x => string.Format("Exhibit # {0}", x.ExhibitNumber)).ToList());
                }
                if (RerideHistories != null && RerideHistories.Count > 0)
                {
                    assignmentList.AddRange(RerideHistories.Select(x => string.Format("# {0}", x.RandomNumber)).ToList());
                }

                return assignmentList;
            }
        }
        /// <summary>
        /// Combines both forms into one string per entry. For example, an event in competition
        /// "Short Go" at position 3 gives "Event - Short Go :#3".
        /// </summary>
        public List<string> CurrentAssignmentAndPositionList
        {
            get
            {
                List<string> assignmentList = new List<string>();
                if (EventEntries != null && EventEntries.Count > 0)
                {
                    assignmentList.AddRange(EventEntries.Select(x => string.Format("{0} - {1} :#{2}", "Event", x.CompetitionEvent.Competition.Description.SafeTrim(), x.CompetitionPosition)).ToList());
                }
                if (RerideEntries != null && RerideEntries.Count > 0)
                {
                    assignmentList.AddRange(RerideEntries.Select(x => string.Format("{0} - {1} :#{2}", "Reride", x.CompetitionEvent.Competition.Description.SafeTrim(), x.RerideNumber)).ToList());
                }
                if (ExhibitEntries != null && ExhibitEntries.Count > 0)
                {
                    assignmentList.AddRange(ExhibitEntries.Select(x => string.Format("{0} - {1} :#{2}", "Exhibit Entry", x.CompetitionEvent.Competition.Description.SafeTrim(), x.ExhibitNumber)).ToList());
                }
                if (RerideHistories != null && RerideHistories.Count > 0)
                {
                    assignmentList.AddRange(RerideHistories.Select(x => string.Format("{0} - {1} :#{2}", "Reride History", x.EventEntry.CompetitionEvent.Competition.Description.SafeTrim(), x.RandomNumber)).ToList());
                }
                return assignmentList;
            }
        }
        /// <summary>
        /// The constructor leaves this null unless it is given a RodeoStock.
        /// </summary>
        public int? RodeoId { get; set; }
        public int StockId { get; set; }

        public int? ContractorId { get; set; }

        public ContractorModel Contractor { get; set; }

        public AnimalTypeIds AnimalTypeId { get; set; }

        public string Name { get; set; }

        public string Brand { get; set; }

        public DeliveryType DeliveryType { get; set; }

        public bool Active { get; set; }

        public bool AttachedToRodeo { get; set; }
        public EventIds EventId { get; set; }
        public Event Event { get; set; }
        /// <summary>
        /// The constructor fills this from the RodeoStock's TagNumber.
        /// </summary>
        public int AnimalNumber { get; set; }

        public StockInspectedStatus InspectedStatus { get; set; }
        public bool HasParticipated { get; set; }
        public List<EventEntry> EventEntries { get; set; }
        public List<RerideEntry> RerideEntries { get; set; }
        public List<ExhibitEntry> ExhibitEntries { get; set; }
        public List<RerideHistory> RerideHistories { get; set; }
        public int CreatedOrder { get; set; }
	}
}
