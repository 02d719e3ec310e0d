/*
 * Loads the points line items for a rodeo's selected competition events and builds the
 * per-contestant display text for standings rows. GetPoints gathers the stock for the selected
 * events, including reride stock, and asks PointsService for the line items. It formats each item
 * through SetPointsLineItemModelResults and puts the results into PointsList. It then raises
 * change notifications and resets the ride edit fields, reporting progress and errors through
 * Message and MessageTextStyle. SetStandingModelResults rebuilds four parallel display lists on a
 * StandingModel from its ride codes, turnouts, reride flags and scores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using FontAwesome.WPF.Converters;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Converters;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Client.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>
	{
		#region Methods

		/// <summary>
		/// Returns true when points load; returns false when the rodeo or event selection is
		/// missing, or when any step throws.
		/// </summary>
		private async Task<bool> GetPoints(int rodeoId, List<int> selectedCompetitionEventIds)
		{
			Message = string.Empty;

			try
			{
				Message = "Loading Points...";
				MessageTextStyle = "HeaderDetailSuccess";
				// The list is cleared before the inputs are checked, so a rejected or failed call
				// also leaves it empty.
				PointsList.Clear();

				// For example, a rodeoId of 0 gives "Please select a Rodeo", while a positive
				// rodeoId with no events gives the event, go and performance prompt.
				if (rodeoId > 0 && selectedCompetitionEventIds != null && selectedCompetitionEventIds.Any())
				{
					var stockList = await StockService.GetByCompetitionEventAsync(selectedCompetitionEventIds);
					// Reride stock is appended so that the points service gets both regular and
					// reride stock in one list.
					stockList.AddRange(await StockService.GetRerideStockByCompetitionEventAsync(selectedCompetitionEventIds));

					var pims = await PointsService.GetPoints(selectedCompetitionEventIds, stockList);

					if (pims != null && pims.Count > 0)
					{
						// Each item is formatted before it is added, so the bound list only
						// receives formatted items.
						foreach (var plim in pims)
							SetPointsLineItemModelResults(plim);

						PointsList.AddRange(pims);
					}
				}
				else
				{
					Message = $"Please select {(rodeoId == 0 ? "a Rodeo" : "an Event, Go and Performance")}";
					MessageTextStyle = "HeaderDetailDanger";

					return false;
				}

				NotifyOfPropertyChange(() => PointsList);
				// Refreshing the default view makes any sort, filter or grouping on it apply to
				// the new items.
				CollectionViewSource.GetDefaultView(this.PointsList).Refresh();

				NotifyOfPropertyChange(() => PointsDataHasTeams);
				NotifyOfPropertyChange(() => SelectedEventIds);
				NotifyOfPropertyChange(() => SelectedBrackets);
				NotifyOfPropertyChange(() => SelectedGos);
				NotifyOfPropertyChange(() => ShowRerideButton);
				NotifyOfPropertyChange(() => RemoveLabel);
				NotifyOfPropertyChange(() => ShowBuckoffButton);
				NotifyOfPropertyChange(() => ShowTurnoutButton);
				NotifyOfPropertyChange(() => ScoreOrTimeTitle);
				NotifyOfPropertyChange(() => SelectedCompetitions);
				NotifyOfPropertyChange(() => SelectedCompetitionEvents);
				NotifyOfPropertyChange(() => SelectedCompetitionEventIds);
				NotifyOfPropertyChange(() => ShowTotalScoreCheckbox);

				// The edit fields are reset only after the new list is in place, and then focus
				// moves to ElementNameToFocus.
				this.ClearRideEditFields(true);

				FocusManager.SetFocus(this, this.ElementNameToFocus);

				// On success this replaces the "Loading Points..." text with nothing.
				Message = string.Empty;
			}
			catch(Exception ex)
			{
				// The same trimmed message is shown to the user and logged against RodeoId.
				Message = $"Error loading Points: {StringUtil.SafeTrim(ex.Message)}";
				MessageTextStyle = "HeaderDetailDanger";
				LoggerService.Instance.Log(LogLevel.Error, $"Error loading Points: {StringUtil.SafeTrim(ex.Message)}", this.RodeoId);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns at once for a null model; otherwise the four lists are replaced rather than
		/// appended to, so calling it again does not duplicate entries, and a row with no
		/// contestant events ends up with four empty lists.
		/// </summary>
		private void SetStandingModelResults(StandingModel plim)
		{
			if (plim == null)
				return;

			var converter = new GivenNameConverter();

			plim.ContestantNameList = new List<PointsLineItemElementModel<string>>();
			plim.ContestantNumberList = new List<PointsLineItemElementModel<string>>();
			plim.ContestantGoResultList = new List<PointsLineItemElementModel<string>>();
			plim.ContestantAverageResultList = new List<PointsLineItemElementModel<string>>();

			if (plim.ContestantEvents != null && plim.ContestantEvents.Any())
			{
				// These two values describe the whole row, so a single turnout or reride changes
				// the text shown for every contestant in it.
				var goHasTurnout = plim.Turnouts?.Count(x => x.Value != null && x.Value.TurnoutCodeId != TurnoutCodeIds.Unknown) ?? 0;
				var goHasReride = plim.Rerides?.Any(x => x.Value) ?? false;
				var go = 0;

				// With DecimalPrecision 2 the format is "0.00", so 71.5 shows as "71.50"; with 0
				// or less it is "0", which shows whole numbers.
				var decPrecString = this.DecimalPrecision > 0
					? "0." + "".PadRight(this.DecimalPrecision, '0')
					: "0";

				foreach (var contEvent in plim.ContestantEvents.OrderBy(ce => ce.EventId))
				{
					// go starts at 1 for the first contestant in EventId order, and only that
					// contestant shows the go score, average or reride text.
					go++;

					// A contestant with no matching member gets an empty name.
					var member = plim.Team?.Members?.FirstOrDefault(x => x.MemberId == contEvent.MemberId).Member;
					var contestantCompeted = plim.RideCodes?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value.HasValue && x.Value.Value == RideCodeIds.Competed) > 0;
					// A DQ here means any ride code other than Competed, RerideDeclined, NotRideNR
					// or Reride.
					var hasDQRideCode = plim.RideCodes?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value.HasValue && x.Value.Value != RideCodeIds.Competed && x.Value.Value != RideCodeIds.RerideDeclined && x.Value.Value != RideCodeIds.Competed && x.Value.Value != RideCodeIds.NotRideNR && x.Value.Value != RideCodeIds.Reride) > 0;
					// RerideDeclined is treated as an injury.
					var hasInjury = plim.RideCodes?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value.HasValue && x.Value.Value == RideCodeIds.RerideDeclined) > 0;
					var hasReride = plim.RideCodes?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value.HasValue && x.Value.Value == RideCodeIds.Reride) > 0;
					var hasTurnoutAffectsPayout = plim.Turnouts?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value != null && x.Value.TurnoutCodeId != TurnoutCodeIds.Unknown && x.Value.AdjustsPayoff) > 0;
					// The go result picks the first case that holds: a row turnout shows this
					// contestant's turnout code only if it adjusts payoff, otherwise blank; with
					// no row reride, a DQ or injury shows that ride code from RideCodesReference;
					// a row reride shows "Reride Scheduled" on the first contestant; otherwise a
					// positive GoScoreOrTime shows on the first contestant only. The average shows
					// as AverageTotal/NumberAverageScores, for example "142.50/2", only on the
					// first contestant and only when the row has no turnout or reride.
					var hasTurnoutNotAffectsPayout = plim.Turnouts?.Count(x => x.Key.MemberId == contEvent.MemberId && x.Value != null && x.Value.TurnoutCodeId != TurnoutCodeIds.Unknown && x.Value.AdjustsPayoff == false) > 0;

					// Name
					plim.ContestantNameList.Add(new PointsLineItemElementModel<string>()
					{
						Element = member == null
							? string.Empty
							: (string) converter.Convert(member, typeof(Member), null, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty,
						Competed = contestantCompeted,
						HasDQRideCode = hasDQRideCode,
						HasInjury = hasInjury,
						HasReride = hasReride,
						HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
						HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout,
					});

					// Number
					plim.ContestantNumberList.Add(new PointsLineItemElementModel<string>()
					{
						Element = contEvent.ContestantNumber.ToString(),
						Competed = contestantCompeted,
						HasDQRideCode = hasDQRideCode,
						HasInjury = hasInjury,
						HasReride = hasReride,
						HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
						HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout,
					});

					// Go Results
					plim.ContestantGoResultList.Add(new PointsLineItemElementModel<string>()
					{
						Element = goHasTurnout > 0
							? (hasTurnoutAffectsPayout
								? StringUtil.SafeTrim(plim.Turnouts.FirstOrDefault(t => t.Key.MemberId == contEvent.MemberId && t.Value != null && t.Value.TurnoutCodeId != TurnoutCodeIds.Unknown).Value.Code)
								: string.Empty)
							: (!goHasReride && (hasDQRideCode || hasInjury)
								? RideCodesReference.FirstOrDefault(rc => rc.RideCodeId == plim.RideCodes?.FirstOrDefault(x => x.Key.MemberId == contEvent.MemberId && x.Value.HasValue).Value.Value).Code
								: (goHasReride
									? (go <= 1 ? "Reride Scheduled" : string.Empty)
									: (plim.GoScoreOrTime ?? 0) > 0
										? (go == 1 ? plim.GoScoreOrTime?.ToString(decPrecString) : string.Empty)
										: string.Empty)),
						Competed = contestantCompeted,
						HasDQRideCode = hasDQRideCode,
						HasInjury = hasInjury,
						HasReride = hasReride,
						HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
						HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout,
					});

					// Calc Results
					plim.ContestantAverageResultList.Add(new PointsLineItemElementModel<string>()
					{
						Element = goHasTurnout > 0 || goHasReride
							? string.Empty
							: (plim.AverageTotal.HasValue && (plim.NumberAverageScores ?? 0) > 0)
								? (go == 1 ? $"{plim.AverageTotal?.ToString(decPrecString)}/{plim.NumberAverageScores}" : string.Empty)
								: string.Empty,
						Competed = contestantCompeted,
						HasDQRideCode = hasDQRideCode,
						HasInjury = hasInjury,
						HasReride = hasReride,
						HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
						HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout,
					});
				}
			}
		}
		#endregion

	}
}
