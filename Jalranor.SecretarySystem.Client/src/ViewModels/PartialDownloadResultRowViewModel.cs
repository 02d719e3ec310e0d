/*
 * Holds one compared entry of a partial download as display data: descriptions, change flags and a
 * status label derived from those flags. ShallowCopy copies it field by field.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels {
    public class PartialDownloadResultRowViewModel {
        #region Properties and Fields

        public string SortValue { get; set; }
        public string DownloadedEntryDescription { get; set; }
        public string LocalEntryDescription { get; set; }
        public string UpdateDescription { get; set; }
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsUpdated { get; set; }
        public bool IsInformational { get; set; }
        public bool IsWarning { get; set; }
        public bool IsConflict { get; set; }
        public string ConflictDescription { get; set; }
        /// <summary>
        /// Warning and informational flags do not count here, so a row with only IsWarning set is
        /// still up to date.
        /// </summary>
        public bool IsUpToDate => !IsNew && !IsDeleted && !IsUpdated && !IsConflict;

        public string UpdateStatusText {
            get {
                // Flags are checked in a fixed order, so a row with both IsNew and IsConflict
                // reads "New". A null ConflictDescription gives "Conflict: ".
                if (IsNew) {
                    return "New";
                } else if (IsDeleted) {
                    return "Deleted";
                } else if (IsUpdated) {
                    return "Updated";
                } else if (IsConflict) {
                    return "Conflict: " + (ConflictDescription ?? string.Empty).Trim();
                }

                return string.Empty;
            }
        }

        #endregion

        #region Public Functions

        public PartialDownloadResultRowViewModel ShallowCopy() {
            return (PartialDownloadResultRowViewModel)MemberwiseClone();
        }

        #endregion
    }
}
