using Caliburn.Micro;
using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Client.Models
{
    /// <summary>
    /// One numbered section of the manage sections screen: its entries as an observable list the
    /// drag/drop grids edit, and whether its expander is open. Saving copies it to
    /// Jalranor.Common.Models.SectionModel.
    /// </summary>
    public class SectionModel : PropertyChangedBase
    {
        private bool _expanded;
        private BindableCollection<EventEntryStockModel> _eventEntries = new BindableCollection<EventEntryStockModel>();

        public int SectionNumber { get; set; }

        public string SectionDisplay { get; set; }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                _expanded = value;
                NotifyOfPropertyChange(nameof(Expanded));
            }
        }

        public BindableCollection<EventEntryStockModel> EventEntries
        {
            get { return _eventEntries; }
            set
            {
                _eventEntries = value;
                NotifyOfPropertyChange(nameof(EventEntries));
            }
        }
    }
}
