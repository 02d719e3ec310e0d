/*
 * Lets the user group the competition events of the chosen rodeo events into numbered sections,
 * move event entries between sections by drag and drop, and save the result. An
 * EventCompetitionChangedEvent starts loading: Handle fetches competition events and their
 * entries, and BuildSectionsAsync groups them by section number. Sections above zero go into
 * Sections, and section zero becomes SectionZero, the pool of unassigned entries.
 * SelectedSectionNumber, Drop and EnsurePlaceholders then reshape that same Sections collection,
 * giving a section that would be left empty a placeholder entry with EventEntryId 0. SaveAndClose
 * will not save while SectionZero still holds entries, and it sends only real entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using SectionModel = Jalranor.SecretarySystem.Client.Models.SectionModel;
using StockModel = Jalranor.SecretarySystem.Services.Models.StockModel;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class ManageSectionsViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>, IDropTarget
	{
		private EventCompetitionSelectionViewModel _eventSelection;
		private SectionModel _selectedSection;
		private int _selectedSectionNumber;
		private StockModel _selectedStock;
		private EventEntryStockModel _selectedEventEntryStock;
		/// <summary>
		/// Holds the entries whose competition events have section number 0. It starts as an empty
		/// model, so SaveAndClose sees no unassigned entries before Handle has run.
		/// </summary>
		private SectionModel _sectionZero = new SectionModel();
		private bool _allowZeroSectionDrop = true;

		public ManageSectionsViewModel(ICompetitionEventService competitionEventService,
									  IStockService stockService,
									  IEventEntryService eventEntryService)
		{
			CompetitionEventService = competitionEventService;
			StockService = stockService;
			EventEntryService = eventEntryService;

			CompetitionEvents = new List<CompetitionEventModel>();
			EventEntryStock = new BindableCollection<EventEntryStockModel>();
			Sections = new BindableCollection<SectionModel>();
			SectionNumbers = GenerateSectionNumbers();
			SelectedEventIds = new List<EventIds>();

			// Subscribing is what routes EventCompetitionChangedEvent messages to Handle.
			EventAggregator.Subscribe(this);

			EventSelection = IoC.Get<EventCompetitionSelectionViewModel>();
			// Hides the competition, go and section pickers, so the selection control only chooses
			// events.
			EventSelection.HideCompetitions = EventSelection.HideGos = EventSelection.HideSection = true;
		}

		public EventEntryStockModel SelectedEventEntryStock
		{
			get { return _selectedEventEntryStock; }
			set
			{
				_selectedEventEntryStock = value;
				NotifyOfPropertyChange(nameof(SelectedEventEntryStock));
			}
		}

		public BindableCollection<EventEntryStockModel> EventEntryStock { get; set; }

		public int SelectedSectionNumber
		{
			get { return _selectedSectionNumber; }
			set
			{
				_selectedSectionNumber = value;
				NotifyOfPropertyChange(nameof(SelectedSectionNumber));
				// Setting this rebuilds Sections, so assigning it in Handle also trims or pads the
				// loaded sections.
				UpdateSectionCount(value);
			}
		}

		private ICompetitionEventService CompetitionEventService { get; }
		private IStockService StockService { get; }
		private IEventEntryService EventEntryService { get; }

		public EventCompetitionSelectionViewModel EventSelection
		{
			get { return _eventSelection; }
			set
			{
				_eventSelection = value;
				NotifyOfPropertyChange(nameof(EventSelection));
			}
		}

		public List<CompetitionEventModel> CompetitionEvents { get; }

		public BindableCollection<SectionModel> Sections { get; }

		public BindableCollection<int> SectionNumbers { get; }

		public SectionModel SelectedSection
		{
			get { return _selectedSection; }
			set
			{
				_selectedSection = value;
				NotifyOfPropertyChange(nameof(SelectedSection));
			}
		}

		public List<EventIds> SelectedEventIds { get; set; }

		public SectionModel SectionZero
		{
			get { return _sectionZero; }
			set
			{
				_sectionZero = value;
				NotifyOfPropertyChange(nameof(SectionZero));
			}
		}

		public async Task Handle(EventCompetitionChangedEvent message)
		{
			var messageEventIds = message.Payload.RodeoEvent.Events
				.Select(e => e.EventId)
				.ToList();

			// Reloads only when the message carries an event id that is not already selected. With
			// [1,2] selected, a message for [2] returns early, but one for [3] reloads. An empty
			// message also returns, because All on an empty list is true.
			if (messageEventIds.All(SelectedEventIds.Contains))
			{
				return;
			}

			Sections.Clear();

			SelectedEventIds = messageEventIds;

			var competitionEvents = await CompetitionEventService.GetByEventRodeo(RodeoId, SelectedEventIds);
			CompetitionEvents.Clear();
			CompetitionEvents.AddRange(competitionEvents.Select(c => c.Copy<CompetitionEvent, CompetitionEventModel>()));
			var eventEntries = await EventEntryService.GetByCompetitionEvent(competitionEvents);
			var sections = await BuildSectionsAsync(competitionEvents, eventEntries);
			Sections.AddRange(sections.Where(s => s.SectionNumber > 0));

			// Sets the count to the highest loaded section number, so UpdateSectionCount adds
			// placeholder sections for gaps. Loaded sections 1 and 3 gain a section 2.
			SelectedSectionNumber = competitionEvents.Max(e => e.SectionNumber);

			// First requires a group with section number 0. Without one it throws
			// InvalidOperationException.
			SectionZero = sections.First(s => s.SectionNumber == 0);

			EnsurePlaceholders();

			// Only sections in Sections at this moment get the handler. Sections added later
			// through SelectedSectionNumber do not.
			AddEventHandlers();
		}

		/// <summary>
		/// Puts a placeholder (EventEntryId 0) back into the list it was removed from, so dragging
		/// it out does not empty the section. Only Remove actions are acted on.
		/// </summary>
		private void CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			var list = sender as BindableCollection<EventEntryStockModel>;
			if (list == null)
			{
				return;
			}

			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var oldItem in e.OldItems)
				{
					if (oldItem is EventEntryStockModel model && model.EventEntryId == 0)
					{
						list.Add(model);
					}
				}
			}
		}

		private void AddEventHandlers()
		{
			foreach (var section in Sections)
			{
				section.EventEntries.CollectionChanged += CollectionChangedHandler;
			}
		}

		/// <summary>
		/// Drops sections numbered above value and creates the missing ones from 1 to value. With
		/// sections 1 to 3, a value of 2 removes section 3, and a value of 5 adds sections 4 and 5.
		/// Entries in removed sections are not moved to another section.
		/// </summary>
		private void UpdateSectionCount(int value)
		{
			// find sections to remove (ones higher than the new value)
			var removeSections = Sections.Where(s => s.SectionNumber > value).ToList();
			Sections.RemoveRange(removeSections);

			// Add a section for each number from 1 to value that has none yet.
			for (var i = 1; i <= value; i++)
			{
				if (Sections.Any(s => s.SectionNumber == i))
				{
					continue;
				}

				var newSection = new SectionModel
				{
					SectionNumber = i,
					Expanded = true
				};
				newSection.EventEntries.Add(new EventEntryStockModel());
				Sections.Add(newSection);
			}

			EnsurePlaceholders();
		}

		/// <summary>
		/// Leaves each section either with one placeholder or with only real entries. For example,
		/// [placeholder, A] after a drop becomes [A], and an emptied section gets a new
		/// placeholder. SectionZero is not touched.
		/// </summary>
		private void EnsurePlaceholders()
		{
			foreach (var section in Sections)
			{
				if (!section.EventEntries.Any())
				{
					section.EventEntries.Add(new EventEntryStockModel());
				}
				else if (section.EventEntries.Count > 1)
				{
					var emptySectionList = section.EventEntries.Where(ee => ee.EventEntryId == 0).ToList();
					section.EventEntries.RemoveRange(emptySectionList);
				}
			}
		}

		private EventEntryStockModel CreateModel(EventEntry eventEntry)
		{
			// The copy carries over the entry's own fields. Display names come from the Member and
			// Stock navigation properties, and only when those are loaded.
			var result = eventEntry.Copy<EventEntry, EventEntryStockModel>();
			if (eventEntry.Member != null)
			{
				result.ContestantName = eventEntry.Member.GetName();
			}

			if (eventEntry.Stock != null)
			{
				result.StockBrand = eventEntry.Stock.Brand;
				result.StockName = eventEntry.Stock.Name;
			}

			return result;
		}

		private BindableCollection<int> GenerateSectionNumbers()
		{
			var list = new List<int>();
			// Offers section counts 1 to 10 for the count picker.
			for (var i = 1; i <= 10; i++)
				list.Add(i);
			return new BindableCollection<int>(list);
		}

		private async Task<List<SectionModel>> BuildSectionsAsync(List<CompetitionEvent> competitionEvents, List<EventEntry> eventEntries)
		{
			var result = new List<SectionModel>();
			var groups = competitionEvents.GroupBy(ce => ce.SectionNumber);
			foreach (var group in groups)
			{
				var ceIds = group.Select(ce => ce.CompetitionEventId).ToList();
				// Entries with no CompetitionEventId match no group and are left out of every
				// section.
				var entryModels = eventEntries.Where(ee => ee.CompetitionEventId.HasValue && ceIds.Contains(ee.CompetitionEventId.Value))
								.Select(CreateModel)
								.OrderBy(ee => ee.StockBrand)
								.ToList();

				var sectionModel = new SectionModel
				{
					SectionNumber = group.Key,
					Expanded = true,
					EventEntries = new BindableCollection<EventEntryStockModel>(entryModels)
				};

				result.Add(sectionModel);
			}

			return result;
		}

		public void SaveSection(CompetitionEvent competitionEvent, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0)
			{
				return;
			}

			// Only the first added item is used, and only when it is a SectionModel.
			if (!(e.AddedItems[0] is SectionModel))
			{
				return;
			}

			var model = e.AddedItems[0] as SectionModel;
			// Rejects a number already used by a different competition event, so each section
			// number stays with one competition event. Re-choosing this event's own number passes.
			if (CompetitionEvents.Any(c =>
				c.SectionNumber == model.SectionNumber &&
				c.CompetitionEventId != competitionEvent.CompetitionEventId))
			{
				AddMessage(MessageType.Error, $"Cannot change Section Number. There is already a Competition Event with the Section Number {model.SectionNumber}");
				return;
			}

			try
			{
				CompetitionEventService.SaveSectionNumber(competitionEvent.CompetitionEventId, model.SectionNumber);
				// The local number changes only after the service call returns without throwing.
				competitionEvent.SectionNumber = model.SectionNumber;
				AddMessage(MessageType.Success, $"Competition {competitionEvent.Competition.Description} - {competitionEvent} set to {model.SectionNumber}");
			}
			catch (Exception e1)
			{
				LoggerService.Instance.Error(e1, $"Error saving CompetitionEvent.SectionNumber. {nameof(ManageSectionsViewModel)}.{nameof(SaveSection)}", RodeoId, new { competitionEvent, model.SectionNumber });
				AddMessage(MessageType.Error, "Unknown error saving Section Number");
			}
		}

		public void Done()
		{
			this.ChangeView<JudgesSheetViewModel>();
		}

		public void ToggleExpanded(SectionModel model)
		{
			if (model == null) return;

			model.Expanded = !model.Expanded;
		}

		public void Cancel()
		{
			this.ChangeView<JudgesSheetViewModel>();
		}

		public async Task SaveAndClose()
		{
			// Entries left in SectionZero have no section yet, so saving is blocked until the pool
			// is empty.
			if (SectionZero.EventEntries.Any())
			{
				AddMessage(MessageType.Error, "Cannot save until all contestants are assigned to a Section.");
				return;
			}

			try
			{
				var model = new SectionListModel
				{
					RodeoId = RodeoId,
					EventIds = SelectedEventIds,
					CompetitionEvents = CompetitionEvents,
					Sections = Sections
						.Select(s =>
						{
							var s1 = s.Copy<SectionModel, Jalranor.Common.Models.SectionModel>();
							s1.EventEntries = s.EventEntries
											.Where(e => e.EventEntryId > 0)
											.Select(e => e.Copy<EventEntryModel, EventEntryModel>(true))
											.ToList();

							return s1;
						})
						.ToList()
				};

				await EventEntryService.UpdateSectionNumbersAsync(model);
			}
			catch (Exception e)
			{
				LoggerService.Instance.Error(e, $"Error in {nameof(ManageSectionsViewModel)}.{nameof(SaveAndClose)}()");
				AddMessage(MessageType.Error, "Error saving sections.");
				return;
			}

			// Reached only after a successful save. On error the view stays open with the message
			// shown.
			this.ChangeView<JudgesSheetViewModel>();
		}

		#region Drag/drop code

		void IDropTarget.DragOver(IDropInfo dropInfo)
		{
		}

		public bool AllowZeroSectionDrop
		{
			get { return _allowZeroSectionDrop; }
			set
			{
				_allowZeroSectionDrop = value;
				NotifyOfPropertyChange(nameof(AllowZeroSectionDrop));
			}
		}

		void IDropTarget.Drop(IDropInfo dropInfo)
		{
			// The list is typed as dynamic, so IndexOf and Insert bind at run time against the
			// target collection.
			dynamic list = dropInfo.TargetCollection as IObservableCollection<EventEntryStockModel>;
			if (list == null)
			{
				return;
			}

			var model = dropInfo.Data as EventEntryStockModel;
			var modelList = dropInfo.Data as List<EventEntryStockModel>;
			if (model != null)
			{
				// Only real entries move, so dropping a placeholder changes nothing before
				// EnsurePlaceholders runs.
				if (model.EventEntryId > 0)
				{
					// The entry is removed from every section before it is inserted, so it is
					// never in two lists. If it is dropped back into its own list below its old
					// position, InsertIndex is moved down by one to allow for the removal.
					int oldIndex = list.IndexOf(model);
					RemoveItem(model);
					// For example, with [A,B,C], dragging A (index 0) to InsertIndex 2 leaves
					// [B,C] after removal. The insert then goes at 1, giving [B,A,C].
					list.Insert(oldIndex >= 0 && oldIndex < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex, model);
				}
			}
			else if (modelList != null)
			{
				RemoveItems(modelList);
				// Inserting from last to first at the same index keeps the dragged order. For
				// [X,Y] at index 2, Y goes in first and X then lands in front of it.
				for (var i = modelList.Count - 1; i >= 0; i--)
				{
					var m = modelList[i];
					list.Insert(dropInfo.InsertIndex, m);
				}
			}

			EnsurePlaceholders();
		}

		/// <summary>
		/// Removing from SectionZero and every section means the entry ends up in none, whatever
		/// list it came from. Remove on a list that lacks it does nothing.
		/// </summary>
		private void RemoveItem(EventEntryStockModel model)
		{
			SectionZero.EventEntries.Remove(model);

			foreach (var section in Sections)
			{
				section.EventEntries.Remove(model);
			}
		}

		private void RemoveItems(List<EventEntryStockModel> list)
		{
			foreach (var model in list)
			{
				RemoveItem(model);
			}
		}

		#endregion
	}
}
