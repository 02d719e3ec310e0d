/*
 * Shows one section of a competition event as a tree of nested view models, each listing the
 * entries in its competition event, and moves entries between sections by drag and drop. Load sets
 * names and flags, recursively builds a child for each item in GoesTo, then loads competitors;
 * children sharing a competition event are merged by competitor name. Rows come from event
 * entries, with team or partner entries folded into one row and a blank row appended last. A drop
 * saves the moved entries, renumbers both competition events, rebuilds this section's rows and
 * publishes the source and target ids.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels;

/// <summary>
/// Serves both as the display model for a section and as the drag-and-drop handler for its
/// competitor grid.
/// </summary>
public class SectionViewModel : ViewModelBase, IDropTarget
{
    private bool _allowDrop;
    private ObservableCollection<SectionViewModel> _children;
    private ObservableCollection<SectionCompetitorModel> _competitors;

    public SectionViewModel(
        IEventEntryService eventEntryService,
        ICompetitionEventService competitionEventService,
        ITeamService teamService,
        IRideResultService rideResultService)
    {
        EventEntryService = eventEntryService;
        CompetitionEventService = competitionEventService;
        TeamService = teamService;
        RideResultService = rideResultService;
    }

    private IEventEntryService EventEntryService { get; }
    private ICompetitionEventService CompetitionEventService { get; }
    private IRideResultService RideResultService { get; }
    private ITeamService TeamService { get; }
    private List<EventIds> SelectedEvents { get; set; }
    /// <summary>
    /// Kept so that GetChildren can pass the same event selection down to every nested section.
    /// </summary>
    private EventSelectionModel SelectedEvent { get; set; }
    public int CompetitionEventId { get; private set; }
    public string CompetitionName { get; private set; }
    public string SectionName { get; set; }
    private bool IsSingle { get; set; }
    public bool ZeroSection { get; set; }

    public bool AllowDrop
    {
        get => _allowDrop;
        set
        {
            _allowDrop = value;
            NotifyOfPropertyChange(() => AllowDrop);
        }
    }

    public ObservableCollection<SectionCompetitorModel> Competitors
    {
        get => _competitors;
        private set
        {
            _competitors = value;
            NotifyOfPropertyChange(() => Competitors);
        }
    }

    public ObservableCollection<SectionViewModel> Children
    {
        get => _children;
        set
        {
            _children = value;
            NotifyOfPropertyChange(() => Children);
        }
    }

    /// <summary>
    /// A hierarchy item with no root returns at once, leaving every property at its default and
    /// Competitors null. Otherwise this section's rows are loaded only after all its children have
    /// loaded, so the tree fills bottom-up.
    /// </summary>
    public async Task Load(SectionTreeHierarchyModel i, EventSelectionModel selectedEvent)
    {
        if (i.Root == null)
        {
            // End of tree, no further processing needed
            return;
        }

        CompetitionEventId = i.CompetitionEventId;
        CompetitionName = i.Root.Competition.Description;
        // For example SectionNumber 3 gives "Section: 3", while 0 or a negative number leaves the
        // name empty.
        SectionName = i.Root.SectionNumber > 0 ? $"Section: {i.Root.SectionNumber}" : string.Empty;
        SelectedEvents = selectedEvent.Events.Select(e => e.EventId).ToList();
        SelectedEvent = selectedEvent;
        ZeroSection = i.Root.SectionNumber == 0;

        // A section is single when it leads nowhere, and then no children are built; when it is
        // not single GoesTo has items, so the children come from GoesTo.
        IsSingle = !i.GoesTo.Any();

        if (!IsSingle)
        {
            Children =
                await GetChildren(i.GoesTo != null && i.GoesTo.Any() ? i.GoesTo : i.ComesFrom);
        }

        await LoadCompetitors();

        // The appended blank row never has a ride result, so it never blocks dropping.
        AllowDrop = Competitors.All(c => !c.HasRideResult); // dont allow drops if this section has ride result records saved
    }

    /// <summary>
    /// Reads only this section's CompetitionEventId, so Load must have set it first.
    /// </summary>
    public async Task LoadCompetitors()
    {
        var eventEntries = await EventEntryService.GetByCompetitionEvent(new List<int> { CompetitionEventId });

        // parse and combine team/partner combets
        var competitors = new ObservableCollection<SectionCompetitorModel>(await CreateCompetitorView(eventEntries));
        Competitors = competitors;
    }

    /// <summary>
    /// Builds one row per solo entry and one per team, then appends an empty row one past the
    /// highest position and sorts by position. For example entries at positions 1, 2 and 3 give a
    /// blank row at 4, and no entries give a blank row at 1. Without an active rodeo every entry
    /// becomes an empty row with no name or entries.
    /// </summary>
    private async Task<List<SectionCompetitorModel>> CreateCompetitorView(ICollection<EventEntry> eventEntries)
    {
        var viewModels = new List<SectionCompetitorModel>();
        foreach (var eventEntry in eventEntries)
        {
            SectionCompetitorModel competitorModel;
            if (ActiveRodeoID != null)
            {
                // interrogate if there is a ride score for this competitorId
                var teamId = eventEntry.TeamId;
                var allRideResults = await RideResultService.GetRidesForContestant(ActiveRodeoID.Value, new List<int> { eventEntry.MemberId ?? 0 }, new List<EventIds> { eventEntry.CompetitionEvent.EventId });
                // A team id of null or 0 means a solo entry.
                if (teamId != null && teamId != 0)
                {
                    // get the names of the people in a team/partnerships
                    var members = (await TeamService.GetTeamMembersForTeam(teamId, null)).Select(t => t.Member.GetName()).ToList();
                    // Later entries of the same team join the existing row, so the row's position
                    // and HasRideResult come only from the team's first entry.
                    var viewmodel = viewModels.FirstOrDefault(v => v.TeamId == teamId);
                    if (viewmodel != null)
                    {
                        viewmodel.EventEntries.Add(eventEntry);
                    }
                    else
                    {
                        competitorModel = new SectionCompetitorModel
                        {
                            Name = string.Join("/", members),
                            TeamId = teamId.Value,
                            Position = eventEntry.CompetitionPosition,
                            EventEntries = new List<EventEntry> { eventEntry },
                            HasRideResult = allRideResults.Any()
                        };
                        viewModels.Add(competitorModel);
                    }

                    // Skips the add below, because the team row was already added or extended
                    // here.
                    continue;
                }
                else
                {
                    competitorModel = new SectionCompetitorModel
                    {
                        Name = eventEntry.Member.GetName(),
                        Position = eventEntry.CompetitionPosition,
                        EventEntries = new List<EventEntry> { eventEntry },
                        HasRideResult = allRideResults.Any()
                    };
                }
            }
            else
            {
                competitorModel = new SectionCompetitorModel();
            }

            viewModels.Add(competitorModel);
        }

        var maxIntValue = viewModels.Any() ? viewModels.Max(v => v.Position) : 0;
        viewModels.Add(new SectionCompetitorModel { Position = maxIntValue + 1 });
        return viewModels.OrderBy(o => o.Position).ToList();
    }

    /// <summary>
    /// Each child is a fresh container-resolved section loaded with the same event selection, which
    /// recurses through the whole tree. When a child's competition event matches one already added,
    /// its rows are copied into that child, skipping names already present; since the blank rows
    /// have no name, only the first child's blank row is kept.
    /// </summary>
    private async Task<ObservableCollection<SectionViewModel>> GetChildren(List<SectionTreeHierarchyModel> items)
    {
        var children = new ObservableCollection<SectionViewModel>();
        if (items == null)
        {
            return children;
        }

        foreach (var i in items)
        {
            var vm = IoC.Get<SectionViewModel>();
            await vm.Load(i, SelectedEvent);
            var child = children.FirstOrDefault(c => c.CompetitionEventId == vm.CompetitionEventId);
            if (child != null)
            {
                child.CompetitionEventId = vm.CompetitionEventId;
                // add to the existing collection
                foreach (var competitor in vm.Competitors)
                {
                    if (child.Competitors.Any(c => c.Name == competitor.Name))
                    {
                        continue;
                    }

                    child.Competitors.Add(competitor);
                }
            }
            else
            {
                children.Add(vm);
            }
        }

        return children;
    }

    /// <summary>
    /// Moves every entry of the dragged row into the competition event given by tag, which must be
    /// an int; any other data or tag does nothing. Afterwards it reloads this section's rows from
    /// its own CompetitionEventId.
    /// </summary>
    private async Task Drop(object data, int index = -1, object tag = null)
    {
        if (data == null)
        {
            return;
        }

        if (data is SectionCompetitorModel competitor && tag != null)
        {
            if (tag is not int competitionEventId)
            {
                return;
            }

            // Found a valid eventEntry -> competitionEvent transfer
            foreach (var entry in competitor.EventEntries)
            {
                var newCompetitionEventId = competitionEventId;
                // validate that the source/target is NOT the same
                var isSameEntry = (await EventEntryService.GetEventsForContestant(entry.RodeoId, entry.MemberId ?? 0))
                    .Any(e => e.CompetitionEventId == newCompetitionEventId);

                if (isSameEntry)
                {
                    // skip this event entry, we can't allow the same entry to be
                    // moved into the same position
                    continue;
                }

                // reindex the index within existing competitors
                if (Competitors.Count <= index)
                {
                    // Clamps an index past the end to the last row; for example index 4 with four
                    // rows, the blank row included, gives index 3 and position 4.
                    index = Competitors.Count - 1;
                }

                // Kept before the overwrite so the old competition event can be renumbered
                // afterwards.
                var oldCompetitionEventId = entry.CompetitionEventId;

                entry.CompetitionEventId = newCompetitionEventId;
                // Positions are one-based, so insert index 2 becomes position 3.
                entry.CompetitionPosition = index + 1;
                entry.CompetitionEvent = null;
                // save the new eventEntry value
                await EventEntryService.UpdateEventEntry(entry, entry.RodeoId, false, true);

                // reorder the entries
                if (entry.CompetitionEventId != null)
                {
                    await EventEntryService.ReorderEntries(entry.RodeoId, entry.CompetitionEventId.Value, true);
                    // reorder the old one so that we dont have position duplicates
                    await EventEntryService.ReorderEntries(entry.RodeoId, oldCompetitionEventId, false);
                }
            }

            // get the new simplified view
            var eventEntries = await EventEntryService.GetByCompetitionEvent(new List<int> { CompetitionEventId });
            // parse and combine team/partner combets
            var newview = new ObservableCollection<SectionCompetitorModel>(await CreateCompetitorView(eventEntries));

            Competitors = newview;
        }
    }

    /// <summary>
    /// Highlights the target and sets a copy effect only when a competitor row is dragged over
    /// another competitor row; otherwise the effects are left unchanged.
    /// </summary>
    void IDropTarget.DragOver(IDropInfo dropInfo)
    {
        if (dropInfo.Data is SectionCompetitorModel && dropInfo.TargetItem is SectionCompetitorModel)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Copy;
        }
    }

    /// <summary>
    /// Ignores drops of anything but a competitor row onto a competitor row, drops of the blank
    /// row, whose EventEntries is null, and drops within one competition event. The save is not
    /// awaited; its continuation publishes the source and target ids once it finishes, whether or
    /// not it succeeded.
    /// </summary>
    void IDropTarget.Drop(IDropInfo dropInfo)
    {
        var data = dropInfo.Data as SectionCompetitorModel;
        var target = dropInfo.TargetItem as SectionCompetitorModel;

        if (data == null || target == null)
        {
            return;
        }

        if (data.EventEntries == null)
        {
            return;
        }

        // The target may be the blank row with no entries, in which case the same-event check is
        // skipped.
        if (data.EventEntries.Any() && target.EventEntries != null && target.EventEntries.Any())
        {
            var datacompId = data.EventEntries.First().CompetitionEventId;
            var targetCompId = target.EventEntries.First().CompetitionEventId;
            if (datacompId == targetCompId)
            {
                return;
            }
        }

        //Update data context class and ready for saving
        var sourceCompetitionEventId = data.EventEntries.First().CompetitionEventId;
        // A Tag that is not an int gives null here and also makes the async Drop return without
        // changes.
        var targetCompetitionEventId = ((DataGrid)dropInfo.VisualTarget).Tag as int?;

        if (dropInfo.Data is SectionCompetitorModel)
        {
            Drop(dropInfo.Data, dropInfo.InsertIndex, ((DataGrid)dropInfo.VisualTarget).Tag).ContinueWith(callback =>
            {
                var sourceDest = new List<int?>
                {
                    sourceCompetitionEventId,
                    targetCompetitionEventId
                };
                EventAggregator.PublishOnUIThread(new EventEntryDragDropEvent(sourceDest));
            });
        }
    }
}

/// <summary>
/// One grid row: a solo entry, a team holding all its members' entries, or the blank row, which has
/// no name and no entries.
/// </summary>
public class SectionCompetitorModel
{
    public string Name { get; set; }
    public List<EventEntry> EventEntries { get; set; }
    public int TeamId { get; set; }
    public int Position { get; set; }
    public bool HasRideResult { get; set; }
}
