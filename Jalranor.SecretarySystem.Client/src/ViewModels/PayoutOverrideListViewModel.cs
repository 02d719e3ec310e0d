/*
 * Lists the payout overrides stored for the active rodeo and the selected event, and lets the user
 * add, replace, delete and check them. LoadData refills PayoutCollection from IPayoffService;
 * Handle calls it whenever the competition selection changes, after setting SelectedEventId. Each
 * add, delete or apply-to-all is repeated for every event in
 * EventSelectionView.SelectedRodeoEvent. Saves happen through RunInBackground: a DoWork handler
 * calls the service and a completion handler posts the message. Done runs ValidateData and leaves
 * for the event configuration view only when no rule is broken.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PayoutOverrideListViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        private EventCompetitionSelectionViewModel _eventSelectionView;
        private BindableCollection<PayoutOverrideModel> _payoutCollection;
        private PayoutOverrideModel _selectedItem;
        private string _validText;

        public PayoutOverrideListViewModel(IRodeoService rodeoService, IPayoffService payoffService, IEventSelectionService eventSelectionService,
                                            IEventConfigurationService eventConfigurationService)
        {
            RodeoService = rodeoService;
            PayoffService = payoffService;
            EventSelectionService = eventSelectionService;
            PayoutCollection = new BindableCollection<PayoutOverrideModel>();

            Title = "Payout Override";

            // Subscribing here is what routes EventCompetitionChangedEvent messages to Handle.
            EventAggregator.Subscribe(this);

            // The selection view is resolved from the container rather than injected; only the
            // event dropdown stays visible after the next line.
            EventSelectionView = IoC.Get<EventCompetitionSelectionViewModel>();
            EventSelectionView.HideGos = EventSelectionView.HideCompetitions = EventSelectionView.HideLabels = true;
        }

        public async Task Loaded()
        {
            await LoadData();
        }

        public EventCompetitionSelectionViewModel EventSelectionView
        {
            get => _eventSelectionView;
            set
            {
                _eventSelectionView = value;
                NotifyOfPropertyChange(() => EventSelectionView);
            }
        }

        private IRodeoService RodeoService { get; }
        private IPayoffService PayoffService { get; }
        private IEventSelectionService EventSelectionService { get; }
        public IEventConfigurationService EventConfigurationService { get; }

        public BindableCollection<PayoutOverrideModel> PayoutCollection
        {
            get => _payoutCollection;
            set
            {
                _payoutCollection = value;
                NotifyOfPropertyChange(() => PayoutCollection);
            }
        }

        public PayoutOverrideModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        public string ValidText
        {
            get => _validText;
            set
            {
                _validText = value;
                NotifyOfPropertyChange(() => ValidText);
            }
        }

        /// <summary>
        /// Clears the list and the validation text first, so a failed fetch leaves an empty list
        /// rather than stale rows.
        /// </summary>
        public async Task LoadData()
        {
            PayoutCollection.Clear();
            ValidText = string.Empty;
            // GetActiveRodeo must set ActiveRodeoID, because the next call reads .Value and that
            // throws InvalidOperationException on a null value.
            if (!ActiveRodeoID.HasValue || ActiveRodeoID.Value == 0 || ActiveRodeo == null)
            {
                await GetActiveRodeo();
            }

            var payouts = await PayoffService.GetPayoffOverrides(ActiveRodeoID.Value, SelectedEventId);
            foreach (var payout in payouts)
            {
                PayoutCollection.Add(new PayoutOverrideModel(payout));
            }

            LoggerService.Instance.Info("Payout Override data loaded succesfully");
        }

        public void Done()
        {
            var isValid = ValidateData();
            if (!string.IsNullOrEmpty(isValid))
            {
                ValidText = isValid;
            }
            else
            {
                ValidText = string.Empty;
                ChangeView<EventConfigurationViewModel>();
            }
        }

        /// <summary>
        /// Returns an empty string when the list is valid or empty; otherwise it returns the
        /// message left in validText after checking every RulesetPayoffOverrideType group. Once a
        /// message is set, the dollar/percentage and 100% checks are skipped for all later groups.
        /// </summary>
        private string ValidateData()
        {
            if (PayoutCollection.Any())
            {
                var validText = string.Empty;

                var typeList = PayoutCollection.Select(x => x.RulesetPayoffOverrideType).Distinct();
                foreach (var ot in typeList)
                {
                    var val = PayoutCollection.Where(x => x.RulesetPayoffOverrideType == ot)
                                            .Select(x => x.Place).ToList();
                    var itemCount = val.Count();

                    // For n rows, places 1..n sum to n(n+1)/2. For example, 3 rows with places 1,
                    // 2, 3 give 6 and pass; places 1, 2, 4 give 7 and fail. Only the totals are
                    // compared.
                    var validNum = itemCount * (itemCount + 1) / 2;

                    var placeVal = 0;
                    foreach (var x in val)
                    {
                        placeVal += x;
                    }

                    if (validNum - placeVal != 0)
                    {
                        validText = "The list has a missing place value.";
                    }

                    var percentList = 0;
                    if (string.IsNullOrEmpty(validText))
                    {
                        // Within one override type, every row must share a payout kind; the count
                        // of percentage rows also gates the 100% check below.
                        percentList = PayoutCollection.Where(x => x.OverridePayoutType == OverridePayoutType.Percentage && x.RulesetPayoffOverrideType == ot).Count();
                        var dollarList = PayoutCollection.Where(x => x.OverridePayoutType == OverridePayoutType.Dollars && x.RulesetPayoffOverrideType == ot).Count();

                        if (percentList > 0 && dollarList > 0)
                        {
                            validText = "All items need to be dollars or percentage.";
                        }
                    }

                    if (string.IsNullOrEmpty(validText) && percentList > 0)
                    {
                        // Sums PlaceAmount over the whole group. For example, 50, 30 and 20 pass,
                        // while 50, 30 and 10 give 90 and fail.
                        var percentVal = PayoutCollection.Where(x => x.RulesetPayoffOverrideType == ot).Sum(x => x.PlaceAmount);
                        if (percentVal != 100)
                        {
                            validText = "The percentage values do not add to 100%.";
                        }
                    }
                }

                return validText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes the row's own override by its id. For each other event in the selected rodeo
        /// event, it looks up the override with the same rodeo and payoff type, deleting it when
        /// one exists, then reloads the list.
        /// </summary>
        public async Task Delete(PayoutOverrideModel row)
        {
            var message = GetActionMessage(row, "deleted");
            // The log entry is written before any delete runs, so it is recorded even if a later
            // service call throws.
            LoggerService.Instance.Info(LogTaskType.PayoutOverride, "Payout Override Deleted", row.GetModel());

            var eventConfigurationList = new List<EventIds>();
            foreach (var e in EventSelectionView.SelectedRodeoEvent.Events)
            {
                eventConfigurationList.Add(e.EventId);
            }

            foreach (var selectedEvent in eventConfigurationList)
            {
                var model = row.GetModel();

                if (selectedEvent == model.EventId)
                {
                    await PayoffService.DeletePayoffOverride(model.RulesetPayoffOverrideId);
                }
                else
                {
                    var payoffOverride = await PayoffService.GetPayoffOverride(model.RodeoId, selectedEvent, model.RodeoPayoffType);
                    if (payoffOverride != null)
                    {
                        await PayoffService.DeletePayoffOverride(payoffOverride.RulesetPayoffOverrideId);
                    }
                }
            }

            await LoadData();
            AddMessage(MessageType.Success, message);
        }

        /// <summary>
        /// Runs as a BackgroundWorker DoWork handler, so it blocks on the async service call
        /// instead of awaiting it. The same model object is saved once per event in the selected
        /// group, with EventId rewritten each time.
        /// </summary>
        public void UpdatePayoffOverride(object sender, DoWorkEventArgs e)
        {
            var model = e.Argument as PayoutOverrideModel;
            if (model == null)
            {
                return;
            }

            LoggerService.Instance.Info(LogTaskType.PayoutOverride, "Payout Override Updated or Added", model);

            var eventConfigurationList = new List<EventIds>();
            foreach (var eConfig in EventSelectionView.SelectedRodeoEvent.Events)
            {
                eventConfigurationList.Add(eConfig.EventId);
            }

            foreach (var selectedEvent in eventConfigurationList)
            {
                model.EventId = selectedEvent;
                model.RodeoId = (int) ActiveRodeoID;
                // The id is cleared before each save and then replaced by the id the service
                // returns, so each event's save starts with id 0 rather than the previous event's
                // id.
                model.PayoffOverrideId = 0;
                model.PayoffOverrideId = PayoffService.UpdatePayoffOverride(model.GetModel()).GetAwaiter().GetResult();
                model.HasChanges = false;
                // Overwritten on every pass, so ShowSaveMessage receives the model as it stands
                // after the last event.
                e.Result = model;

                EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel((int)ActiveRodeoID, selectedEvent));
            }
        }

        public void Add()
        {
            if (EventSelectionView.SelectedRodeoEvent == null)
            {
                AddMessage(MessageType.Error, "No Event is Selected");
                return;
            }
            // The new override starts on the first event of the group; UpdatePayoffOverride later
            // copies it to the rest.
            var firstEvent = EventSelectionView.SelectedRodeoEvent.Events.First();

            var model = new PayoutOverrideModel
            {
                RodeoId = (int)ActiveRodeoID,
                EventId = firstEvent.EventId,
                OverridePayoutType = OverridePayoutType.Dollars,
            };

            var payout = AddOrEdit(model);
            if (payout != null && payout.Success)
            {
                // The dialog's model is added to the list as soon as the dialog is accepted, while
                // the save still runs in the background.
                PayoutCollection.Add(payout.Result);
            }
        }

        /// <summary>
        /// Edit removes the selected override, including its copies in the other events, then opens
        /// the Add dialog.
        /// </summary>
        public async Task EditItem()
        {
            if (SelectedItem == null)
            {
                return;
            }

            await Delete(SelectedItem);

            Add();
        }

        public EventIds SelectedEventId { get; set; }

        /// <summary>
        /// Returns null when no event is chosen. Otherwise Success mirrors the dialog result, where
        /// a null result counts as false, and Result holds the edited model only when the dialog
        /// returned true.
        /// </summary>
        private ServiceResponse<PayoutOverrideModel> AddOrEdit(PayoutOverrideModel model)
        {
            if (SelectedEventId == EventIds.Unknown)
            {
                AddMessage(MessageType.Error, "Need to select an event from dropdown.");
                return null;
            }

            var response = new ServiceResponse<PayoutOverrideModel>();
            var dialog = IoC.Get<PayoutOverrideViewModel>();
            dialog.Model = model;

            var result = ShowCustomDialog(dialog, "Payout Override");
            response.Success = result ?? false;

            if (result == true)
            {
                response.Result = dialog.Model;

                RunInBackground(UpdatePayoffOverride, dialog.Model, ShowSaveMessage);
            }
            else
            {
                response.Result = null;
            }
            return response;
        }

        private void ShowSaveMessage(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                AddMessage(MessageType.Error, "Error saving Payout Override");
            }
            else
            {
                var model = e.Result as PayoutOverrideModel;
                AddMessage(MessageType.Success, GetActionMessage(model, "saved"));
            }
        }

        /// <summary>
        /// The fallback text is used when the model is null, for example when the DoWork result was
        /// never set.
        /// </summary>
        private string GetActionMessage(PayoutOverrideModel model, string action)
        {
            var message = "Payout override successfully saved";
            if (model != null)
            {
                message = $"Payout '{model.RulesetPayoffOverrideType.GetDescription()}' for place {model.Place} successfully {action}";
            }

            return message;
        }

        public async Task ApplyToAll()
        {
            RunInBackground(ApplyToAllBackground, SelectedEventId, ApplyToAllBackgroundCompleted);
        }

        /// <summary>
        /// The cast assumes DoWork always set a bool; ApplyToAllBackground sets true or false on
        /// both paths.
        /// </summary>
        private void ApplyToAllBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = (bool)e.Result;
            if (result)
            {
                AddMessage(MessageType.Success, "Payout overrides successfully saved to all events");

                // Update all events to refresh results.
                EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel((int)ActiveRodeoID, EventIds.Unknown));
            }
            else
            {
                AddMessage(MessageType.Error, "Error saving payout overrides to all events");
            }
        }

        private void ApplyToAllBackground(object sender, DoWorkEventArgs e)
        {
            try
            {
                var selectedEvent = (EventIds)e.Argument;
                // Uses RodeoId, not ActiveRodeoID as the other handlers do.
                PayoffService.ApplyToAll(RodeoId, selectedEvent);
                e.Result = true;                
            }
            catch (Exception exception)
            {
                LoggerService.Instance.Fatal(exception);
                e.Result = false;
            }
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            // Incomplete payloads are ignored and the list keeps its previous contents.
            if (message.Payload == null || message.Payload.RodeoEvent == null || message.Payload.RodeoEvent.EventSelection == null)
            {
                return;
            }

            // First() throws if the payload's Events collection is empty.
            var evt = message.Payload.RodeoEvent.Events.First();
            SelectedEventId = evt.EventId;

            await LoadData();
        }
    }
}
