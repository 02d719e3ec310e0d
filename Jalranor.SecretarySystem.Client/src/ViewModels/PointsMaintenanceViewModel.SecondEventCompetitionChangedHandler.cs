/*
 * Reacts to a change in the selected event, competition or both by refreshing settings taken from
 * the event, telling bound views which properties changed, and then reloading the screen's data.
 * The kind of change chosen decides how much is refreshed. Every path that passes the opening null
 * check ends in a call to LoadData with all four flags true.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>,
        IHandleWithTask<EventCompetitionChangedEvent>,
        IHandle<WarnOnNavigationEvent>
    {
        /// PointsMaintenanceViewModel
        /// PointsMaintenanceViewModel maintains points information 
        #region change management
        /// <summary>
        /// When the user selects a new Event, competition or both re-load the data
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task Handle(EventCompetitionChangedEvent message)
        {
            // With no current selection there is nothing to refresh or load, so the message is
            // ignored.
            if (EventCompetitionSelection == null)
                return;

            // When both event and competition changed, only the button and label properties are
            // notified before settings are refreshed and data reloads. The early return skips the
            // selection-list notifications below.
            if (message.Payload.ChangedSelection == EventCompetitionSelectionType.EventCompetition)
            {
                NotifyOfPropertyChange(() => ShowRerideButton);
                NotifyOfPropertyChange(() => RemoveLabel);
                NotifyOfPropertyChange(() => ShowBuckoffButton);
                NotifyOfPropertyChange(() => ShowTurnoutButton);


                // Ride codes, decimal precision, average computation and penalty types are all
                // recomputed from the newly selected event or events.
                GetRideCodes();
                PopulateDecimalPrecisionFromEvent();
                PopulateComputeAverageFromEvent();
                GetPenaltyTypes(SelectedEventIds);

                await LoadData(true, true, true, true);
                return;
            }

            // A competition-only change refreshes the same settings but, unlike the branch above,
            // falls through to the full set of notifications.
            if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Competition)
            {
                GetRideCodes();
                PopulateDecimalPrecisionFromEvent();
                PopulateComputeAverageFromEvent();
                GetPenaltyTypes(SelectedEventIds);
            }

            // Any other change type skips the settings refresh and only notifies and reloads.
            NotifyOfPropertyChange(() => SelectedEventIds);
            NotifyOfPropertyChange(() => SelectedBrackets);
            NotifyOfPropertyChange(() => SelectedGos);

            NotifyOfPropertyChange(() => ShowRerideButton);
            NotifyOfPropertyChange(() => RemoveLabel);
            NotifyOfPropertyChange(() => ShowBuckoffButton);
            NotifyOfPropertyChange(() => ShowTurnoutButton);

            NotifyOfPropertyChange(() => ElementNameToFocus);
            NotifyOfPropertyChange(() => ScoreOrTimeTitle);
            NotifyOfPropertyChange(() => SelectedCompetitions);
            NotifyOfPropertyChange(() => SelectedCompetitionEvents);
            NotifyOfPropertyChange(() => SelectedCompetitionEventIds);

            await LoadData(true, true, true, true);
        }
        #endregion
    }
}
