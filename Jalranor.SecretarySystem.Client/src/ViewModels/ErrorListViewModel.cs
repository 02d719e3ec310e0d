/*
 * Shows application log entries filtered by severity and a date range. Changing the severity,
 * start date or end date immediately re-queries the logger service and replaces the bound
 * collection view. LoadData sets a one-month window ending now and records the active rodeo's id.
 * SearchBtn resets all filters back to that default.
 */
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Models;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class ErrorListViewModel : ViewModelBase
    {
        private int _rodeoId;
        private ICollectionView _errorCollection;
        private ApplicationLogItem _selectedError;
        private LogLevel _selectedSeverity;
        private DateTime _startDate;
        private DateTime _endDate;

        public ErrorListViewModel(IDataLoggerService loggerService)
        {
            LoggerService = loggerService;
            Title = "Errors";
        }

        private IDataLoggerService LoggerService { get; set; }

        public int RodeoId
        {
            get { return _rodeoId; }
            set
            {
                _rodeoId = value;
                NotifyOfPropertyChange(() => RodeoId);
            }
        }

        public ICollectionView ErrorCollection
        {
            get { return _errorCollection; }
            set
            {
                _errorCollection = value;
                NotifyOfPropertyChange(() => ErrorCollection);
            }
        }

        public ApplicationLogItem SelectedError
        {
            get { return _selectedError; }
            set
            {
                _selectedError = value;
                NotifyOfPropertyChange(() => SelectedError);
            }
        }

        public LogLevel SelectedSeverity
        {
            get { return _selectedSeverity; }
            set
            {
                // The field is stored before the query runs and before the notification, so the
                // view already holds results for the new severity when bindings react.
                _selectedSeverity = value;

                FilterItems();

                NotifyOfPropertyChange(() => SelectedSeverity);
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;

                FilterItems();

                NotifyOfPropertyChange(() => StartDate);
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;

                FilterItems();

                NotifyOfPropertyChange(() => EndDate);
            }
        }

        public void LoadData()
        {
            // Each date assignment triggers its own query. On first load _endDate is still
            // DateTime.MinValue, so the query run by this line uses a start one month ago and an
            // end at MinValue.
            StartDate = DateTime.Now.AddMonths(-1);
            EndDate = DateTime.Now;

            if (ActiveRodeo != null)
            {
                RodeoId = ActiveRodeo.RodeoId;
            }

            FilterItems();
        }

        /// <summary>
        /// Fetches log items for the current severity and dates and wraps them in the default
        /// collection view. Assigning ErrorCollection raises the change notification that refreshes
        /// the bound list.
        /// </summary>
        private bool FilterItems()
        {
            var found = false;

            var logs = LoggerService.GetLogItems(SelectedSeverity, StartDate, EndDate);
            ErrorCollection = CollectionViewSource.GetDefaultView(logs);

            return found;
        }

        /// <summary>
        /// Each of the three assignments runs its own query, so the last one sees Debug severity
        /// and the one-month window.
        /// </summary>
        public void SearchBtn()
        {
            // reset filters
            SelectedSeverity = LogLevel.Debug;
            StartDate = DateTime.Now.AddMonths(-1);
            EndDate = DateTime.Now;
        }

        /// <summary>
        /// Leaves the screen through the base class's GoHome.
        /// </summary>
        public void Done()
        {
            GoHome();
        }
    }
}
