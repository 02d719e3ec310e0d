/*
 * Declines the selected entry's pending reride, reloads the points list, and recalculates payoffs
 * and standings so the screen reflects the rejection. The selected row is remembered by its
 * position in PointsList before the reload and selected again at that position afterwards. Code
 * lists are then reset and the editability bindings are re-read. IsSaving covers the whole
 * sequence.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Validation;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>
    {
        #region HandleReRide

        private async Task<bool> HandleReRide()
        {
            // The finally block clears IsSaving even when the decline or the reload throws; in
            // that case the exception propagates and no value is returned.
            IsSaving = true;
            try
            {
                RejectingReride = true;

                RejectRerideButtonVisible = CompleteRerideButtonVisible = false;
                RideCodeListDisabled = false;

                await RerideService.DeclineReride(SelectedItem.RerideHistories);
                // The row is restored by position, not by object; for example, if the entry was at
                // index 3, row 3 of the reloaded list is selected again.
                var val = SelectedItem == null ? default(int?) : PointsList.IndexOf(SelectedItem);

                await ActualLoadData(true, true, true, false, false);

                Message = "Reride rejected";
                MessageTextStyle = "HeaderDetailSuccess";

                // Payoffs are recalculated after the reload so they use the data without the
                // reride, and standings are refreshed only after that.
                await CalculatePayoffs();
                RefreshStandings();
                NotifyOfPropertyChange(() => PointsList);
                if (val.HasValue)
                {
                    SetSelectedItem(PointsList[val.Value], false);
                }
                // Need to refresh the ICollectionView which is bound to PointsList, in case something changed which would affect the sorting
                CollectionViewSource.GetDefaultView(PointsList).Refresh();

                NotifyOfPropertyChange(() => SelectedItem.ContestantEvents);
                NotifyOfPropertyChange(() => SelectedItem.DistinctStockList);
                // Hiding both code lists and clearing their selections leaves no turnout or reride
                // code chosen for the row.
                TurnoutCodeListVisible = false;
                RerideCodeListVisible = false;
                SelectedTurnoutCode = null;
                SelectedRerideCode = null;
                NotifyOfPropertyChange(() => SelectedRideCode);
                NotifyOfPropertyChange(() => ScoresAreEditable);
                NotifyOfPropertyChange(() => StockScoresAreEditable);
                NotifyOfPropertyChange(() => TotalScoreEditable);

                // Only the first reride history's EventEntryId is logged.
                LoggerService.Instance.Log(LogLevel.Debug, $"Reject Reride successfully rejected for eventEntryId {SelectedItem.RerideHistories.First().EventEntryId}", rodeoId: RodeoId);

                FocusManager.SetFocus(this, ElementNameToFocus);
                return true;
            }
            finally
            {
                IsSaving = false;
            }
        }

        #endregion // HandleReRide
    }
}
