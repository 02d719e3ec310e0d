/*
 * Lists the competitions of the active rodeo and hands the edit screen either the selected model
 * or a new one. LoadData resolves the active rodeo and fetches its competitions, its event
 * configurations and whether it has finals. It wraps the competitions in the default collection
 * view and decides whether adding is allowed. Through Caliburn's Can-prefix convention, CanEdit,
 * CanDelete and CanAdd enable the matching actions. Edit passes the selected object itself, so
 * changes made on the edit screen apply to the same instance the list shows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PerformanceListViewModel : ViewModelBase
    {
        private ICollectionView _competitionCollection;
        private bool _canAdd;
        public PerformanceListViewModel(IRodeoService rodeoService, ICompetitionService competitionService, IEventConfigurationService configurationService)
        {
            RodeoService = rodeoService;
            CompetitionService = competitionService;
            ConfigurationService = configurationService;
        }
        private IRodeoService RodeoService { get; }
        private ICompetitionService CompetitionService { get; }
        private IEventConfigurationService ConfigurationService { get; set; }

        private CompetitionEditModel _selectedItem { get; set; }

        #region PublicProperties
      
        public CompetitionEditModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));

                // Both action guards depend only on whether a row is selected, so they are
                // re-raised whenever the selection changes.
                NotifyOfPropertyChange(nameof(CanEdit));
                NotifyOfPropertyChange(nameof(CanDelete));
            }
        }

        #region ActiveEventID

        private int _eventId { get; set; }
        public int EventId
        {
            get => _eventId;
            set
            {
                _eventId = value;
                NotifyOfPropertyChange(nameof(EventId));
            }
        }

        #endregion ActiveEventID

        #region CollectionProperties 


        public ICollectionView CompetitionCollection
        {
            get => _competitionCollection;
            set
            {
                _competitionCollection = value;
                NotifyOfPropertyChange(nameof(CompetitionCollection));
            }
        }
        #endregion CollectionProperties 
        #endregion PublicProperties
        #region Methods

        public async Task LoadData()
        {
            // A rodeo lookup is attempted when the id is missing or zero, or when no rodeo object
            // is held.
            if (ActiveRodeoID == null || ActiveRodeoID == 0 || ActiveRodeo == null) await GetActiveRodeo();
            // If there is still no positive id, the method returns and leaves the previous
            // collection and CanAdd unchanged.
            if (ActiveRodeoID == null || ActiveRodeoID <= 0) return;
            var rodeoId = ActiveRodeoID.Value;
            var competitions = CompetitionService.GetCompetitionsForRodeo(rodeoId);
            var configs = ConfigurationService.GetEventConfigForRodeo(rodeoId, true);
            var hasFinals = await RodeoService.HasFinalsAsync(rodeoId);

            // CanAdd below is true only when there are no finals and every configuration has
            // UseBrackets false, FinalsBrackets and LongGoBrackets at most zero, and SemiBrackets
            // not positive. For example, a single configuration with LongGoBrackets 2 disables
            // Add. Because hasFinals is tested inside the lambda, an empty configuration list
            // makes CanAdd true even when finals exist.
            CompetitionCollection = CollectionViewSource.GetDefaultView(competitions);

            //No finals AND no brackets are set for any go type
            CanAdd = configs.All(c => !hasFinals
                                      && !c.UseBrackets && c.FinalsBrackets <= 0 && c.LongGoBrackets <= 0 && !(c.SemiBrackets > 0));

        }

        public void OKButton()
        {
            ChangeView<RodeoConfigurationViewModel>();
        }

        public void Edit()
        {
            var viewModel = IoC.Get<PerformanceEditViewModel>();
            viewModel.Performance = SelectedItem;
            ChangeView(viewModel);
        }

        public async Task Delete()
        {
            
            // SelectedItem is read without a null check here; the method relies on CanDelete to
            // keep Delete disabled while nothing is selected.
            string promptMessage = $"Are you sure you want to delete the following competition?\n\nDescription: {SelectedItem.Description}\nStart Date: {SelectedItem.StartDate:M/d/yyy h:mm:ss tt}";

            bool delVals = AskYesNoQuestion("Delete This Competition?", promptMessage);
            if (delVals)
            {
                   await CompetitionService.DeleteAsync(SelectedItem.CompetitionId);                
            }
            // The reload runs whether or not the user confirmed, so the list and CanAdd are
            // refreshed either way.
            await LoadData();
        }
        public bool CanDelete
        {
            get => SelectedItem != null;
        }
        public bool CanEdit
        {
            get => SelectedItem != null;
        }
        public bool CanAdd
        {
            get => _canAdd;
            set
            {
                _canAdd = value;
                NotifyOfPropertyChange(nameof(CanAdd));
            }
        }
        public void Add()
        {
            // The edit screen is one shared instance, so it is handed a new model without an id,
            // which starts it in create mode.
            var viewModel = IoC.Get<PerformanceEditViewModel>();
            viewModel.Performance = new CompetitionEditModel();
            ChangeView(viewModel);
        }

        #endregion Methods
    }
}
