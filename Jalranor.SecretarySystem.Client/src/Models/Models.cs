/*
 * Two client model types. MemberEventModel pairs a local Member and Event entity with the current
 * TurnoutCode and RideCode, raising a Caliburn.Micro notification on each set.
 * PaymentMethodTypeModel is the generic EnumModel closed over PaymentMethodType, with nothing
 * added.
 */
using Caliburn.Micro;
using Microsoft.Reporting.WinForms;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Models {
	public class MemberEventModel : PropertyChangedBase {
		//For Entire Local Database For Applying
		private Member _member;
		public Member Member {
			get => _member;
			set { _member = value; NotifyOfPropertyChange(nameof(Member)); }
		}

		private Event _event;
		public Event Event {
			get => _event;
			set { _event = value; NotifyOfPropertyChange(nameof(Event)); }
		}

		private TurnoutCode _currentTurnout;
		public TurnoutCode CurrentTurnout {
			get => _currentTurnout;
			set { _currentTurnout = value; NotifyOfPropertyChange(nameof(CurrentTurnout)); }
		}

		private RideCode _currentRideCode;
		public RideCode CurrentRideCode {
			get => _currentRideCode;
			set { _currentRideCode = value; NotifyOfPropertyChange(nameof(CurrentRideCode)); }
		}
	}

	public class PaymentMethodTypeModel : EnumModel<PaymentMethodType> {
	}
}
