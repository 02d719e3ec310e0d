/*
 * Dialog model that loads the competitions of the active rodeo and collects a chosen subset of
 * them. LoadData goes through RefreshData, which clears the collected selection, replaces the
 * Competitions list, sets StatusText and raises change notifications for the two properties that
 * have no notifying setter. AddPerf then appends the current SelectedCompetition to
 * SelectedCompetitions unless a competition with the same id is already there. The owner reads
 * SelectedCompetitions once the dialog closes.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Enumerable = System.Linq.Enumerable;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class CompetitionSelectViewModel : ViewModelBase, IDialogViewModel
    {
        public CompetitionSelectViewModel(ICompetitionEventService competitionEventService, ICompetitionService competitionService)
        {
            CompetitionEventService = competitionEventService;
            CompetitionService = competitionService;
			// Created here so that the Clear in RefreshData and the checks in AddPerf always have
			// a list to work on.
			SelectedCompetitions = new List<Competition>();
        }

        private ICompetitionEventService CompetitionEventService { get; }
        private ICompetitionService CompetitionService { get; }
		public Competition SelectedCompetition { get; set; }
        public List<Competition> SelectedCompetitions { get; set; }
        public int SelectedCompetitionId { get; set; }
        public ObservableCollection<Competition> Competitions { get; set; }
        public EventIds SelectedRodeoEvent { get; set; }
		/// <summary>
		/// Computed and not notifying, so RefreshData raises its change by hand after Competitions
		/// is replaced.
		/// </summary>
		public bool AddVisible => Competitions != null && Competitions.Count > 0;

		private string _statusText;
        public string StatusText { get { return _statusText; } set { _statusText = value; NotifyOfPropertyChange("StatusText"); } }


        public async Task LoadData()
        {
            await RefreshData();
        }

        private async Task RefreshData()
        {
			// Reloading throws away anything collected so far, so each load starts an empty
			// selection.
			SelectedCompetitions.Clear();
            // A missing active rodeo id is passed to the service as 0.
            List<Competition> competitions = await CompetitionService.GetCompetitionsForRodeoAsync(ActiveRodeoID ?? 0);
            Competitions = new ObservableCollection<Competition>(competitions);
            if (Competitions != null && Competitions.Count > 0)
            {
                StatusText = "Select performance from table to add to rodeo.";
            }
            else
            {
                StatusText = "No available competitions.";
            }

            // Competitions is assigned a new instance instead of being refilled, and its setter
            // raises nothing, so the view learns of it only through these calls.
            NotifyOfPropertyChange("Competitions");
            NotifyOfPropertyChange("AddVisible");
        }

        public void AddPerf()
        {
			// Requires a row to be selected, because SelectedCompetition is dereferenced right
			// away.
			int competitionId = SelectedCompetition.CompetitionId;
			// Duplicates are found by CompetitionId, not by reference. Adding competition 7 twice
			// leaves one entry, and the second attempt only changes the status text.
			if (SelectedCompetitions.Count > 0 && SelectedCompetitions.Where(s => s.CompetitionId == competitionId).Any())
			{
                StatusText = "Peformance already added to rodeo.";
                return;
            }
            
            SelectedCompetitions.Add(SelectedCompetition);
            StatusText = "Performance successfully added.";
        }

        public bool CanCancel => true;
        /// <summary>
        /// Explicit interface member: the dialog may always close, so no check on the selection is
        /// made.
        /// </summary>
        bool IDialogViewModel.CanClose => true;
    }
}
