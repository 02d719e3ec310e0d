/*
 * Groups result rows under a header and derives per-status lists and counts from them for binding.
 * Rows are sorted by SortValue whenever the list is assigned, and every filtered list or count is
 * recomputed from Matches on each read. When Matches is null or empty, the counts fall back to the
 * SummaryOnly figures, so a section can show totals without detail rows. Either OnlyUpdated or
 * AlwaysShowOnlyUpdated switches MatchesDisplay to the changed-plus-informational subset, and each
 * setter announces the derived properties that read its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.ViewModels {
    public class PartialDownloadResultSectionViewModel : ViewModelBase {
        #region Constructor

        /// <summary>
        /// Sorting happens in place on the caller's list, so the caller sees the new order. Every
        /// row needs a non-null SortValue because the comparison calls CompareTo on it.
        /// </summary>
        public PartialDownloadResultSectionViewModel(string sectionHeader, bool showDetail, bool showHeaderRecordCounts, bool onlyShowUpdated, bool previewOnly, List<PartialDownloadResultRowViewModel> matches) {
            SectionHeader = sectionHeader;
            ShowDetail = showDetail;
            ShowHeaderRecordCounts = showHeaderRecordCounts;
            Matches = matches;
            matches?.Sort((emp1, emp2) => emp1.SortValue.CompareTo(emp2.SortValue));

            OnlyUpdated = onlyShowUpdated;
            PreviewOnly = previewOnly;
        }

        #endregion

        #region Fields

        private string _sectionHeader;
        private bool _onlyUpdated;
        private bool _showDetail;
        private bool _showHeaderRecordCounts;
        private bool _previewOnly;
        private List<string> _messages;
        private List<PartialDownloadResultRowViewModel> _matches;
        /// <summary>
        /// The tab view model only pushes its toggle into OnlyUpdated, so this flag keeps a section
        /// filtered whatever that toggle says.
        /// </summary>
        private bool _alwaysShowOnlyUpdated;

        #endregion

        #region Properties

        public string SectionHeader {
            get {
                return _sectionHeader;
            }
            set {
                _sectionHeader = value;
                NotifyOfPropertyChange(() => SectionHeader);
            }
        }

        public bool OnlyUpdated {
            get {
                return _onlyUpdated;
            }
            set {
                _onlyUpdated = value;
                NotifyOfPropertyChange(() => OnlyUpdated);
                NotifyOfPropertyChange(() => MatchesDisplay);
            }
        }

        public bool AlwaysShowOnlyUpdated {
            get {
                return _alwaysShowOnlyUpdated;
            }
            set {
                _alwaysShowOnlyUpdated = value;
                NotifyOfPropertyChange(() => AlwaysShowOnlyUpdated);
                NotifyOfPropertyChange(() => MatchesDisplay);
            }
        }

        public bool ShowDetail {
            get {
                return _showDetail;
            }
            set {
                _showDetail = value;
                NotifyOfPropertyChange(() => ShowDetail);
            }
        }

        public bool PreviewOnly {
            get {
                return _previewOnly;
            }
            set {
                _previewOnly = value;
                NotifyOfPropertyChange(() => PreviewOnly);
                NotifyOfPropertyChange(() => ShowPreviewOnlyMessage);
            }
        }

        /// <summary>
        /// True only in preview mode when at least one row would change. For example, PreviewOnly
        /// with one deleted row gives true, while PreviewOnly with only unchanged rows gives false.
        /// Informational or warning rows alone do not count.
        /// </summary>
        public bool ShowPreviewOnlyMessage => _previewOnly && (NewRecordCount > 0 || UpdatedRecordCount > 0 || DeletedRecordCount > 0 ||
                                                                        ConflictedRecordCount > 0);

        public bool ShowHeaderRecordCounts {
            get {
                return _showHeaderRecordCounts;
            }
            set {
                _showHeaderRecordCounts = value;
                NotifyOfPropertyChange(() => ShowHeaderRecordCounts);
            }
        }

        public List<string> Messages {
            get {
                return _messages;
            }
            set {
                _messages = value;
                NotifyOfPropertyChange(() => Messages);
                NotifyOfPropertyChange(() => ShowMessagesSection);
            }
        }

        public bool ShowMessagesSection => Messages != null && Messages.Count > 0;

        /// <summary>
        /// These fallback counts are used only while Matches is null or empty. Changing them alone
        /// announces nothing; the count properties are announced again when Matches is assigned.
        /// </summary>
        public int SummaryOnlyNewRecordCount { get; set; }
        public int SummaryOnlyUpdatedRecordCount { get; set; }
        public int SummaryOnlyDeletedRecordCount { get; set; }
        public int SummaryOnlyConflictedRecordCount { get; set; }
        public int SummaryOnlyUnchangedRecordCount { get; set; }

        public List<PartialDownloadResultRowViewModel> MatchesDisplay {
            get {
                // Either flag is enough to filter. With both false, the same list instance held in
                // Matches is returned.
                if (OnlyUpdated || AlwaysShowOnlyUpdated) {
                    return OnlyUpdatedRecords;
                }

                return Matches;
            }
        }

        public List<PartialDownloadResultRowViewModel> Matches {
            get {
                return _matches;
            }
            set {
                _matches = value;
                // Sorting happens before the notifications, so a bound view reading Matches or any
                // derived list sees rows in SortValue order. A null list skips the sort, leaves
                // every list property empty and puts every count on its SummaryOnly fallback.
                _matches?.Sort((emp1, emp2) => emp1.SortValue.CompareTo(emp2.SortValue));
                NotifyOfPropertyChange(() => Matches);
                NotifyOfPropertyChange(() => MatchesDisplay);
                NotifyOfPropertyChange(() => NewRecordCount);
                NotifyOfPropertyChange(() => UpdatedRecordCount);
                NotifyOfPropertyChange(() => DeletedRecordCount);
                NotifyOfPropertyChange(() => ConflictedRecordCount);
                NotifyOfPropertyChange(() => UnchangedRecordCount);
                NotifyOfPropertyChange(() => TotalRecordCount);
                NotifyOfPropertyChange(() => ShowPreviewOnlyMessage);
                NotifyOfPropertyChange(() => NewRecords);
                NotifyOfPropertyChange(() => UpdatedRecords);
                NotifyOfPropertyChange(() => DeletedRecords);
                NotifyOfPropertyChange(() => ConflictedRecords);
                NotifyOfPropertyChange(() => UnchangedRecords);
                NotifyOfPropertyChange(() => OnlyUpdatedRecords);
            }
        }

        /// <summary>
        /// Counting runs over the whole list on every read. A row can carry several flags, so the
        /// per-status counts may add up to more than TotalRecordCount.
        /// </summary>
        public int NewRecordCount => (Matches != null && Matches.Count > 0 ? Matches.Count(x => x.IsNew) : SummaryOnlyNewRecordCount);

        public int UpdatedRecordCount => (Matches != null && Matches.Count > 0 ? Matches.Count(x => x.IsUpdated) : SummaryOnlyUpdatedRecordCount);

        public int DeletedRecordCount => (Matches != null && Matches.Count > 0 ? Matches.Count(x => x.IsDeleted) : SummaryOnlyDeletedRecordCount);

        public int ConflictedRecordCount => (Matches != null && Matches.Count > 0 ?Matches.Count(x => x.IsConflict) : SummaryOnlyConflictedRecordCount);

        /// <summary>
        /// Unchanged means none of New, Deleted, Updated or Conflict is set, so informational and
        /// warning rows are counted here too.
        /// </summary>
        public int UnchangedRecordCount => (Matches != null && Matches.Count > 0 ? Matches.Count(x => x.IsUpToDate) : SummaryOnlyUnchangedRecordCount);

        public int TotalRecordCount {
            get {
                // Example: with no rows and SummaryOnly counts of 3 new, 2 updated and 5
                // unchanged, the total is 10. Once one row is present, the summary figures are
                // ignored and the row count is returned.
                if (Matches == null || Matches.Count <= 0) {
                    return SummaryOnlyUnchangedRecordCount + SummaryOnlyConflictedRecordCount + SummaryOnlyDeletedRecordCount +
                           SummaryOnlyUpdatedRecordCount + SummaryOnlyNewRecordCount;
                }

                return Matches.Count;
            }
        }

        /// <summary>
        /// Each list is a fresh copy built on every read, so adding to it or removing from it does
        /// not change Matches. The rows inside are the same objects.
        /// </summary>
        public List<PartialDownloadResultRowViewModel> NewRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => x.IsNew)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        public List<PartialDownloadResultRowViewModel> UpdatedRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => x.IsUpdated)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        public List<PartialDownloadResultRowViewModel> DeletedRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => x.IsDeleted)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        public List<PartialDownloadResultRowViewModel> ConflictedRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => x.IsConflict)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        public List<PartialDownloadResultRowViewModel> UnchangedRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => x.IsUpToDate)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        /// <summary>
        /// Keeps every changed or conflicting row, plus informational rows even when they are
        /// otherwise unchanged. A row flagged only IsWarning is dropped.
        /// </summary>
        public List<PartialDownloadResultRowViewModel> OnlyUpdatedRecords => (Matches != null && Matches.Count > 0 ? Matches.Where(x => !x.IsUpToDate || x.IsInformational)?.ToList() : new List<PartialDownloadResultRowViewModel>()) ?? new List<PartialDownloadResultRowViewModel>();

        #endregion
    }
}
