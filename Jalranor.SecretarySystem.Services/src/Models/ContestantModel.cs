/*
 * Holds an editable contestant record that raises Caliburn.Micro property-change notifications on
 * every property except TeamId. Member number, first name and last name carry Required data
 * annotations for validation. Setting the first, middle or last name rebuilds the derived Nickname
 * and PublishName through their own setters, so those notifications fire before the changed name's
 * own notification.
 */
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class ContestantModel : PropertyChangedBase {
    private StateIds _stateId;
    private Jalranor.SecretarySystem.Data.Local.Entity.CardLevel _cardLevel;
    private Jalranor.SecretarySystem.Data.Local.Entity.CardType _cardType;
    private Circuit _circuit;
    private int? _contestantNumber;
    private string _firstName;
    private string _lastName;
    private string _hometownCity;
    private StateIds _hometownState;
    private int? _memberId;
    private int _memberNumber;
    private string _middleName;
    private string _nickname;
    private string _suffix;
    private string _publishName;
    private int _rodeoId;

    public int RodeoId {
      get { return this._rodeoId; }
      set {
        this._rodeoId = value;
        NotifyOfPropertyChange(nameof(RodeoId));
      }
    }

    public int? MemberId {
      get { return this._memberId; }
      set {
        this._memberId = value;
        NotifyOfPropertyChange(nameof(MemberId));
      }
    }

    public Jalranor.SecretarySystem.Data.Local.Entity.CardType CardType {
      get { return this._cardType; }
      set {
        this._cardType = value;
        NotifyOfPropertyChange(nameof(CardType));
      }
    }

    public Jalranor.SecretarySystem.Data.Local.Entity.CardLevel CardLevel {
      get { return this._cardLevel; }
      set {
        this._cardLevel = value;
        NotifyOfPropertyChange(nameof(CardLevel));
      }
    }

    [Required(ErrorMessage = "Member Number is required")]
    public int MemberNumber {
      get { return this._memberNumber; }
      set {
        this._memberNumber = value;
        NotifyOfPropertyChange(nameof(MemberNumber));
      }
    }

    [Required(ErrorMessage = "First Name is required")]
    public string FirstName {
      get { return this._firstName; }
      set {
        this._firstName = value;
        // The new value is stored before the rebuild so the rebuild reads it. Listeners see
        // Nickname and PublishName change before FirstName.
        this.GenerateNameProperties();
        NotifyOfPropertyChange(nameof(FirstName));
      }
    }

    public string MiddleName {
      get { return this._middleName; }
      set {
        this._middleName = value;
        this.GenerateNameProperties();
        NotifyOfPropertyChange(nameof(MiddleName));
      }
    }

    [Required(ErrorMessage = "Last Name is required")]
    public string LastName {
      get { return this._lastName; }
      set {
        this._lastName = value;
        this.GenerateNameProperties();
        NotifyOfPropertyChange(nameof(LastName));
      }
    }

    /// <summary>
    /// Overwritten whenever a first, middle or last name is set, so a value assigned here lasts
    /// only until the next name change.
    /// </summary>
    public string Nickname {
      get { return this._nickname; }
      set {
        this._nickname = value;
        NotifyOfPropertyChange(nameof(Nickname));
      }
    }

    public string Suffix {
      get { return this._suffix; }
      set {
        this._suffix = value;
        NotifyOfPropertyChange(nameof(Suffix));
      }
    }

    /// <summary>
    /// Also overwritten on each name change. Changing Suffix alone does not rebuild it, so a new
    /// suffix appears only after the next name change.
    /// </summary>
    public string PublishName {
      get { return this._publishName; }
      set {
        this._publishName = value;
        NotifyOfPropertyChange(nameof(PublishName));
      }
    }

    public string HometownCity {
      get { return this._hometownCity; }
      set {
        this._hometownCity = value;
        NotifyOfPropertyChange(nameof(HometownCity));
      }
    }

    public StateIds HometownState {
      get { return this._hometownState; }
      set {
        this._hometownState = value;
        NotifyOfPropertyChange(nameof(HometownState));
      }
    }

    public Circuit Circuit {
      get { return this._circuit; }
      set {
        this._circuit = value;
        NotifyOfPropertyChange(nameof(Circuit));
      }
    }

    public int? ContestantNumber {
      get { return this._contestantNumber; }
      set {
        this._contestantNumber = value;
        NotifyOfPropertyChange(nameof(ContestantNumber));
      }
    }

    /// <summary>
    /// Plain auto-property, so unlike the other properties it raises no change notification.
    /// </summary>
    public int? TeamId { get; set; }

    /// <summary>
    /// Derives both name strings from the current values and assigns them through the public
    /// setters, so each one raises its own notification.
    /// </summary>
    private void GenerateNameProperties() {
      // The comma is added only when the last name exists and is not just whitespace.
      string commaAndSpace = !string.IsNullOrWhiteSpace(this.LastName) ? "," : "";
      // Last "Doe", First "Jan" and no middle name give "Doe, Jan " with a trailing space. With no
      // last name the result is " Jan ", because the space after the comma position is always
      // added.
      this.Nickname = this.LastName + commaAndSpace + " " + this.FirstName + " " + this.MiddleName;
      // Trim removes only outer spaces. First "Jan", no middle name, Last "Doe" and Suffix "Jr"
      // give "Jan  Doe Jr" with a double inner space.
      this.PublishName = $"{this.FirstName} {this.MiddleName} {this.LastName} {this.Suffix}".Trim();
    }
  }
}
