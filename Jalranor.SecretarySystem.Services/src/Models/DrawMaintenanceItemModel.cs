/*
 * Builds one row of a stock draw view from either contestant event entries or a reride entry,
 * exposing stock, contractor, position and turnout details with change notifications on its
 * display fields. Each FillObject overload sets EntryType, appends entry ids to ItemIds, supplies
 * the contestants, and looks up stock details by id in the given StockModel list, falling back to
 * the entity's loaded Stock where that overload does so. Turnout and ride codes feed three derived
 * flags that say whether there was a turnout and whether it changes payout. When the list is null,
 * empty or lacks the id, the lookups return empty strings or leave the tag number unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class DrawMaintenanceItemModel : PropertyChangedBase {
    private string _stockName;
    private int _stockNumber;
    private string _stockBrand;
    private string _contractorName;
    private string _position;
    private string _contractorInitials;
    private List<ContestantEvent> _contestantList;
    private int? _stockId;
    private int _tagNumber;

    /// <summary>
    /// Created lazily so callers can add to it without a null check. A null assigned through the
    /// setter is replaced by a new list on the next read.
    /// </summary>
    public List<ContestantEvent> ContestantList {
      get {
        if (this._contestantList == null) {
          this._contestantList = new List<ContestantEvent>();
        }

        return this._contestantList;
      }
      set { this._contestantList = value; }
    }

    public string Position {
      get { return this._position; }
      set {
        this._position = value;
        NotifyOfPropertyChange(nameof(Position));
      }
    }

    public string StockName {
      get { return this._stockName; }
      set {
        this._stockName = value;
        NotifyOfPropertyChange(nameof(StockName));
      }
    }

    public int StockNumber {
      get { return this._stockNumber; }
      set {
        this._stockNumber = value;
        NotifyOfPropertyChange(nameof(StockNumber));
      }
    }

    public int TagNumber {
      get { return this._tagNumber; }
      set {
        this._tagNumber = value;
        NotifyOfPropertyChange(nameof(TagNumber));
      }
    }

    public string ContractorInitials {
      get { return this._contractorInitials; }
      set {
        this._contractorInitials = value;
        NotifyOfPropertyChange(nameof(ContractorInitials));
      }
    }

    public string ContractorName {
      get { return this._contractorName; }
      set {
        this._contractorName = value;
        NotifyOfPropertyChange(nameof(ContractorName));
      }
    }

    public string DeliveryCode { get; set; }

    public string StockBrand {
      get { return this._stockBrand; }
      set {
        this._stockBrand = value;
        NotifyOfPropertyChange(nameof(StockBrand));
      }
    }

    public int? StockId {
      get { return this._stockId; }
      set {
        this._stockId = value;
        NotifyOfPropertyChange(nameof(StockId));
        // StockIdPopulated is derived from StockId, so its change is announced together with it.
        NotifyOfPropertyChange(nameof(StockIdPopulated));
      }
    }

    public bool IsTempReride { get; set; }
    public StockEntryType EntryType { get; set; }

    public TurnoutCode Turnout { get; set; }
    public RideCode RideData { get; set; }
    public int UsageCount { get; set; }

    /// <summary>
    /// True when there is neither a known turnout code nor a ride coded NotRideNR or BareHand. A
    /// Turnout whose code is Unknown counts as no turnout.
    /// </summary>
    public bool HasNoTurnout => !((this.Turnout != null && this.Turnout.TurnoutCodeId != TurnoutCodeIds.Unknown)
                     || (this.RideData != null
                         && (this.RideData.RideCodeId == RideCodeIds.NotRideNR
                             || this.RideData.RideCodeId == RideCodeIds.BareHand)));

    /// <summary>
    /// Needs a known turnout code whose AdjustsPayoff is set. Ride codes do not count here.
    /// </summary>
    public bool HasTurnoutAffectsPayout => this.Turnout != null && this.Turnout.TurnoutCodeId != TurnoutCodeIds.Unknown && this.Turnout.AdjustsPayoff;
    /// <summary>
    /// True for a known turnout that does not adjust payoff, or for a NotRideNR or BareHand ride
    /// code. This holds even when a payout-adjusting turnout is also present, so this flag and
    /// HasTurnoutAffectsPayout can both be true.
    /// </summary>
    public bool HasTurnoutNotAffectsPayout => (this.Turnout != null && this.Turnout.TurnoutCodeId != TurnoutCodeIds.Unknown && !this.Turnout.AdjustsPayoff)
                                             || (this.RideData != null
                                                 && (this.RideData.RideCodeId == RideCodeIds.NotRideNR
                                                     || this.RideData.RideCodeId == RideCodeIds.BareHand));
    /// <summary>
    /// A null StockId compares as false, so null, zero and negative ids all give false.
    /// </summary>
    public bool StockIdPopulated => this.StockId > 0;
    /// <summary>
    /// Backing list for ItemIds, which creates it on first read.
    /// </summary>
    public List<int> _itemIds { get; set; }

    public List<int> ItemIds {
      get {
        if (this._itemIds == null) {
          this._itemIds = new List<int>();
        }

        return this._itemIds;
      }
      set { this._itemIds = value; }
    }

    /// <summary>
    /// Fills the row from a group of entries: the id of every entry goes to ItemIds, the contestant
    /// list is taken as given, and position, stock and tag come from the first entry. evtEntries
    /// must hold at least one item, because First throws on an empty list.
    /// </summary>
    public void FillObject(List<EventEntry> evtEntries, List<ContestantEvent> contestantEvents, ICollection<StockModel> stockList, List<RideResult> rides) {
      this.EntryType = StockEntryType.ContestantEntry;
      foreach (EventEntry entry in evtEntries) {
        // Appends to any ids already present, so filling the same item twice accumulates ids.
        this.ItemIds.Add(entry.EventEntryId);
      }
      this.ContestantList = contestantEvents;

      EventEntry evtEntry = evtEntries.First();

      this.Position = evtEntry.CompetitionPosition.ToString();
      if (evtEntry.Stock != null) {
        // Name and brand prefer the StockModel list and fall back to the loaded Stock entity when
        // the lookup returns empty.
        this.StockName = this.GetStockName(evtEntry.StockId, stockList);
        if (string.IsNullOrEmpty(this.StockName))
          this.StockName = evtEntry.Stock.Name;
        if (evtEntry.Stock.Contractor != null) {
          this.ContractorInitials = evtEntry.Stock.Contractor.Initials;
          this.ContractorName = evtEntry.Stock.Contractor.Name;
        }
        string brand = this.GetStockBrand(evtEntry.StockId, stockList);
        this.StockBrand = string.IsNullOrEmpty(brand) ? evtEntry.Stock.Brand : brand;
        // The delivery code has no entity fallback, so it is empty when the stock is not in the
        // list.
        this.DeliveryCode = this.GetStockDelivery(evtEntry.StockId, stockList);
        if (evtEntry.StockId != null) {
          this.StockId = evtEntry.StockId.Value;
        }
      }
      // Runs even when no Stock entity is loaded, so a StockId found in the list still sets the
      // tag number.
      this.SetTagNumber(evtEntry.StockId, stockList);
      this.Turnout = evtEntry.TurnoutData;

      // Once any entry has a TurnoutCodeId, Turnout becomes the first turnout data that adjusts
      // payoff, otherwise the first turnout data of any kind, which can be null. For example,
      // entries with turnout A (no payoff effect) and turnout B (adjusts payoff) give B.
      if (evtEntries.Count > 1) {
        if (evtEntries.Where(x => x.TurnoutCodeId.HasValue).Any()) {
          this.Turnout = evtEntries.Where(x => x.TurnoutData != null && x.TurnoutData.AdjustsPayoff).Select(x => x.TurnoutData).FirstOrDefault();
          if (this.Turnout == null) {
            this.Turnout = evtEntries.Where(x => x.TurnoutData != null).Select(x => x.TurnoutData).FirstOrDefault();
          }
        }
      }
      // Only the first ride result's code is used. A null or empty list clears RideData.
      this.RideData = (rides != null && rides.Count() > 0) ? rides.First().RideCode : null;
    }

    /// <summary>
    /// Names the row "Entry {index}" with a placeholder contestant appended to ContestantList.
    /// Unlike the first overload, the stock name has no entity fallback, the brand comes only from
    /// the loaded Stock, and the turnout is the first entry's alone.
    /// </summary>
    public void FillObject(List<EventEntry> evtEntries, int index, ICollection<StockModel> stockList, List<RideResult> rides) {
      this.EntryType = StockEntryType.ContestantEntry;
      ContestantEvent ce = new ContestantEvent();
      // For example, index 3 gives both FirstName and PublishName "Entry 3".
      ce.Member = new Member {FirstName = "Entry " + index, PublishName = "Entry " + index};

      foreach (EventEntry entry in evtEntries) {
        this.ItemIds.Add(entry.EventEntryId);
      }
      ContestantList.Add(ce);

      EventEntry evtEntry = evtEntries.First();

      this.Position = evtEntry.CompetitionPosition.ToString();
      if (evtEntry.Stock != null) {
        this.StockName = this.GetStockName(evtEntry.StockId, stockList);
        // As in the other overloads, a loaded stock without a contractor leaves the contractor
        // fields unset.
        if (evtEntry.Stock.Contractor != null) {
          this.ContractorInitials = evtEntry.Stock.Contractor.Initials;
          this.ContractorName = evtEntry.Stock.Contractor.Name;
        }
        this.StockBrand = evtEntry.Stock.Brand;
        this.DeliveryCode = this.GetStockDelivery(evtEntry.StockId, stockList);
        if (evtEntry.StockId != null) {
          this.StockId = evtEntry.StockId.Value;
        }
      }
      this.Turnout = evtEntry.TurnoutData;
      this.RideData = (rides != null && rides.Count() > 0) ? rides.First().RideCode : null;
      this.SetTagNumber(evtEntry.StockId, stockList);
    }

    /// <summary>
    /// Fills the row from a reride entry: one id, a placeholder contestant labelled with the reride
    /// number, and the stock details. Riding events are labelled "Reride: n" and any other event
    /// type "Extra: n". obj.CompetitionEvent and obj.Stock must be loaded, because both are read
    /// directly.
    /// </summary>
    public void FillObject(RerideEntry obj, ICollection<StockModel> stockList) {
      ContestantEvent ce = new ContestantEvent();
      this.EntryType = StockEntryType.RerideEntry;
      this.ItemIds.Add(obj.RerideEntryId);
      if (LegacyUtil.GetEventType(obj.CompetitionEvent.EventId) == EventType.Riding) {
        ce.Member = new Member {PublishName = "Reride: " + obj.RerideNumber};
        this.Position = "Reride: " + obj.RerideNumber;
      } else {
        ce.Member = new Member {PublishName = "Extra: " + obj.RerideNumber};
        this.Position = "Extra: " + obj.RerideNumber;
      }

      ContestantList.Add(ce);

      if (obj.Stock.Contractor != null) {
        this.ContractorInitials = obj.Stock.Contractor.Initials;
        this.ContractorName = obj.Stock.Contractor.Name;
      }
      this.StockBrand = obj.Stock.Brand;
      StockName = this.GetStockName(obj.StockId, stockList);
      DeliveryCode = this.GetStockDelivery(obj.StockId, stockList);
      // Set directly from the entry, so StockIdPopulated reflects it even when the stock is not in
      // the list.
      this.StockId = obj.StockId;
      this.SetTagNumber(obj.StockId, stockList);
      // Rerides carry no turnout, and RideData is left as it was.
      this.Turnout = null;
    }

    /// <summary>
    /// Leaves TagNumber unchanged, not zeroed, when the list is null or empty or does not contain
    /// the id.
    /// </summary>
    private void SetTagNumber(int? stockId, ICollection<StockModel> stockList) {
      if (stockList == null || !stockList.Any()) {
        return;
      }

      StockModel foundStock = stockList.FirstOrDefault(s => s.StockId == stockId);
      if (foundStock != null) {
        this.TagNumber = foundStock.AnimalNumber;
      }
    }

    /// <summary>
    /// GetStockName, GetStockBrand and GetStockDelivery share one pattern: an empty string when the
    /// list is null or empty or lacks the id, otherwise the field of the first matching stock.
    /// </summary>
    private string GetStockName(int? stockId, ICollection<StockModel> stockList) {
      if (stockList == null || !stockList.Any()) {
        return string.Empty;
      }

      StockModel foundStock = stockList.FirstOrDefault(s => s.StockId == stockId);
      if (foundStock != null) {
        return foundStock.Name;
      }

      return string.Empty;
    }

    private string GetStockBrand(int? stockId, ICollection<StockModel> stockList) {
      if (stockList == null || !stockList.Any()) {
        return string.Empty;
      }

      StockModel foundStock = stockList.FirstOrDefault(s => s.StockId == stockId);
      if (foundStock != null) {
        return foundStock.Brand;
      }

      return string.Empty;
    }

    private string GetStockDelivery(int? stockId, ICollection<StockModel> stockList) {
      if (stockList == null || !stockList.Any()) {
        return string.Empty;
      }

      StockModel foundStock = stockList.FirstOrDefault(s => s.StockId == stockId);
      if (foundStock != null) {
        return foundStock.DeliveryText;
      }

      return string.Empty;
    }
  }
}
