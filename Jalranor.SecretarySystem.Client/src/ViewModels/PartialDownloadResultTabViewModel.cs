/*
 * Describes one result tab with a download type, title, enable and visibility state, and a
 * collection of result sections. Its OnlyUpdatedRows toggle is pushed down into each section's
 * OnlyUpdated, which decides whether that section displays all rows or only changed ones. The
 * constructor assigns the sections before the toggle so that the initial value reaches them.
 */
using Jalranor.Common.Enum;
using System.Collections.ObjectModel;

namespace Jalranor.SecretarySystem.Client.ViewModels {
    public class PartialDownloadResultTabViewModel : ViewModelBase {
        #region Constructor

        public PartialDownloadResultTabViewModel(DownloadType downloadType, string title, bool isEnabled, bool isVisible, bool onlyShowUpdatedData, ObservableCollection<PartialDownloadResultSectionViewModel> resultSections) {
            DownloadType = downloadType;
            Title = title;
            IsEnabled = isEnabled;
            IsVisible = isVisible;
            ResultSections = resultSections;
            OnlyUpdatedRows = onlyShowUpdatedData;
        }

        #endregion

        #region Fields

        private DownloadType _downloadType;
        private string _title;
        private bool _isEnabled;
        private bool _isVisible;
        /// <summary>
        /// Holds the value last pushed into the sections. A section changed directly may differ
        /// from it.
        /// </summary>
        private bool _onlyUpdatedRows;
        private ObservableCollection<PartialDownloadResultSectionViewModel> _resultSections;

        #endregion

        #region Properties

        public DownloadType DownloadType {
            get {
                return _downloadType;
            }
            set {
                _downloadType = value;
                NotifyOfPropertyChange(() => DownloadType);
            }
        }

        public string Title {
            get {
                return _title;
            }
            set {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public bool IsEnabled {
            get {
                return _isEnabled;
            }
            set {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public bool IsVisible {
            get {
                return _isVisible;
            }
            set {
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool OnlyUpdatedRows {
            get {
                return _onlyUpdatedRows;
            }
            set {
                _onlyUpdatedRows = value;
                NotifyOfPropertyChange(() => OnlyUpdatedRows);

                // Sections assigned later through ResultSections do not pick up the current value;
                // only a new assignment to this property copies it down.
                if (ResultSections != null && ResultSections.Count > 0) {
                    var changed = false;
                    foreach (var section in ResultSections) {
                        // Sections that already hold the value are left alone, so their
                        // MatchesDisplay is not announced again.
                        if (section.OnlyUpdated != _onlyUpdatedRows) {
                            section.OnlyUpdated = _onlyUpdatedRows;
                            changed = true;
                        }
                    }

                    // The collection itself is announced only when at least one section changed.
                    // For example, three sections that already match the new value produce no
                    // ResultSections notification.
                    if (changed) {
                        NotifyOfPropertyChange(() => ResultSections);
                    }
                }
            }
        }

        public ObservableCollection<PartialDownloadResultSectionViewModel> ResultSections {
            get {
                return _resultSections;
            }
            set {
                _resultSections = value;
                NotifyOfPropertyChange(() => ResultSections);
            }
        }

        #endregion
    }
}
