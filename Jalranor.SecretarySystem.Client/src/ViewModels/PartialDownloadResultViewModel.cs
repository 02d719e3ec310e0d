/*
 * Turns the outcome of a partial download into a tabbed results dialog. Assigning
 * PartialDownloadInfo calls LoadTabData, which builds a new list of tab view models. Each tab
 * holds section view models, and each section holds row view models made from the model's
 * messages, warnings, summary counts and per-type match lists. The tab list then replaces Tabs,
 * whose setter selects the first tab. OnlyShowUpdatedRecords carries one filter flag into every
 * tab, both when tabs are built and when the user changes it later. CreateTabs adds further tabs
 * by reflecting over the model, and GetSamplePartialDownloadModel builds an in-memory model to
 * load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Factories.Download;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Models.Interfaces;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Dialog view model for the results screen. It has no internal state machine: every assignment
    /// of PartialDownloadInfo throws away the old tabs and builds them again from the new model.
    /// </summary>
    public class PartialDownloadResultViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// The download result being shown. Write it through the PartialDownloadInfo property, not
        /// this field, so the tabs get rebuilt.
        /// </summary>
        private PartialDownloadModel _partialDownloadInfo;
        /// <summary>
        /// Backing list for Tabs. After the first assignment through the property it is never null,
        /// because the setter replaces null with an empty collection.
        /// </summary>
        private ObservableCollection<PartialDownloadResultTabViewModel> _tabs;
        private PartialDownloadResultTabViewModel _selectedTab;
        /// <summary>
        /// The global "only updated rows" filter. LoadTabData passes it to every tab and section it
        /// creates, and the setter pushes later changes down to existing tabs.
        /// </summary>
        private bool _onlyShowUpdatedRecords;
        private string _overallResultMessage;
        private string _subTitle;

        /// <summary>
        /// The constructor sets OnlyShowUpdatedRecords while Tabs is still null, so only the
        /// property notification runs and no tab is touched. The value is read later, when
        /// PartialDownloadInfo is assigned and LoadTabData runs.
        /// </summary>
        public PartialDownloadResultViewModel(IRodeoService rodeoService)
        {
            Title = "Partial Download Results";
            OnlyShowUpdatedRecords = true;
            RodeoService = rodeoService;
            SubTitle = "Download Results";
            OverallResultMessage = "Successful Download";
        }

        /// <summary>
        /// Header text for the dialog. It uses Caliburn's expression-based notification, so
        /// renaming the property keeps the notification name in step.
        /// </summary>
        public string OverallResultMessage
        {
            get => _overallResultMessage;
            set
            {
                _overallResultMessage = value;
                NotifyOfPropertyChange(() => OverallResultMessage);
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                NotifyOfPropertyChange(() => SubTitle);
            }
        }

        /// <summary>
        /// The tabs bound to the dialog. A new collection is always assigned whole, never filled in
        /// place, so the setter is the single spot that refreshes bindings and picks a tab.
        /// </summary>
        public ObservableCollection<PartialDownloadResultTabViewModel> Tabs
        {
            get => _tabs;
            set
            {
                // Turns null into an empty collection, so the count check below and the
                // DownloadTypeList getter never see a null list once a value has been set.
                _tabs = value ?? new ObservableCollection<PartialDownloadResultTabViewModel>();

                // A null property name tells bound views that every property changed. This also
                // refreshes DownloadTypeList, which is computed from Tabs and has no notification
                // of its own.
                NotifyOfPropertyChange(null);

                // Selects the first tab, or clears the selection when there are no tabs. With a
                // list built by LoadTabData, the first tab is always "Output Messages", because it
                // is added before any other.
                if (_tabs != null && _tabs.Count > 0)
                {
                    SelectedTab = _tabs.FirstOrDefault();
                }
                else
                {
                    SelectedTab = null;
                }
            }
        }

        /// <summary>
        /// Changing the flag rewrites OnlyUpdatedRows on every tab that disagrees with it. Tab view
        /// models built later by LoadTabData get the value through their constructor instead.
        /// </summary>
        public bool OnlyShowUpdatedRecords
        {
            get => _onlyShowUpdatedRecords;
            set
            {
                _onlyShowUpdatedRecords = value;
                NotifyOfPropertyChange(() => OnlyShowUpdatedRecords);

                // Skipped while Tabs is null or empty, for example during construction before any
                // download info has been assigned.
                if (Tabs != null && Tabs.Count > 0)
                {
                    var changed = false;

                    //lets reset each section's filters
                    foreach (var t in Tabs)
                    {
                        // Only tabs whose flag differs are written. Example: three tabs with false
                        // and the new value true means all three are written and changed ends as
                        // true. Setting the same value again writes nothing.
                        if (t.OnlyUpdatedRows != _onlyShowUpdatedRecords)
                        {
                            changed = true;
                            t.OnlyUpdatedRows = _onlyShowUpdatedRecords;
                        }
                    }

                    // Tabs is notified at most once per change of the flag, and only when at least
                    // one tab was actually written, which limits view refreshes.
                    if (changed)
                    {
                        //Indicate the list has changed:
                        NotifyOfPropertyChange(() => Tabs);
                    }
                }
            }
        }

        /// <summary>
        /// The tab currently shown. The Tabs setter sets it to the first tab or to null each time
        /// the tab list is replaced.
        /// </summary>
        public PartialDownloadResultTabViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                NotifyOfPropertyChange(() => SelectedTab);
            }
        }


        /// <summary>
        /// Service supplied through the constructor. It is get-only, so it cannot change after
        /// construction.
        /// </summary>
        private IRodeoService RodeoService { get; }

        /// <summary>
        /// The setter notifies first and then rebuilds the tabs synchronously with the current
        /// OnlyShowUpdatedRecords. Assigning null still runs LoadTabData, which then builds only
        /// the "Output Messages" tab with two "No messages" rows.
        /// </summary>
        public PartialDownloadModel PartialDownloadInfo
        {
            get => _partialDownloadInfo;
            set
            {
                _partialDownloadInfo = value;
                NotifyOfPropertyChange(() => PartialDownloadInfo);

                //initialize the tab data model
                LoadTabData(OnlyShowUpdatedRecords);
            }
        }

        /// <summary>
        /// Lists one DownloadType per tab, in tab order, so the built-in tabs contribute None and
        /// reflected tabs contribute Other. Example: Output Messages, Summary and a Rodeo tab give
        /// [None, None, Rodeo]. Only a null or empty Tabs gives [All].
        /// </summary>
        public ICollection<DownloadType> DownloadTypeList =>
            Tabs != null && Tabs.Count > 0
                ? Tabs.Select(x => x.DownloadType).ToList()
                : new List<DownloadType> {DownloadType.All};

        /// <summary>
        /// Caliburn's "Can" guard convention: both actions are always enabled, whatever the
        /// download outcome.
        /// </summary>
        public bool CanClose => true;
        public bool CanCancel => true;


        /// <summary>
        /// Builds a section for the Summary tab that carries only the five record counts copied
        /// from the RecordChangesModel. It passes no row list, unlike the detailed sections built
        /// in LoadTabData.
        /// </summary>
        private PartialDownloadResultSectionViewModel GetNewSectionForFullDownload(string sectionHeader,
            RecordChangesModel recordChanges, bool onlyShowUpdatedData, bool previewOnly)
        {
            return new PartialDownloadResultSectionViewModel(sectionHeader, false, true, onlyShowUpdatedData, previewOnly)
            {
                SummaryOnlyNewRecordCount = recordChanges.New,
                SummaryOnlyUpdatedRecordCount = recordChanges.Updated,
                SummaryOnlyDeletedRecordCount = recordChanges.Deleted,
                SummaryOnlyConflictedRecordCount = recordChanges.Conflicted,
                SummaryOnlyUnchangedRecordCount = recordChanges.Unchanged
            };
        }


        /// <summary>
        /// Adds one summary section for each category whose HasRecords is true, in the fixed order
        /// of the checks below. That order is the order shown on the Summary tab. If no category
        /// has records, the result is an empty collection, and the Summary tab is still added by
        /// the caller.
        /// </summary>
        private ObservableCollection<PartialDownloadResultSectionViewModel> GetDownloadSummaryData(
            bool onlyShowUpdatedData)
        {
            ObservableCollection<PartialDownloadResultSectionViewModel> summaryResultSections =
                new ObservableCollection<PartialDownloadResultSectionViewModel>();

            // Assigning the property here goes through its setter, which runs LoadTabData again
            // with a fresh, empty model. LoadTabData only calls this method after checking
            // PartialDownloadInfo for null, so that path does not arise from there.
            if (PartialDownloadInfo == null)
            {
                PartialDownloadInfo = new PartialDownloadModel();
            }

            // Each block repeats the same pattern: check HasRecords, then build a count-only
            // section with a display header and that category's PreviewOnly flag. The header
            // strings are display text and do not always follow the property name.
            if (PartialDownloadInfo.DownloadSummary.Members.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Contestants",
                    PartialDownloadInfo.DownloadSummary.Members, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Members.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.ActiveMembers.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("ActiveMembers",
                    PartialDownloadInfo.DownloadSummary.ActiveMembers, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.ActiveMembers.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Contestants.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Contestants",
                    PartialDownloadInfo.DownloadSummary.Contestants, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Contestants.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.ContestantEvents.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Contestant Events",
                    PartialDownloadInfo.DownloadSummary.ContestantEvents, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.ContestantEvents.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Fees.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Fees",
                    PartialDownloadInfo.DownloadSummary.Fees, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Fees.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Payments.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Payments",
                    PartialDownloadInfo.DownloadSummary.Payments, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Payments.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Teams.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Teams",
                    PartialDownloadInfo.DownloadSummary.Teams, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Teams.PreviewOnly));
            }

            // TeamMembers counts are labelled "Team Contestants" in the summary.
            if (PartialDownloadInfo.DownloadSummary.TeamMembers.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Team Contestants",
                    PartialDownloadInfo.DownloadSummary.TeamMembers, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.TeamMembers.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.EventConfigurations.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Configurations",
                    PartialDownloadInfo.DownloadSummary.EventConfigurations, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.EventConfigurations.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Fee Configurations",
                    PartialDownloadInfo.DownloadSummary.EventFeeConfigurations, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Money Configurations",
                    PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.PayoffOverrides.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Payoff Overrides",
                    PartialDownloadInfo.DownloadSummary.PayoffOverrides, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.PayoffOverrides.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Competitions.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Competitions",
                    PartialDownloadInfo.DownloadSummary.Competitions, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Competitions.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.CompetitionEvents.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Competition Events",
                    PartialDownloadInfo.DownloadSummary.CompetitionEvents, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.CompetitionEvents.PreviewOnly));
            }

            // Here CompetitionFlows is labelled "Event Flows" and CompetitionEventFlows, below, is
            // labelled "Event Flow Items". The Configurations tab in LoadTabData labels its flow
            // section differently.
            if (PartialDownloadInfo.DownloadSummary.CompetitionFlows.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Flows",
                    PartialDownloadInfo.DownloadSummary.CompetitionFlows, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.CompetitionFlows.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Flow Items",
                    PartialDownloadInfo.DownloadSummary.CompetitionEventFlows, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.PreviewOnly));
            }

            // Contractors counts appear as "Stock Contractors". RodeoStockContractors, below, get
            // their own "Rodeo Stock Contractors" section.
            if (PartialDownloadInfo.DownloadSummary.Contractors.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Stock Contractors",
                    PartialDownloadInfo.DownloadSummary.Contractors, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Contractors.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RodeoStockContractors.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rodeo Stock Contractors",
                    PartialDownloadInfo.DownloadSummary.RodeoStockContractors, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RodeoStockContractors.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Stock.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Stock",
                    PartialDownloadInfo.DownloadSummary.Stock, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Stock.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RodeoStock.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rodeo Stock",
                    PartialDownloadInfo.DownloadSummary.RodeoStock, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RodeoStock.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.EventEntries.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Event Entries",
                    PartialDownloadInfo.DownloadSummary.EventEntries, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.EventEntries.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Payoffs.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Payoffs",
                    PartialDownloadInfo.DownloadSummary.Payoffs, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Payoffs.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.AddedWinnings.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Added Winnings",
                    PartialDownloadInfo.DownloadSummary.AddedWinnings, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.AddedWinnings.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.AggregateData.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Aggregate Data",
                    PartialDownloadInfo.DownloadSummary.AggregateData, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.AggregateData.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.Rides.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rides",
                    PartialDownloadInfo.DownloadSummary.Rides, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.Rides.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RideAddedJudgeSets.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Ride Added Judge Sets",
                    PartialDownloadInfo.DownloadSummary.RideAddedJudgeSets, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RideAddedJudgeSets.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RerideEntries.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Reride Entries",
                    PartialDownloadInfo.DownloadSummary.RerideEntries, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RerideEntries.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.TradeHistories.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Trade Histories",
                    PartialDownloadInfo.DownloadSummary.TradeHistories, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.TradeHistories.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RerideHistories.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Reride Histories",
                    PartialDownloadInfo.DownloadSummary.RerideHistories, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RerideHistories.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.ContractPersonnel.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Contract Personnel",
                    PartialDownloadInfo.DownloadSummary.ContractPersonnel, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.ContractPersonnel.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Fee Adjustment Configurations",
                    PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSets.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Sets",
                    PartialDownloadInfo.DownloadSummary.RuleSets, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSets.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Set Payoff Masters",
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Set Payoff Percentages",
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Set Payoff Places",
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Set Event Bracket Configurations",
                    PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.PreviewOnly));
            }

            if (PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.HasRecords)
            {
                summaryResultSections.Add(GetNewSectionForFullDownload("Rule Set Go Position Defaults",
                    PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults, onlyShowUpdatedData,
                    PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.PreviewOnly));
            }

            // The caller hands this collection directly to a new "Summary" tab, so the order of
            // sections here is the order on screen.
            return summaryResultSections;
        }


        /// <summary>
        /// Builds every tab in a fixed order. "Output Messages" always comes first. The remaining
        /// tabs are added only when DownloadTypes is non-empty: "Summary" under a condition, then a
        /// hand-built tab for each of Members, Rodeo, ContestantEntries, Configurations, Fees and
        /// ContractPersonnel that is present, then the reflected tabs from CreateTabs. The finished
        /// list is assigned to Tabs in one step, which selects the first tab.
        /// </summary>
        private void LoadTabData(bool onlyShowUpdatedData)
        {
            try
            {
                var tabs = new ObservableCollection<PartialDownloadResultTabViewModel>();


                // These locals are reused from one tab block to the next. Each block assigns new
                // collections before filling them, because the previous collections already belong
                // to earlier sections and tabs; filling them again would add rows to tabs already
                // built.
                PartialDownloadResultSectionViewModel section;
                var resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();
                var results = new List<PartialDownloadResultRowViewModel>();


                ////----- Overall Section for Warnings/Errors ---------------------  
                var sortValue = 0;
                results = new List<PartialDownloadResultRowViewModel>();

                // Each warning becomes an informational row flagged as a warning, with its
                // FormattedWarningMessage trimmed. A null or empty warning list falls to the
                // placeholder row below.
                if (PartialDownloadInfo != null && PartialDownloadInfo.DownloadErrorsWarnings != null &&
                    PartialDownloadInfo.DownloadErrorsWarnings.Count > 0)
                {
                    foreach (var info in PartialDownloadInfo.DownloadErrorsWarnings)
                    {
                        results.Add(new PartialDownloadResultRowViewModel
                        {
                            IsInformational = true,
                            IsWarning = true,
                            DownloadedEntryDescription = info.FormattedWarningMessage.SafeTrim(),
                            SortValue = sortValue++.ToString()
                        });
                    }
                }
                else
                {
                    // A single placeholder row, so the Warnings/Errors section is never empty,
                    // even with no model loaded.
                    results.Add(new PartialDownloadResultRowViewModel
                        {IsInformational = true, DownloadedEntryDescription = "No messages", SortValue = sortValue++.ToString()});
                }

                // Warnings/Errors is built with preview false whatever the model says, because
                // these rows describe the run and are not record matches.
                section = new PartialDownloadResultSectionViewModel("Warnings/Errors", false, false, onlyShowUpdatedData, false, results);
                resultSections.Add(section);

                ////------ Overall Section for Output Messages ---------------------
                results = new List<PartialDownloadResultRowViewModel>();
                // The counter restarts, so output message rows are numbered from "0" on their own
                // and do not continue after the warnings.
                sortValue = 0;
                if (PartialDownloadInfo != null && PartialDownloadInfo.DownloadMessages != null &&
                    PartialDownloadInfo.DownloadMessages.Count > 0)
                {
                    foreach (var message in PartialDownloadInfo.DownloadMessages)
                    {
                        results.Add(new PartialDownloadResultRowViewModel
                        {
                            IsInformational = true,
                            DownloadedEntryDescription = message.SafeTrim(),
                            SortValue = sortValue++.ToString()
                        });
                    }
                }
                else
                {
                    // Placeholder row for a null or empty message list, matching the one in the
                    // warnings section.
                    results.Add(new PartialDownloadResultRowViewModel {IsInformational = true, DownloadedEntryDescription = "No messages", SortValue = sortValue++.ToString()});
                }

                section = new PartialDownloadResultSectionViewModel("Output Messages", true, false, onlyShowUpdatedData, false, results);
                resultSections.Add(section);

                // Both sections share one collection, which this tab now owns. That is why later
                // blocks assign a new resultSections before building their own tab.
                var outputMessageTab = new PartialDownloadResultTabViewModel(DownloadType.None, "Output Messages", true, true, onlyShowUpdatedData, resultSections);

                tabs.Add(outputMessageTab);


                ////---- Tabs -------------------- 
                if (PartialDownloadInfo != null && PartialDownloadInfo.DownloadTypes != null &&
                    PartialDownloadInfo.DownloadTypes.Count > 0)
                {

                    //Show the summary tab whenever more than this single tab is listed or the all option is detected
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.All) || PartialDownloadInfo.DownloadTypes.Count(x => x != DownloadType.Members) > 1)
                    {
                        // Reached when All is listed or when more than one type other than Members
                        // is listed. Example: [Rodeo, Fees] counts 2, so the tab is shown.
                        // [Members, Rodeo] counts 1 and [Members] counts 0, so neither is shown.
                        // The sample model's four types count 4.
                        resultSections = GetDownloadSummaryData(onlyShowUpdatedData);
                        tabs.Add(new PartialDownloadResultTabViewModel(DownloadType.None, "Summary", true, true, onlyShowUpdatedData, resultSections));
                    }
                        

                    // The Members tab has a single section. Its rows come from the active-member
                    // matches, and the section uses the Members summary's PreviewOnly flag.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.Members))
                    {
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();

                        ////--------- Active Members Section ---------
                        results = new List<PartialDownloadResultRowViewModel>();
                        sortValue = 0;
                        // Rows are added only when the active-member partial and its entry list
                        // exist and are non-empty. Otherwise the section is still added with no
                        // rows.
                        if (PartialDownloadInfo.ActiveMemberPartial != null &&
                            PartialDownloadInfo.ActiveMemberPartial.ActiveMemberEntries != null &&
                            PartialDownloadInfo.ActiveMemberPartial.ActiveMemberEntries.Count > 0)
                        {

                            // Unlike the message rows, the sort value here comes from PartialSorts
                            // for each match, not from the counter.
                            results.AddRange(PartialDownloadInfo.ActiveMemberPartial.ActiveMemberEntries
                                .Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    IsConflict = x.IsConflict,
                                    UpdateDescription = x.UpdateDescription,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));
                        }

                        //Always show result since this is a count download that is always only showing the summary
                        section = new PartialDownloadResultSectionViewModel("Contestants", false, true,
                            onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.Members.PreviewOnly, results)
                        {
                            AlwaysShowOnlyUpdated = true
                        };


                        resultSections.Add(section);


                        // The tab header is the enum's description text from GetDescription. The
                        // tab's DownloadType value is also what DownloadTypeList reports for it.
                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.Members, DownloadType.Members.GetDescription(),
                                true, true, onlyShowUpdatedData, resultSections));
                    }



                    // The Rodeo tab always gets four sections, in this order: Stock Contractors,
                    // Stock, Event Entries, Reride Entries. Sections whose source is missing are
                    // added with empty row lists.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.Rodeo))
                    {
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();

                        //--------- Stock Section ---------
                        results = new List<PartialDownloadResultRowViewModel>();
                        // Separate lists, because a single pass over the stock entries fills
                        // stock, event entry and reride entry rows at the same time.
                        var resultsRodeo = new List<PartialDownloadResultRowViewModel>();
                        var resultsEntry = new List<PartialDownloadResultRowViewModel>();
                        var resultsRerideEntry = new List<PartialDownloadResultRowViewModel>();

                        if (PartialDownloadInfo.StockPartial != null &&
                            PartialDownloadInfo.StockPartial.ContractorEntries != null &&
                            PartialDownloadInfo.StockPartial.ContractorEntries.Count > 0)
                        {
                            // Replaces a null list with an empty one on the model itself, so the
                            // lookup below can run. The model is changed here, and the change
                            // stays after this method returns.
                            if (PartialDownloadInfo.StockPartial.RodeoStockContractorEntries == null)
                            {
                                PartialDownloadInfo.StockPartial.RodeoStockContractorEntries =
                                    new List<DownloadToLocalMatchModel<RodeoStockContractor,
                                        Data.Local.Entity.RodeoStockContractor>>();
                            }

                            sortValue = 0;
                            // Each contractor match is paired with the rodeo stock contractor
                            // match whose downloaded ContractorID equals the contractor's
                            // downloaded ContractorId. When nothing matches, a blank match model
                            // takes its place, so the combined flags below reduce to the
                            // contractor's own flags.
                            foreach (var match in PartialDownloadInfo.StockPartial.ContractorEntries)
                            {
                                var rodeoMatch = PartialDownloadInfo.StockPartial.RodeoStockContractorEntries
                                    .FirstOrDefault(x => x.DownloadedEntry != null &&
                                                         x.DownloadedEntry.ContractorID ==
                                                         match.DownloadedEntry.ContractorId) ??
                                                 new DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>();

                                // One row per contractor merges both levels. Each flag is true if
                                // either match sets it. Conflict texts are joined with ".  " only
                                // when the first is non-empty: "A" and "B" give "A.  B", while ""
                                // and "B" give "B". UpdateDescription comes from the contractor
                                // match only, and the sort value from the paired rodeo-level
                                // match.
                                results.Add(new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = match.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = match.LocalEntryDescription.SafeTrim(),
                                    IsNew = match.IsNew || rodeoMatch.IsNew,
                                    IsUpdated = match.IsUpdated || rodeoMatch.IsUpdated,
                                    IsDeleted = match.IsDeleted || rodeoMatch.IsDeleted,
                                    UpdateDescription = match.UpdateDescription,
                                    IsConflict = match.IsConflict || rodeoMatch.IsConflict,
                                    ConflictDescription =
                                        match.ConflictDescription.SafeTrim() +
                                        (match.ConflictDescription.SafeTrim() != "" ? ".  " : "") +
                                        rodeoMatch.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(rodeoMatch)
                                });
                            }
                        }

                        if (PartialDownloadInfo.StockPartial != null &&
                            PartialDownloadInfo.StockPartial.StockEntries != null &&
                            PartialDownloadInfo.StockPartial.StockEntries.Count > 0)
                        {
                            // Stock rows take their sort values from PartialSorts, so this counter
                            // does not affect their order.
                            sortValue = 0;
                            foreach (var match in PartialDownloadInfo.StockPartial.StockEntries)
                            {
                                // Stock rows merge StockMatch and RodeoStockMatch the same way
                                // contractor rows do. The sort value uses an event ID chosen in
                                // this order: the local rodeo stock's EventId, then the downloaded
                                // one, then EventIds.Unknown. Example: no local entry and a
                                // downloaded entry with Bull_Riding gives Bull_Riding.
                                resultsRodeo.Add(new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = match.StockMatch.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = match.StockMatch.LocalEntryDescription.SafeTrim(),
                                    IsUpdated = match.StockMatch.IsUpdated || match.RodeoStockMatch.IsUpdated,
                                    IsDeleted = match.StockMatch.IsDeleted || match.RodeoStockMatch.IsDeleted,
                                    IsNew = match.StockMatch.IsNew || match.RodeoStockMatch.IsNew,
                                    UpdateDescription = match.StockMatch.UpdateDescription,
                                    IsConflict = match.StockMatch.IsConflict || match.RodeoStockMatch.IsConflict,
                                    ConflictDescription =
                                        match.StockMatch.ConflictDescription.SafeTrim() +
                                        (match.StockMatch.ConflictDescription.SafeTrim() != "" ? ".  " : "") +
                                        match.RodeoStockMatch.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(match,
                                        match.RodeoStockMatch != null && match.RodeoStockMatch.LocalEntry != null
                                            ? match.RodeoStockMatch.LocalEntry.EventId
                                            : match.RodeoStockMatch != null && match.RodeoStockMatch.DownloadedEntry != null
                                                ? match.RodeoStockMatch.DownloadedEntry.EventId
                                                : EventIds.Unknown)
                                });


                                // Event entries from all stock go into one flat list. Each row is
                                // sorted under its parent stock's event ID, chosen by the same
                                // fallback order as the stock row.
                                if (match.EventEntryMatches != null && match.EventEntryMatches.Count > 0)
                                {
                                    resultsEntry.AddRange(match.EventEntryMatches
                                        .Select(x => new PartialDownloadResultRowViewModel
                                        {
                                            DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                            LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                            IsNew = x.IsNew,
                                            IsUpdated = x.IsUpdated,
                                            IsDeleted = x.IsDeleted,
                                            IsConflict = x.IsConflict,
                                            UpdateDescription = x.UpdateDescription,
                                            ConflictDescription = x.ConflictDescription,
                                            SortValue = PartialSorts.GetSortValue(x,
                                                match.RodeoStockMatch != null && match.RodeoStockMatch.LocalEntry != null
                                                    ? match.RodeoStockMatch.LocalEntry.EventId
                                                    : match.RodeoStockMatch != null && match.RodeoStockMatch.DownloadedEntry != null
                                                        ? match.RodeoStockMatch.DownloadedEntry.EventId
                                                        : EventIds.Unknown)
                                        }));
                                }

                                // Reride entries follow the same flattening and parent-event sort
                                // as event entries. Their ConflictDescription is copied untrimmed.
                                if (match.RerideEntryMatches != null && match.RerideEntryMatches.Count > 0)
                                {
                                    resultsRerideEntry.AddRange(match.RerideEntryMatches
                                        .Select(x => new PartialDownloadResultRowViewModel
                                        {
                                            DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                            LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                            IsNew = x.IsNew,
                                            IsUpdated = x.IsUpdated,
                                            IsDeleted = x.IsDeleted,
                                            IsConflict = x.IsConflict,
                                            UpdateDescription = x.UpdateDescription,
                                            ConflictDescription = x.ConflictDescription,
                                            SortValue = PartialSorts.GetSortValue(x,
                                                match.RodeoStockMatch != null && match.RodeoStockMatch.LocalEntry != null
                                                    ? match.RodeoStockMatch.LocalEntry.EventId
                                                    : match.RodeoStockMatch != null && match.RodeoStockMatch.DownloadedEntry != null
                                                        ? match.RodeoStockMatch.DownloadedEntry.EventId
                                                        : EventIds.Unknown)
                                        }));
                                }
                            }
                        }


                        // The sections are added whether or not their lists have rows. Each takes
                        // PreviewOnly from the matching DownloadSummary category, so
                        // DownloadSummary must be set whenever this tab is built.
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Stock Contractors", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.RodeoStockContractors.PreviewOnly,
                            results));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Stock", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.RodeoStock.PreviewOnly,
                            resultsRodeo));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Entries", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.EventEntries.PreviewOnly,
                            resultsEntry));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Reride Entries", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.RerideEntries.PreviewOnly,
                            resultsRerideEntry));

                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.Rodeo,
                                DownloadType.Rodeo.GetDescription(), true, true, onlyShowUpdatedData, resultSections));

                    }

                    // The ContestantEntries tab has three sections: Contestants, Contestant Events
                    // and Event Entries. The last two are flattened across all contestants.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.ContestantEntries))
                    {
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();

                        ////--------- Contestant Data Section ---------
                        results = new List<PartialDownloadResultRowViewModel>();
                        var resultsContestantEvent = new List<PartialDownloadResultRowViewModel>();
                        var resultsEntry = new List<PartialDownloadResultRowViewModel>();
                        sortValue = 0;
                        if (PartialDownloadInfo.RodeoContestantsPartial != null &&
                            PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries != null &&
                            PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.Count > 0)
                        {
                            // The contestant row uses only ContestantMatch's fields, while its
                            // sort value is computed from the whole entry match.
                            foreach (var match in PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries)
                            {
                                results.Add(new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = match.ContestantMatch.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = match.ContestantMatch.LocalEntryDescription.SafeTrim(),
                                    IsUpdated = match.ContestantMatch.IsUpdated,
                                    IsDeleted = match.ContestantMatch.IsDeleted,
                                    IsNew = match.ContestantMatch.IsNew,
                                    UpdateDescription = match.ContestantMatch.UpdateDescription,
                                    IsConflict = match.ContestantMatch.IsConflict,
                                    ConflictDescription = match.ContestantMatch.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(match)
                                });

                                // Contestant event rows are sorted by their own match alone, with
                                // no parent event ID.
                                if (match.ContestantEventMatches != null && match.ContestantEventMatches.Count > 0)
                                {
                                    resultsContestantEvent.AddRange(match.ContestantEventMatches
                                        .Select(x => new PartialDownloadResultRowViewModel
                                        {
                                            DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                            LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                            IsNew = x.IsNew,
                                            IsUpdated = x.IsUpdated,
                                            IsDeleted = x.IsDeleted,
                                            UpdateDescription = x.UpdateDescription,
                                            IsConflict = x.IsConflict,
                                            ConflictDescription = x.ConflictDescription,
                                            SortValue = PartialSorts.GetSortValue(x)
                                        }));
                                }

                                // Event entries here carry no parent event, so they are always
                                // sorted under EventIds.Unknown. Stock event entries on the Rodeo
                                // tab use the stock's event instead.
                                if (match.EventEntryMatches != null && match.EventEntryMatches.Count > 0)
                                {
                                    resultsEntry.AddRange(match.EventEntryMatches
                                        .Select(x => new PartialDownloadResultRowViewModel
                                        {
                                            DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                            LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                            IsNew = x.IsNew,
                                            IsUpdated = x.IsUpdated,
                                            IsDeleted = x.IsDeleted,
                                            UpdateDescription = x.UpdateDescription,
                                            IsConflict = x.IsConflict,
                                            ConflictDescription = x.ConflictDescription,
                                            SortValue = PartialSorts.GetSortValue(x, EventIds.Unknown)
                                        }));
                                }
                            }
                        }



                        // Sections are added even when empty, with PreviewOnly from the matching
                        // DownloadSummary categories.
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Contestants", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.Contestants.PreviewOnly, results));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Contestant Events", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.ContestantEvents.PreviewOnly,
                            resultsContestantEvent));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Entries", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.EventEntries.PreviewOnly,
                            resultsEntry));

                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.ContestantEntries,
                                DownloadType.ContestantEntries.GetDescription(), true, true, onlyShowUpdatedData, resultSections));
                    }


                    // The Configurations tab has six sections, each filled from one list on
                    // RodeoConfigurationPartial. Every list is checked separately, so a missing
                    // list leaves only its own section empty.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.Configurations))
                    {
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();

                        ////--------- Configuration Data Section ---------
                        var resultsCompt = new List<PartialDownloadResultRowViewModel>();
                        var resultsComptEvent = new List<PartialDownloadResultRowViewModel>();
                        var resultsComptEventFlow = new List<PartialDownloadResultRowViewModel>();
                        var resultsEventConfig = new List<PartialDownloadResultRowViewModel>();
                        var resultsRuleBrackets = new List<PartialDownloadResultRowViewModel>();
                        var resultsGoPosDefaults = new List<PartialDownloadResultRowViewModel>();

                        // The same three-part check repeats for every list below: the partial is
                        // present, the list is not null, and the list has entries.
                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionMatches != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionMatches.Count > 0)
                        {
                            resultsCompt.AddRange(PartialDownloadInfo.RodeoConfigurationPartial.CompetitionMatches
                                .Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));
                        }

                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionEventMatches != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionEventMatches.Count > 0)
                        {
                            resultsComptEvent.AddRange(PartialDownloadInfo.RodeoConfigurationPartial
                                .CompetitionEventMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));
                        }

                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionEventFlowMatches != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.CompetitionEventFlowMatches.Count > 0)
                        {
                            resultsComptEventFlow.AddRange(PartialDownloadInfo.RodeoConfigurationPartial
                                .CompetitionEventFlowMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));
                        }

                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.EventConfigurationMatches != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.EventConfigurationMatches.Count > 0)
                        {
                            resultsEventConfig.AddRange(PartialDownloadInfo.RodeoConfigurationPartial
                                .EventConfigurationMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));

                        }

                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.RuleSetEventBracketConfigurationMatches !=
                            null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.RuleSetEventBracketConfigurationMatches
                                .Count > 0)
                        {
                            resultsRuleBrackets.AddRange(PartialDownloadInfo.RodeoConfigurationPartial
                                .RuleSetEventBracketConfigurationMatches.Select(x =>
                                    new PartialDownloadResultRowViewModel
                                    {
                                        DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                        LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                        IsNew = x.IsNew,
                                        IsUpdated = x.IsUpdated,
                                        IsDeleted = x.IsDeleted,
                                        UpdateDescription = x.UpdateDescription,
                                        IsConflict = x.IsConflict,
                                        ConflictDescription = x.ConflictDescription.SafeTrim(),
                                        SortValue = PartialSorts.GetSortValue(x)
                                    }));
                        }


                        if (PartialDownloadInfo.RodeoConfigurationPartial != null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.RuleSetGoPositionDefaultMatches !=
                            null &&
                            PartialDownloadInfo.RodeoConfigurationPartial.RuleSetGoPositionDefaultMatches
                                .Count > 0)
                        {
                            resultsGoPosDefaults.AddRange(PartialDownloadInfo.RodeoConfigurationPartial
                                .RuleSetGoPositionDefaultMatches.Select(x =>
                                    new PartialDownloadResultRowViewModel
                                    {
                                        DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                        LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                        IsNew = x.IsNew,
                                        IsUpdated = x.IsUpdated,
                                        IsDeleted = x.IsDeleted,
                                        UpdateDescription = x.UpdateDescription,
                                        IsConflict = x.IsConflict,
                                        ConflictDescription = x.ConflictDescription.SafeTrim(),
                                        SortValue = PartialSorts.GetSortValue(x)
                                    }));
                        }


                        resultSections.Add(new PartialDownloadResultSectionViewModel("Competitions", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.Competitions.PreviewOnly,
                            resultsCompt));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Competition Events", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.CompetitionEvents.PreviewOnly,
                            resultsComptEvent));
                        // The flow items from CompetitionEventFlowMatches appear here as "Event
                        // Flows", with the CompetitionEventFlows summary's PreviewOnly flag.
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Flows", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.PreviewOnly,
                            resultsComptEventFlow));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Configurations", false,
                            true, onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.EventConfigurations.PreviewOnly, resultsEventConfig));
                        // Bracket configurations are shown as "Event Brackets", and go-position
                        // defaults, below, as "Go Position Defaults".
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Brackets", false, true,
                            onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.PreviewOnly,
                            resultsRuleBrackets));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Go Position Defaults", false, true,
                            onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.PreviewOnly,
                            resultsGoPosDefaults));


                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.Configurations,
                                DownloadType.Configurations.GetDescription(), true, true, onlyShowUpdatedData,
                                resultSections));
                    }


                    // The Fees tab has three sections from RodeoFeesPartial: event fee, event
                    // money and fee adjustment configurations, each checked for a present partial
                    // and a non-empty list.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.Fees))
                    {
                        // ------- Fees Section -----------------------
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();
                        var resultsEventFeeConfig = new List<PartialDownloadResultRowViewModel>();
                        var resultsEventMoneyConfig = new List<PartialDownloadResultRowViewModel>();
                        var resultsFeeAdjustConfig = new List<PartialDownloadResultRowViewModel>();

                        if (PartialDownloadInfo.RodeoFeesPartial != null &&
                            PartialDownloadInfo.RodeoFeesPartial.EventFeeConfigurationMatches != null &&
                            PartialDownloadInfo.RodeoFeesPartial.EventFeeConfigurationMatches.Count > 0)
                        {
                            resultsEventFeeConfig.AddRange(PartialDownloadInfo.RodeoFeesPartial
                                .EventFeeConfigurationMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));

                        }

                        if (PartialDownloadInfo.RodeoFeesPartial != null &&
                            PartialDownloadInfo.RodeoFeesPartial.EventMoneyConfigurationMatches != null &&
                            PartialDownloadInfo.RodeoFeesPartial.EventMoneyConfigurationMatches.Count > 0)
                        {
                            resultsEventMoneyConfig.AddRange(PartialDownloadInfo.RodeoFeesPartial
                                .EventMoneyConfigurationMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));

                        }

                        if (PartialDownloadInfo.RodeoFeesPartial != null &&
                            PartialDownloadInfo.RodeoFeesPartial.FeeAdjustmentConfigurationMatches != null &&
                            PartialDownloadInfo.RodeoFeesPartial.FeeAdjustmentConfigurationMatches.Count > 0)
                        {
                            resultsFeeAdjustConfig.AddRange(PartialDownloadInfo.RodeoFeesPartial
                                .FeeAdjustmentConfigurationMatches.Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));

                        }

                        // Each fee section takes PreviewOnly from the DownloadSummary category
                        // with the same name.
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Fee Configurations", false,
                            true, onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.EventFeeConfigurations.PreviewOnly, resultsEventFeeConfig));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Event Money Configurations",
                            false, true, onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.PreviewOnly,
                            resultsEventMoneyConfig));
                        resultSections.Add(new PartialDownloadResultSectionViewModel("Fee Adjustment Configurations",
                            false, true, onlyShowUpdatedData,
                            PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.PreviewOnly,
                            resultsFeeAdjustConfig));

                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.Fees, DownloadType.Fees.GetDescription(), true,
                                true, onlyShowUpdatedData, resultSections));
                    }


                    // The ContractPersonnel tab has a single section. Its rows are sorted through
                    // PartialSorts, so the counter reset above does not set their order.
                    if (PartialDownloadInfo.DownloadTypes.Contains(DownloadType.ContractPersonnel))
                    {
                        //--------- Contract Personnel Section Section ---------
                        resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();
                        results = new List<PartialDownloadResultRowViewModel>();
                        sortValue = 0;
                        if (PartialDownloadInfo.RodeoContractPersonnelPartial != null &&
                            PartialDownloadInfo.RodeoContractPersonnelPartial.ContractPersonnelEntries != null &&
                            PartialDownloadInfo.RodeoContractPersonnelPartial.ContractPersonnelEntries.Count > 0)
                        {
                            results.AddRange(PartialDownloadInfo.RodeoContractPersonnelPartial.ContractPersonnelEntries
                                .Select(x => new PartialDownloadResultRowViewModel
                                {
                                    DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                                    LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                                    IsNew = x.IsNew,
                                    IsUpdated = x.IsUpdated,
                                    IsDeleted = x.IsDeleted,
                                    UpdateDescription = x.UpdateDescription,
                                    IsConflict = x.IsConflict,
                                    ConflictDescription = x.ConflictDescription.SafeTrim(),
                                    SortValue = PartialSorts.GetSortValue(x)
                                }));
                        }

                        resultSections.Add(new PartialDownloadResultSectionViewModel("Contract Personnel", false, true,
                            onlyShowUpdatedData, PartialDownloadInfo.DownloadSummary.ContractPersonnel.PreviewOnly,
                            results));


                        tabs.Add(
                            new PartialDownloadResultTabViewModel(DownloadType.ContractPersonnel,
                                DownloadType.ContractPersonnel.GetDescription(), true, true, onlyShowUpdatedData,
                                resultSections));
                    }

                    // Reflected tabs come after all hand-built tabs and are only looked for when
                    // DownloadTypes is non-empty.
                    CreateTabs(onlyShowUpdatedData, tabs);
                    
                }


                // Assigned once at the end, so bindings see the finished list, and the setter
                // selects "Output Messages" as the first tab.
                Tabs = tabs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reflects over the runtime type of PartialDownloadInfo, which must be non-null here. It
        /// uses two groups of properties: those whose type is, or implements, a closed
        /// IPartialDownloadItemModel&lt;,&gt;, and those whose type is assignable to
        /// ICompositePartialDownloadItemModel. Each property in the first group goes to CreateTab
        /// directly. For each non-null composite, every property of the composite goes to
        /// CreateTab, read from the composite object.
        /// </summary>
        public void CreateTabs(bool onlyShowUpdatedData, ObservableCollection<PartialDownloadResultTabViewModel> tabs)
        {
            var resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();

            // Each reflected tab gets its own sections collection inside CreateTab.
            var parentProperties = PartialDownloadInfo.GetType().GetProperties()
                .Where(pi => new[] { pi.PropertyType }.Concat(pi.PropertyType.GetInterfaces())
                    .Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IPartialDownloadItemModel<,>)));

            // Composite properties are matched by assignability only. Their own properties are
            // sorted out later by the type test in CreateTab.
            var compositeProperties = PartialDownloadInfo.GetType().GetProperties()
                .Where(pi => typeof(ICompositePartialDownloadItemModel).IsAssignableFrom(pi.PropertyType));

            // Properties are visited in the order GetProperties returns them, and the resulting
            // tabs are appended to the end of the list in that order.
            foreach (var propertyInfo in parentProperties)
            {
                CreateTab(onlyShowUpdatedData, tabs, propertyInfo, resultSections, PartialDownloadInfo);
            }

            foreach (var propertyInfo in compositeProperties)
            {
                // A composite property that holds null adds no tabs.
                var val = propertyInfo.GetValue(PartialDownloadInfo);
                if (val != null)
                {
                    // Every public property of the composite is passed on, including ones that are
                    // not item models. CreateTab's type test skips those.
                    var childProperties = val.GetType().GetProperties();
                    foreach (var child in childProperties)
                    {
                        CreateTab(onlyShowUpdatedData, tabs, child, resultSections, val);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the property from info and adds a tab only when the value can be viewed as
        /// IPartialDownloadItemModel&lt;object, object&gt; and MatchCount is above zero. Null
        /// values, other types and empty models add nothing. Rows made here carry no SortValue.
        /// Every such tab is typed Other and headed with Other's description, so tabs differ only
        /// in their section name, taken from the model's Name.
        /// </summary>
        private void CreateTab(bool onlyShowUpdatedData, ObservableCollection<PartialDownloadResultTabViewModel> tabs, PropertyInfo partialType, ObservableCollection<PartialDownloadResultSectionViewModel> resultSections, object info)
        {
            var results = new List<PartialDownloadResultRowViewModel>();
            if (partialType.GetValue(info) is IPartialDownloadItemModel<object, object> stockPartialInfo && stockPartialInfo.MatchCount > 0)
            {
                results.AddRange(
                    stockPartialInfo.Matches.Select(x => new PartialDownloadResultRowViewModel
                    {
                        DownloadedEntryDescription = x.DownloadedEntryDescription.SafeTrim(),
                        LocalEntryDescription = x.LocalEntryDescription.SafeTrim(),
                        IsNew = x.IsNew,
                        IsUpdated = x.IsUpdated,
                        IsDeleted = x.IsDeleted,
                        UpdateDescription = x.UpdateDescription,
                        IsConflict = x.IsConflict,
                        ConflictDescription = x.ConflictDescription.SafeTrim()
                    }));

                // A new collection for each tab, so tabs added by this method do not share
                // sections.
                resultSections = new ObservableCollection<PartialDownloadResultSectionViewModel>();
                resultSections.Add(new PartialDownloadResultSectionViewModel(stockPartialInfo.Name, false, true, onlyShowUpdatedData, false, results));
                tabs.Add(new PartialDownloadResultTabViewModel(DownloadType.Other, DownloadType.Other.GetDescription(), true, true, onlyShowUpdatedData, resultSections));
            }
        }

        /// <summary>
        /// Builds a self-contained model in memory, with no service calls. It has messages, two
        /// warnings, four download types and a stock partial holding one contractor, one rodeo
        /// stock contractor and one stock entry. Only StockPartial is filled in, so when loaded,
        /// the tabs for the other listed types hold empty sections.
        /// </summary>
        public PartialDownloadModel GetSamplePartialDownloadModel()
        {
            // Downloaded entities point at this rodeo ID, while local entities point at
            // rodeo.RodeoId. The two sides of each match therefore carry different rodeo IDs.
            var localRodeoId = 7567;
            var rodeo = new Data.Local.Entity.Rodeo
            {
                RodeoId = 1000,
                Name = "Test Rodeo",
                StartDate = DateTime.Now.AddDays(10),
                EndDate = DateTime.Now.AddDays(17),
                Number = 1111,
                Address = new Data.Local.Entity.Address {City = "Colorado Springs", StateId = StateIds.CO, PostalCode = "80918", CountryId = CountryIds.USA},
                OrganizationId = OrganizationIds.PCRA,
            };
            var downloadContractor = new Contractor
            {
                ContractorId = 2453,
                City = "Colorado Springs",
                StateId = StateIds.CO,
                Initials = "BBQ",
                LegacyContractorID = 111,
                Name = "BBQ Stock"
            };
            // The local contractor copies every downloaded field except its own ID, so only the ID
            // differs between the two sides.
            var localContractor = new Data.Local.Entity.Contractor
            {
                ContractorId = 777,
                City = downloadContractor.City,
                StateId = downloadContractor.StateId,
                Initials = downloadContractor.Initials,
                Name = downloadContractor.Name,
                LegacyContractorId = downloadContractor.LegacyContractorID
            };
            // The downloaded ContractorID equals downloadContractor.ContractorId. This is what
            // lets LoadTabData pair this entry with the contractor match when it builds the Stock
            // Contractors row.
            var downloadStockContractor = new RodeoStockContractor
            {
                ContractorID = downloadContractor.ContractorId,
                ContractorTypeId = StockContractorTypeIds.Bucking,
                RodeoID = localRodeoId
            };
            // The contractor type differs from the downloaded one (Rough_Stock against Bucking),
            // so the two sides really differ.
            var localStockContractor = new Data.Local.Entity.RodeoStockContractor
            {
                ContractorId = localContractor.ContractorId,
                ContractorTypeId = StockContractorTypeIds.Rough_Stock,
                RodeoId = rodeo.RodeoId
            };
            var downloadStock = new Stock
            {
                StockId = 1234,
                AnimalTypeId = AnimalTypeIds.Bull,
                ContractorId = downloadContractor.ContractorId,
                Brand = "ABC1",
                Name = "Sweet Bull",
                TagNumber = 17,
                DeliveryType = DeliveryType.Steer
            };
            // The local brand is the downloaded brand with "+" appended, and TagNumber is left
            // unset, so the stock rows compare two different records.
            var localStock = new Data.Local.Entity.Stock
            {
                StockId = 2222,
                AnimalTypeId = AnimalTypeIds.Bull,
                ContractorId = localContractor.ContractorId,
                Brand = downloadStock.Brand + "+",
                Name = downloadStock.Name,
                DeliveryType = downloadStock.DeliveryType
            };
            // TagNumber falls back to 0 when the downloaded stock's tag is null. Here it is set,
            // so the downloaded tag is copied.
            var downloadRodeoStock = new RodeoStock
            {
                StockId = downloadStock.StockId,
                RodeoId = localRodeoId,
                InspectedStatus = StockInspectedStatus.Unchecked,
                TagNumber = downloadStock.TagNumber ?? 0,
                EventId = EventIds.Bull_Riding
            };
            // The local rodeo stock copies status, tag and event from the downloaded one, so the
            // event ID is the same on both sides.
            var localRodeoStock = new Data.Local.Entity.RodeoStock
            {
                StockId = localStock.StockId,
                RodeoId = rodeo.RodeoId,
                InspectedStatus = downloadRodeoStock.InspectedStatus,
                TagNumber = downloadRodeoStock.TagNumber,
                EventId = downloadRodeoStock.EventId
            };


            // Loading this model gives, in order: Output Messages, Summary (four types other than
            // Members), Rodeo, Contestant Entries, Configurations and Fees. Reflected tabs follow
            // if any properties qualify. Only the Rodeo tab's Stock Contractors and Stock sections
            // get rows.
            return new PartialDownloadModel
            {
                DownloadMessages = new List<string>{
                    "This is sample text not necessarily accurate...",
                    $"Begin Rodeo Download for #{rodeo.Number}...",
                    $"Data Downloaded",
                    $"Begin Save Rodeo",
                    $"Rodeo Saved",
                    $"Download Successful!"
                },
                DownloadErrorsWarnings = new List<DownloadWarning>{
                    new DownloadWarning
                    {
                        // Each warning becomes one row in the Warnings/Errors section, shown
                        // through FormattedWarningMessage rather than Message directly.
                        Message = "BB: Error locating some sweet data so this is a warning",
                        EventId = EventIds.Bareback_Riding,
                        WarningType = DownloadWarningType.EventNotDownloaded
                    },
                    new DownloadWarning
                    {
                        Message = "TD: Some massive error with catastrophic consequences!",
                        EventId = EventIds.Team_Roping_Calf,
                        WarningType = DownloadWarningType.EventNotDownloaded
                    }
                },
                LocalRodeo = rodeo,

                //Global Download types
                DownloadTypes = new List<DownloadType>{ 
                    DownloadType.ContestantEntries,
                    DownloadType.Fees,
                    DownloadType.Configurations,
                    DownloadType.Rodeo
                },
                StockPartial = new PartialDownloadStockModel
                {
                    ContractorEntries = new List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>>
                    {
                        new DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>
                        {
                            // Shown as the single Stock Contractors row. It is paired with the
                            // rodeo stock contractor entry below, both flags are true so IsUpdated
                            // is true, and neither side has a conflict text, so the joined
                            // ConflictDescription is empty.
                            DownloadedEntry = downloadContractor,
                            LocalEntry = localContractor,
                            DownloadedEntryDescription = "Downloaded Contractor Info",
                            LocalEntryDescription = "Local Contractor Info",
                            IsNew = false, 
                            IsDeleted = false,
                            IsUpdated = true,
                            IsConflict = false
                        }
                    },
                    RodeoStockContractorEntries = new List<DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>>
                    {
                        new DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>
                        {
                            // Only used as the rodeo-level half of the contractor row. Its
                            // UpdateDescription is not shown, because that row takes the
                            // contractor match's text.
                            DownloadedEntry = downloadStockContractor,
                            LocalEntry = localStockContractor,
                            DownloadedEntryDescription = "Downloaded Stock Contractor Info",
                            LocalEntryDescription = "Local Stock Contractor Info",
                            IsNew = false,
                            IsDeleted = false,
                            IsUpdated = true,
                            IsConflict = false
                        }
                    },
                    StockEntries = new List<PartialDownloadStockEntryModel>
                    {
                        new PartialDownloadStockEntryModel
                        {
                            // Becomes the single Stock row, with IsUpdated true and "Changed the
                            // name" as its update text. The rodeo-level "Changed the Event" is not
                            // shown. The row is sorted under the local rodeo stock's Bull_Riding
                            // event.
                            StockMatch = new DownloadToLocalMatchModel<Stock, Data.Local.Entity.Stock>
                            {
                                DownloadedEntry = downloadStock,
                                LocalEntry = localStock,
                                DownloadedEntryDescription = "Downloaded Stock Info",
                                LocalEntryDescription = "Local Stock Info",
                                IsNew = false,
                                IsDeleted = false,
                                IsUpdated = true,
                                IsConflict = false,
                                UpdateDescription = "Changed the name"
                            },
                            RodeoStockMatch = new DownloadToLocalMatchModel<RodeoStock, Data.Local.Entity.RodeoStock>
                            {
                                DownloadedEntry = downloadRodeoStock,
                                LocalEntry = localRodeoStock,
                                DownloadedEntryDescription = "Downloaded RodeoStock Info",
                                LocalEntryDescription = "Local RodeoStock Info",
                                IsNew = false,
                                IsDeleted = false,
                                IsUpdated = true,
                                IsConflict = false,
                                UpdateDescription = "Changed the Event"
                            },
                            EventEntryMatches = new List<DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>>(),
                            RerideEntryMatches = new List<DownloadToLocalMatchModel<RerideEntry, Data.Local.Entity.RerideEntry>>(),
                            ExhibitEntryMatches = new List<DownloadToLocalMatchModel<ExhibitEntry, Data.Local.Entity.ExhibitEntry>>(),
                            RerideHistoryMatches = new List<DownloadToLocalMatchModel<RerideHistory, Data.Local.Entity.RerideHistory>>(),
                            RideMatches = new List<DownloadToLocalMatchModel<RideResult, Data.Local.Entity.RideResult>>()
                        }
                    }
                }
            };
        }
    }
}
