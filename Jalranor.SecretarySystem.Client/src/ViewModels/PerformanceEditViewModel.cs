/*
 * Drives the form for creating or editing one competition, which the screen calls a performance.
 * Nearly every scalar property reads and writes straight through to the wrapped
 * CompetitionEditModel and raises its own change, so the model holds the state. LoadData must run
 * before use: it fills the four enum lookup lists, gives a new model default settings, and
 * subscribes a handler that re-raises the error properties on every other change. Save checks
 * validation and asks for confirmation, then stamps the active rodeo id, saves through the
 * competition service and returns to the list. Cancel returns to the list without saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PerformanceEditViewModel : ValidatingScreen<PerformanceEditViewModel>
    {
        public PerformanceEditViewModel(ICompetitionService competitionService)
        {
            CompetitionService = competitionService;
            // Starting with an empty model gives the forwarding properties something to read
            // before a caller assigns Performance.
            Performance = new CompetitionEditModel();
            AdvancementTypes = new BindableCollection<EnumModel<BracketAdvanceType>>();
            FillOrders = new BindableCollection<EnumModel<OrderOfFillType>>();
            PlacementTypes = new BindableCollection<EnumModel<PlacementType>>();
            FinalTypes = new BindableCollection<EnumModel<FinalType>>();
        }

        private ICompetitionService CompetitionService { get; }
        private CompetitionEditModel _performance;
        private string _screenTitle;
        private CompetitionType _selectedPerformanceType;

        /// <summary>
        /// Re-raises Error and HasErrors after any other property change so that bound error
        /// displays refresh. The ignore list matters because those two notifications come back
        /// through this same handler, and without it they would trigger each other without end.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            var ignoreProperties = new[]
            {
                "Error", "HasErrors", "IsDirty"
            };

            if (ignoreProperties.Contains(e.PropertyName)) return;

            NotifyOfPropertyChange("Error");
            NotifyOfPropertyChange("HasErrors");
        }
        /// <summary>
        /// A model whose id is zero or negative puts the screen in create mode. This value is
        /// raised again only when Performance is replaced, not when the id inside the model
        /// changes.
        /// </summary>
        public bool IsEditMode => Performance != null && Performance.CompetitionId > 0;
        public CompetitionType SelectedPerformanceType
        {
            get => _selectedPerformanceType;
            set
            {
                _selectedPerformanceType = value;
                NotifyOfPropertyChange(nameof(SelectedPerformanceType));
            }
        }

        public string ScreenTitle
        {
            get => _screenTitle;
            set
            {
                _screenTitle = value;
                NotifyOfPropertyChange(nameof(ScreenTitle));
            }
        }

        /// <summary>
        /// True when the error indexer returns a non-blank message for StartDate. Because the value
        /// is derived, the StartDate setter raises it as well.
        /// </summary>
        public bool DateMissing => !string.IsNullOrWhiteSpace(this["StartDate"]);

        #region Go Configurations

        /// <summary>
        /// The properties in this region hold no state of their own; they read and write the
        /// current Performance. Replacing Performance therefore changes what they return, but the
        /// Performance setter raises no change for them.
        /// </summary>
        public GoType GoType
        {
            get => Performance.GoType;
            set
            {
                Performance.GoType = value;
                NotifyOfPropertyChange(nameof(GoType));
            }
        }

        public FinalType FinalType
        {
            get => Performance.FinalType
            ; set
            {
                Performance.FinalType = value;
                NotifyOfPropertyChange(nameof(FinalType));
            }
        }

        public IObservableCollection<EnumModel<BracketAdvanceType>> AdvancementTypes { get; set; }

        public BracketAdvanceType AdvancementType
        {
            get => Performance.AdvancementType;
            set
            {
                Performance.AdvancementType = value;
                NotifyOfPropertyChange(nameof(AdvancementType));
            }
        }

        public IObservableCollection<EnumModel<OrderOfFillType>> FillOrders { get; set; }

        public OrderOfFillType FillOrder
        {
            get => Performance.FillOrder;
            set
            {
                Performance.FillOrder = value;
                NotifyOfPropertyChange(nameof(FillOrder));
            }
        }

        public IObservableCollection<EnumModel<PlacementType>> PlacementTypes { get; set; }

        public PlacementType PlacementType
        {
            get => Performance.PlacementType;
            set
            {
                Performance.PlacementType = value;
                NotifyOfPropertyChange(nameof(PlacementType));
            }
        }

        public bool BackToBack
        {
            get => Performance.BackToBack;
            set
            {
                Performance.BackToBack = value;
                NotifyOfPropertyChange(nameof(BackToBack));
            }
        }

        public int AdvanceTopN
        {
            get => Performance.AdvanceTopN;
            set
            {
                Performance.AdvanceTopN = value;
                NotifyOfPropertyChange(nameof(AdvanceTopN));
            }
        }

        public decimal AdvanceValue
        {
            get => Performance.AdvanceValue;
            set
            {
                Performance.AdvanceValue = value;
                NotifyOfPropertyChange(nameof(AdvanceValue));
            }
        }
        #endregion Go Configurations

        #region Public Properties


        [Required]
        public string CompetitionNumber
        {
            get => Performance.CompetitionNumber;
            set
            {
                Performance.CompetitionNumber = value;
                NotifyOfPropertyChange(nameof(CompetitionNumber));
            }
        }

        public int GoNumber
        {
            get => Performance.GoNumber;
            set
            {
                Performance.GoNumber = value;
                NotifyOfPropertyChange(nameof(GoNumber));
            }
        }

        [Required]
        public string Description
        {
            get => Performance.Description;
            set
            {
                Performance.Description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        [Required]
        public DateTime? StartDate
        {
            get => Performance.StartDate;
            set
            {
                Performance.StartDate = value;
                NotifyOfPropertyChange(nameof(StartDate));
                // DateMissing depends on StartDate's validation result, so it has to be re-raised
                // here or the bound indicator would go stale.
                NotifyOfPropertyChange(nameof(DateMissing));
            }
        }

        /// <summary>
        /// Only IsEditMode is re-raised here, because it is derived from the model's id. The
        /// forwarded properties are not re-raised.
        /// </summary>
        public CompetitionEditModel Performance
        {
            get => _performance;
            set
            {
                _performance = value;
                NotifyOfPropertyChange(nameof(Performance));
                NotifyOfPropertyChange(nameof(IsEditMode));
            }
        }

        public IObservableCollection<EnumModel<FinalType>> FinalTypes { get; set; }
        #endregion Public Properties

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // The title is chosen when the view loads, so Performance must be assigned before
            // navigation. For example, a model with id 0 gives "Create Performance".
            var screenTitle = IsEditMode ? "Edit" : "Create";
            Title = ScreenTitle = $"{screenTitle} Performance";
        }

        public void LoadData()
        {
            // Error notifications from the handler start only once LoadData has run, because the
            // subscription happens here and not in the constructor.
            PropertyChanged += PropertyChangedHandler;

            // Lookup lists are filled for every competition; defaults are set only for a new
            // competition, so in edit mode the stored settings are kept.
            SetEnumCollection(AdvancementTypes, false, BracketAdvanceType.Unknown);
            SetEnumCollection(FillOrders, false, OrderOfFillType.Unknown);
            SetEnumCollection(PlacementTypes, false, PlacementType.Unknown);
            // FinalTypes is the only list built with showValueAndDescription set, so each entry
            // reads as the member name, a hyphen, then its description.
            SetEnumCollection(FinalTypes, true, FinalType.Unknown);

            if (!IsEditMode)
            {
                // These defaults go through the forwarding setters, so the model is updated and
                // the bound controls are notified in one step.
                AdvancementType = BracketAdvanceType.StandardTop;
                FillOrder = OrderOfFillType.TopToBottom;
                PlacementType = PlacementType.Place;
                FinalType = FinalType.Slack;
                GoType = GoType.RidingAndTimed;
            }
        }

        /// <summary>
        /// Clears the collection and refills it with every value of enum T except those in
        /// ignoreValues; each call here skips only Unknown. Clearing first means a repeated
        /// LoadData does not duplicate entries. The LINQ query is deferred and is evaluated once,
        /// when AddRange enumerates it. Each display text comes from the member's description,
        /// prefixed with "Name-" when showValueAndDescription is true.
        /// </summary>
        private void SetEnumCollection<T>(IObservableCollection<EnumModel<T>> collection, bool showValueAndDescription, params T[] ignoreValues)
        {
            collection.Clear();


            var typeList = Enum.GetValues(typeof(T)).OfType<T>().Where(t => !ignoreValues.Contains(t)).Select(t =>
            {
                var value = showValueAndDescription ? $@"{t}-" : "";
                var description = (t as Enum).GetDescription();
                return new EnumModel<T> { Value = t, DisplayText = $"{value}{description}" };
            });

            collection.AddRange(typeList);
        }

        public async Task Save()
        {
            try
            {
                // Invalid input stops the save silently; no message is shown from this method.
                if (HasErrors) return;

                if (!ShowOkCancel("Add Perf",
                    $"Confirm you want to add a Competition to the '{GetDefaultRodeoTitle()}' Rodeo.")) return;

                //Associate the Rodeo with the Competition
                var rodeoId = ActiveRodeo.RodeoId;
                // The model gets the active rodeo's id before every save, so an edited competition
                // is also assigned to the rodeo that is currently active.
                Performance.RodeoId = rodeoId;

                //Save the Competition
                Performance = await CompetitionService.AddOrUpdateAsync(Performance);

                // The screen is left only after the service call succeeds. Before that,
                // Performance is replaced with the model the service returned, which re-raises
                // IsEditMode.
                GoBack();
            }
            catch (Exception e)
            {
                // Any failure from the confirmation, the rodeo lookup or the save lands here; it
                // shows the message with the full exception text and keeps the screen open.
                ShowMessage(e.Message, e.ToString());
            }
        }
        public void Cancel()
        {
            GoBack();
        }
        private void GoBack()
        {
            ChangeView<PerformanceListViewModel>();
        }
    }
}
