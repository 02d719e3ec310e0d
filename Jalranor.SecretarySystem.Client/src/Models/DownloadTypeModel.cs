/*
 * Selection entry for one DownloadType value, built on SelectionModelBase, holding a private
 * collection of nested download type models whose setter raises change notification each time the
 * collection is replaced.
 */
using Jalranor.Common.Enum;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class DownloadTypeModel: SelectionModelBase<DownloadType>
    {
        private IObservableCollection<DownloadTypeModel> _subDownloadTypes;

        private IObservableCollection<DownloadTypeModel> SubDownloadTypes
        {
            get
            {
                return _subDownloadTypes;
            }
            set
            {
                _subDownloadTypes = value;
                NotifyOfPropertyChange(() => SubDownloadTypes);
            }
        }

        public DownloadTypeModel()
        {

        }
    }
}
