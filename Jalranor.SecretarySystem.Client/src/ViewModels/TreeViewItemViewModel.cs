/*
 * A tree node that wraps any data item. It keeps a link to its parent, expanded and selected flags
 * that notify the view on change, and a child collection. Setting Children raises no change
 * notification, so it should be assigned before the node is bound.
 */
using System;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class TreeViewItemViewModel : ViewModelBase
    {
        #region Fields

        private CollectionView _children;
        private bool _isExpanded;
        private bool _isSelected;

        #endregion

        #region Constructor

        public TreeViewItemViewModel(object dataItem)
        {
            DataItem = dataItem;
        }

        #endregion

        #region Properties

        public object DataItem { get; private set; }

        public TreeViewItemViewModel ItemParent { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                NotifyOfPropertyChange("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }

        /// <summary>
        /// The setter does not notify, so replacing Children after binding leaves the view showing
        /// the old collection.
        /// </summary>
        public CollectionView Children
        {
            get { return _children; }
            set { _children = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always the node view model's own type, not the type of DataItem.
        /// </summary>
        public Type DataType => typeof(TreeViewItemViewModel);

        #endregion
    }
}
