/*
 * Lets the user reorder a rodeo's event selections and save that order. LoadData finds the active
 * rodeo if needed and fills Events from the event selection service. MoveUp and MoveDown shift
 * SelectedEvent one row through Move, and the CanMoveUp and CanMoveDown guards keep it inside the
 * list. Save numbers the rows by their current positions, sends the whole list to the service and
 * returns to the event configuration screen; Cancel returns there without saving.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Sets the order in which the rodeo's event selections are listed (the event pickers read
    /// it): the list is moved up and down and saved as the selections' override display order.
    /// </summary>
    public class EventSelectionOverrideViewModel : ViewModelBase
    {
        private EventSelectionModel _selectedEvent;

        public EventSelectionOverrideViewModel(IEventSelectionService eventSelectionService)
        {
            EventSelectionService = eventSelectionService;
            Events = new BindableCollection<EventSelectionModel>();
            Title = "Event Order";
        }

        private IEventSelectionService EventSelectionService { get; }

        public BindableCollection<EventSelectionModel> Events { get; }

        public EventSelectionModel SelectedEvent
        {
            get => _selectedEvent;
            set
            {
                _selectedEvent = value;
                NotifyOfPropertyChange(nameof(SelectedEvent));
                NotifyOfPropertyChange(nameof(CanMoveUp));
                NotifyOfPropertyChange(nameof(CanMoveDown));
            }
        }

        /// <summary>
        /// False when nothing is selected or the selected row is already first (index 0).
        /// </summary>
        public bool CanMoveUp => SelectedEvent != null && Events.IndexOf(SelectedEvent) > 0;

        public bool CanMoveDown => SelectedEvent != null && Events.IndexOf(SelectedEvent) < Events.Count - 1;

        public async Task LoadData()
        {
            // The active rodeo is fetched only when its ID or the rodeo itself is missing; if
            // there is still no ID, the list is left as it was.
            if (ActiveRodeoID == null || ActiveRodeo == null) await GetActiveRodeo();
            if (ActiveRodeoID == null) return;

            Events.Clear();
            Events.AddRange(await EventSelectionService.GetEventSelectionListAsync(ActiveRodeoID.Value));
        }

        public void MoveUp()
        {
            Move(-1);
        }

        public void MoveDown()
        {
            Move(1);
        }

        /// <summary>
        /// Removes the row and reinserts it at index + offset, so index 2 with offset -1 lands at
        /// 1. Reassigning SelectedEvent re-raises CanMoveUp and CanMoveDown for the new position.
        /// </summary>
        private void Move(int offset)
        {
            var selected = SelectedEvent;
            var index = Events.IndexOf(selected);
            Events.RemoveAt(index);
            Events.Insert(index + offset, selected);
            SelectedEvent = selected;
        }

        /// <summary>
        /// Saves the shown order, 1 for the first row.
        /// </summary>
        public async Task Save()
        {
            // Rows are numbered by their place in Events, so three rows get 1, 2 and 3 whatever
            // OverrideOrderBy they held before.
            for (var i = 0; i < Events.Count; i++)
            {
                Events[i].OverrideOrderBy = i + 1;
            }

            await EventSelectionService.UpdateEventOrder(Events.ToList());
            AddMessage(MessageType.Success, "Event order saved");
            ChangeView<EventConfigurationViewModel>();
        }

        public void Cancel()
        {
            ChangeView<EventConfigurationViewModel>();
        }
    }
}
