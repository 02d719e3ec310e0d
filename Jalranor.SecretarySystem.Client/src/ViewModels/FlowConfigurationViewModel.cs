/*
 * Lists the competition flows of the active rodeo for the first selected event, lets the user
 * delete a flow, and saves the edited rows back through the competition service. Loaded and Handle
 * both run LoadData first and then fetch Competitions, so the rodeo id is resolved before it is
 * read. LoadData rebuilds CompetitionFlows by splitting each stored flow's event-flow children
 * into rows. Save reads Competitions and SelectedEventIds, so both must already be set. Delete and
 * Save each finish by reloading the list from the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class FlowConfigurationViewModel : ViewModelBase,
		IHandleWithTask<EventCompetitionChangedEvent>
	{
		private BindableCollection<CompetitionFlowModel> _competitionFlows;
		private CompetitionFlowModel _selectedItem;
		private IRodeoService RodeoService { get; }
		private ICompetitionService CompetitionService { get; }
		private ICompetitionEventService CompetitionEventService { get; }

		public FlowConfigurationViewModel(IRodeoService rodeoService, ICompetitionService competitionService,
			ICompetitionEventService competitionEventService)
		{
			RodeoService = rodeoService;
			CompetitionService = competitionService;
			CompetitionFlows = new BindableCollection<CompetitionFlowModel>();
			CompetitionEventService = competitionEventService;
			Title = "Flow Configuration";
			// Registering with the aggregator is what routes published
			// EventCompetitionChangedEvent messages to Handle.
			EventAggregator.Subscribe(this);
		}

		public BindableCollection<CompetitionFlowModel> CompetitionFlows
		{
			get { return _competitionFlows; }
			set
			{
				_competitionFlows = value;
				NotifyOfPropertyChange("CompetitionFlows");
			}
		}

		public CompetitionFlowModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange("SelectedItem");
			}
		}

		private List<CompetitionEvent> _competitions;

		public List<CompetitionEvent> Competitions
		{
			get => _competitions;
			set
			{
				_competitions = value;
				NotifyOfPropertyChange("Competitions");
			}
		}

		/// <summary>
		/// SelectedEventIds must hold at least one id before this runs, because First() is called
		/// on it here and inside LoadData.
		/// </summary>
		public async Task Loaded()
		{
			await LoadData();
			Competitions =
				await CompetitionEventService.GetCompetitionsForEventAsync(ActiveRodeoID.Value,
					SelectedEventIds.First(), null);
		}
		public async Task LoadData()
		{

			CompetitionFlows.Clear();

			// A missing id, a zero id or a missing rodeo object triggers GetActiveRodeo; the
			// .Value reads below depend on that call having set ActiveRodeoID.
			if (!ActiveRodeoID.HasValue || ActiveRodeoID.Value == 0 || ActiveRodeo == null)
			{
				await GetActiveRodeo();
			}

			var flows = new List<CompetitionFlow>();

			// Only the first selected event id is sent to the service, cast to int.
			var activeFlows = await CompetitionService.CompetitionFlowsForRodeo(ActiveRodeoID.Value,
				(int)SelectedEventIds.First());
			flows.AddRange(activeFlows);

			foreach (var f in flows)
			{
				CompetitionFlows.AddRange(CreateCompetitionFlowModels(f));
			}

			LoggerService.Instance.Info("Competition flows loaded succesfully", null);
		}

		/// <summary>
		/// Splits the flow's children by ChildType and keeps only those whose competition event
		/// belongs to the first selected event. When the source and destination counts match, rows
		/// pair them by index, and a through child is attached only if one exists at that index.
		/// For example, 2 sources, 2 destinations and 1 through give the rows (s0,d0,t0) and
		/// (s1,d1,null).
		/// </summary>
		private IEnumerable<CompetitionFlowModel> CreateCompetitionFlowModels(CompetitionFlow flow)
		{
			List<CompetitionFlowModel> flows = new List<CompetitionFlowModel>();

			List<CompetitionEventFlow> srcCEFs = flow.CompetitionEventFlows.Where(c =>
				c.ChildType == EventFlowChildType.Source).ToList();
			srcCEFs = srcCEFs.Where(s => s.CompetitionEvent.EventId == SelectedEventIds.First())
				.ToList();

			List<CompetitionEventFlow> destCEFs = flow.CompetitionEventFlows.Where(c =>
				c.ChildType == EventFlowChildType.Destination).ToList();
			destCEFs = destCEFs.Where(s => s.CompetitionEvent.EventId == SelectedEventIds.First())
				.ToList();

			List<CompetitionEventFlow> thruCEFs = flow.CompetitionEventFlows.Where(c =>
				c.ChildType == EventFlowChildType.Through).ToList();
			thruCEFs = thruCEFs.Where(s => s.CompetitionEvent.EventId == SelectedEventIds.First())
				.ToList();

			if (srcCEFs.Count() == destCEFs.Count())
			{
				for (var i = 0; i < srcCEFs.Count(); i++)
				{
					CompetitionEventFlow thruCEF = i < thruCEFs.Count ? thruCEFs[i] : null;
					CompetitionFlowModel model = new CompetitionFlowModel(flow, srcCEFs[i], destCEFs[i], thruCEF);
					flows.Add(model);
				}
			}
			else
			{
				// With many sources, each source becomes its own row, sharing the first
				// destination and the first through child (null if there are none). For example, 3
				// sources and 1 destination give 3 rows.
				if (srcCEFs.Count() > 1)
				{
					CompetitionEventFlow destCEF = destCEFs.FirstOrDefault();
					CompetitionEventFlow thruCEF = thruCEFs.FirstOrDefault();

					foreach (CompetitionEventFlow srcCEF in srcCEFs)
					{
						CompetitionFlowModel model = new CompetitionFlowModel(flow, srcCEF, destCEF, thruCEF);
						flows.Add(model);
					}
				}

				// With many destinations, the rows fan out from the first source instead. If both
				// sides have more than one child but different counts, both loops run. A 1-to-0
				// split matches neither branch and yields no rows.
				if (destCEFs.Count() > 1)
				{
					CompetitionEventFlow srcCEF = srcCEFs.FirstOrDefault();
					CompetitionEventFlow thruCEF = thruCEFs.FirstOrDefault();

					foreach (CompetitionEventFlow destCEF in destCEFs)
					{
						CompetitionFlowModel model = new CompetitionFlowModel(flow, srcCEF, destCEF, thruCEF);
						flows.Add(model);
					}
				}
			}

			return flows;
		}

		/// <summary>
		/// The default text is returned only when model is null; otherwise the action word is
		/// inserted into the message.
		/// </summary>
		string GetActionMessage(CompetitionFlowModel model, string action)
		{
			string message = "Competition Flow successfully saved";
			if (model != null)
			{
				message = string.Format("Flow successfully {0}", action);
			}
			return message;
		}

		public async Task Delete(CompetitionFlowModel row)
		{
			// Only a "No" answer cancels; with a Yes/No dialog, every other result goes ahead with
			// the delete.
			if (MessageBox.Show("Are you sure you want to delete this item?", "Confirm Delete", MessageBoxButtons.YesNo) ==
			    DialogResult.No)
			{
				return;
			}

			var message = GetActionMessage(row, "deleted");
			// The row is converted with GetModel and null child lists, so the log entry holds a
			// snapshot taken before the delete.
			LoggerService.Instance.Info(LogTaskType.FlowConfiguration, "Flow Configuration Deleted",
				row.GetModel(null, null, null, null));
			await CompetitionService.DeleteCompetitionFlow(row.CompetitionFlowId);
			await LoadData();
			AddMessage(MessageType.Success, message, "");
		}

		public List<EventIds> SelectedEventIds { get; set; }

		/// <summary>
		/// The payload is checked for EventSelection, but the new ids come from the Events list.
		/// The method then reloads the rows and competitions the same way Loaded does.
		/// </summary>
		public async Task Handle(EventCompetitionChangedEvent message)
		{
			if (message.Payload == null || message.Payload.RodeoEvent == null ||
			    message.Payload.RodeoEvent.EventSelection == null)
			{
				return;
			}

			SelectedEventIds = message.Payload.RodeoEvent.Events.Select(e => e.EventId).ToList();
			await LoadData();
			Competitions =
				await CompetitionEventService.GetCompetitionsForEventAsync(ActiveRodeoID.Value,
					SelectedEventIds.First(), null);
		}

		public void Done()
		{
			// The prompt appears only when some row has unsaved changes; otherwise the view
			// changes immediately.
			if (CompetitionFlows.Any(c => c.HasChanges) && MessageBox.Show("Are you sure you wish to exit? Changes will not be saved",
				"Confirm Exit",
				MessageBoxButtons.YesNo) == DialogResult.No)
			{
				return;
			}

			ChangeView<RodeoEventFlowViewModel>();
		}

		/// <summary>
		/// For each row with a non-negative id, the stored event-flow children are deleted, the
		/// stored flow is fetched, and the row rebuilds it with fresh child lists. All rebuilt
		/// flows are then saved in one batch.
		/// </summary>
		public async Task Save()
		{
			List<CompetitionFlow> models = new List<CompetitionFlow>();
			foreach (CompetitionFlowModel flow in CompetitionFlows)
			{
				var competitionEvent = Competitions
					.FirstOrDefault(c => c.CompetitionEventId == flow.SourceCompetitionEventId);
				CompetitionFlow oldFlow = null;

				if (flow.CompetitionFlowId >= 0)
				{
					// Clear out the existing competition event flows before saving them again.
					await CompetitionService.DeleteCompetitionEventFlows(flow.CompetitionFlowId);
					// Each list of child competition events leaves out the row's own source,
					// destination or through id, so only the other children are passed to
					// GetModel.
					var childSrcCEs = CompetitionEventService.GetChildCompetitionEvents(ActiveRodeoID.Value, competitionEvent);
					var childDestCEs = CompetitionEventService.GetChildCompetitionEvents(ActiveRodeoID.Value, Competitions.FirstOrDefault(c => c.CompetitionEventId == flow.DestinationCompetitionEventId));
					var childThruCEs = CompetitionEventService.GetChildCompetitionEvents(ActiveRodeoID.Value, Competitions.FirstOrDefault(c => c.CompetitionEventId == flow.ThroughCompetitionEventId));


					oldFlow = await CompetitionService.GetCompetitionFlow(flow.CompetitionFlowId);
					oldFlow = flow.GetModel(oldFlow, 
						childSrcCEs
							.Where(x => x.CompetitionEventId != flow.SourceCompetitionEventId).ToList(), 
						childDestCEs
							.Where(x => x.CompetitionEventId != flow.DestinationCompetitionEventId).ToList(),
						childThruCEs
							.Where(x => x.CompetitionEventId != flow.ThroughCompetitionEventId).ToList()
						);
				}

				oldFlow.RodeoId = ActiveRodeoID.Value;

				if (competitionEvent != null)
				{
					// The flow number is computed from the source and destination ids (null
					// becomes 0), the first selected event, and the source competition's GoType
					// and GoNumber.
					oldFlow.FlowNumber = LegacyUtil.GetAFlowNumber(flow.SourceCompetitionEventId ?? 0,
						flow.DestinationCompetitionEventId ?? 0,
						SelectedEventIds.First(), competitionEvent.GoType, competitionEvent.GoNumber);
				}

				models.Add(oldFlow);
			}

			var success = await CompetitionService.SaveCompetitionFlow(models);

			if (success)
			{
				AddMessage(MessageType.Success, "Competition Flow Saved", "");
			}
			else
			{
				AddMessage(MessageType.Error, "Error while saving competition flow", "");
			}

			// Reloading replaces the in-memory rows with the stored state, whether the save
			// succeeded or failed.
			await LoadData();
		}
	}
}
