/*
 * Backs the navigation toolbar. Each Show method swaps the main view through ChangeView.
 * NavPossible depends on a logged-in user, and the e-mail reports button depends on the active
 * rodeo's type. User and rodeo change events re-raise those bindings so the buttons follow the
 * current state.
 */
using System;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.ViewModels;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Subscribes itself in the constructor so that UserChangedEvent reaches Handle.
    /// </summary>
    public class ToolbarViewModel : ViewModelBase, IHandle<UserChangedEvent>
    {
        #region Constructor

        public ToolbarViewModel(IWindowManager windowManager)
        {
            WindowManager = windowManager;
            this.EventAggregator.Subscribe(this);
        }

        #endregion

        #region Properties

        private IWindowManager WindowManager { get; }

        /// <summary>
        /// False while no rodeo is active, and otherwise true only for a CultureRodeo.
        /// </summary>
        public bool ShowEmailReports
        {
            get
            {
                if (ApplicationState.ActiveRodeo == null)
                {
                    return false;
                }

                return (ApplicationState.ActiveRodeo.RodeoTypeId == RodeoTypeIds.CultureRodeo);
            }
        }

        #endregion
        


        /// <summary>
        /// Computed on every read with no backing field, so the view only learns of a change when
        /// Handle raises it.
        /// </summary>
        public bool NavPossible => ApplicationState.CurrentUser != null;

        #region Methods

        public void ShowContestantMaintenance()
        {
            this.ChangeView<ContestantListViewModel>();
        }

        public void ShowJudgesSheet()
        {
            this.ChangeView<JudgesSheetViewModel>();
        }

        public void ShowStockMaintenance()
        {
            this.ChangeView<StockMaintenanceViewModel>();
        }

        public void ShowDrawMaintenance()
        {
            this.ChangeView<DrawMaintenanceViewModel>();
        }
        
        public void ShowPointsMaintenance()
        {
            this.ChangeView<PointsMaintenanceViewModel>();
        }

        /// <summary>
        /// The report name is set before the view changes, so the report view opens with the judges
        /// sheet already chosen.
        /// </summary>
        public void ShowReports()
        {
            var reports = IoC.Get<ReportViewModel>();
            reports.ReportName = "JudgesSheetReport.rdlc";
            ChangeView(reports);
        }

        public void EmailReports()
        {
            this.ChangeView<EmailReportSettingsViewModel>();
        }

        /// <summary>
        /// A user change can affect both buttons, so both are re-raised.
        /// </summary>
        public void Handle(UserChangedEvent message)
        {
            NotifyOfPropertyChange(() => NavPossible);
            NotifyOfPropertyChange(() => ShowEmailReports);
        }

        /// <summary>
        /// The e-mail reports button follows the type of the newly active rodeo.
        /// </summary>
        public override void Handle(RodeoChangedEvent message)
        {
            base.Handle(message);
            NotifyOfPropertyChange(() => ShowEmailReports);
        }

        #endregion
    }
}
