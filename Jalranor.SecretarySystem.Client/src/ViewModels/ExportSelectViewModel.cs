using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Dialog for choosing the format a report is exported in; the chosen entry's ButtonText is
    /// the format name the report screen renders and saves.
    /// </summary>
    public class ExportSelectViewModel : ViewModelBase, IDialogViewModel
    {
        private ExportSelection _currentSelection;

        public ExportSelectViewModel()
        {
            Title = "Select Export Type";
            Selections = new List<ExportSelection>
            {
                new ExportSelection("PDF"),
                new ExportSelection("Word"),
                new ExportSelection("Excel")
            };
            _currentSelection = Selections[0];
        }

        public List<ExportSelection> Selections { get; }

        public ExportSelection CurrentSelection
        {
            get => _currentSelection;
            set
            {
                _currentSelection = value;
                NotifyOfPropertyChange(nameof(CurrentSelection));
                NotifyOfPropertyChange(nameof(CanClose));
            }
        }

        public bool CanClose => CurrentSelection != null;

        public bool CanCancel => true;
    }

    /// <summary>
    /// One export format offered by ExportSelectViewModel.
    /// </summary>
    public class ExportSelection
    {
        public ExportSelection(string buttonText)
        {
            ButtonText = buttonText;
        }

        public string ButtonText { get; }
    }
}
