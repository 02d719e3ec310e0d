/*
 * Drives a popup dialog that shows a plain Message or hosts another view model as Content, with a
 * set of buttons chosen by DialogButtonType. When the hosted Content implements IDialogViewModel,
 * its CanClose and CanCancel decide whether closing or cancelling goes ahead, and its change
 * notifications are relayed so bindings on this dialog re-evaluate. The closing actions restore
 * Title from PreviousTitle and then call TryClose, with true for OK and Yes and false for Cancel
 * and No. The constructor subscribes to the event aggregator, so a PopupCloseEvent takes the same
 * path as the close button and a PopupDoneEvent moves focus to the element named Cancel. Button
 * clicks can be audited by walking up from the clicked element to its Button.
 */
using System;
using System.ComponentModel;
using Jalranor.SecretarySystem.Client.Models;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows.Media;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Windows.Input;
using Jalranor.SecretarySystem.Client.Events;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Implementing both IHandle interfaces is what lets the aggregator deliver PopupCloseEvent and
    /// PopupDoneEvent once the constructor has subscribed this instance.
    /// </summary>
    public class DialogViewModel : ViewModelBase
                                    , IHandle<PopupCloseEvent>
                                    , IHandle<PopupDoneEvent>
    {
        #region Private Variables

        private string _cancelButtonText;
        private object _content;
        private DialogButtonType _dialogButtonType;
        private readonly IEventAggregator _eventAggregator;
        private string _message;
        private int _minHeight;
        private int _minWidth;
        private string _noButtonText;
        private string _copyButtonText;
        private string _okButtonText;
        private bool _showCancelButton;
        private bool _showNoButton;
        private bool _showCopyButton;
        private bool _showOkButton;
        private bool _showYesButton;
        private string _yesButtonText;
        /// <summary>
        /// Backs DoingCancel and starts as false in the constructor.
        /// </summary>
        private bool _doingCancel;

        #endregion

        #region Public Properites

        /// <summary>
        /// This will be use to do if we need something extra to do when closing the dialog.
        /// </summary>
        public event ClosingMethod DoCloseMethod;

        /// <summary>
        /// Handlers take no arguments and return nothing, and CancelButton is the only caller of
        /// DoCloseMethod.
        /// </summary>
        public delegate void ClosingMethod();

        #endregion

        #region Private Properties

        private IApplicationSettingService ApplicationSettingService { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Setting DialogButtonType runs SetDialogDefaults, which sets MinWidth to 200, and the
        /// lines after it then set MinWidth back to 100. A new dialog therefore starts at 100 by
        /// 100, but any later DialogButtonType assignment resets the size to 100 by 200.
        /// </summary>
        public DialogViewModel(IEventAggregator eventAggregator, IApplicationSettingService applicationSettingService)
        {
            OkButtonText = "OK";
            CancelButtonText = "Cancel";
            YesButtonText = "Yes";
            NoButtonText = "No";
            CopyButtonText = "Copy Text";
            
            DialogButtonType = Jalranor.SecretarySystem.Client.Models.DialogButtonType.OkCancel;

            MinHeight = 100;
            MinWidth = 100;
            _doingCancel = false;
            _eventAggregator = eventAggregator;
            // Without this subscription the Handle methods below never run.
            _eventAggregator.Subscribe(this);
            ApplicationSettingService = applicationSettingService;
        }

        #endregion

        public bool ShowCancelButton
        {
            get
            {
                return _showCancelButton;
            }

            set
            {
                _showCancelButton = value;
                NotifyOfPropertyChange("ShowCancelButton");
            }
        }

        /// <summary>
        /// SetTitle writes this back to Title when the dialog closes, and a null or empty value
        /// clears Title instead.
        /// </summary>
        public string PreviousTitle
        { get; set; }

        /// <summary>
        /// The setter calls SetDialogDefaults after notifying, which redoes button visibility and
        /// minimum size each time. Any custom MinHeight or MinWidth must therefore be set after the
        /// button type.
        /// </summary>
        public DialogButtonType DialogButtonType
        {
            get
            {
                return _dialogButtonType;
            }
            set
            {
                _dialogButtonType = value;
                NotifyOfPropertyChange("DialogButtonType");
                this.SetDialogDefaults();
            }
        }
        public int MinHeight
        {
            get
            {
                return _minHeight;
            }
            set
            {
                _minHeight = value;
                NotifyOfPropertyChange("MinHeight");
            }
        }

        public int MinWidth
        {
            get
            {
                return _minWidth;
            }
            set
            {
                _minWidth = value;
                NotifyOfPropertyChange("MinWidth");
            }
        }

        private int _scrollableContentHeight;

        public int ScrollableContentHeight
        {
            get { return _scrollableContentHeight; }
            set
            {
                _scrollableContentHeight = value;
                // This parameterless overload takes the property name from the calling member,
                // while the other setters pass the name as a string.
                this.NotifyOfPropertyChange();
            }
        }

        private bool _doScrollableMessage;

        public bool DoScrollableMessage
        {
            get
            {
                return _doScrollableMessage;
            }
            set
            {
                _doScrollableMessage = value;
                NotifyOfPropertyChange("DoScrollableMessage");
            }
        }

        private int _scrollableContentWidth;

        public int ScrollableContentWidth
        {
            get { return _scrollableContentWidth; }
            set
            {
                _scrollableContentWidth = value;
                NotifyOfPropertyChange("ScrollableContentWidth");
            }


        }

        public string OkButtonText
        {
            get
            {
                return _okButtonText;
            }
            set
            {
                _okButtonText = value;
                NotifyOfPropertyChange("OkButtonText");
            }
        }
        public string CancelButtonText
        {
            get
            {
                return _cancelButtonText;
            }
            set
            {
                _cancelButtonText = value;
                NotifyOfPropertyChange("CancelButtonText");
            }
        }
        public string YesButtonText
        {
            get
            {
                return _yesButtonText;
            }
            set
            {
                _yesButtonText = value;
                NotifyOfPropertyChange("YesButtonText");
            }
        }
        public string NoButtonText
        {
            get
            {
                return _noButtonText;
            }
            set
            {
                _noButtonText = value;
                NotifyOfPropertyChange("NoButtonText");
            }
        }

        public string CopyButtonText
        {
            get
            {
                return _copyButtonText;
            }
            set
            {
                _copyButtonText = value;
                NotifyOfPropertyChange("CopyButtonText");
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                NotifyOfPropertyChange("Message");
            }
        }
        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                NotifyOfPropertyChange("Content");
                // CanClose reads Content, so bindings must re-check it whenever a different object
                // is hosted.
                NotifyOfPropertyChange(() => this.CanClose);

                var contentPropertyChanged = _content as INotifyPropertyChanged;
                if (contentPropertyChanged != null)
                {
                    // Subscribing lets the hosted view model's own CanClose and CanCancel changes
                    // reach this dialog's bindings through Content_PropertyChanged.
                    contentPropertyChanged.PropertyChanged += Content_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Relays only the CanClose and CanCancel names under this dialog's own properties and
        /// ignores every other property name.
        /// </summary>
        private void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CanClose"))
            {
                NotifyOfPropertyChange(() => this.CanClose);
            }
            else if (e.PropertyName.Equals("CanCancel"))
            {
                NotifyOfPropertyChange(() => this.CanCancel);
            }
        }

        public bool DoingCancel
        {
            get
            {
                return _doingCancel;
            }
            set
            {
                _doingCancel = value;
                NotifyOfPropertyChange("DoingCancel");
                // Raised so that bindings on CanClose re-query the value whenever the cancel flag
                // changes.
                NotifyOfPropertyChange(() => this.CanClose);
            }
        }

        /// <summary>
        /// Content that does not implement IDialogViewModel cannot block closing, so a dialog that
        /// shows only Message can always close.
        /// </summary>
        public bool CanClose
        {
            get
            {
                var viewModel = Content as IDialogViewModel;

                if (viewModel == null)
                {
                    return true;
                }

                // Check for anything that would prevent the close.
                return viewModel.CanClose;
            }
        }

        /// <summary>
        /// Follows the same rule as CanClose: it is true unless the hosted IDialogViewModel reports
        /// that it cannot cancel.
        /// </summary>
        public bool CanCancel
        {
            get
            {
                var viewModel = Content as IDialogViewModel;

                if (viewModel == null)
                {
                    return true;
                }

                // Check for anything that would prevent the close.
                return viewModel.CanCancel;
            }
        }

        public bool ShowOkButton
        {
            get
            {
                return _showOkButton;
            }
            set
            {
                _showOkButton = value;
                NotifyOfPropertyChange("ShowOkButton");
            }
        }

        public bool ShowYesButton
        {
            get
            {
                return _showYesButton;
            }
            set
            {
                _showYesButton = value;
                NotifyOfPropertyChange("ShowYesButton");
            }
        }

        public bool ShowNoButton
        {
            get
            {
                return _showNoButton;
            }
            set
            {
                _showNoButton = value;
                NotifyOfPropertyChange("ShowNoButton");
            }
        }

        public bool ShowCopyButton
        {
            get
            {
                return _showCopyButton;
            }
            set
            {
                _showCopyButton = value;
                NotifyOfPropertyChange("ShowCopyButton");
            }
        }

        /// <summary>
        /// Hides every button and sets the size to 100 by 200, then turns buttons on for the chosen
        /// type. For example, YesNo shows only Yes and No, Copy shows Copy and OK, and any type not
        /// matched here shows OK alone. Each Show setter raises its own change notification.
        /// </summary>
        private void SetDialogDefaults()
        {
            // Set defaults first.
            ShowNoButton = ShowCopyButton = ShowYesButton = ShowCancelButton = ShowOkButton = false;
            MinHeight = 100;
            MinWidth = 200;

            // Check dialog types
            switch (this.DialogButtonType)
            {
                case DialogButtonType.OkCancel:
                    ShowCancelButton = ShowOkButton = true;
                    break;

                case DialogButtonType.YesNo:
                    ShowNoButton = ShowYesButton = true;
                    break;

                case DialogButtonType.Copy:
                    ShowCopyButton = ShowOkButton = true;
                    break;

                default:
                    ShowOkButton = true;
                    break;

            }
        }

        /// <summary>
        /// Executes when the close is done. Sets the Title property back to what it had before
        /// the window was created.
        /// </summary>
        public void CloseButton()
        {
            // When the hosted content blocks closing, nothing happens and the dialog stays open
            // with its title unchanged.
            if (this.CanClose)
            {
                SetTitle();
                // Passes true as the dialog result.
                TryClose(true);
            }
        }

        public void CancelButton()
        {
            // The order is fixed: the title is restored first, then the DoCloseMethod handlers
            // run, then the dialog closes with a false result. None of these steps run when
            // CanCancel is false.
            if (CanCancel)
            {
                SetTitle();
                if (this.DoCloseMethod != null)
                {
                    this.DoCloseMethod();
                }

                TryClose(false);
            }
        }

        public void Yes()
        {
            // Unlike CloseButton, this is not gated by CanClose.
            SetTitle();
            TryClose(true);
        }

        public void No()
        {
            // Unlike CancelButton, this ignores CanCancel and does not run DoCloseMethod.
            SetTitle();
            TryClose(false);
        }

        public void CopyButton()
        {
            // Copies Message only, not Content, and leaves the dialog open.
            System.Windows.Clipboard.SetText(Message);
        }

        /// <summary>
        /// Shared by every closing action so the window caption returns to what it was before the
        /// popup.
        /// </summary>
        private void SetTitle()
        {
            if (!string.IsNullOrEmpty(PreviousTitle))
            {
                Title = PreviousTitle;
            }
            else
            {
                Title = string.Empty;
            }
        }

        public void Handle(PopupCloseEvent message)
        {
            //Execute the process to close this ViewModel.
            this.CloseButton();
        }

        public void Handle(PopupDoneEvent message)
        {
            // Passes this view model and the element name "Cancel" to the helper once the popup
            // reports that it is done.
            Helpers.FocusManager.SetFocus(this, "Cancel");
        }



        /// <summary>
        /// Only YesNo dialogs react: Y answers Yes and N answers No. Other keys, other dialog types
        /// and events that are not key events are ignored.
        /// </summary>
        public void HandleKeyPress(ActionExecutionContext context)
        {
            var keyArgs = context.EventArgs as KeyEventArgs;
            if (keyArgs != null && DialogButtonType == DialogButtonType.YesNo)
            {
                if (keyArgs.Key == Key.Y)
                {
                    Yes();
                }

                if (keyArgs.Key == Key.N)
                {
                    No();
                }
            }
        }



        /// <summary>
        /// Loggs when a user clicks on a button.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="eventArgs"></param>
        /// <param name="taskType"></param>
        public void LogClickEvent(UserControl view, System.EventArgs eventArgs, LogTaskType taskType)
        {
            // Only mouse button events are logged. Their OriginalSource is often an element inside
            // the button, such as its text, so the code searches upward for the Button.
            if (eventArgs is System.Windows.Input.MouseButtonEventArgs)
            {
                var clickEventArgs = (System.Windows.Input.MouseButtonEventArgs)eventArgs;

                var button = FindVisualParent<Button>(clickEventArgs.OriginalSource as System.Windows.DependencyObject);
                if (button != null)
                {
                    // The control name is the type of the event Source when no view is given,
                    // otherwise the view's Name. If the view has no Name, its full type name is
                    // used.
                    var controlName = (view == null ? clickEventArgs.Source.GetType().ToString() : (string.IsNullOrEmpty(view.Name) ? view.GetType().ToString() : view.Name));
                    // The button's Name is preferred. For example, an unnamed button whose Content
                    // is "Save" is logged as "Save", and an unnamed button with no Content is
                    // logged with its empty name.
                    var buttonDescription = string.IsNullOrEmpty(button.Name) && button.Content != null ? button.Content.ToString() : button.Name;
                    // Records the task type, the fixed action "Button Clicked", the control name
                    // and the button description, with the two remaining arguments left null.
                    LoggerService.Instance.Audit(taskType, "Button Clicked", controlName, buttonDescription, null, null);
                }
            }
        }

        /// <summary>
        /// Keeps going up the tree of the parents until it matches it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(System.Windows.DependencyObject child)
          where T : System.Windows.DependencyObject
        {
            // Null?
            if (child == null) { return null; }

            // Check the parent is a T otherwise find it's parent.
            if (!(child is System.Windows.Media.Visual))
            {
                // Check if the child is a ContentElement.
                var contentElement = child as System.Windows.FrameworkContentElement;
                // Elements outside the visual tree, such as text runs, follow their logical
                // Parent. Any other element that is not a Visual ends the search with null.
                if (contentElement != null)
                {
                    return FindVisualParent<T>(contentElement.Parent);
                }

                return null;
            }
            // Only ancestors are tested, so the child itself is never returned even when it is a
            // T.
            var visualParent = System.Windows.Media.VisualTreeHelper.GetParent(child);

            // Null?
            if (visualParent == null) { return null; }

            // For example, when the text block inside a button is clicked, the search climbs
            // through the button's template parts until this cast succeeds on the Button. It
            // returns null if the top of the tree is reached first.
            var parent = visualParent as T;

            // Is it the right type?
            if (parent != null) { return parent; }

            // Recursion.
            return FindVisualParent<T>(visualParent);
        }


        /// <summary>
        /// Created on the first read of ClosingCommand and reused after that.
        /// </summary>
        private DelegateCommand closingCommand;
        /// <summary>
        /// Provides a command to call the <see cref="Close"/> method.
        /// </summary>
        public ICommand ClosingCommand
        {
            get
            {
                if (closingCommand == null)
                {
                    // The command's enabled state comes from CanExecuteClosing and its action from
                    // ExecuteClosing.
                    closingCommand = new DelegateCommand(ExecuteClosing, CanExecuteClosing);
                }

                return closingCommand;
            }
        }

        /// <summary>
        /// Executes the <see cref="ClosingCommand"/>.
        /// </summary>
        private void ExecuteClosing()
        {
            Close();
        }

        /// <summary>
        /// Determines whether the <see cref="ClosingCommand"/> can be executed.
        /// </summary>
        /// <returns>A Boolean value indicating whether the <see cref="ClosingCommand"/> can be executed.</returns>
        private bool CanExecuteClosing()
        {
            // Ties the command to CanCancel, so hosted content that blocks cancelling also
            // disables this command.
            return CanCancel;
        }
    }
}
