/*
 * Bindable wrapper that pairs one value of type T with its display text and an enabled flag, for
 * use in selectable lists.
 */
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class EnumModel<T>: PropertyChangedBase
    {
        /// <summary>
        /// None of these setters compare or track changes: each assignment raises change
        /// notification, even when the new value equals the old one.
        /// </summary>
        private bool _isEnabled;

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(()=>IsEnabled);
            }
        }

        private T _value;

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        private string _displayText;

        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                _displayText = value;
                NotifyOfPropertyChange(() => DisplayText);
            }
        }
    }
}
