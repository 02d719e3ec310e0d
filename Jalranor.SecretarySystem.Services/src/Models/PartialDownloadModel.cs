/*
 * Collects the overall state of a partial download: the download types involved, the local rodeo,
 * messages, warnings, a summary, one partial result per data area, and lists of local IDs that
 * have rides. Also defines the generic match entry that pairs one downloaded record with one local
 * record and its outcome flags.
 */
using System.Collections.Generic;

using Jalranor.Common.Enum;
using Jalranor.Common;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PartialDownloadModel
    {
        /// <summary>
        /// The summary and every list start out non-null, so callers can add to them directly. The
        /// rodeo and the per-area partial models stay null until they are assigned.
        /// </summary>
        public PartialDownloadModel()
        {
            this.DownloadSummary = new DownloadSummaryModel();
            this.DownloadMessages = new List<string>();
            this.DownloadErrorsWarnings = new List<DownloadWarning>();
            this.DownloadTypes = new List<DownloadType>();

            // These six ID lists start empty and are filled by whatever code collects local
            // records that have rides.
            this.LocalCompetitionEventIDsWithRides = new List<int>();
            this.LocalStockIDsWithRides = new List<int>();
            this.LocalContestantIDsWithRides = new List<int>();
            this.LocalContractorIDsWithRides = new List<int>();
            this.LocalEventEntryIDsWithRides = new List<int>();
            this.LocalEventTeamIDsWithRides = new List<int>();
        }

        public List<DownloadType> DownloadTypes { get; set; }

        public Rodeo LocalRodeo { get; set; }

        public List<string> DownloadMessages { get; set; }

        public List<DownloadWarning> DownloadErrorsWarnings { get; set; }

        public DownloadSummaryModel DownloadSummary { get; set; }

        /// <summary>
        /// The per-area partial results are null unless that area is part of the download, so check
        /// for null before using them.
        /// </summary>
        public PartialDownloadActiveMembersModel ActiveMemberPartial { get; set; }

        public PartialDownloadStockModel StockPartial { get; set; }
        public PartialDownloadRodeoConfigurationModel RodeoConfigurationPartial { get; set; }
        public PartialDownloadFeesModel RodeoFeesPartial { get; set; }
        public PartialDownloadContestantsModel RodeoContestantsPartial { get; set; }
        public PartialDownloadContractPersonnelModel RodeoContractPersonnelPartial { get; set; }
        public PartialDownloadTeamsModel RodeoTeamsPartial { get; set; }


        public List<int> LocalCompetitionEventIDsWithRides { get; set; }
        public List<int> LocalStockIDsWithRides { get; set; }
        public List<int> LocalContestantIDsWithRides { get; set; }
        public List<int> LocalContractorIDsWithRides { get; set; }
        public List<int> LocalEventEntryIDsWithRides { get; set; }
        public List<int> LocalEventTeamIDsWithRides { get; set; }

    }


    /// <summary>
    /// T is the downloaded record type and U is the local record type. Both must be reference
    /// types.
    /// </summary>
    public class DownloadToLocalMatchModel<T, U>
        where T : class
        where U : class
    {
        public T DownloadedEntry { get; set; }
        public U LocalEntry { get; set; }

        public string DownloadedEntryDescription { get; set; }
        public string LocalEntryDescription { get; set; }

        /// <summary>
        /// The outcome flags are independent booleans, so more than one can be true at once. The
        /// update and conflict flags have matching description strings.
        /// </summary>
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsUpdated { get; set; }
        public string UpdateDescription { get; set; }
        public bool IsConflict { get; set; }
        public string ConflictDescription { get; set; }
    }
}
