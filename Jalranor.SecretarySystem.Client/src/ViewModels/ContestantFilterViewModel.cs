/*
 * Builds the filter choices for a contestant listing at the active rodeo and hands them back as
 * name-to-flag maps. LoadData loads the contestants into ContestantCollection. Unless the circuit
 * list already belongs to this rodeo, it then rebuilds the circuit, card-prefix and event lists
 * from those contestants and the event service, and resets the option list, the sort-order list
 * and the numeric limits to their defaults. The select and deselect buttons toggle whole lists.
 * FillDictionaries turns each list into a map in which an empty selection means every entry is
 * included. OkButton and CancelButton record CloseState and publish PopupCloseEvent; the caller
 * then reads CloseState, the maps, the limits and SortString.
 */
#region

using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Enumerable = System.Linq.Enumerable;
using FontAwesome.WPF;
using Microsoft.Win32;
#endregion

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class ContestantFilterViewModel : ViewModelBase
	{

		/// <summary>
		/// Its Source must be a List&lt;RodeoContestantModel&gt;, because CurrentCards and
		/// CurrentCircuits cast View.SourceCollection to that type.
		/// </summary>
		private CollectionViewSource _contestantCollection;
		private CollectionViewSource _returnCollection;
		private int cardLowerLimit;
		private int cardUpperLimit;
		private int contestantLowerLimit;
		private int contestantUpperLimit;
		private BindableCollection<FilterObject> selectedPrefixes;
		private BindableCollection<FilterObject> selectedCircuits;
		private BindableCollection<FilterObject> selectedEvents;
		private BindableCollection<FilterObject> selectedOptions;
		private BindableCollection<FilterObject> selectedOrder;

		/// <summary>
		/// Set to "Open" by LoadData, "Run" by OkButton and "Cancel" by CancelButton, so the owner
		/// can tell how the popup ended.
		/// </summary>
		public string CloseState;

		/// <summary>
		/// Keyed by FilterObject.Name. All four maps stay null until the first FillDictionaries
		/// call and are then created or cleared together.
		/// </summary>
		public Dictionary<string, bool> dictPrefixes;
		public Dictionary<string, bool> dictEvents;
		public Dictionary<string, bool> dictCircuits;
		public Dictionary<string, bool> dictOptions;

		private IEventSelectionService EventSelectionService { get; }
		private IContestantService ContestantService { get; }

		public ContestantFilterViewModel(IContestantService contestantService, IEventSelectionService eventSelectionService)
		{
			EventSelectionService = eventSelectionService;
			ContestantService = contestantService;
		}

	    private IApplicationSettingService ApplicationSettingService { get; }

		public CollectionViewSource ContestantCollection
		{
			get
			{
				return _contestantCollection;
			}
			set
			{
				_contestantCollection = value;
				NotifyOfPropertyChange("ContestantCollection");
			}
		}
		public CollectionViewSource ReturnCollection
		{
			get
			{
				return _returnCollection;
			}
			set
			{
				_returnCollection = value;
				NotifyOfPropertyChange("ReturnCollection");
			}
		}

		/// <summary>
		/// Makes one entry per distinct card type among the loaded contestants, with LegacyPrefix
		/// as Name and the type id as Description, sorted by Name. There is no await inside, so the
		/// method completes synchronously.
		/// </summary>
		private async Task<List<FilterObject>> CurrentCards()
		{
			List<RodeoContestantModel> sourceContestants = (List<RodeoContestantModel>)ContestantCollection.View.SourceCollection;
			List<FilterObject> items = new List<FilterObject>();

			foreach (CardType uniqueType in sourceContestants.Select(sourceContestant => sourceContestant.Contestant.CardType).Distinct())
			{
				items.Add(new FilterObject { Name = uniqueType.LegacyPrefix, Description = uniqueType.CardTypeId.ToString(), CurrentRodeoID = ActiveRodeoID,});
			}
			items = items.OrderBy(x=> x.Name).ToList();
			return items;
		}

		/// <summary>
		/// Works like CurrentCards, but skips contestants without a circuit and returns null
		/// instead of an empty list when none remain; LoadData tests for that null before adding
		/// the result.
		/// </summary>
		private async Task<List<FilterObject>> CurrentCircuits()
		{
			List<RodeoContestantModel> sourceContestants = (List<RodeoContestantModel>)ContestantCollection.View.SourceCollection;
			List<FilterObject> items = new List<FilterObject>();

			foreach (Circuit uniqueCircuit in sourceContestants.Select( sourceContestant => sourceContestant.Contestant.Circuit).Distinct())
			{
				if(uniqueCircuit != null)
                {
					items.Add(new FilterObject { Name = uniqueCircuit.Code, Description = uniqueCircuit.Name, CurrentRodeoID = ActiveRodeoID, });
				}
			}
			if (items.Any())
			{
				items = items.OrderBy(x => x.Name).ToList();
				return items;
			}
			return null;			
		}

		/// <summary>
		/// Flattens the events of every selection model for the rodeo into entries keyed by event
		/// code. ActiveRodeoID is cast to int, so LoadData calls this only after checking
		/// ActiveRodeo.
		/// </summary>
		private async Task<List<FilterObject>> GetCurrentEvents()
		{
			List<EventSelectionModel> eventsList = await EventSelectionService.GetEventSelectionListAsync((int)ActiveRodeoID);
			List<FilterObject> items = new List<FilterObject>();
			foreach (EventSelectionModel model in eventsList)
			{
				items.AddRange(model.Events.Cast<EventConfiguration>().Select(uniqueEvent => 
				new FilterObject { Name = uniqueEvent.Event.Code, Description = uniqueEvent.Event.Description, CurrentRodeoID = ActiveRodeoID, }));
			}
			return items;
		}

		/// <summary>
		/// Each limit setter raises its change notification even when the value is unchanged; the
		/// comparison only skips a redundant assignment.
		/// </summary>
		public int CardLowerLimit
		{
			get { return cardLowerLimit; }
			set
			{
				if (cardLowerLimit != value)
				{
					cardLowerLimit = value;
				}
				NotifyOfPropertyChange("CardLowerLimit");
			}
		}

		public int CardUpperLimit
		{
			get { return cardUpperLimit; }
			set
			{
				if (cardUpperLimit != value)
				{
					cardUpperLimit = value;
				}
				NotifyOfPropertyChange("CardUpperLimit");
			}
		}

		public int ContestantLowerLimit
		{
			get { return contestantLowerLimit; }
			set
			{
				if (contestantLowerLimit != value)
				{
					contestantLowerLimit = value;
				}
				NotifyOfPropertyChange("ContestantLowerLimit");
			}
		}

		public int ContestantUpperLimit
		{
			get { return contestantUpperLimit; }
			set
			{
				if (contestantUpperLimit != value)
				{
					contestantUpperLimit = value;
				}
				NotifyOfPropertyChange("ContestantUpperLimit");
			}
		}

		/// <summary>
		/// These setters notify even when given the same instance. That matters because SelectAll
		/// returns the collection it was passed, so assigning its result back is a same-reference
		/// set.
		/// </summary>
		public BindableCollection<FilterObject> SelectedPrefixes
		{
			get { return selectedPrefixes; }
			set
			{
				if (selectedPrefixes != value)
				{
					selectedPrefixes = value;
				}
				NotifyOfPropertyChange("SelectedPrefixes");
			}
		}

		public BindableCollection<FilterObject> SelectedCircuits
		{
			get { return selectedCircuits; }
			set
			{
				if (selectedCircuits != value)
				{
					selectedCircuits = value;
				}
				NotifyOfPropertyChange("SelectedCircuits");
			}
		}

		public BindableCollection<FilterObject> SelectedEvents
		{
			get { return selectedEvents; }
			set
			{
				if (selectedEvents != value)
				{
					selectedEvents = value;
				}
				NotifyOfPropertyChange("SelectedEvents");
			}
		}

		public BindableCollection<FilterObject> SelectedOptions
		{
			get { return selectedOptions; }
			set
			{
				if (selectedOptions != value)
				{
					selectedOptions = value;
				}
				NotifyOfPropertyChange("SelectedOptions");
			}
		}

		public BindableCollection<FilterObject> SelectedOrder
		{
			get { return selectedOrder; }
			set
			{
				if (selectedOrder != value)
				{
					selectedOrder = value;
				}
				NotifyOfPropertyChange("SelectedOrder");
			}
		}

		public string SortString
		{
			// Requires at least one selected order entry: with none, FirstOrDefault gives null and
			// reading Name throws. LoadData starts with "Cont #" selected.
			get { return SelectedOrder.FirstOrDefault(s => s.IsSelected).Name; }
		}

		/// <summary>
		/// Requires LoadData to have filled the four lists first. Because Dictionary.Add is used,
		/// two entries with the same Name in any list throw ArgumentException.
		/// </summary>
		public void FillDictionaries()
		{
			// clear out lists if they were used previously
			if (dictPrefixes != null)
			{
				dictPrefixes.Clear();
				dictEvents.Clear();
				dictCircuits.Clear();
				dictOptions.Clear();
			}
			else
			{
				dictPrefixes = new Dictionary<string, bool>();
				dictEvents = new Dictionary<string, bool>();
				dictCircuits = new Dictionary<string, bool>();
				dictOptions = new Dictionary<string, bool>();
			}

			// if any are selected, then we need to only filter on the selected
			// otherwise, we will want to select all 
			if (SelectedPrefixes.Any(ob => ob.IsSelected))
			{
				foreach (FilterObject ob in SelectedPrefixes)
				{
					dictPrefixes.Add(ob.Name, ob.IsSelected);
				}
			}
			else
			{
				foreach (FilterObject ob in SelectedPrefixes)
				{
					dictPrefixes.Add(ob.Name, true);
				}
			}

			if (SelectedEvents.Any(ob => ob.IsSelected))
			{
				foreach (FilterObject ob in SelectedEvents)
				{
					dictEvents.Add(ob.Name, ob.IsSelected);
				}
			}
			else
			{
				foreach (FilterObject ob in SelectedEvents)
				{
					dictEvents.Add(ob.Name, true);
				}
			}

			if (SelectedCircuits.Any(ob => ob.IsSelected))
			{
				foreach (FilterObject ob in SelectedCircuits)
				{
					dictCircuits.Add(ob.Name, ob.IsSelected);
				}
			}
			else
			{
				foreach (FilterObject ob in SelectedCircuits)
				{
					dictCircuits.Add(ob.Name, true);
				}
			}

			// Three options start out selected, so normally the first branch runs. If the user
			// clears every option, all six become true, including the three that start unselected.
			if (SelectedOptions.Any(ob => ob.IsSelected))
			{
				foreach (FilterObject ob in SelectedOptions)
				{
					dictOptions.Add(ob.Name, ob.IsSelected);
				}
			}
			else
			{
				foreach (FilterObject ob in SelectedOptions)
				{
					dictOptions.Add(ob.Name, true);
				}
			}
		}

		public async Task LoadData()
		{
			

			// Set even when there is no active rodeo, so a popup closed without a rodeo still
			// reports whichever button ended it.
			CloseState = "Open";
			if (ActiveRodeo != null)
			{
				List<RodeoContestantModel> contestants = ContestantService.GetContestantsAtRodeo(ActiveRodeo);
				// When the service returns null, ContestantCollection keeps whatever it held
				// before.
				if (contestants != null)
				{
					ContestantCollection = new CollectionViewSource
					{
						Source = contestants,
					};
				}

				// When the circuit list was already built for this rodeo, the user's earlier
				// choices, options, order and limits are kept and only the contestants are
				// reloaded. A rodeo with no circuits leaves this list empty, so every later load
				// rebuilds everything.
				if (selectedCircuits != null && selectedCircuits.Any() && selectedCircuits[0].CurrentRodeoID == ActiveRodeoID)
				{
					return;
				}

				// The lists are cleared in place and written through the fields, so the same
				// BindableCollection instances stay bound and their own collection-change events
				// update the view.
				if (selectedCircuits != null)
				{
					selectedCircuits.Clear();
				}
				else
				{
					selectedCircuits = new BindableCollection<FilterObject>();
				}
				// CurrentCircuits runs twice here, once for the null test and once to supply the
				// items; each run rebuilds the list from the contestants.
				if ((await CurrentCircuits()) != null)
				{
					selectedCircuits.AddRange(await CurrentCircuits());
				}

				if (selectedPrefixes != null)
				{
					selectedPrefixes.Clear();
				}
				else
				{
					selectedPrefixes = new BindableCollection<FilterObject>();
				}
				// The prefix and event lists are both rebuilt from scratch, so no earlier
				// selection survives a rebuild.
				selectedPrefixes.AddRange(await CurrentCards());

				if (selectedEvents != null)
				{
					selectedEvents.Clear();
				}
				else
				{
					selectedEvents = new BindableCollection<FilterObject>();
				}
				selectedEvents.AddRange(await GetCurrentEvents());

				// Options and sort order are replaced with fresh defaults through their setters,
				// unlike the three lists above.
				SelectedOptions = new BindableCollection<FilterObject>
				                  {
					                  new FilterObject { Name = "Include Contestants with No Events", IsSelected = true },
					                  new FilterObject { Name = "Include Contestants with Turnouts", IsSelected = true },
					                  new FilterObject { Name = "Include Contestants with NO Turnouts", IsSelected = true },
					                  new FilterObject { Name = "Only Contestants with More than One Event" },
					                  new FilterObject { Name = "Print Detailed Turnout Information" },
					                  new FilterObject { Name = "Include Circuit Codes" },
				                  };

				SelectedOrder = new BindableCollection<FilterObject>
				                {
					                new FilterObject { Name = "Cont #", IsSelected = true },
					                new FilterObject { Name = "Card #" },
					                new FilterObject { Name = "Name" },
					                new FilterObject { Name = "Event" },
									new FilterObject {Name = "Turnout"},
					                new FilterObject { Name = "Circuit" },
				                };

				CardLowerLimit = 0;
				CardUpperLimit = 9999999;

				ContestantLowerLimit = 0;
				ContestantUpperLimit = 9999;
				// Runs after several lists were filled through their fields, which bypasses the
				// setters and their change notifications.
				Refresh();
			}
		}

		public void OkButton()
		{
			// Set before publishing, so it already holds "Run" when the close event goes out.
			CloseState = "Run";
			EventAggregator.Publish(new PopupCloseEvent(true));
		}

		public async Task ResetButton()
		{
			// Clearing the circuits makes the early-return test in LoadData fail, so every list,
			// option, order and limit returns to its default.
			SelectedCircuits = null;
			await LoadData();
		}

		public void CancelButton()
		{

			CloseState = "Cancel";
			EventAggregator.Publish(new PopupCloseEvent(false));
		}

		public void PrefixSelectAllButton()
		{
			// SelectAll changes the items in place. FilterObject raises no change of its own, so
			// the collection's Refresh is what makes the view re-read the flags.
			SelectedPrefixes = SelectAll(SelectedPrefixes, true);
			SelectedPrefixes.Refresh();
		}

		public void PrefixDeselectAllButton()
		{
			// Copies the deselected items, clears the list and adds the same objects back, so the
			// collection raises change events and the view redraws the altered flags.
			BindableCollection<FilterObject> tmp = new BindableCollection<FilterObject>();
			tmp.AddRange(SelectAll(SelectedPrefixes, false));
			SelectedPrefixes.Clear();
			SelectedPrefixes.AddRange(tmp);
		}

		public void CircuitSelectAllButton()
		{
			SelectedCircuits = SelectAll(SelectedCircuits, true);
			SelectedCircuits.Refresh();
		}

		public void CircuitDeselectAllButton()
		{
			BindableCollection<FilterObject> tmp = new BindableCollection<FilterObject>();
			tmp.AddRange(SelectAll(SelectedCircuits, false));
			SelectedCircuits.Clear();
			SelectedCircuits.AddRange(tmp);
		}

		public void EventSelectAllButton()
		{
			SelectedEvents = SelectAll(SelectedEvents, true);
			SelectedEvents.Refresh();
		}

		public void EventDeselectAllButton()
		{
			BindableCollection<FilterObject> tmp = new BindableCollection<FilterObject>();
			tmp.AddRange(SelectAll(SelectedEvents, false));
			SelectedEvents.Clear();
			SelectedEvents.AddRange(tmp);
		}

		/// <summary>
		/// Sets IsSelected on every item and returns the same collection instance, not a copy; an
		/// empty list comes back unchanged.
		/// </summary>
		private BindableCollection<FilterObject> SelectAll(BindableCollection<FilterObject> listToSelect, bool toggle)
		{
			foreach (FilterObject ob in listToSelect)
			{
				ob.IsSelected = toggle;
			}
			return listToSelect;
		}

		public void SelectedRowsChangedHandler(SelectionChangedEventArgs e)
		{

		}
	}

	/// <summary>
	/// Plain holder for one filter choice. Its setters compare before assigning but raise no change
	/// notification, which is why the view model refreshes or re-adds whole collections after
	/// changing IsSelected.
	/// </summary>
	public class FilterObject
	{
		private string description = string.Empty;
		private string name = string.Empty;
		private bool isSelected;
		private int? currentRodeoID;

		public string Description { get { return description; } set { if (value != description) { description = value; } } }

		public string Name { get { return name; } set { if (value != name) { name = value; } } }

		public bool IsSelected { get { return isSelected; } set { if (value != isSelected) { isSelected = value; } } }

		/// <summary>
		/// Records the rodeo an entry was built for; LoadData compares the first circuit's value
		/// with ActiveRodeoID to decide whether to rebuild.
		/// </summary>
		public int? CurrentRodeoID { get { return currentRodeoID; } set { if (value != currentRodeoID) { currentRodeoID = value; } } }

		public override string ToString()
		{
			// Gives the name, or an empty string when no name has been set.
			string listString = String.Empty;

			if (name != String.Empty)
			{
				listString = string.Format(name);
			}
			return listString;
		}
	}
}
