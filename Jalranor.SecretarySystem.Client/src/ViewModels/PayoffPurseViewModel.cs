/*
 * Edits the purse and payoff amounts for the currently active event selection. The embedded
 * EventCompetitionSelection is limited to choosing events, with sections, gos and competitions
 * hidden. When an EventCompetitionChangedEvent arrives, LoadData fetches the configuration of the
 * selection's first event. UpdateButton then copies that configuration's amounts onto every event
 * in the selection, saves each one, and publishes UpdateStoredPayoffDataModel. Both leaving paths
 * switch to EventConfigurationViewModel.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PayoffPurseViewModel: ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        private EventConfiguration _selectedRodeoEvent;

        public PayoffPurseViewModel(IEventConfigurationService eventConfigurationService)
        {
            EventConfigurationService = eventConfigurationService;

            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.ShowSection = false;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideCompetitions = true;

            // Subscribing here is what routes EventCompetitionChangedEvent to Handle, and Handle
            // reloads the form.
            EventAggregator.Subscribe(this);
        }

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get { return _eventCompetitionSelection; }
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
            }
        }

        private IEventConfigurationService EventConfigurationService { get; }

        public EventConfiguration SelectedRodeoEvent
        {
            get { return _selectedRodeoEvent; }
            set
            {
                _selectedRodeoEvent = value;
                NotifyOfPropertyChange(nameof(SelectedRodeoEvent));
            }
        }

        /// <summary>
        /// Tries to resolve the active rodeo first, then uses ActiveRodeoID.Value, which requires a
        /// rodeo id once a selection exists. Only Events[0] is read, so a selection with three
        /// events shows the first event's configuration.
        /// </summary>
        public async Task LoadData()
        {
            if (ActiveRodeo == null) await GetActiveRodeo();

            if (ActiveEventSelection == null) return;

            SelectedRodeoEvent = EventConfigurationService.GetEventConfigForRodeoEvent(ActiveRodeoID.Value, ActiveEventSelection.Events[0].EventId);
            // With no configuration, the miss is logged and the view navigates away instead of
            // showing an empty form.
            if (SelectedRodeoEvent == null)
            {
                LoggerService.Instance.Info(LogTaskType.Unknown, "Could not find rodeo event configuration for rodeo: " + ActiveRodeoID + " and Event: " + ActiveEventSelection.EventSelection.DisplayValue, "", "", SelectedRodeoEvent, "");
                Close();
                return;
            }
            LoggerService.Instance.Info(LogTaskType.Unknown, "Retrieved Event Configuration", "", "", SelectedRodeoEvent, "");
        }

        public void CancelButton()
        {
            Close();
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe its exceptions. The log entry is
        /// written before the null check, so it appears even when nothing is updated.
        /// </summary>
        public async void UpdateButton()
        {
            LoggerService.Instance.Info(LogTaskType.Unknown, "Payoff Purse Updated", "", "", SelectedRodeoEvent, "");
            if (ActiveEventSelection == null || SelectedRodeoEvent == null)
            {
                AddMessage(MessageType.Warning, "There is no event selected");
                return;
            }

            // Saves happen one after another. In the three-event example, all three, including the
            // first, receive the amounts shown on the form.
            foreach (var rodeoEvent in ActiveEventSelection.Events)
            {
                rodeoEvent.CommitteePurse = SelectedRodeoEvent.CommitteePurse;
                rodeoEvent.FinalsAmount = SelectedRodeoEvent.FinalsAmount;
                rodeoEvent.AdditionalCompensation = SelectedRodeoEvent.AdditionalCompensation;
                rodeoEvent.SponsorPurse = SelectedRodeoEvent.SponsorPurse;
                rodeoEvent.FinalsPayoutFactor = SelectedRodeoEvent.FinalsPayoutFactor;
                rodeoEvent.CommitteeDayMoneyPurse = SelectedRodeoEvent.CommitteeDayMoneyPurse;
                rodeoEvent.ShootOutAmount = SelectedRodeoEvent.ShootOutAmount;
                await EventConfigurationService.UpdateEventConfig(rodeoEvent);
            }
            // Published only after every save finishes, identifying the rodeo and the edited
            // configuration's event.
            EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(ActiveRodeo.RodeoId, SelectedRodeoEvent.EventId));
            Close();
        }

        /// <summary>
        /// Navigates back to the event configuration view rather than closing a dialog.
        /// </summary>
        private void Close()
        {
            ChangeView<EventConfigurationViewModel>();
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            await LoadData();
        }
    }
}
