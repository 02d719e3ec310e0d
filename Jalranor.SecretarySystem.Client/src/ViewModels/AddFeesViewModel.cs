using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Dialog for adding one fee to a contestant: the fees configured for the contestant's events
    /// (and card type and level) are offered, and PreExisting tells whether the contestant already
    /// has a fee of the chosen code for that event.
    /// </summary>
    public class AddFeesViewModel : ViewModelBase, IDialogViewModel
    {
        private List<EventFeeConfiguration> _fees;
        private List<Fee> _existingFees = new List<Fee>();
        private EventFeeConfiguration _selectedFee;
        private int _rodeoId;

        public AddFeesViewModel(IEventService eventService, IFeeMaintenanceService feeMaintenanceService)
        {
            EventService = eventService;
            FeeMaintenanceService = feeMaintenanceService;
            Title = "Add Fee";
        }

        private IEventService EventService { get; }
        private IFeeMaintenanceService FeeMaintenanceService { get; }

        public new int RodeoId
        {
            get => _rodeoId;
            set
            {
                _rodeoId = value;
                NotifyOfPropertyChange(nameof(RodeoId));
            }
        }

        public int ContestantId { get; set; }

        public ContestantViewModel Contestant { get; set; }

        public List<EventFeeConfiguration> Fees
        {
            get => _fees;
            private set
            {
                _fees = value;
                NotifyOfPropertyChange(nameof(Fees));
            }
        }

        public EventFeeConfiguration SelectedFee
        {
            get => _selectedFee;
            set
            {
                _selectedFee = value;
                NotifyOfPropertyChange(nameof(SelectedFee));
                NotifyOfPropertyChange(nameof(PreExisting));
                NotifyOfPropertyChange(nameof(CanClose));
            }
        }

        /// <summary>
        /// True when the contestant already has an unrefunded fee with the selected fee code for
        /// the selected event.
        /// </summary>
        public bool PreExisting => SelectedFee != null && _existingFees.Any(f =>
            f.EventId == SelectedFee.EventId && f.FeeCodeId == SelectedFee.FeeCodeId && !f.Refunded);

        public bool CanClose => SelectedFee != null;

        public bool CanCancel => true;

        /// <summary>
        /// Loads the fees configured for the contestant's events and the fees the contestant
        /// already has.
        /// </summary>
        public async Task LoadData()
        {
            var events = await EventService.GetContestantEvents(RodeoId, ContestantId);
            var member = Contestant?.Contestant;

            Fees = FeeMaintenanceService.GetAvailableFeesByEvents(RodeoId,
                events.Select(e => e.EventId).ToList(),
                member?.CardTypeId ?? CardTypeIds.Unknown,
                member?.CardLevelId ?? CardLevelIds.Unknown);

            var contestantFees = await FeeMaintenanceService.GetFeesForContestant(RodeoId, ContestantId, true);
            _existingFees = contestantFees?.Fees?.ToList() ?? new List<Fee>();
            NotifyOfPropertyChange(nameof(PreExisting));
        }
    }
}
