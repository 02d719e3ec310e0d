/*
 * Lists the rodeos held locally, lets the user make one the active rodeo or delete one after
 * confirmation, and then navigates on. Choosing a rodeo, by key or by row, stores it both here and
 * in StateManager, publishes RodeoChangedEvent, clears any navigation warning and returns home.
 * Deleting reloads the list and then either sends the user to download a rodeo when none remain,
 * or raises a warning that blocks navigation until another is selected.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels;

public class SelectRodeoViewModel : ViewModelBase
{
    private Rodeo _selectedItem;
    private string _errorString;
    private bool _isSelected;
    private ICollectionView _rodeoCollection;
    protected IRodeoService RodeoService { get; set; }
    public IUserSettingService UserSettingService { get; set; }

    public ICollectionView RodeoCollection
    {
        get => _rodeoCollection;
        set
        {
            _rodeoCollection = value;
            NotifyOfPropertyChange(() => RodeoCollection);
        }
    }

    public IViewAware ParentScreen => this;

    public Rodeo SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            NotifyOfPropertyChange(() => SelectedItem);
            // IsSelected is true exactly when SelectedItem is not null.
            IsSelected = _selectedItem != null;
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            NotifyOfPropertyChange(() => IsSelected);
        }
    }

    public string ErrorString
    {
        get => _errorString;
        set
        {
            _errorString = value;
            NotifyOfPropertyChange(() => ErrorString);
        }
    }

    public SelectRodeoViewModel(IUserSettingService userSettingService, IRodeoService rodeoService)
    {
        UserSettingService = userSettingService;
        RodeoService = rodeoService;
        Title = "Select Rodeo";
    }

    /// <summary>
    /// Requires SelectedItem to be set. On a failed delete the error goes to the console and
    /// nothing else changes; on success the active rodeo is cleared even when another rodeo was
    /// deleted, while the active id is reset to 0 only when the deleted rodeo was the active one.
    /// </summary>
    public async Task Delete()
    {
        var printingRodeoDescr = $"{SelectedItem.Name} start: {SelectedItem.StartDate.ToShortDateString()}";
        var deletedRodeoId = SelectedItem.RodeoId;
        // City and state replace the name in the prompt only when both are present.
        if (!string.IsNullOrEmpty(SelectedItem.RodeoCity))
        {
            if (SelectedItem.RodeoStateId != default(StateIds))
            {
                printingRodeoDescr =
                    $"{SelectedItem.RodeoCity.ToUpper()}, {SelectedItem.RodeoState.Code.ToUpper()} start: {SelectedItem.StartDate.ToShortDateString()}";
            }
        }

        const string question = "Confirm Delete";
        var message =
            $"Are you sure you want to delete the following rodeo?\r\n\r\n\t{printingRodeoDescr}\r\n\r\nPress 'OK' to delete, or 'Cancel' to leave this rodeo.";
        if (!ShowOkCancel(question, message))
        {
            return;
        }

        try
        {
            await RodeoService.Delete(SelectedItem);

            if (ActiveRodeoID != null)
            {
                if (deletedRodeoId == ActiveRodeoID.Value)
                {
                    ActiveRodeoID = 0;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return;
        }

        ActiveRodeo = null;

        LoadData();

        // With no rodeos left the warning does not block navigation and the user is sent to the
        // download view; otherwise navigation is blocked until a rodeo is selected.
        if (RodeoCollection.IsEmpty)
        {
            Title = "Select Rodeo";
            const string noneFoundTitle = "You must download a rodeo";
            const string noneFoundMessage = "Please Download a Rodeo.";
            var args3 = new WarnOnNavigationModel
            {
                Message = noneFoundTitle,
                Title = noneFoundMessage,
                BlockNavigation = false
            };

            EventAggregator.Publish(new WarnOnNavigationEvent(args3));
            WarnOnNavigationMessage = noneFoundTitle;
            WarnOnNavigationTitle = noneFoundMessage;
            BlockNavigation = false;

            this.ChangeView<RodeoDownloadViewModel>();
        }
        else
        {
            Title = "Select Rodeo";
            const string noneFoundTitle = "You have not selected a rodeo";
            const string noneFoundMessage = "Please Select a Rodeo.";
            var args = new WarnOnNavigationModel
            {
                Message = noneFoundTitle,
                Title = noneFoundMessage,
                BlockNavigation = true
            };

            EventAggregator.Publish(new WarnOnNavigationEvent(args));
            WarnOnNavigationMessage = noneFoundTitle;
            WarnOnNavigationTitle = noneFoundMessage;
            BlockNavigation = true;
        }
    }

    /// <summary>
    /// Wraps all rodeos in the default collection view and selects the first; a null or empty view
    /// calls ChangeView(null) and leaves SelectedItem as it was.
    /// </summary>
    public void LoadData()
    {
        RodeoCollection = CollectionViewSource.GetDefaultView(RodeoService.GetAll());
        if (RodeoCollection == null || RodeoCollection.IsEmpty)
        {
            ChangeView(null);
            return;
        }

        RodeoCollection.MoveCurrentToFirst();
        SelectedItem = (Rodeo)RodeoCollection.CurrentItem;
    }

    public async Task SelectReturn(object sender, KeyEventArgs e)
    {
        // Every key is marked handled, not only Select and Return.
        e.Handled = true;

        if (e.Key == Key.Select || e.Key == Key.Return)
        {
            await Select();
            RodeoCollection.MoveCurrentToPrevious(); // Ensure cannot select blank row
        }
    }

    public Task Select() => ApplyUserSettings();

    public void Cancel() => GoHome();

    public Task RowSelect(Rodeo selectedItem)
    {
        SelectedItem = selectedItem;
        return ApplyUserSettings();
    }

    /// <summary>
    /// Assumes SelectedItem is set. The view model and StateManager get the same active rodeo
    /// before the change event is published.
    /// </summary>
    private async Task ApplyUserSettings()
    {
        ActiveRodeo = StateManager.ActiveRodeo = SelectedItem;
        ActiveRodeoID = StateManager.ActiveRodeoID = SelectedItem.RodeoId;

        // notify subscribers that the rodeo has changed and publish 'globally'
        EventAggregator.Publish(new RodeoChangedEvent(ActiveRodeo));

        // An empty, non-blocking warning clears any block set earlier by Delete.
        var args = new WarnOnNavigationModel { Message = "", Title = "", WarnOnNavigation = false, BlockNavigation = false };
        EventAggregator.Publish(new WarnOnNavigationEvent(args));
        WarnOnNavigationMessage = "";
        WarnOnNavigationTitle = "";
        BlockNavigation = false;

        GoHome();
    }
}
