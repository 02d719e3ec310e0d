/*
 * Sets up the points maintenance screen and keeps its ride code selections in step with the
 * selected points line. Initialization recreates the bound collections, raises change
 * notifications for them, then loads the code lookups and settings. ApplySelectedRideCode runs
 * after a boolean task finishes and sets the ride, reride and turnout selections from the selected
 * item's first ride. The Matches predicates compare lookup entries with that first ride or event
 * entry.
 */
using Microsoft.Reporting.WinForms;
using Jalranor.Common;
using Jalranor.Common.Enum;
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Linq;
using Jalranor.SecretarySystem.Client.Models;
using System.Collections.ObjectModel;
using System.Data;
using Jalranor.SecretarySystem.Client.Services;
using System.Windows.Data;
using System.ComponentModel;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.Common.Util;
using DataTable = System.Data.DataTable;
using Jalranor.SecretarySystem.Client.Events;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>, IDataErrorInfo
    {
        private async System.Threading.Tasks.Task CheckRealTimeScoring()
        {
            // UseRealTimeScoring is true only when the lookup succeeds and its string parses to
            // true. A failed lookup leaves it false.
            var rtResult = await UserSettingService.GetUserSetting(UserSettingType.UseRealTimeScoring, "");
            UseRealTimeScoring = rtResult.Success && StringUtil.DoBoolParseFromString(rtResult.Result);
        }

        protected virtual async Task OnInitializeAsync()
        {
            // New collection instances replace any earlier ones, so the notifications that follow
            // make bindings switch to the empty lists before the lookups below fill them.
            RideCodes = new BindableCollection<SelectionModelBase<RideCodeIds>>();
            RerideCodes = new BindableCollection<SelectionModelBase<RerideCodeIds>>();
            TurnoutCodes = new BindableCollection<SelectionModelBase<TurnoutCodeIds>>();
            PointsList = new BindableCollection<PointsLineItemModel>();
            StandingList = new ObservableCollection<StandingModel>();
            AvailableStock = new BindableCollection<StockModel>();
            NotifyOfPropertyChange(() => PointsList);
            CollectionViewSource.GetDefaultView(PointsList).Refresh();
            NotifyOfPropertyChange(() => PointsDataHasTeams);
            NotifyOfPropertyChange(() => StandingList);
            CollectionViewSource.GetDefaultView(StandingList).Refresh();
            NotifyOfPropertyChange(() => StandingsDataHasTeams);

            Title = "Points Maintenance";

            GetRideCodes();
            GetRerideCodes();
            GetTurnoutCodes();
            GetPenaltyTypes(null);
            SetSelectedItem(null, true);
            
            Message = string.Empty;

            PopulateComputeAverageFromEvent();
            
            var exportPath = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.PrintLegendPath);
            // A null setting result leaves the export path empty rather than null.
            _exportPath = exportPath != null ? exportPath.Result : string.Empty;
        }

        private void NotifySelectedRideCodeChanged()
        {
            NotifyOfPropertyChange(() => SelectedRideCode);
        }

        private void ApplySelectedRideCode(
            Task<bool>
                x)
        {
            // The current selection is kept only when the task returned true and the first ride is
            // a reride. Every other case, including a missing item or ride, resets the selection.
            if (!(x.Result && SelectedItem?.FirstRide != null && SelectedItem.FirstRide.RideCodeId == RideCodeIds.Reride))
            {
                // With no first ride this looks for the Unknown entry, so the selection may become
                // null if no such entry exists.
                SelectedRideCode = RideCodes.FirstOrDefault(y => y.SelectionItem == (SelectedItem?.FirstRide?.RideCodeId ?? RideCodeIds.Unknown));
                SelectedRerideCode = null;
                SelectedTurnoutCode = null;
            }

            // These read the backing field, so they reflect the selection just made above. For
            // example, a Turnout code shows the turnout list and hides the reride list.
            TurnoutCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.Turnout;
            RerideCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.Reride;
            // The turnout selection is cleared on both branches.
            SelectedTurnoutCode = null;
            NotifyOfPropertyChange(() => ScoresAreEditable);
            NotifyOfPropertyChange(() => StockScoresAreEditable);
            NotifyOfPropertyChange(() => TotalScoreEditable);
        }

        private bool MatchesCurrentRideCode(SelectionModelBase<RideCodeIds> y)
        {
            return y.SelectionItem == (SelectedItem?.FirstRide?.RideCodeId ?? RideCodeIds.Unknown);
        }

        private bool MatchesFirstRideCode(
            SelectionModelBase<RideCodeIds>
                x)
        {
            // Unlike MatchesCurrentRideCode, this has no null fallback, so SelectedItem and its
            // FirstRide must be set.
            return x.SelectionItem == SelectedItem.FirstRide.RideCodeId;
        }

        private bool MatchesFirstTurnoutCode(
            SelectionModelBase<TurnoutCodeIds>
                x)
        {
            return x.SelectionItem == SelectedItem.FirstEventEntry.TurnoutCodeId;
        }

        private bool MatchesFirstRerideCode(
            SelectionModelBase<RerideCodeIds>
                x)
        {
            return x.SelectionItem == SelectedItem.FirstRide.RerideCodeId;
        }

        private bool IsSelectedRerideCode(
            RerideCode
                x)
        {
            // With no reride code selected, or with Unknown selected, the comparison target is 0.
            // For example, a null SelectedRerideCode matches only an entity whose code casts to 0.
            return (int)x.RerideCodeId == (SelectedRerideCode != null && SelectedRerideCode.SelectionItem != RerideCodeIds.Unknown ? (int)SelectedRerideCode.SelectionItem : 0);
        }
    }
}
