/*
 * Code-behind in which the Up and Down keys, pressed in the search box, move the view model's
 * selected contestant through its Contestants list and scroll the grid to that row; the sorting
 * handler is empty and does nothing.
 */
namespace Jalranor.SecretarySystem.Client.Views
{
  using System.Windows.Controls;
  using System.Windows.Input;

  using Jalranor.SecretarySystem.Client.Extensions;
  using Jalranor.SecretarySystem.Client.ViewModels;

  public partial class ContestantAddView
  {
    public ContestantAddView()
    {
      this.InitializeComponent();
    }

    private void DataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
    {
    }

    private void SearchText_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      var viewModel = (ContestantAddViewModel)this.DataContext;
      var list = viewModel.Contestants;

      if (e.Key == Key.Down || e.Key == Key.Up)
      {
        // Marking the event handled stops the arrow key from reaching the text box itself.
        e.Handled = true;

        var model = viewModel.SelectedContestant;
        var index = list.IndexOf(model);

        if (e.Key == Key.Down)
        {
          index = (index + 1).AtMost(list.Count - 1);
        }
        else
        {
          index = (index - 1).AtLeast(0);
        }

        // Assigns only when the new index lies inside the list, for example not when the list is
        // empty.
        if (index >= 0 && index < list.Count)
        {
          viewModel.SelectedContestant = list[index];
        }

        if (viewModel.SelectedContestant != null)
        {
          this.ContestantDataGrid.ScrollIntoView(viewModel.SelectedContestant);
        }
      }
    }
  }
}
