using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Client.Models
{
    /// <summary>
    /// One choice of a selection list (a combo box or a list of check boxes): the value chosen,
    /// the text shown for it, and whether it may be and is chosen.
    /// </summary>
    public class SelectionModelBase<T> : PropertyChangedBase
    {
        private T _selectionItem;
        private string _displayText;
        private string _displayCode;
        private bool _isEnabled;
        private bool _isSelected;
        private int _parentItemId;

        /// <summary>
        /// The value this choice stands for.
        /// </summary>
        public T SelectionItem
        {
            get { return _selectionItem; }
            set
            {
                _selectionItem = value;
                NotifyOfPropertyChange(() => SelectionItem);
            }
        }

        /// <summary>
        /// The text shown for the choice.
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                NotifyOfPropertyChange(() => DisplayText);
            }
        }

        /// <summary>
        /// The short code shown for the choice.
        /// </summary>
        public string DisplayCode
        {
            get { return _displayCode; }
            set
            {
                _displayCode = value;
                NotifyOfPropertyChange(() => DisplayCode);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        /// <summary>
        /// The id of the item this choice belongs to (a state's country, an event's configuration).
        /// </summary>
        public int ParentItemId
        {
            get { return _parentItemId; }
            set
            {
                _parentItemId = value;
                NotifyOfPropertyChange(() => ParentItemId);
            }
        }

        /// <summary>
        /// One choice per member of the enum T that isListed accepts, in declaration order: the
        /// text is the member's description, the code its name; isEnabled decides which may be
        /// chosen, and the selected member is the one chosen.
        /// </summary>
        public static List<SelectionModelBase<T>> GetListForEnum(T selected, Func<T, bool> isListed, Func<T, bool> isEnabled)
        {
            return Enum.GetValues(typeof(T)).Cast<T>()
                .Where(isListed)
                .Select(value => new SelectionModelBase<T>
                {
                    SelectionItem = value,
                    DisplayText = ((Enum)(object)value).GetDescription(),
                    DisplayCode = value.ToString(),
                    IsEnabled = isEnabled(value),
                    IsSelected = value.Equals(selected)
                })
                .ToList();
        }
    }
}
