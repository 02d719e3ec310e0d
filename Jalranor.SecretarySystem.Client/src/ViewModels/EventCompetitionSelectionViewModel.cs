/*
 * Drives four cascading selection lists for the active rodeo (event, go, competition and section),
 * keeps each choice in StateManager, and publishes an EventCompetitionChangedEvent when a
 * selection changes. Property setters store the new value and raise a pending-change flag. The
 * public EventChanged, GoChanged, PerformanceChanged and SectionChanged methods then act only if
 * their flag is set: they reload the lists below that level, publish, and clear the flag. LoadInit
 * fills every level from the stored StateManager values while Loading is set, so no flags are
 * raised and only one Page message goes out at the end. A RodeoChangedEvent clears every level and
 * publishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using SectionModel = Jalranor.Common.Models.SectionModel;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class EventCompetitionSelectionViewModel : ViewModelBase
    {
        public EventCompetitionSelectionViewModel()
        {
        }

        public EventCompetitionSelectionViewModel(
            IEventConfigurationService configurationService,
            IUserSettingService userSettingService,
            ICompetitionService competitionService,
            IEventSelectionService eventSelectionService)
        {
            UserSettingService = userSettingService;
            ConfigurationService = configurationService;
            CompetitionService = competitionService;
            EventSelectionService = eventSelectionService;
            // Subscribing lets the Handle override below receive RodeoChangedEvent messages.
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// True while any change flag is pending, this one included, or while a load is running.
        /// Each setter assigns its flag the negation, so only the first change in a chain is
        /// marked. For example, SelectedEventChange reloads with EventChange still true, so the go,
        /// competition and section set by that reload leave their own flags false. They trigger no
        /// second reload or publish. Assigning a flag that is already true turns it off.
        /// </summary>
        private bool AnotherChangeOccurred()
        {
            return EventChange || GoChange || CompetitionChange || SectionChange || Loading;
        }

        private IUserSettingService UserSettingService { get; set; }
        private IEventConfigurationService ConfigurationService { get; set; }
        private ICompetitionService CompetitionService { get; }
        private IEventSelectionService EventSelectionService { get; }

        /// <summary>
        /// Set only around LoadSettings in LoadInit. While it is true, setters raise no change
        /// flags, LoadSections keeps the stored section instead of clearing it, and Publish sends
        /// nothing.
        /// </summary>
        private bool Loading { get; set; }
        public bool EventsLoaded { get; set; }

        private bool EventChange { get; set; }

        /// <summary>
        /// Stores the selection in StateManager and then calls GetActiveEvent. On null the stored
        /// event id is left as it was. The SelectedRodeoEvent setter calls this without awaiting;
        /// ClearDropdowns awaits it.
        /// </summary>
        private async Task SaveActiveEvent(EventSelectionModel eventSelModel)
        {
            StateManager.ActiveEventSelection = eventSelModel;
            if (eventSelModel != null)
                StateManager.SelectedEventId = eventSelModel.EventSelection.EventSelectionID;
            await GetActiveEvent();
        }

        private bool GoChange { get; set; }

        private void SaveGo(int goNum)
        {
            StateManager.SelectedGoId = goNum;
        }

        private bool CompetitionChange { get; set; }

        /// <summary>
        /// A null competition is stored as id 0.
        /// </summary>
        private void SaveCompetition(CompetitionEvent comp)
        {
            StateManager.SelectedCompetitionId = comp?.CompetitionId ?? 0;
        }

        private bool SectionChange { get; set; }

        /// <summary>
        /// Null and negative numbers, such as the -1 of the "All" entry, are stored as 0.
        /// StateManager therefore never holds a negative section here, and LoadSections reads 0 as
        /// All.
        /// </summary>
        private void SaveSection(int? sectionNo)
        {
            if (sectionNo == null || sectionNo < 0)
                sectionNo = 0;
            StateManager.SelectedSectionNumber = sectionNo.Value;
        }

        #region "Properties"

        /// <summary>
        /// Filled once by LoadInit, only while still null.
        /// </summary>
        private List<EventSelectionModel> AllEventSelectionItems { get; set; }
        private List<EventSelectionModel> _eventCollection;

        /// <summary>
        /// Also notifies ActiveEventSelection and SelectedRodeoEvent, so their bindings are re-read
        /// against the new list.
        /// </summary>
        public List<EventSelectionModel> EventCollection
        {
            get => _eventCollection;
            set
            {
                _eventCollection = value;
                NotifyOfPropertyChange("EventCollection");
                NotifyOfPropertyChange(() => ActiveEventSelection);
                NotifyOfPropertyChange(() => SelectedRodeoEvent);
            }
        }

        /// <summary>
        /// Every competition row for the current event and go, or for all goes when
        /// ShowAllCompetitions is set, across all sections. CompetitionCollection and the selected
        /// rows are filtered from it, and UpdateCompetitionEvents refreshes its completion flags in
        /// place.
        /// </summary>
        private List<CompetitionEvent> _allCompetitionEventsCollection;

        public List<CompetitionEvent> AllCompetitionEventsCollection
        {
            get => _allCompetitionEventsCollection;
            set
            {
                _allCompetitionEventsCollection = value;
                NotifyOfPropertyChange("AllCompetitionEventsCollection");
            }
        }

        private List<CompetitionEvent> _allSelectedCompetitionEvents;

        /// <summary>
        /// The rows of the chosen competition that the completion text and the published message
        /// describe. Setting it also refreshes CompetitionEventComplete and CompleteText.
        /// </summary>
        public List<CompetitionEvent> AllSelectedCompetitionEvents
        {
            get => _allSelectedCompetitionEvents;
            set
            {
                _allSelectedCompetitionEvents = value;
                NotifyOfPropertyChange("AllSelectedCompetitionEvents");
                NotifyOfPropertyChange(() => CompetitionEventComplete);
                NotifyOfPropertyChange(() => CompleteText);
            }
        }

        /// <summary>
        /// The competition dropdown: only the lowest-section rows of the first event, as built in
        /// LoadCompetitions.
        /// </summary>
        private List<CompetitionEvent> _competitionCollection;

        public List<CompetitionEvent> CompetitionCollection
        {
            get => _competitionCollection;
            set
            {
                _competitionCollection = value;
                NotifyOfPropertyChange("CompetitionCollection");
            }
        }

        /// <summary>
        /// Items are anonymous GoNumber/GoType pairs built in LoadGos.
        /// </summary>
        private ICollectionView _goCollection;

        public ICollectionView GoCollection
        {
            get => _goCollection;
            set
            {
                _goCollection = value;
                NotifyOfPropertyChange("GoCollection");
            }
        }

        private ICollectionView _sectionCollection;

        public ICollectionView SectionCollection
        {
            get => _sectionCollection;
            set
            {
                _sectionCollection = value;
                NotifyOfPropertyChange("SectionCollection");
            }
        }

        private EventSelectionModel _selectedRodeoEvent;

        public EventSelectionModel SelectedRodeoEvent
        {
            get => _selectedRodeoEvent;
            set
            {
                // Null and the same instance are ignored. The incoming value is swapped for the
                // EventCollection item with the same DisplayValue, so the stored selection is an
                // instance from the current list, or null when none matches. EventCollection must
                // be non-null here.
                if (value != _selectedRodeoEvent && value != null)
                {
                    value = EventCollection.FirstOrDefault(e =>
                        e.EventSelection.DisplayValue == value.EventSelection.DisplayValue);

                    _selectedRodeoEvent = value;
                    SaveActiveEvent(_selectedRodeoEvent);
                    // Set after SaveActiveEvent starts, so EventChanged sees the flag once the
                    // setter returns.
                    EventChange = !AnotherChangeOccurred();
                    NotifyOfPropertyChange("SelectedRodeoEvent");
                }
            }
        }

        private int _selectedGo;

        public int SelectedGo
        {
            get => _selectedGo;
            set
            {
                if (value != _selectedGo)
                {
                    _selectedGo = value;
                    NotifyOfPropertyChange("SelectedGo");
                    // StateManager is written before the flag is set. Downstream loads read the go
                    // from StateManager as well as from this property.
                    SaveGo(_selectedGo);
                    GoChange = !AnotherChangeOccurred();
                }
            }
        }

        private CompetitionEvent _selectedCompetition;

        public CompetitionEvent SelectedCompetition
        {
            get => _selectedCompetition;
            set
            {
                // Comparison is by reference, so an equal but different instance still counts as a
                // change. Null is accepted and stored as id 0.
                if (value != _selectedCompetition)
                {
                    _selectedCompetition = value;
                    SaveCompetition(_selectedCompetition);
                    CompetitionChange = !AnotherChangeOccurred();
                    NotifyOfPropertyChange("SelectedCompetition");
                }
            }
        }

        private bool _setFocusToEvent;

        public bool SetFocusToEvent
        {
            get => _setFocusToEvent;
            set
            {
                if (value != _setFocusToEvent)
                {
                    _setFocusToEvent = value;
                    NotifyOfPropertyChange("SetFocusToEvent");
                }
            }
        }

        /// <summary>
        /// True only for a non-empty list whose rows all have AllRidesComplete. Null and empty
        /// lists give false.
        /// </summary>
        public bool CompetitionEventComplete
        {
            get
            {
                if (AllSelectedCompetitionEvents == null) return false;
                if (AllSelectedCompetitionEvents.Count() <= 0) return false;

                return !AllSelectedCompetitionEvents.Any(ce => ce.AllRidesComplete == false);
            }
        }

        private string _completeText;
        /// <summary>
        /// The getter has side effects: it rewrites _completeText and CompleteTextStyle and raises
        /// notifications. Example: with SelectedSectionNumber 2 and all rows complete, it returns
        /// "Section Complete" in green. With section -1 and one row incomplete, it returns
        /// "Performance Incomplete" in blue. With competitions hidden or no rows, it returns "".
        /// </summary>
        public string CompleteText
        {
            get
            {
                if (AllSelectedCompetitionEvents != null && AllSelectedCompetitionEvents.Any() && !HideCompetitions)
                {
                    _completeText = SelectedSectionNumber > 0 ? "Section " : "Performance ";
                    if (AllSelectedCompetitionEvents.All(ce => ce.AllRidesComplete))
                    {
                        _completeText += "Complete";
                        CompleteTextStyle = "SmallGreenTextBlock";
                    }
                    else
                    {
                        _completeText += "Incomplete";
                        CompleteTextStyle = "SmallBlueTextBlock";
                    }
                    NotifyOfPropertyChange(() => CompleteTextStyle);
                }
                else
                {
                    _completeText = "";
                }
                // HideCompleteLabel reads _completeText, so it is notified only after the field
                // has been updated above.
                NotifyOfPropertyChange(() => HideCompleteLabel);
                return _completeText;
            }
        }

        public string CompleteTextStyle { get; set; }

        private SectionModel _selectedSection;

        public SectionModel SelectedSection
        {
            get => _selectedSection;
            set
            {
                if (value != null)
                {
                    // Compared by SectionNumber rather than reference, because LoadSections
                    // assigns freshly built SectionModel instances. Reassigning the same number
                    // raises no flag and no notification.
                    if (_selectedSection == null || value.SectionNumber != _selectedSection.SectionNumber)
                    {
                        _selectedSection = value;
                        SaveSection(value.SectionNumber);
                        SectionChange = !AnotherChangeOccurred();
                        NotifyOfPropertyChange("SelectedSection");
                    }

                }

                // Runs on every assignment, even when unchanged. A null value sets the number to
                // null.
                SelectedSectionNumber = value?.SectionNumber;
            }
        }

        private int? _selectedSectionNumber;

        public int? SelectedSectionNumber
        {
            get => _selectedSectionNumber;
            set
            {
                _selectedSectionNumber = value;
                NotifyOfPropertyChange("SelectedSectionNumber");
            }
        }

        private bool _hideCompetitions;

        public bool HideCompetitions
        {
            get => _hideCompetitions;
            set
            {
                _hideCompetitions = value;
                NotifyOfPropertyChange("HideCompetitions");
                NotifyOfPropertyChange(() => HideCompleteLabel);
            }
        }

        private bool _hideGoes;

        public bool HideGos
        {
            get => _hideGoes;
            set
            {
                _hideGoes = value;
                NotifyOfPropertyChange("HideGos");
            }
        }

        private bool _hideLabels;

        public bool HideLabels
        {
            get => _hideLabels;
            set
            {
                _hideLabels = value;
                NotifyOfPropertyChange("HideLabels");
            }
        }

        private bool _hideSection;

        public bool HideSection
        {
            get => _hideSection;
            set
            {
                _hideSection = value;
                NotifyOfPropertyChange("HideSection");
            }
        }

        private bool _showSection;

        public bool ShowSection
        {
            get => _showSection;
            set
            {
                _showSection = value;
                NotifyOfPropertyChange("ShowSection");
            }
        }

        private bool _hideCompleteLabel;

        public bool HideCompleteLabel
        {
            // Hidden when explicitly set, when competitions are hidden, or when the last computed
            // complete text was empty. Because it depends on _completeText, it reflects the most
            // recent CompleteText read.
            get => _hideCompleteLabel || HideCompetitions || (_completeText == null || _completeText == "");
            set
            {
                _hideCompleteLabel = value;
                NotifyOfPropertyChange("HideCompleteLabel");
            }
        }

        private bool _showAllCompetitions;
        /// <summary>
        /// Chooses which service query LoadCompetitions and UpdateCompetitionEvents use: all goes
        /// of the first event, or only the selected go across all events of the selection.
        /// </summary>
        public bool ShowAllCompetitions
        {
            get => _showAllCompetitions;
            set
            {
                _showAllCompetitions = value;
                NotifyOfPropertyChange("ShowAllCompetitions");
            }
        }
        #endregion

        /// <summary>
        /// Loads from Database if necessary
        /// </summary>
        public async Task LoadInit()
        {
            // Ensures the rodeo is known before its id is used for the one-time event list fetch.
            if (ActiveRodeo == null) await GetActiveRodeo();
            if (AllEventSelectionItems == null)
                if (ActiveRodeoID != null)
                    AllEventSelectionItems = await EventSelectionService.GetEventSelectionListAsync((int)ActiveRodeoID);
            // The try/finally clears Loading even if a load throws. In that case the exception
            // propagates and the Page message is not published.
            Loading = true;
            try { await LoadSettings(); }
            finally { Loading = false; }
            Publish(EventCompetitionSelectionType.Page);
        }

        public Task EventChanged()
        {
            return SelectedEventChange();
        }

        public Task GoChanged()
        {
            return SelectedGoChange();
        }

        public Task PerformanceChanged()
        {
            return SelectedCompetitionChange();
        }

        public void SectionChanged()
        {
            SelectedSectionChange();
        }

        /// <summary>
        /// Restores the whole cascade from stored state. The event is chosen by the stored
        /// EventSelectionID when one is set, otherwise the first event. After that come goes, then
        /// competitions, then sections, each only if the level above produced a selection.
        /// </summary>
        private async Task LoadSettings()
        {
            if (ActiveRodeo == null) await GetActiveRodeo();
            if (ActiveEventSelection == null) await GetActiveEvent();
            // Without a positive rodeo id nothing is loaded, and all lists keep their current
            // values.
            if (ActiveRodeoID == null || ActiveRodeoID <= 0) return;

            EventCollection = await EventSelectionService.GetEventSelectionListAsync((int)ActiveRodeoID);
            if (ActiveEventSelection != null && ActiveEventSelection.EventSelection.EventSelectionID > 0)
            {
                var eventSelection = await EventSelectionService.GetEventSelectionForRodeo((int)ActiveRodeoID, ActiveEventSelection.EventSelection.EventSelectionID);
                // The event is resolved through the service, then matched by id against
                // EventCollection. If the service returns null, the lambda compares against null
                // and no item matches, so the selection stays unchanged.
                SelectedRodeoEvent = EventCollection.FirstOrDefault(e => e.EventSelection.EventSelectionID ==
                                                                         eventSelection?.EventSelection.EventSelectionID);
            }
            else
            {
                SelectedRodeoEvent = EventCollection.FirstOrDefault();
            }

            if (SelectedRodeoEvent != null)
                await LoadGos();

            // Competitions also load when gos are hidden.
            if (SelectedGo > 0 || HideGos)
                await LoadCompetitions();

            if (SelectedCompetition != null)
                //find the sections for the selected event based on competition
                await LoadSections();
        }

        /// <summary>
        /// Projects rows into section entries ordered by number. When sections are shown, an "All"
        /// entry with number -1 is put first. Example: rows with sections 2 and 1 give All(-1), 1,
        /// 2. ShowSection is recomputed here from the same rule LoadSections uses.
        /// </summary>
        private List<SectionModel> GetSectionModels(List<CompetitionEvent> competitionEvents)
        {
            var sections = competitionEvents.OrderBy(s => s.SectionNumber).Select(t => new SectionModel
            {
                SectionNumber = t.SectionNumber,
                SectionDisplay = t.SectionNumber.ToString()
            }).Distinct().ToList();

            ShowSection = HideSection == false && sections.Any();
            if (ShowSection) sections.Insert(0, new SectionModel { SectionDisplay = "All", SectionNumber = -1 });
            return sections;
        }

        private async Task LoadSections()
        {
            // Outside a load, the section level is cleared first. That also resets the stored
            // section to 0, so a user change higher up always starts at All. During LoadInit the
            // stored section is kept and restored below.
            if (!Loading) await ClearDropdowns(4);
            if (ActiveRodeoID == null || SelectedCompetition == null) return;

            // SelectedRodeoEvent must have at least one entry in Events, since First throws on an
            // empty sequence.
            var competitionEvents = await
                CompetitionService.SectionsForCompetition(SelectedCompetition.CompetitionId, SelectedRodeoEvent.Events.First().EventId, SelectedGo);

            if (competitionEvents == null) return;
            // Only positive section numbers of the first event count. Rows without a section
            // therefore leave the section list hidden.
            competitionEvents = competitionEvents
                .Where(s => s.SectionNumber > 0 &&
                            s.EventId == SelectedRodeoEvent.Events.First().EventId).ToList();
            ShowSection = HideSection == false && competitionEvents.Any();

            // Without sections the number is set to -1 and the section list is left untouched.
            // After ClearDropdowns(4) it is empty.
            if (!ShowSection)
            {
                SelectedSectionNumber = -1;
                return;
            }

            SectionCollection = CollectionViewSource.GetDefaultView(GetSectionModels(competitionEvents));

            // A missing stored value counts as -1, which is treated the same as 0: All.
            var section = StateManager.SelectedSectionNumber ?? -1;
            if (section <= 0)
            {
                AllSelectedCompetitionEvents = AllCompetitionEventsCollection.Where(x =>
                    x.CompetitionId == SelectedCompetition.CompetitionId).ToList();
                // Assigning through the setter stores 0 via SaveSection and may raise
                // SectionChange if no other change is pending.
                SelectedSection = new SectionModel { SectionNumber = -1, SectionDisplay = "All" };
            }
            else if (section > 0)
            {
                // A stored section that is not among the loaded sections is reset to 0. The
                // selection and the selected rows are left as they were.
                if (competitionEvents.All(c => c.SectionNumber != section))
                {
                    StateManager.SelectedSectionNumber = 0;
                }
                else
                {
                    AllSelectedCompetitionEvents = AllCompetitionEventsCollection.Where(x =>
                        x.CompetitionId == SelectedCompetition.CompetitionId && x.SectionNumber == section).ToList();
                    SelectedSection = new SectionModel { SectionNumber = section, SectionDisplay = section.ToString() };
                }
            }
        }

        /// <summary>
        /// Needs a rodeo id and an event whose selection id is non-zero. Otherwise the go list and
        /// selection are left unchanged.
        /// </summary>
        private async Task LoadGos()
        {
            if (ActiveRodeoID == null || ActiveRodeoID == 0 || SelectedRodeoEvent == null ||
                SelectedRodeoEvent.EventSelection.EventSelectionID == 0) return;

            var competitionEvent =
                await CompetitionService.GetCompetionsForRodeoEvent((int)ActiveRodeoID, SelectedRodeoEvent.Events.First().EventId);
            var go = StateManager.SelectedGoId;
            // Anonymous types compare by value, so Distinct removes repeated go entries. Example:
            // rows with goes 1, 1 and 2 of the same type give two entries.
            GoCollection = CollectionViewSource.GetDefaultView(competitionEvent
                .OrderBy(s => s.GoNumber).Select(t => new
                {
                    t.GoNumber,
                    t.GoType
                }).Distinct()
                );

            // With no stored go (0 or less), go 1 is stored and selected. Otherwise the stored go
            // is restored through the setter, which saves it again.
            if (go <= 0)
            {
                SaveGo(1);
                SelectedGo = StateManager.SelectedGoId;
            }
            else SelectedGo = go;
        }
        /// <summary>
        /// Rebuilds the competition list for the current event and go, then restores the stored
        /// competition id when it is still present. Otherwise it picks the first entry. Requires a
        /// rodeo id, an event with a non-empty Events list, and a positive go.
        /// </summary>
        public async Task LoadCompetitions()
        {
            List<CompetitionEvent> compEvts = null;
            // Returning here leaves every competition list and selection as it was.
            if (ActiveRodeoID == null || SelectedRodeoEvent?.Events == null || SelectedGo <= 0) return;
            var eventId = SelectedRodeoEvent.Events.First().EventId;
            var competId = StateManager.SelectedCompetitionId;
            if (ShowAllCompetitions)
            {
                AllCompetitionEventsCollection = (await CompetitionService.GetCompetionsForRodeoEvent(
                        (int)ActiveRodeoID, SelectedRodeoEvent.Events.First().EventId))
                        .OrderBy(t => t.Competition.StartDate).Distinct().ToList();
            }
            else
                AllCompetitionEventsCollection = CompetitionService
                    .CompetitionsForRodeoEventGo((int)ActiveRodeoID,
                        SelectedRodeoEvent.Events.Select(x => x.EventId).ToList(), SelectedGo)
                    .OrderBy(t => t.Competition.StartDate).Distinct().ToList();


            // When no row has the selected event id, the minimum falls back to the default of 0.
            var minEid = AllCompetitionEventsCollection.Where(a => a.EventId == eventId)
                .Select(a => a.SectionNumber).DefaultIfEmpty().Min();

            // Limiting the dropdown to rows with the lowest section of the first event keeps
            // sections from appearing as repeated entries. Example: rows in sections 1, 2 and 3
            // show only the section 1 rows.
            CompetitionCollection = AllCompetitionEventsCollection.Where(x => x.EventId == eventId &&
                                                                              x.SectionNumber == minEid).OrderBy(t => t.Competition.StartDate).Distinct().ToList();
            // Cleared first, so the completion text goes blank while the selection is re-resolved
            // below.
            AllSelectedCompetitionEvents = null;
            compEvts = CompetitionCollection.Where(t => t.CompetitionId == competId).ToList();

            if (compEvts != null && compEvts.Any())
            {
                // The stored id is matched against the list again, so the selection is an item of
                // CompetitionCollection.
                var selectedCompetition = CompetitionCollection.FirstOrDefault(cc =>
                    cc.CompetitionId == compEvts.First().CompetitionId);
                if (selectedCompetition != null)
                    SelectedCompetition = selectedCompetition;
            }
            else
            {
                SelectedCompetition = CompetitionCollection.FirstOrDefault();
            }
            // SelectedCompetition is null when CompetitionCollection is empty, and the selected set
            // is then empty.
            AllSelectedCompetitionEvents = AllCompetitionEventsCollection.Where(x =>
                    SelectedCompetition?.CompetitionId == x.CompetitionId)
                .ToList();
        }

        /// <summary>
        /// Refreshes AllRidesComplete on the rows already loaded without rebuilding the lists, so
        /// selections stay put. It queries the same way LoadCompetitions does. Both
        /// AllCompetitionEventsCollection and AllSelectedCompetitionEvents must already be
        /// non-null, because foreach over null throws.
        /// </summary>
        public async Task UpdateCompetitionEvents()
        {
            List<CompetitionEvent> competitionEvents = null;
            if (ActiveRodeoID == null || SelectedRodeoEvent?.Events == null || SelectedGo <= 0) return;
            if (ShowAllCompetitions)
            {
                competitionEvents = (await CompetitionService.GetCompetionsForRodeoEvent(
                    (int)ActiveRodeoID, SelectedRodeoEvent.Events.First().EventId))
                    .OrderBy(t => t.Competition.StartDate).Distinct().ToList();
            }
            else
                competitionEvents = CompetitionService
                    .CompetitionsForRodeoEventGo((int)ActiveRodeoID,
                        SelectedRodeoEvent.Events.Select(x => x.EventId).ToList(), SelectedGo)
                    .OrderBy(t => t.Competition.StartDate).Distinct().ToList();

            // A flag is copied only when exactly one fresh row has the same CompetitionEventId.
            // Rows with no match or several matches keep their old value.
            foreach (var compEvent in AllCompetitionEventsCollection)
            {
                var res = competitionEvents?.Where(ce => ce.CompetitionEventId == compEvent.CompetitionEventId);
                if (res != null && res.Count() == 1)
                {
                    compEvent.AllRidesComplete = res.FirstOrDefault().AllRidesComplete;
                }
            }
            foreach (var compEvent in AllSelectedCompetitionEvents)
            {
                var res = competitionEvents?.Where(ce => ce.CompetitionEventId == compEvent.CompetitionEventId);
                if (res != null && res.Count() == 1)
                {
                    compEvent.AllRidesComplete = res.FirstOrDefault().AllRidesComplete;
                }
            }
            // The rows changed in place and the lists were not replaced, so no setter raised this
            // notification.
            NotifyOfPropertyChange(() => CompleteText);
        }

        /// <summary>
        /// The flag is cleared only at the end. While the reload sets the go, competition and
        /// section, EventChange stays true, which keeps their own flags from being raised.
        /// </summary>
        private async Task SelectedEventChange()
        {
            if (!EventChange) return;
            await LoadGos();
            await LoadCompetitions();
            await LoadSections();
            Publish(EventCompetitionSelectionType.Event);
            // Cleared after publishing, so a failure in a reload leaves the flag set and the next
            // call retries.
            EventChange = false;
        }

        private async Task SelectedGoChange()
        {
            if (!GoChange) return;
            await LoadCompetitions();
            await LoadSections();
            Publish(EventCompetitionSelectionType.Go);
            GoChange = false;
        }

        private async Task SelectedCompetitionChange()
        {
            if (!CompetitionChange) return;
            // With no competition selected, the whole collection is used. The same list instance
            // is assigned, not a copy.
            AllSelectedCompetitionEvents = SelectedCompetition != null ?
                AllCompetitionEventsCollection
                    .Where(x => x.CompetitionId == SelectedCompetition.CompetitionId).ToList() :
                AllCompetitionEventsCollection;
            // Outside a load this clears the section level, so the stored section becomes 0 and
            // the new competition starts at All.
            await LoadSections();
            Publish(EventCompetitionSelectionType.Competition);
            CompetitionChange = false;
        }

        /// <summary>
        /// Filters rows by the chosen section. A positive section with a competition selected keeps
        /// that competition's rows in that section. Section 0 or less (All) keeps all the
        /// competition's rows and needs a selected competition. A null section fails both lifted
        /// comparisons and keeps the whole collection.
        /// </summary>
        private void SelectedSectionChange()
        {
            if (!SectionChange) return;
            var section = SelectedSection?.SectionNumber;

            var selectedEvents = AllCompetitionEventsCollection;

            if (SelectedCompetition != null && section > 0)
                selectedEvents = AllCompetitionEventsCollection.Where(x =>
                        x.CompetitionId == SelectedCompetition.CompetitionId && x.SectionNumber == section)
                    .ToList();
            else if (section <= 0)
                selectedEvents =
                    AllCompetitionEventsCollection.Where(x => x.CompetitionId == SelectedCompetition.CompetitionId)
                        .ToList();

            AllSelectedCompetitionEvents = selectedEvents;

            Publish(EventCompetitionSelectionType.Section);
            SectionChange = false;
        }

        /// <summary>
        /// Clears the given level and every level below it: 1 event, 2 go, 3 competition, 4
        /// section. Example: 3 clears competition and section but keeps event and go. Backing
        /// fields are cleared directly, so no setter runs and no change flag is raised. The values
        /// are still stored through the Save methods.
        /// </summary>
        public async Task ClearDropdowns(int arg)
        {
            AllSelectedCompetitionEvents = null;
            if (arg == 1)
            {
                // Setting EventCollection raises a notification for SelectedRodeoEvent, which
                // already reads null here.
                _selectedRodeoEvent = null;
                EventCollection = null;
                await SaveActiveEvent(null);
            }

            if (arg <= 2)
            {
                _selectedGo = 0;
                GoCollection = null;
                SaveGo(0);
            }

            if (arg <= 3)
            {
                _selectedCompetition = null;
                CompetitionCollection = null;
                SaveCompetition(null);
            }

            if (arg <= 4)
            {
                _selectedSection = null;
                SectionCollection = null;
                SaveSection(null);
            }
            // When the competition level survives (arg 4), the selected rows are rebuilt from all
            // its rows, matching the All section state.
            if (SelectedCompetition != null)
                AllSelectedCompetitionEvents = AllCompetitionEventsCollection.Where(i =>
                    i.CompetitionId == SelectedCompetition.CompetitionId).ToList();
        }

        /// <summary>
        /// Sends a snapshot of the current selections. While Loading is set nothing is sent;
        /// LoadInit publishes once afterwards.
        /// </summary>
        private void Publish(EventCompetitionSelectionType changedSelection)
        {
            if (Loading) return;
            EventAggregator.Publish(new EventCompetitionChangedEvent(new EventCompetitionModel
            {
                RodeoEvent = SelectedRodeoEvent,
                Competition = SelectedCompetition,
                AllCompetitionEvents = AllSelectedCompetitionEvents,
                Section = SelectedSectionNumber,
                Go = SelectedGo,
                ChangedSelection = changedSelection,
            }));
        }

        /// <summary>
        /// Runs as async void, so exceptions from the clear are not returned to the caller.
        /// </summary>
        public override async void Handle(RodeoChangedEvent message)
        {
            base.Handle(message);
            // Awaited. The Event message below goes out after the event, go, competition and
            // section have been cleared.
            await ClearDropdowns(1);
            Publish(EventCompetitionSelectionType.Event);
        }
    }
}
