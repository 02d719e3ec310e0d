using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Helpers
{
    /// <summary>
    /// The selection every screen shares: the active rodeo and the event, go, performance and
    /// section last chosen. One instance serves the whole client.
    /// </summary>
    public class StateManager
    {
        private static readonly StateManager instance = new StateManager();

        private StateManager()
        {
            SelectedEventId = EventSelectionIds.Undefined;
        }

        /// <summary>
        /// The one instance.
        /// </summary>
        public static StateManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The id of the active rodeo; null or 0 when none is chosen.
        /// </summary>
        public int? ActiveRodeoID { get; set; }

        /// <summary>
        /// The active rodeo. It is the rodeo the services work on (ApplicationState.ActiveRodeo), so
        /// screens and services never disagree on it.
        /// </summary>
        public Rodeo ActiveRodeo
        {
            get { return ApplicationState.ActiveRodeo; }
            set { ApplicationState.ActiveRodeo = value; }
        }

        /// <summary>
        /// The event selection with its events, loaded for the active rodeo.
        /// </summary>
        public EventSelectionModel ActiveEventSelection { get; set; }

        /// <summary>
        /// The chosen event selection; Undefined until one is chosen.
        /// </summary>
        public EventSelectionIds SelectedEventId { get; set; }

        /// <summary>
        /// The chosen section; 0 or less means all sections.
        /// </summary>
        public int? SelectedSectionNumber { get; set; }

        /// <summary>
        /// The chosen go number; 0 or less means none chosen.
        /// </summary>
        public int SelectedGoId { get; set; }

        /// <summary>
        /// The chosen performance (competition); 0 means none chosen.
        /// </summary>
        public int SelectedCompetitionId { get; set; }
    }
}
