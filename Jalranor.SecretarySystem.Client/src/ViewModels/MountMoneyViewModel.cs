/*
 * A dialog that lists the events a contestant has in a rodeo and requires one to be selected
 * before it can close. Setting either RodeoId or ContestantId starts an asynchronous reload. A
 * version counter makes sure that only the most recent reload fills the list, so setting both ids
 * in a row leaves the results of the second load.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class MountMoneyViewModel : ViewModelBase, IDialogViewModel
    {
        private int _contestantId;

        /// <summary>
        /// Incremented by each LoadData call and compared inside the continuation; volatile so the
        /// thread-pool read sees the latest increment.
        /// </summary>
        private volatile int _loadVersion;

        private ICollection<Event> _eventList;

        private int _rodeoId;

        private Event _selectedEvent;
        
        public MountMoneyViewModel(IEventService eventService)
        {
            Title = "Mount Money";
            EventService = eventService;
        }

        public Event SelectedEvent
        {
            get { return _selectedEvent; }
            set
            {
                _selectedEvent = value;
                NotifyOfPropertyChange(nameof(SelectedEvent));
                NotifyOfPropertyChange(nameof(CanClose));
            }
        }

        public int RodeoId
        {
            get { return _rodeoId; }
            set
            {
                _rodeoId = value;
                NotifyOfPropertyChange(nameof(RodeoId));
                LoadData();
            }
        }

        public int ContestantId
        {
            get { return _contestantId; }
            set
            {
                _contestantId = value;
                NotifyOfPropertyChange(nameof(ContestantId));
                LoadData();
            }
        }

        private IEventService EventService { get; }

        public ICollection<Event> EventList
        {
            get { return _eventList; }
            set
            {
                _eventList = value;
                NotifyOfPropertyChange(nameof(EventList));
            }
        }

        /// <summary>
        /// True only once the loaded list has produced a selection. An empty result leaves
        /// SelectedEvent null and keeps Close disabled.
        /// </summary>
        public bool CanClose
        {
            get { return SelectedEvent != null; }
        }

        public bool CanCancel
        {
            get { return true; }
        }

        /// <summary>
        /// The list is cleared at once, so stale events are not shown while the load runs. Example:
        /// setting RodeoId takes version 1 and setting ContestantId takes version 2; if load 1
        /// finishes last, 1 != 2 and its results are dropped.
        /// </summary>
        private void LoadData()
        {
            EventList = new List<Event>();
            var version = ++_loadVersion;
            EventService
                .GetContestantEvents(RodeoId, ContestantId)
                .ContinueWith(callback =>
                {
                    // The continuation runs on a thread-pool thread; results of a load that has
                    // since been superseded are discarded. If the task faulted, reading Result
                    // throws.
                    if (version != _loadVersion)
                    {
                        return;
                    }
                    EventList = callback.Result;
                    // Preselects the first event, which is null for an empty result.
                    SelectedEvent = EventList.FirstOrDefault();
                });
        }
    }
}
