/*
 * Loads the points list for a rodeo's selected competition events. It gathers stock for those
 * events plus reride stock, asks the points service for line items built from that stock, sets
 * each item's results and replaces the contents of PointsList. Message and MessageTextStyle report
 * progress, a missing selection or a failure. The method returns true only on a successful load,
 * which also refreshes the list view, raises change notifications for dependent properties, clears
 * ride edit fields and moves focus.
 */
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>
	{
		/// <summary>
		/// PointsList is cleared before the inputs are checked, so an invalid selection or a
		/// failure leaves the grid empty.
		/// </summary>
		private async Task<bool> LoadData(int rodeoId, List<int> selectedCompetitionEventIds)
		{
			try
			{
				Message = string.Empty;
				Message = "Loading Points...";
				MessageTextStyle = "HeaderDetailSuccess";

				// Load information.
				PointsList.Clear();

				if (rodeoId > 0 && selectedCompetitionEventIds != null && selectedCompetitionEventIds.Any())
				{
					var rodeoStocks = await StockService.GetByCompetitionEventAsync(selectedCompetitionEventIds);
					// Reride stock is appended to the same list, so GetPoints receives both
					// regular and reride stock.
					rodeoStocks.AddRange(await StockService.GetRerideStockByCompetitionEventAsync(selectedCompetitionEventIds));
					var newPoints = await PointsService.GetPoints(selectedCompetitionEventIds, rodeoStocks);

					// A null or empty result leaves PointsList empty but still counts as a
					// successful load.
					if (newPoints?.Count > 0)
					{
						foreach (PointsLineItemModel pointsLineItemModel in newPoints)
						{
							SetPointsLineItemModelResults(pointsLineItemModel);
						}

						PointsList.AddRange(newPoints);
					}
				}
				else
				{
					// A rodeoId of 0 asks for a rodeo; a negative id, or a null or empty event
					// list, asks for the event, go and performance instead.
					Message = $"Please select {(rodeoId == 0 ? "a Rodeo" : "an Event, Go and Performance")}";
					MessageTextStyle = "HeaderDetailDanger";
					return await Task.FromResult(false);
				}

				// Update Property
				NotifyOfPropertyChange(() => PointsList);
				// Refreshing the default view makes any sorting, filtering or grouping on it apply
				// to the new items.
				CollectionViewSource.GetDefaultView(PointsList).Refresh();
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
				ClearRideEditFields(true);
				FocusManager.SetFocus(this, ElementNameToFocus);
			}
			catch (Exception exception)
			{
				Message = $"Error loading Points: {StringUtil.SafeTrim(exception.Message)}";
				MessageTextStyle = "HeaderDetailDanger";
				// The log entry uses the RodeoId property, not the rodeoId argument.
				LoggerService.Instance.Log(LogLevel.Error, $"Error loading Points: {StringUtil.SafeTrim(exception.Message)}", RodeoId);
				return await Task.FromResult(false);
			}

			// The loading message is cleared only here; the early-return and error paths keep
			// their own messages.
			Message = string.Empty;
			return await Task.FromResult(true);
		}
	}
}
