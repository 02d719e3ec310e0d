/*
 * Backs the screen that lists and edits the contract personnel of the active rodeo. LoadInit fills
 * the type choices and calls LoadData, which fetches the rodeo's rows from IRodeoService.
 * PopulateBlanks stores placeholder rows with no member until each type reaches its minimum count,
 * then reloads. Selecting a row, adding and cancelling all go through the SelectedItem and ModMode
 * setters, which fill the edit fields and raise change notifications for the derived button and
 * visibility properties. Save and DeletePersonnel call the service, reset the screen and reload
 * the list; MemberSelect picks a member in a dialog and then saves right away.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	/// <summary>
	/// Also receives RodeoChangedEvent through the event aggregator subscription made in the
	/// constructor.
	/// </summary>
	internal class ContractPersonnelMaintenanceViewModel : ValidatingScreen<ContractPersonnelMaintenanceViewModel>,
		IHandle<RodeoChangedEvent>
	{
		private string _message;

		private string _alertText;

		private string _alertTextStyle;

		private ICollectionView _personnelCollectionView;

		private string _filter;

		private ContractPersonnel _selectedItem;

		private Member _selectedMemeber;

		private string _personnelName;

		private bool _loadedAlreadyFired;

		private SelectionModelBase<ContractPersonnelTypeIds> _selectedPersonnelType;

		/// <summary>
		/// Until the constructor assigns None, this holds Add, because Add is the enum's zero
		/// value.
		/// </summary>
		private ModifyMode _modMode;

		private ScreenMode _Mode;

		private IWindowManager WindowManager { get; set; }

		private IRodeoService RodeoService { get; set; }

		private IContestantService ContestantService { get; set; }

		public ContractPersonnelMaintenanceViewModel(IWindowManager windowManager, IRodeoService rodeoService,
			IContestantService contestantService)
		{
			WindowManager = windowManager;
			RodeoService = rodeoService;
			ContestantService = contestantService;
			Title = "Contract Personnel Maintenance";
			// Runs before PersonnelTypes is created, so the setter's PersonnelTypes null guard
			// skips filling the edit fields here.
			SelectedItem = null;
			Mode = ScreenMode.View;
			ModMode = ModifyMode.None;
			PersonnelTypes = new ObservableCollection<SelectionModelBase<ContractPersonnelTypeIds>>();
			EventAggregator.Subscribe(this);
		}

		public string Message
		{
			get { return _message; }
			set
			{
				_message = value;
				NotifyOfPropertyChange("Message");
			}
		}

		/// <summary>
		/// Any mode other than Edit, including None, shows the add title.
		/// </summary>
		public string EditTitle => (ModMode != ModifyMode.Edit) ? "Add Contract Personnel" : "Update Contract Personnel";

		public string AlertText
		{
			get { return _alertText; }
			set
			{
				_alertText = value;
				NotifyOfPropertyChange("AlertText");
			}
		}

		public string AlertTextStyle
		{
			get { return _alertTextStyle; }
			set
			{
				_alertTextStyle = value;
				NotifyOfPropertyChange("AlertTextStyle");
			}
		}

		public BindableCollection<ContractPersonnel> Personnel { get; set; }

		/// <summary>
		/// The default view of Personnel is built on the first read only. The selection handler and
		/// PersonnelFilter are attached that one time, and the cached view is returned afterwards.
		/// </summary>
		public ICollectionView PersonnelCollectionView
		{
			get
			{
				if (_personnelCollectionView == null)
				{
					_personnelCollectionView = CollectionViewSource.GetDefaultView(Personnel);
					if (_personnelCollectionView != null)
					{
						_personnelCollectionView.CurrentChanged += PersonnelSelectionChanged;
						_personnelCollectionView.Filter = PersonnelFilter;
						_personnelCollectionView.Refresh();
						NotifyOfPropertyChange("PersonnelCollectionView");
					}
				}
				return _personnelCollectionView;
			}
		}

		public string Filter
		{
			get { return (!string.IsNullOrEmpty(_filter)) ? _filter : string.Empty; }
			set
			{
				if (_filter != value)
				{
					// Stored lowercased so ScrollToSelectedItem can match lowercased member names;
					// PersonnelFilter uppercases both sides and so ignores case either way.
					string text = value.ToLower();
					_filter = text;
					ScrollToSelectedItem(_filter);
					NotifyOfPropertyChange("Filter");
				}
			}
		}

		/// <summary>
		/// A non-null row switches to Edit and loads its type and member into the edit fields. Null
		/// leaves ModMode unchanged, preselects the next type that has no rows, clears the member
		/// and keeps any alert text.
		/// </summary>
		public ContractPersonnel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange("SelectedItem");
				if (_selectedItem != null)
				{
					ModMode = ModifyMode.Edit;
				}
				if (PersonnelTypes != null)
				{
					SetEditPersonnelFields(_selectedItem, false, SelectedItem != null);
				}
			}
		}

		public Member SelectedMember
		{
			get { return _selectedMemeber; }
			set
			{
				_selectedMemeber = value;
				NotifyOfPropertyChange("SelectedMember");
				// A null member shows a placeholder name. PersonnelName's setter raises CanDoSave
				// and SaveTooltip, so changing the member also refreshes the save button state.
				PersonnelName = ((_selectedMemeber != null) ? _selectedMemeber.GetName() : "[Select a Member]");
				NotifyOfPropertyChange(() => PersonnelName);
				NotifyOfPropertyChange(() => MemberButtonText);
			}
		}

		public string PersonnelName
		{
			get { return _personnelName; }
			set
			{
				_personnelName = value;
				NotifyOfPropertyChange("PersonnelName");
				NotifyOfPropertyChange(() => CanDoSave);
				NotifyOfPropertyChange(() => SaveTooltip);
			}
		}

		public ObservableCollection<SelectionModelBase<ContractPersonnelTypeIds>> PersonnelTypes { get; }

		public SelectionModelBase<ContractPersonnelTypeIds> SelectedPersonnelType
		{
			get { return _selectedPersonnelType; }
			set
			{
				_selectedPersonnelType = value;
				NotifyOfPropertyChange("SelectedPersonnelType");
				NotifyOfPropertyChange(() => SelectedPersonnelType);
			}
		}

		public ModifyMode ModMode
		{
			get { return _modMode; }
			set
			{
				// Setting None also forces Mode back to View. Every derived property that reads
				// ModMode is re-notified so that bound buttons and sections update together.
				_modMode = value;
				if (value == ModifyMode.None)
				{
					Mode = ScreenMode.View;
				}
				NotifyOfPropertyChange(() => Mode);
				NotifyOfPropertyChange(() => SaveButtonText);
				NotifyOfPropertyChange(() => RemoveButtonEnabled);
				NotifyOfPropertyChange(() => EditSectionVisible);
				NotifyOfPropertyChange(() => AddModeVisible);
				NotifyOfPropertyChange(() => IsSaveButtonDefault);
				NotifyOfPropertyChange(() => AddPersonnelButtonIsDefault);
				NotifyOfPropertyChange(() => SaveButtonText);
				NotifyOfPropertyChange(() => CanDoSave);
				NotifyOfPropertyChange(() => SaveButtonIsDefault);
				NotifyOfPropertyChange(() => EditTitle);
			}
		}

		/// <summary>
		/// Setting Mode leaves ModMode unchanged; it only re-notifies ModMode and
		/// EditSectionVisible.
		/// </summary>
		public ScreenMode Mode
		{
			get { return _Mode; }
			set
			{
				_Mode = value;
				NotifyOfPropertyChange(() => ModMode);
				NotifyOfPropertyChange(() => EditSectionVisible);
			}
		}

		public bool EditSectionVisible => ModMode != ModifyMode.None;

		/// <summary>
		/// True only outside Add mode, for a selected row that has a member.
		/// </summary>
		public bool AddModeVisible => ModMode != ModifyMode.Add && SelectedItem != null &&
			SelectedItem.MemberId.HasValue;

		public bool IsSaveButtonDefault => EditSectionVisible;

		public bool AddPersonnelButtonIsDefault => !EditSectionVisible;

		/// <summary>
		/// Shows Save only in Add mode; in Edit and None the button reads Add New.
		/// </summary>
		public string SaveButtonText => (_modMode != ModifyMode.Add) ? "Add New" : "Save";

		public string MemberButtonText => (SelectedMember == null) ? "Select Member" : "Change Member";

		/// <summary>
		/// Only the type is checked here, not the member, so a row without a member can be saved
		/// once Save's anonymous-entry question is answered yes.
		/// </summary>
		public bool CanDoSave => !HasErrors && SelectedPersonnelType != null &&
			SelectedPersonnelType.SelectionItem > ContractPersonnelTypeIds.Unknown;

		public string SaveTooltip
		{
			get
			{
				if (CanDoSave && ModMode == ModifyMode.Add)
				{
					return "Click to Add the Contract Personnel";
				}
				if (CanDoSave && ModMode == ModifyMode.Edit)
				{
					return "Click to Add a new Contract Personnel row";
				}
				// Builds the ending from the stem, so Edit or None mode ends with "Saved" and Add
				// mode with "Added".
				return $"All required fields must be specified before the Contract Personnel can be {((ModMode != ModifyMode.Add) ? "Sav" : "Add")}ed";
			}
		}

		public bool SaveButtonIsDefault => EditSectionVisible;

		public bool RemoveButtonEnabled => _modMode == ModifyMode.Edit || SelectedItem != null;

		public string DeletePersonnelTooltip
		{
			get
			{
				// An ID of 0 is treated as a row the service has not stored, as Save also does.
				return (SelectedItem != null && SelectedItem.ContractPersonnelId != 0)
					? "Click here to Delete this Contract Personnel from the Rodeo"
					: "Select a Contract Personnel to Delete";
			}
		}

		/// <summary>
		/// Names the SelectedItem property as the element to focus.
		/// </summary>
		public string CurrentItemElementNameToFocus => "SelectedItem";

		/// <summary>
		/// Rebuilds the type list before loading so that SetEditPersonnelFields can match types.
		/// After the load, a list with four rows or fewer is topped up by PopulateBlanks; with more
		/// than four rows, the short-circuiting || skips that call. The result turns false only
		/// when PopulateBlanks reports false.
		/// </summary>
		public async Task<bool> LoadInit()
		{
			if (Personnel != null && Personnel.Any())
			{
				Personnel.Clear();
			}
			GetPersonnelTypes();
			bool success = await LoadData();
			if (Personnel != null && Personnel.Any())
			{
				success = success & (Personnel.Count > 4 || await PopulateBlanks(true));
			}
			return success;
		}

		public async Task<bool> LoadData()
		{
			// ActiveRodeoID must have a value, or .Value throws.
			var response = await RodeoService.GetPersonnelForRodeo(ActiveRodeoID.Value);
			if (response.Success)
			{
				if (Personnel == null)
				{
					Personnel = new BindableCollection<ContractPersonnel>();
				}
				Personnel.Clear();
				// An empty rodeo is seeded with blank slots right away. PopulateBlanks calls
				// LoadData again at its end when any blank was stored, so this path reloads the
				// list a second time before returning.
				if (response.Result.Count == 0)
				{
					await PopulateBlanks(true);
				}
				else
				{
					Personnel.AddRange(response.Result);
				}
			}
			else
			{
				// A failed fetch leaves Personnel null, which GetNextPersonnelType and
				// ScrollToSelectedItem check for; the method still returns true.
				Personnel = null;
			}
			// Outside Edit the selection is cleared, so the edit fields fall back to the next type
			// that has no rows.
			if (ModMode != ModifyMode.Edit)
			{
				SelectedItem = null;
			}
			NotifyOfPropertyChange(() => Personnel);
			// Refresh re-runs PersonnelFilter over the reloaded rows.
			CollectionViewSource.GetDefaultView(Personnel)?.Refresh();
			NotifyOfPropertyChange(() => SelectedItem);
			NotifyOfPropertyChange(() => EditSectionVisible);
			return true;
		}

		public void ResetToDefault()
		{
			ModMode = ModifyMode.None;
			ResetDefault();
		}

		public void ResetSearch()
		{
			Filter = string.Empty;
		}

		public async Task Save()
		{
			bool isAdd = ModMode == ModifyMode.Add;
			string progressiveTense = (!isAdd) ? "Sav" : "Add";
			string activeTense = (!isAdd) ? "Save" : "Add";
			if (HasErrors)
			{
				UpdateAlertTextError(Error);
				return;
			}
			// With neither a row nor a member chosen, the user must confirm an anonymous entry;
			// answering no ends the save.
			if (SelectedItem == null && SelectedMember == null && !AskYesNoQuestion("No Member Selected",
				"There is no member currently selected.  Would you like to create an annonymous entry?"))
			{
				return;
			}
			try
			{
				if (CanDoSave)
				{
					// In Add mode, or with no row selected, a new object is built. Otherwise the
					// selected row itself is changed in place, so it holds the new values before
					// the service answers.
					ContractPersonnel savePersonnel = ((SelectedItem == null) | isAdd)
						? new ContractPersonnel()
						: SelectedItem;
					savePersonnel.RodeoId = ActiveRodeoID.Value;
					if (SelectedMember != null)
					{
						savePersonnel.MemberId = SelectedMember.MemberId;
					}
					else
					{
						savePersonnel.MemberId = null;
					}
					if (SelectedPersonnelType == null)
					{
						UpdateAlertText("You need to select a personnel type first");
						return;
					}
					savePersonnel.ContractPersonnelTypeId = SelectedPersonnelType.SelectionItem;
					// Looks for a stored blank row of the same type so that a new entry can take
					// over that placeholder instead of adding another row.
					ContractPersonnel existingBlankItem = await RodeoService.GetExistingBlankPersonnelItem(
						savePersonnel.RodeoId,
						savePersonnel.ContractPersonnelTypeId);
					if (existingBlankItem == null)
					{
						// When no blank row is left, adding another PickupMen or RodeoSecretary
						// entry needs confirmation if the count call reports one already.
						if (isAdd
							&& (savePersonnel.ContractPersonnelTypeId == ContractPersonnelTypeIds.PickupMen
								|| savePersonnel.ContractPersonnelTypeId == ContractPersonnelTypeIds.RodeoSecretary))
						{
							if (await RodeoService.CountPersonnel(savePersonnel.RodeoId,
								savePersonnel.ContractPersonnelTypeId, false) > 0
								&& !AskYesNoQuestion(
									$"Multiple {savePersonnel.ContractPersonnelTypeId.GetDescription()}?",
									$"The is already a {savePersonnel.ContractPersonnelTypeId.GetDescription()}, are you sure you want to add another?  Typically this requires approval.",
									200, 100))
							{
								UpdateAlertText("Save canceled");
								return;
							}
							else
							{
								savePersonnel.ContractPersonnelId = 0;
							}
						}
					}
					else if (savePersonnel.ContractPersonnelId == 0)
					{
						// Example: adding a Judge while a blank Judge row with ID 57 exists gives
						// the new object ID 57, so UpdatePersonnel overwrites the blank. An edited
						// row keeps its own nonzero ID.
						savePersonnel.ContractPersonnelId = existingBlankItem.ContractPersonnelId;
					}
					var response = await RodeoService.UpdatePersonnel(savePersonnel, false);
					// A success that returns an ID of 0 or less is turned into a failure, so the
					// screen is not reset and the error is shown.
					if (response.Success && response.Result > 0)
					{
						savePersonnel.ContractPersonnelId = response.Result;
					}
					else if (response.Success)
					{
						response.Success = false;
						response.Message = "Contract Personnel ID of 0 returned from Save operation";
					}
					if (response.Success)
					{
						// The reset comes before the alert because ResetDefault clears the alert
						// text. The following LoadData runs with ModMode None, so no row stays
						// selected.
						ResetToDefault();
						UpdateAlertText($"Contract Personnel {progressiveTense}ed successfully");
						await LoadData();
						return;
					}
					UpdateAlertText(
						$"Error {progressiveTense}ing Contract Personnel: {StringUtil.SafeTrim(response.Message)}");
					return;
				}
				UpdateAlertText(
					$"Please specify all required fields in order to {activeTense} the Contract Personnel");
			}
			catch (Exception ex)
			{
				LoggerService.Instance.Error(LogTaskType.SaveContractPersonnel, ex,
					$"Error attempting to {activeTense} Contract Personnel: {ActiveRodeoID.Value}");
				UpdateAlertTextError($"Error attempting to {activeTense} Contract Personnel: {ex.Message}");
			}
		}

		public async Task DeletePersonnel()
		{
			try
			{
				if (SelectedItem == null)
				{
					UpdateAlertTextError("Please select a Contract Personnel to remove.");
					return;
				}
				UpdateAlertText("Removing Contract Personnel...");
				var response = await RodeoService.RemovePersonnelFromRodeo(SelectedItem, ActiveRodeoID.Value);
				if (response.Success)
				{
					// Same reset-then-alert order as Save, so the confirmation text survives the
					// reset.
					ResetToDefault();
					UpdateAlertText("Contract Personnel successfully removed from Rodeo.");
					await LoadData();
				}
				else
				{
					UpdateAlertTextError($"Error deleting ContractPersonnel: {response.Message}");
				}
			}
			catch (Exception ex)
			{
				LoggerService.Instance.Error(LogTaskType.RemovePersonnelFromRodeo, ex,
					$"Error attempting to delete Contract Personnel: {ex.Message}", ActiveRodeoID.Value);
				UpdateAlertTextError($"Error attempting to delete Contract Personnel: {ex.Message}");
			}
		}

		/// <summary>
		/// SelectedPersonnelType must be set, since its SelectionItem is read for the dialog. On OK
		/// with a contestant, the member is looked up for this rodeo by member number. If it is
		/// missing, it is created from the member master record, which requires the contestant's
		/// MemberId to have a value. Lookup errors are logged and rethrown, so Save is skipped;
		/// otherwise Save runs at once with the new member.
		/// </summary>
		public async Task MemberSelect()
		{
			ContestantAddViewModel vm = IoC.Get<ContestantAddViewModel>();
			DialogViewModel dialog = IoC.Get<DialogViewModel>();
			vm.ContractPersonnelTypeId = SelectedPersonnelType.SelectionItem;
			if (ShowAllForType())
			{
				vm.ShowAll = true;
			}
			else
			{
				vm.ShowAll = false;
			}
			dialog.Content = vm;
			dialog.Title = vm.Title;
			vm.Filter = string.Empty;
			vm.SubTitle = "Add Contract Personnel";
			bool? result = WindowManager.ShowDialog(dialog);
			if (result.HasValue && result.Value && vm.SelectedContestant != null)
			{
				try
				{
					SelectedMember = await ContestantService.GetJalranorMemberByNumber(ActiveRodeoID.Value,
						vm.SelectedContestant.MemberNumber);
					if (SelectedMember == null)
					{
						MemberMaster memberMaster =
							await ContestantService.GetMemberMaster(vm.SelectedContestant.MemberId.Value);
						if (memberMaster != null)
						{
							SelectedMember = await ContestantService.AddMemberMasterAsMember(memberMaster,
								ActiveRodeoID.Value);
						}
					}
					NotifyOfPropertyChange(() => SelectedMember);
				}
				catch (Exception ex)
				{
					LoggerService.Instance.Error(ex.GetInnermostException());
					throw;
				}
				await Save();
			}
		}

		/// <summary>
		/// Mailman, Timers and PickupMen open the dialog with ShowAll set; every other type does
		/// not.
		/// </summary>
		private bool ShowAllForType()
		{
			bool flag = false;
			switch (SelectedPersonnelType.SelectionItem)
			{
				case ContractPersonnelTypeIds.Mailman:
				case ContractPersonnelTypeIds.Timers:
				case ContractPersonnelTypeIds.PickupMen:
					flag = true;
					break;
			}
			return flag;
		}

		public void AddPersonnel()
		{
			UpdateAlertText(string.Empty);
			SelectedItem = null;
			Mode = ScreenMode.Add;
			ModMode = ModifyMode.Add;
			// Clearing SelectedItem first preselects the next type that has no rows; then ModMode
			// switches to Add and focus moves to the type selector.
			FocusManager.SetFocus(this, () => SelectedPersonnelType);
		}

		public void AddNew()
		{
			AddPersonnel();
		}

		/// <summary>
		/// Same steps as AddPersonnel, but it returns to view mode, which hides the edit section.
		/// </summary>
		public void Cancel()
		{
			UpdateAlertText(string.Empty);
			SelectedItem = null;
			Mode = ScreenMode.View;
			ModMode = ModifyMode.None;
			FocusManager.SetFocus(this, () => SelectedPersonnelType);
		}

		public void Done()
		{
			GoHome();
		}

		/// <summary>
		/// Replaces this screen with the report viewer showing the contract personnel report.
		/// </summary>
		public void Print()
		{
			ReportViewModel rptViewer = IoC.Get<ReportViewModel>();
			rptViewer.ReportName = "ContractPersonnelReport.rdlc";
			ChangeView(rptViewer);
		}

		private void GetPersonnelTypes()
		{
			PersonnelTypes.Clear();
			// IsPersonnelTypeEnabled is passed as both predicate arguments, and it rejects only
			// Unknown.
			SelectionModelBase<ContractPersonnelTypeIds>.GetListForEnum(ContractPersonnelTypeIds.PickupMen,
				IsPersonnelTypeEnabled, IsPersonnelTypeEnabled)
				.ForEach(delegate(SelectionModelBase<ContractPersonnelTypeIds> x) { PersonnelTypes.Add(x); });
		}

		/// <summary>
		/// Picks the lowest type number, counting up from 1, that has no rows in Personnel.
		/// Example: counts {0, 2, 0, ...} give type 2. When every type has a row, or Personnel is
		/// null, Announcers is returned.
		/// </summary>
		private ContractPersonnelTypeIds GetNextPersonnelType()
		{
			if (Personnel == null)
			{
				return ContractPersonnelTypeIds.Announcers;
			}
			ContractPersonnelTypeIds type = ContractPersonnelTypeIds.Unknown;
			int[] counts = CountPersonnelForTypes();
			for (int i = 1; i < counts.Length; i++)
			{
				if (counts[i] == 0)
				{
					type = (ContractPersonnelTypeIds)i;
					break;
				}
			}
			if (type == ContractPersonnelTypeIds.Unknown)
			{
				return ContractPersonnelTypeIds.Announcers;
			}
			return type;
		}

		private static bool IsPersonnelTypeEnabled(ContractPersonnelTypeIds personnelType)
		{
			return (personnelType == ContractPersonnelTypeIds.Unknown) ? false : true;
		}

		/// <summary>
		/// A null person with setAddModeIfNull false keeps the current ModMode. A type not found in
		/// PersonnelTypes leaves SelectedPersonnelType null, which CanDoSave rejects. Always
		/// returns true.
		/// </summary>
		private bool SetEditPersonnelFields(ContractPersonnel person, bool setAddModeIfNull, bool clearMessage)
		{
			if (person != null)
			{
				SelectedPersonnelType = PersonnelTypes.FirstOrDefault(delegate(SelectionModelBase<ContractPersonnelTypeIds> x)
				{
					ContractPersonnelTypeIds selectionItem = x.SelectionItem;
					ContractPersonnelTypeIds contractPersonnelTypeId = person.ContractPersonnelTypeId;
					return selectionItem == contractPersonnelTypeId;
				});
				SelectedMember = person.Member;
				ModMode = ModifyMode.Edit;
			}
			else
			{
				ContractPersonnelTypeIds nextType = GetNextPersonnelType();
				SelectedPersonnelType = PersonnelTypes.FirstOrDefault(delegate(SelectionModelBase<ContractPersonnelTypeIds> x)
				{
					ContractPersonnelTypeIds selectionItem = x.SelectionItem;
					ContractPersonnelTypeIds contractPersonnelTypeIds = nextType;
					return selectionItem == contractPersonnelTypeIds;
				});
				SelectedMember = null;
				if (setAddModeIfNull)
				{
					ModMode = ModifyMode.Add;
				}
			}
			if (clearMessage)
			{
				UpdateAlertText(string.Empty);
			}
			NotifyOfPropertyChange(() => ModMode);
			NotifyOfPropertyChange(() => SaveButtonText);
			NotifyOfPropertyChange(() => EditSectionVisible);
			return true;
		}

		/// <summary>
		/// Success and error alerts differ only in the style key they set for the view.
		/// </summary>
		private void UpdateAlertText(string text)
		{
			AlertText = text;
			AlertTextStyle = "HeaderDetailSuccess";
		}

		private void UpdateAlertTextError(string error)
		{
			AlertText = error;
			AlertTextStyle = "HeaderDetailDanger";
		}

		private void ResetDefault()
		{
			SelectedItem = null;
			UpdateAlertText(string.Empty);
		}

		/// <summary>
		/// An empty filter passes every row. Otherwise a row passes when its trimmed type
		/// description or name contains the filter, ignoring case.
		/// </summary>
		private bool PersonnelFilter(object sender)
		{
			bool flag = true;
			if (Filter != null && Filter != string.Empty)
			{
				flag = StringUtil.SafeTrim((sender as ContractPersonnel).ContractPersonnelType.Description).ToUpper()
					.Contains(Filter.ToUpper()) || StringUtil.SafeTrim((sender as ContractPersonnel).Name)
					.ToUpper().Contains(Filter.ToUpper());
			}
			return flag;
		}

		/// <summary>
		/// Runs when the view's current item moves; outside Edit it clears SelectedItem, which
		/// preselects the next type that has no rows.
		/// </summary>
		private void PersonnelSelectionChanged(object sender, EventArgs e)
		{
			if (ModMode != ModifyMode.Edit)
			{
				SelectedItem = null;
			}
		}

		private int[] CountPersonnelForTypes()
		{
			// The array is indexed by type number and sized by the largest enum value plus one; a
			// largest value of 15 gives 16 slots. The loops in both callers start at index 1.
			int[] counts = new int[(int)Enum.GetValues(typeof(ContractPersonnelTypeIds)).Cast<ContractPersonnelTypeIds>()
				.Max() + 1];
			foreach (ContractPersonnel person in Personnel)
			{
				counts[(int)person.ContractPersonnelTypeId]++;
			}
			return counts;
		}

		/// <summary>
		/// Stores rows with no member until each type number from 1 up reaches its minimum: 2 for
		/// Announcers, Judges, JudgeTie, Timers and PickupMen, 1 for the others, and none for
		/// numbers 6, 14 and 15. Example: with one Judge row, counts for Judges is 1, so one blank
		/// Judge row is stored. With checkForExisting false, counts is all zeros and sized from
		/// PersonnelTypes. Failed stores are ignored, and LoadData runs only if at least one store
		/// succeeded.
		/// </summary>
		private async Task<bool> PopulateBlanks(bool checkForExisting)
		{
			int[] typesToSkip = new int[3]
			{
				6,
				14,
				15
			};
			int[] counts = (checkForExisting ? CountPersonnelForTypes() : new int[PersonnelTypes.Count + 1]);
			bool anyStored = false;
			for (int c = 1; c < counts.Length; c++)
			{
				int min = 0;
				if (!typesToSkip.Contains(c))
				{
					switch ((ContractPersonnelTypeIds)c)
					{
						case ContractPersonnelTypeIds.Announcers:
						case ContractPersonnelTypeIds.Judges:
						case ContractPersonnelTypeIds.JudgeTie:
						case ContractPersonnelTypeIds.Timers:
						case ContractPersonnelTypeIds.PickupMen:
							min = 2;
							break;
						default:
							min = 1;
							break;
					}
					for (int i = counts[c]; i < min; i++)
					{
						ContractPersonnel savePersonnel = new ContractPersonnel
						{
							RodeoId = ActiveRodeoID.Value,
							MemberId = default(int?),
							ContractPersonnelTypeId = (ContractPersonnelTypeIds)c
						};
						var response = await RodeoService.UpdatePersonnel(savePersonnel, true);
						if (response.Success && response.Result > 0)
						{
							savePersonnel.ContractPersonnelId = response.Result;
							anyStored = true;
						}
					}
				}
			}
			return anyStored ? await LoadData() : true;
		}

		/// <summary>
		/// searchStr arrives lowercased from Filter. Rows with a member are matched by last-name
		/// prefix first, then by first-name prefix; when nothing matches, the current selection is
		/// kept.
		/// </summary>
		private void ScrollToSelectedItem(string searchStr)
		{
			if (string.IsNullOrEmpty(searchStr))
			{
				// An empty search clears the selection and skips the lookup.
				SelectedItem = null;
				return;
			}
			if (Personnel == null)
			{
				return;
			}
			List<ContractPersonnel> personnelList = Personnel.ToList();
			ContractPersonnel result = personnelList
				.FirstOrDefault(
					(ContractPersonnel s) => s.Member != null && s.Member.LastName.ToLower().StartsWith(searchStr ?? ""));
			if (result == null)
			{
				result = personnelList
					.FirstOrDefault(
						(ContractPersonnel s) => s.Member != null && s.Member.FirstName.ToLower().StartsWith(searchStr ?? ""));
			}
			if (result != null)
			{
				SelectedItem = result;
			}
		}

		/// <summary>
		/// Emptying the search goes through Filter's setter, which also clears the selection unless
		/// the filter already held an empty string.
		/// </summary>
		public void Handle(RodeoChangedEvent message)
		{
			ResetSearch();
			_loadedAlreadyFired = false;
		}

		public enum ModifyMode
		{
			Add = 0,
			Edit = 1,
			None = 2
		}

		public enum ScreenMode
		{
			Add = 0,
			View = 1
		}
	}
}
