/*
 * Lets the user split a competition into numbered sections and manage them. It reacts to
 * selection-change messages from the shared event/competition picker and fetches the competition's
 * competition events. From them it rebuilds a one-root tree, rooted at a section-0 event with the
 * numbered sections as its children. Adding sections copies section 0's settings under new numbers
 * and links each new event to section 0; deleting a section first moves its entries back to
 * section 0. Drag-and-drop messages carry competition event ids, and only tree nodes with those
 * ids reload their competitors. LoadData, run on activation, creates the empty Root collection
 * that the tree-building steps clear and refill.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

#endregion

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	/// <summary>
	/// Handles two message types from the event aggregator: picker selection changes rebuild the
	/// tree, and entry drag-drops reload the affected nodes.
	/// </summary>
	public class SectionConfigurationViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>,
		IHandleWithTask<EventEntryDragDropEvent>
	{
		/// <summary>
		/// Set from ActiveRodeoID in LoadData, with 0 standing in when no rodeo is active.
		/// </summary>
		private int _activeRodeoId;
		private ObservableCollection<SectionViewModel> _root;
		private int _selectedSectionNumber;
		private bool _showSpinner;

		public SectionConfigurationViewModel(
			ICompetitionService competitionService, IEventEntryService eventEntryService,
			ICompetitionEventService competitionEventService)
		{
			CompetitionService = competitionService;
			EventEntryService = eventEntryService;
			CompetitionEventService = competitionEventService;

			// The picker comes from the IoC container, and its SelectedRodeoEvent,
			// SelectedCompetition and SelectedSection back the read-only Selected* properties
			// below.
			EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();

			EventAggregator.Subscribe(this);

			// The picker's own section choice is hidden, because sections are shown and edited
			// through this view's tree.
			EventCompetitionSelection.HideSection = true;
			SectionNumbers = GenerateSectionNumbers();
		}

		private ICompetitionService CompetitionService { get; }
		private ICompetitionEventService CompetitionEventService { get; }
		private IEventEntryService EventEntryService { get; }
		public EventCompetitionSelectionViewModel EventCompetitionSelection { get; }

		public EventSelectionModel SelectedEvent => EventCompetitionSelection.SelectedRodeoEvent;
		public CompetitionEvent SelectedCompetition => EventCompetitionSelection.SelectedCompetition;

		public SectionModel SelectedSection => EventCompetitionSelection.SelectedSection;

		public BindableCollection<int> SectionNumbers { get; }

		/// <summary>
		/// When no event is selected, both comparisons are null != id, so the result is true and
		/// sections are shown; only a first event of Test or Riding hides them.
		/// </summary>
		public bool ShowSections => SelectedEvent?.Events[0].EventId != EventIds.Test && SelectedEvent?.Events[0].EventId != EventIds.Riding;


		public int SelectedSectionNumber
		{
			get => _selectedSectionNumber;
			set
			{
				_selectedSectionNumber = value;
				NotifyOfPropertyChange(nameof(SelectedSectionNumber));
			}
		}

		public SectionTreeHierarchyModel BracketTreeView { get; set; }

		public ObservableCollection<SectionViewModel> Root
		{
			get => _root;
			set
			{
				_root = value;
				NotifyOfPropertyChange(nameof(Root));
			}
		}

		public Type DataType => typeof(TreeViewItemViewModel);

		public async Task Handle(EventCompetitionChangedEvent message)
		{
			if (EventCompetitionSelection == null)
			{
				return;
			}

			// Rodeo or event changes clear the tree before rebuilding it, while competition or
			// section changes only rebuild it; any other selection type is ignored.
			switch (message.Payload.ChangedSelection)
			{
				case EventCompetitionSelectionType.Rodeo:
				case EventCompetitionSelectionType.Event:
					await EventSelected();
					break;
				case EventCompetitionSelectionType.Competition:
				case EventCompetitionSelectionType.Section:
					await UpdateData();
					break;
			}
		}

		/// <summary>
		/// The payload is the list of competition event ids whose entries changed, and the spinner
		/// stays visible until every matching node has reloaded.
		/// </summary>
		public async Task Handle(EventEntryDragDropEvent message)
		{
			ShowSpinner = true;
			var ids = message.Payload;

			await UpdateChangedSections(ids, Root);
			ShowSpinner = false;
		}

		/// <summary>
		/// Depth-first walk over the whole tree: every node whose CompetitionEventId is in the list
		/// reloads its competitors, and its children are searched even when it did not match.
		/// </summary>
		private async Task UpdateChangedSections(List<int?> competitionEventIds,
			ObservableCollection<SectionViewModel> sectionViewModels)
		{
			if (sectionViewModels == null)
			{
				return;
			}

			foreach (var competition in sectionViewModels)
			{
				if (competitionEventIds.Contains(competition.CompetitionEventId))
				{
					await competition.LoadCompetitors();
				}

				await UpdateChangedSections(competitionEventIds, competition.Children);
			}
		}

		public async Task DeleteCompetitor(SectionCompetitorModel model)
		{
			// Every entry is checked for a stock before any is deleted; then entries are deleted
			// one by one.
			if (model.EventEntries.Any(entry => entry.StockId != null))
			{
				AddMessage(MessageType.Error,
					"You cannot delete an entry with a stock assigned. Remove the stock first and then delete the entry.");
				return;
			}

			foreach (var entry in model.EventEntries)
			{
				await EventEntryService.DeleteEventEntry(entry, entry.RodeoId);
			}

			// Searches from the single tree root for the section node that lists this competitor,
			// then reloads only that node.
			await GetCompetition(Root.First(), model).LoadCompetitors();
		}

		/// <summary>
		/// Depth-first search that returns the first node whose Competitors contains the entry, or
		/// null when no node in the subtree holds it.
		/// </summary>
		public SectionViewModel GetCompetition(SectionViewModel competition, SectionCompetitorModel entry)
		{
			if (competition.Competitors != null && competition.Competitors.Contains(entry))
			{
				return competition;
			}

			foreach (var child in competition.Children)
			{
				competition = GetCompetition(child, entry);
				if (competition != null)
				{
					return competition;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies section 0's event, bracket, go and rodeo settings into SelectedSectionNumber new
		/// competition events, each linked to section 0 by a saved flow.
		/// </summary>
		public async Task AddSections()
		{
			var sections =
				await CompetitionService.SectionsForCompetition(SelectedCompetition.CompetitionId, SelectedCompetition.EventId,
					SelectedCompetition.GoNumber);
			sections = sections.OrderBy(c => c.SectionNumber).ToList();

			// The section-0 event is the template for every new section; without it nothing is
			// created and an error is logged and shown.
			var mainCompEvnt = sections.FirstOrDefault(c => c.SectionNumber == 0);
			if (mainCompEvnt == null)
			{
				LoggerService.Instance.Error("Error Creating Sections: No Competition Event with Section 0", RodeoId,
					new { SelectedCompetition.CompetitionId });
				AddMessage(MessageType.Error, "Error Creating Sections");
				return;
			}

			try
			{
				// New numbers continue after the current highest, e.g. existing sections 0, 1, 2
				// with SelectedSectionNumber 3 give new sections 3, 4 and 5.
				var maxSectionNumber = sections.Max(c => c.SectionNumber);
				for (var cntr = 1; cntr <= SelectedSectionNumber; cntr++)
				{
					var competitionEvent = new CompetitionEvent
					{
						CompetitionId = SelectedCompetition.CompetitionId,
						EventId = mainCompEvnt.EventId,
						BracketId = mainCompEvnt.BracketId,
						GoNumber = mainCompEvnt.GoNumber,
						GoType = mainCompEvnt.GoType,
						RodeoId = mainCompEvnt.RodeoId,
						SectionNumber = maxSectionNumber + cntr
					};
					await CompetitionEventService.AddOrUpdateCompetitionEvent(competitionEvent);
					// The flow is saved with the new event's CompetitionEventId as read after
					// AddOrUpdateCompetitionEvent has run on it.
					await CompetitionService.SaveCompetitionEventFlow(mainCompEvnt.CompetitionEventId,
						competitionEvent.CompetitionEventId);
				}
			}
			catch (Exception e)
			{
				// A failure stops the loop at that section and returns without the success message
				// or a tree refresh.
				LoggerService.Instance.Error(e, "Error Creating Sections", RodeoId, new { SelectedCompetition.CompetitionId });
				AddMessage(MessageType.Error, "Error Creating Sections");
				return;
			}

			AddMessage(MessageType.Success, "Sections Created");
			await UpdateData();
		}

		public void Done()
		{
			GoHome();
		}

		protected override void OnActivate()
		{
			// Each activation subscribes again, and deactivation unsubscribes, so messages are
			// handled only while the view is active.
			EventAggregator.Subscribe(this);

			LoadData();

			base.OnActivate();
		}

		protected override void OnDeactivate(bool close)
		{
			EventAggregator.Unsubscribe(this);

			base.OnDeactivate(close);
		}

		/// <summary>
		/// Replaces Root with an empty collection; the tree is filled only later, when a selection
		/// message triggers UpdateData.
		/// </summary>
		public async Task LoadData()
		{
			_activeRodeoId = ActiveRodeoID ?? 0;
			Root = new ObservableCollection<SectionViewModel>();
		}

		/// <summary>
		/// Section 0 cannot be deleted. For any other section, every entry is first moved back to
		/// section 0 and then the section's competition event is deleted.
		/// </summary>
		public async Task DeleteSection(SectionViewModel model)
		{
			var competitionEventId = model.CompetitionEventId;

			var competitionEvent = await CompetitionEventService.GetCompetitionEvent(competitionEventId);
			if (competitionEvent.SectionNumber == 0)
			{
				AddMessage(MessageType.Error, "Cannot delete competition event, this is not a section");
				return;
			}

			// The lookup uses the deleted event's competition and event ids, but takes the go
			// number from the currently selected competition.
			var competitionEvents =
				await CompetitionService.SectionsForCompetition(competitionEvent.CompetitionId, competitionEvent.EventId,
					SelectedCompetition.GoNumber);
			var zeroCompetitionEvent = competitionEvents.FirstOrDefault(c => c.SectionNumber == 0);
			if (zeroCompetitionEvent == null)
			{
				return;
			}

			// Each entry is pointed at section 0 and its CompetitionPosition is reset to
			// OriginalCompetitionPosition before it is saved.
			foreach (var comp in model.Competitors)
			{
				if (comp.EventEntries != null)
				{
					foreach (var entry in comp.EventEntries)
					{
						entry.CompetitionEventId = zeroCompetitionEvent.CompetitionEventId;
						entry.CompetitionPosition = entry.OriginalCompetitionPosition;
						entry.OriginalCompetitionEventId = zeroCompetitionEvent.CompetitionEventId;
						await EventEntryService.UpdateEventEntry(entry, ActiveRodeoID.Value, false, true);
					}
				}
			}

			// The moved competitors are removed from the node's in-memory list.
			model.Competitors.Clear();

			if (!model.Competitors.Any())
			{
				await CompetitionEventService.DeleteCompetitionEvent(competitionEventId);
				LoggerService.Instance.Info($"Deleted Section with CompetitionEventId {competitionEventId} ", RodeoId,
					new { competitionEventId });
				AddMessage(MessageType.Success, "Section Deleted");
			}
			else
			{
				AddMessage(MessageType.Error, "Cannot delete section, there are still competitors");
			}

			await UpdateData();
		}

		/// <summary>
		/// Gives the choices 1 to 10 for how many sections AddSections creates in one go.
		/// </summary>
		private BindableCollection<int> GenerateSectionNumbers()
		{
			var list = new List<int>();
			for (var i = 1; i <= 10; i++)
			{
				list.Add(i);
			}

			return new BindableCollection<int>(list);
		}

		private async Task EventSelected()
		{
			if (SelectedEvent == null)
			{
				return;
			}

			NotifyOfPropertyChange(nameof(ShowSections));

			// Clears the tree first, so the previous event's nodes are not shown while the new
			// tree loads.
			Root.Clear();
			await UpdateData();
		}

		public bool ShowSpinner
		{
			get => _showSpinner;
			set
			{
				_showSpinner = value;
				NotifyOfPropertyChange(nameof(ShowSpinner));
			}
		}

		private async Task UpdateData()
		{
			ShowSpinner = true;
			await CreateSectionTree();
			ShowSpinner = false;
		}

		/// <summary>
		/// Section 0 is filtered out of the fetched events. When numbered sections remain, a tree
		/// is built; otherwise the tree is a single node for the selected competition. A fresh
		/// SectionViewModel is then loaded from that tree as the only item in Root.
		/// </summary>
		private async Task CreateSectionTree()
		{
			if (SelectedCompetition == null)
			{
				return;
			}

			var competitions = await CompetitionService.SectionsForCompetition(SelectedCompetition.CompetitionId,
				SelectedEvent.Events[0].EventId, SelectedCompetition.GoNumber);

			competitions = competitions.OrderBy(c => c.SectionNumber).ToList();
			if (competitions == null)
			{
				return;
			}

			competitions = competitions.Where(s => s.SectionNumber > 0).ToList();
			// With sections 1 and 2 present the tree has the selected competition above both; with
			// only section 0 the root node has no children.
			BracketTreeView = competitions.Any()
				? CreateTree(SelectedCompetition, competitions)
				: CreateSingleNode(SelectedCompetition);

			Root.Clear();
			var vmRoot = IoC.Get<SectionViewModel>();
			await vmRoot.Load(BracketTreeView, SelectedEvent);
			Root.Add(vmRoot);
		}

		private SectionTreeHierarchyModel CreateSingleNode(CompetitionEvent selectedCompetition)
		{
			var hierarchyRoot = new SectionTreeHierarchyModel();
			if (selectedCompetition == null)
			{
				return hierarchyRoot;
			}

			hierarchyRoot.Root = selectedCompetition;
			return hierarchyRoot;
		}

		/// <summary>
		/// Builds one flat node per competition event, linking section-0 nodes to the numbered
		/// sections of the same CompetitionId and numbered sections back to section 0, then nests
		/// them.
		/// </summary>
		private SectionTreeHierarchyModel CreateTree(CompetitionEvent selectedCompetition,
			List<CompetitionEvent> models)
		{
			// Puts the selected competition at the front of the caller's list itself, not a copy,
			// so it takes part in the links below.
			models.Insert(0, selectedCompetition);
			var list = new List<SectionTreeHierarchyModel>();
			foreach (var model in models)
			{
				if (model.SectionNumber == 0)
				{
					var hierarchyRoot = new SectionTreeHierarchyModel
					{
						Root = model,
						GoesTo = models.Where(m => m.CompetitionId == model.CompetitionId && m.SectionNumber > 0)
							.Select(m => new SectionTreeHierarchyModel { Root = m }).ToList()
					};
					list.Add(hierarchyRoot);
				}

				if (model.SectionNumber > 0)
				{
					var hierarchyRoot = new SectionTreeHierarchyModel
					{
						Root = model,
						ComesFrom = models.Where(m => m.CompetitionId == model.CompetitionId && m.SectionNumber == 0)
							.Select(m => new SectionTreeHierarchyModel {Root = m}).ToList()
					};
					list.Add(hierarchyRoot);
				}
			}

			return CreateHierarchy(list);
		}

		/// <summary>
		/// Picks as root a node with no ComesFrom that no other such node points to; if several
		/// qualify the last one wins, and if none qualify an empty default node is returned.
		/// </summary>
		private static SectionTreeHierarchyModel CreateHierarchy(List<SectionTreeHierarchyModel> hierarchyModels)
		{
			var zeroHierarchyItems = hierarchyModels.Where(h => h.ComesFrom == null || h.ComesFrom.Count == 0).ToList();
			var newHierarchy = new SectionTreeHierarchyModel();
			foreach (var model in zeroHierarchyItems)
			{
				// Counts how many parent-less nodes list this node in their GoesTo; any count
				// above zero means it is somebody's child and cannot be the root.
				var count = zeroHierarchyItems.Count(d => d.GoesTo.Any(c => c.Root.CompetitionEventId == model.Root.CompetitionEventId));
				if (count > 0)
				{
					continue;
				}

				newHierarchy = new SectionTreeHierarchyModel(model);
			}

			CreateReverseChild(newHierarchy, hierarchyModels);
			return newHierarchy;
		}

		/// <summary>
		/// Rebuilds each child so that its own GoesTo holds copies of the nodes whose ComesFrom
		/// names that child, recursing until a node has no GoesTo.
		/// </summary>
		private static void CreateReverseChild(SectionTreeHierarchyModel newHierarchy,
			List<SectionTreeHierarchyModel> hierarchyModels)
		{
			var list = new List<SectionTreeHierarchyModel>();
			if (newHierarchy.GoesTo == null || !newHierarchy.GoesTo.Any())
			{
				return;
			}

			foreach (var childItem in newHierarchy.GoesTo)
			{
				// E.g. root 10 with children 11 and 12: no node has ComesFrom containing 11 or 12,
				// since theirs name 10, so both children end up with empty GoesTo.
				var reverseChildHierarchy = new SectionTreeHierarchyModel
				{
					Root = childItem.Root,
					GoesTo = hierarchyModels.Where(h => h.ComesFrom != null && h.ComesFrom
							.Any(c => childItem.CompetitionEventId == c.Root.CompetitionEventId))
						.Select(g => new SectionTreeHierarchyModel(g)).ToList()
				};
				CreateReverseChild(reverseChildHierarchy, hierarchyModels);
				list.Add(reverseChildHierarchy);
			}

			// The rebuilt children replace the old GoesTo list only after all of them have been
			// built.
			newHierarchy.GoesTo = list;
		}
	}

	/// <summary>
	/// Node of the section tree: Root is the competition event, GoesTo holds the child nodes and
	/// ComesFrom the parent nodes.
	/// </summary>
	public class SectionTreeHierarchyModel
	{
		/// <summary>
		/// Deep-copies both link lists recursively but shares the same Root CompetitionEvent
		/// object. An empty or null source list leaves that list null in the copy.
		/// </summary>
		public SectionTreeHierarchyModel(SectionTreeHierarchyModel sectionHierarchyModel)
		{
			if (sectionHierarchyModel.GoesTo != null && sectionHierarchyModel.GoesTo.Any())
			{
				GoesTo = sectionHierarchyModel.GoesTo.Select(g => new SectionTreeHierarchyModel(g)).ToList();
			}

			if (sectionHierarchyModel.ComesFrom != null && sectionHierarchyModel.ComesFrom.Any())
			{
				ComesFrom = sectionHierarchyModel.ComesFrom.Select(g => new SectionTreeHierarchyModel(g)).ToList();
			}

			Root = sectionHierarchyModel.Root;
		}

		/// <summary>
		/// Starts with a blank CompetitionEvent and empty lists, so a default node reads as having
		/// no parents and no children.
		/// </summary>
		public SectionTreeHierarchyModel()
		{
			Root = new CompetitionEvent();
			GoesTo = new List<SectionTreeHierarchyModel>();
			ComesFrom = new List<SectionTreeHierarchyModel>();
		}

		public List<SectionTreeHierarchyModel> ComesFrom { get; set; }
		public List<SectionTreeHierarchyModel> GoesTo { get; set; }

		public CompetitionEvent Root { get; set; }

		public int CompetitionEventId => Root.CompetitionEventId;
	}
}
