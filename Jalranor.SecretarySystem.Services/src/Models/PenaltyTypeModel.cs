/*
 * Describes one penalty option: its display text, enabled flag, penalty type, maximum count,
 * amount and the events it applies to. Each property reads and writes its private field directly,
 * with no validation or change notification.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models {
  public class PenaltyTypeModel {
    private string _displayText;
    private bool _isEnabled;
    private EventPenaltyTypeIds _penaltyType;
    private int _maxPenaltyCount;
    private decimal _penaltyAmount;
    private List<EventIds> _eventIds;

    public bool IsEnabled {
      get => this._isEnabled;
      set => this._isEnabled = value;
    }

    public EventPenaltyTypeIds PenaltyType {
      get => this._penaltyType;
      set => this._penaltyType = value;
    }

    public string DisplayText {
      get => this._displayText;
      set => this._displayText = value;
    }

    public int MaxPenaltyCount {
      get => this._maxPenaltyCount;
      set => this._maxPenaltyCount = value;
    }

    public decimal PenaltyAmount {
      get => this._penaltyAmount;
      set => this._penaltyAmount = value;
    }

    /// <summary>
    /// The list is held by reference, so a caller's later changes to it show here. It stays null
    /// until it is set.
    /// </summary>
    public List<EventIds> EventIds {
      get => this._eventIds;
      set => this._eventIds = value;
    }
  }
}
