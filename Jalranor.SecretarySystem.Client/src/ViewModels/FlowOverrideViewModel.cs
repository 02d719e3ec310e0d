/*
 * Edits competition flow overrides of the active rodeo for one selected event. A changed event
 * arrives through EventCompetitionChangedEvent, which sets SelectedEventId and reloads the list.
 * LoadData rebuilds CompetitionFlows from CompetitionService, fetching the active rodeo first when
 * none is known. Save sends only edited rows, Delete removes one row after confirmation, and
 * CopyAll copies every current row to each other event that has no overrides yet. Done warns about
 * unsaved edits before switching to RodeoEventFlowViewModel.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class FlowOverrideViewModel : ViewModelBase,
		IHandleWithTask<EventCompetitionChangedEvent>
    {
        public FlowOverrideViewModel(
            IRodeoService rodeoService,
            ICompetitionService competitionService,
            IEventService eventService)
        {
            RodeoService = rodeoService;
            CompetitionService = competitionService;
			CompetitionFlows = new BindableCollection<CompetitionFlowOverrideModel>();
			EventService = eventService;
            Title = "Flow Configuration";
            // This subscription is what routes EventCompetitionChangedEvent messages to Handle;
            // without it SelectedEventId is never set from the event selection.
            this.EventAggregator.Subscribe(this);
        }

        IRodeoService RodeoService { get; }
        ICompetitionService CompetitionService { get; }
        IEventService EventService { get; }

        private BindableCollection<CompetitionFlowOverrideModel> _competitionFlows;
        public BindableCollection<CompetitionFlowOverrideModel> CompetitionFlows
        {
            get
            {
                return _competitionFlows;
            }
            set
            {
                _competitionFlows = value;
                NotifyOfPropertyChange(() => CompetitionFlows);
            }
        }

        private CompetitionFlowOverrideModel _selectedItem;
        public CompetitionFlowOverrideModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        public async Task Loaded()
        {
            await LoadData();
        }

        public async Task LoadData()
        {
            // Clearing first means every call rebuilds the list rather than appending to it.
            CompetitionFlows.Clear();
            // An ID of 0 or a missing rodeo is treated the same as no ID, and the query below
            // reads ActiveRodeoID.Value, so it relies on GetActiveRodeo having set it.
            if (!ActiveRodeoID.HasValue 
				|| ActiveRodeoID.Value == 0 
				|| ActiveRodeo == null)
            {
                await GetActiveRodeo();
            }

			// Each returned record is wrapped in its own row model, and the event is passed to the
			// service as its integer value.
			foreach (var rodeo in await CompetitionService.CompetitionFlowOverridesForRodeo(ActiveRodeoID.Value, (int)SelectedEventId))
			{
				CompetitionFlows.Add(new CompetitionFlowOverrideModel(rodeo));
			}
			LoggerService.Instance.Info("Competition flows loaded succesfully", null);
        }

        /// <summary>
        /// The generic text is used only for a null model; with a row and action "deleted" the
        /// result is "Flow successfully deleted".
        /// </summary>
        private string GetActionMessage(CompetitionFlowOverrideModel model, string action)
        {
            string message = "Competition Flow Override successfully saved";
            if (model != null)
            {
                message = $"Flow successfully {action}";
            }
            return message;

        }

        public async Task Delete(CompetitionFlowOverrideModel row)
        {
            // Answering No leaves the row untouched and nothing is logged.
            if (MessageBox.Show("Are you sure you want to delete this item?","Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            string message = GetActionMessage(row, "deleted");

            LoggerService.Instance.Info(LogTaskType.FlowConfiguration, "Flow Override Deleted", row.GetModel());

            // The list is reloaded after the delete so the removed row disappears from the view.
            await CompetitionService.DeleteCompetitionEventFlowOverride(row.CompetitionEventFlowOverrideId);

            await LoadData();

            AddMessage(MessageType.Success, message);
        }

        public EventIds SelectedEventId { get; set; }

		public async Task Handle(EventCompetitionChangedEvent message)
		{
			if (message.Payload == null || message.Payload.RodeoEvent == null || message.Payload.RodeoEvent.EventSelection == null)
			{
				return;
			}

			// Only the first event in the payload becomes the selected event.
			var eventId = message.Payload.RodeoEvent.Events.First().EventId;
			SelectedEventId = eventId;
			await LoadData();
		}

		public void Done()
		{
			// The prompt appears only when some row has unsaved changes, because && stops before
			// MessageBox.Show otherwise.
			if (CompetitionFlows.Any(c => c.HasChanges)
				&& MessageBox.Show("Are you sure you wish to exit? Changes will not be saved", 
				"Confirm Exit", MessageBoxButtons.YesNo) == DialogResult.No)
			{
				return;
			}
			ChangeView<RodeoEventFlowViewModel>();
		}

		public async Task Save()
		{
			// Unchanged rows are not sent, and each changed row is stamped with the current rodeo
			// and selected event before saving.
			List<CompetitionEventFlowOverride> models = new List<CompetitionEventFlowOverride>();
			foreach (var flow in CompetitionFlows)
			{
				if (flow.HasChanges)
				{
					var model = flow.GetModel();
					model.RodeoId = ActiveRodeoID.Value;
					model.EventId = SelectedEventId;
					models.Add(model);
				}
			}
			// The service's boolean result only chooses which message is shown.
			if (await CompetitionService.SaveCompetitionEventFlowOverride(models))
			{
				AddMessage(MessageType.Success, "Competition Flow Override Saved");
			}
			else
			{
				AddMessage(MessageType.Error, "Error while saving competition flow override");
			}

			// The reload runs whether or not the save succeeded, so the rows are rebuilt from what
			// the service returns.
			LoadData();
		}

		/// <summary>
		/// Will create Competition Flow Overrides for all other events based on SelectedEventId
		/// </summary>
		public async Task CopyAll()
		{
			if (MessageBox.Show("This will create override records for each event. Events with an override record already will not be created. Do you want to continue?", 
				"Confirm Override", MessageBoxButtons.YesNo) == DialogResult.No)
			{
				return;
			}
			//Get all events
			var events = EventService.GetEventsForRodeo(ActiveRodeoID.Value);

			List<CompetitionEventFlowOverride> models = new List<CompetitionEventFlowOverride>();
			foreach (var rodeoEvent in events)
			{
				if (rodeoEvent.EventId != SelectedEventId) //Don't process the current event
				{ 
					//Find any records
					var overrides = await CompetitionService.CompetitionFlowOverridesForRodeo(ActiveRodeoID.Value, (int)rodeoEvent.EventId);
					
					//If no records found for this event, create them
					if (!overrides.Any())
					{
						// Every row is copied, edited or not, with its event replaced; an event
						// that already has any override gets none, so nothing is merged. With four
						// rows and three other events, one of them already overridden, eight
						// models are saved.
						foreach (var flow in CompetitionFlows)
						{
							var model = flow.GetModel();
							model.RodeoId = ActiveRodeoID.Value;
							model.EventId = rodeoEvent.EventId;
							models.Add(model);
						}
					}
				}
			}
			//Save all records
			if (await CompetitionService.SaveCompetitionEventFlowOverride(models))
			{
				// No reload follows, since none of the saved models belong to the selected event
				// shown in the list.
				AddMessage(MessageType.Success, "Competition Flow Overrides Created for all events");
			}
			else
			{
				AddMessage(MessageType.Error, "Error while saving competition flow overrides for all events");
			}
		}

	}
}
