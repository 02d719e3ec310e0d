using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using Clipboard = System.Windows.Clipboard;
using DialogResult = System.Windows.Forms.DialogResult;
using Event = Jalranor.SecretarySystem.Data.Local.Entity.Event;
using Image = System.Drawing.Image;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// The base class for all view models.
    /// </summary>
    public abstract class ViewModelBase : Screen, IHandle<RodeoChangedEvent>
    {
        #region PROPERTIES AND FIELDS

        #region Shared Properties and Fields

        #region State Manager


        #endregion

        /// <summary>
        /// Are we dirty?
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// The current Title for the application.
        /// </summary>
        private string _title;

        /// <summary>
        /// The application title.
        /// </summary>
        private string DefaultTitle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this view represents a dialog pop-up.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dialog; otherwise, <c>false</c>.
        /// </value>
        public bool IsDialog { get; set; }

        /// <summary>
        /// Sets whether or not the back or quick links used to navigate away from
        /// the current view trigger the warn on navigation method.
        /// </summary>
        protected bool WarnOnNavigation { get; set; }

        /// <summary>
        /// Sets whether or not the back or quick links used to navigate away from
        /// the current view are blocked.
        /// </summary>
        protected bool BlockNavigation { get; set; }

        /// <summary>
        /// Gets the state manager.
        /// </summary>
        /// <value>
        /// The state manager.
        /// </value>
        public StateManager StateManager => StateManager.Instance;

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty
        {
            // Returns the raw flag; it is set to true by every other property change raised
            // through NotifyOfPropertyChange.
            get { return _isDirty; }
            set
            {
                // Without this equality check, setting the same value would raise PropertyChanged
                // again for no change.
                if (_isDirty == value)
                {
                    return;
                }
                _isDirty = value;
                // Raising IsDirty is the only property name that does not mark the view dirty
                // again, so this cannot recurse.
                NotifyOfPropertyChange(nameof(IsDirty));
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get { return _title; }
            set
            {
                // Refreshed on every set so the suffix follows the current active rodeo rather
                // than the one at construction.
                SetDefaultTitle();

                // For example, "Contestants" becomes "Contestants - " followed by DefaultTitle.
                // The Handle method later cuts the title back at the first " - ".
                _title = value + " - " + DefaultTitle;
                DisplayName = value + " - " + DefaultTitle;

                // Dialogs keep the main window title unchanged, so only non-dialog views announce
                // the new title.
                if (!IsDialog)
                {
                    EventAggregator.Publish(new TitleChangedEvent(_title));
                }

                // This also sets IsDirty to true, because NotifyOfPropertyChange marks every
                // non-IsDirty change.
                NotifyOfPropertyChange(nameof(Title));
            }
        }

        /// <summary>
        /// Gets or sets the active rodeo id.
        /// </summary>
        /// <value>
        /// The active rodeo id.
        /// </value>
        public int? ActiveRodeoID
        {
            get { return StateManager.ActiveRodeoID; }
            set
            {
                // Writes through to the shared StateManager, so every view model sees the new id,
                // while only this instance raises the change. Raising it marks this view dirty.
                StateManager.ActiveRodeoID = value;
                NotifyOfPropertyChange(nameof(ActiveRodeoID));
            }
        }

        /// <summary>
        /// Gets or sets the active rodeo.
        /// </summary>
        /// <value>
        /// The active rodeo.
        /// </value>
        public Rodeo ActiveRodeo
        {
            get { return StateManager.ActiveRodeo; }
            set
            {
                // Shared across all view models through StateManager, as with ActiveRodeoID.
                StateManager.ActiveRodeo = value;
                NotifyOfPropertyChange(nameof(ActiveRodeo));
            }
        }

        /// <summary>
        /// The active rodeo pks.
        /// </summary>
        private int _rodeoId;

        /// <summary>
        /// Gets or sets the active rodeo p ks.
        /// </summary>
        /// <value>
        /// The active rodeo p ks.
        /// </value>
        public int RodeoId
        {
            get
            {
                // Resyncs the cached id with the shared state on every read, so a value set
                // privately is replaced as soon as the active rodeo changes. A null ActiveRodeoID
                // reads as 0.
                if (_rodeoId != ActiveRodeoID)
                {
                    _rodeoId = ActiveRodeoID ?? 0;
                }
                return _rodeoId;
            }
            private set
            {
                _rodeoId = value;
            }
        }

        #region Events

        /// <summary>
        /// Local instance of active EventID
        /// </summary>
        private EventSelectionIds ActiveEventId { get; set; }

        /// <summary>
        /// Gets or sets the active event selection model.
        /// </summary>
        /// <value>
        /// The active event selection.
        /// </value>
        public EventSelectionModel ActiveEventSelection
        {
            get { return StateManager.ActiveEventSelection; }
            set
            {
                // Stored in StateManager, so a change here is visible to every screen.
                StateManager.ActiveEventSelection = value;
                NotifyOfPropertyChange(nameof(ActiveEventSelection));
            }
        }

        /// <summary>
        /// Local instance of active event
        /// </summary>
        private Event _activeEvent { get; set; }

        #endregion

        #region Services
        

        /// <summary>
        /// Gets the application setting service from IoC.
        /// </summary>
        /// <value>
        /// The application setting service.
        /// </value>
        private IApplicationSettingService _appSettingService { get; set; }
        private IApplicationSettingService ApplicationSettingService
        {
            get
            {
                if (_appSettingService == null)
                {
                    // Resolved lazily from IoC on first use and cached for the life of this view
                    // model.
                    _appSettingService = IoC.Get<IApplicationSettingService>();
                }
                return _appSettingService;
            }
        }

        private IUserSettingService _userSettingService { get; set; }
        private IUserSettingService UserSettingService
        {
            get
            {
                if (_userSettingService == null)
                {
                    _userSettingService = IoC.Get<IUserSettingService>();
                }
                return _userSettingService;
            }
        }

        /// <summary>
        /// Gets the Rodeo service from IoC.
        /// </summary>
        private IRodeoService _rodeoService { get; set; }
        private IRodeoService RodeoService
        {
            get
            {
                if (_rodeoService == null)
                {
                    _rodeoService = IoC.Get<IRodeoService>();
                }
                return _rodeoService;
            }
        }

        /// <summary>
        /// Gets the Event service from IoC.
        /// </summary>
        private IEventService _eventService { get; set; }
        private IEventService EventService
        {
            get
            {
                if (_eventService == null)
                {
                    _eventService = IoC.Get<IEventService>();
                }
                return _eventService;
            }
        }

        /// <summary>
        /// Gets the event aggregator from IoC.
        /// </summary>
        /// <value>
        /// The event aggregator.
        /// </value>
        protected IEventAggregator EventAggregator
        {
            get
            {
                if (_eventAggregator == null)
                {
                    // Resolved lazily on first use, because the Title setter can publish before
                    // any other service is touched.
                    _eventAggregator = IoC.Get<IEventAggregator>();
                }
                return _eventAggregator;
            }
        }
        protected IEventAggregator _eventAggregator;

        /// <summary>
        /// Gets the event selection service from IoC.
        /// </summary>
        /// <value>
        /// The event selection service.
        /// </value>
        private IEventSelectionService _eventSelectionService { get; set; }
        private IEventSelectionService EventSelectionService
        {
            get
            {
                if (_eventSelectionService == null)
                {
                    _eventSelectionService = IoC.Get<IEventSelectionService>();
                }
                return _eventSelectionService;
            }
        }

        #endregion

        #endregion

        #region STYLING PROPERTIES AND FIELDS

        #region Toasts and Notification Messages

        /// <summary>
        /// The currency symbol
        /// </summary>
        private string _currencySymbol = "$";

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        /// <value>
        /// The currency symbol.
        /// </value>
        public virtual string CurrencySymbol { get; set; }

        /// <summary>
        /// The message notifier
        /// </summary>
        private Notifier notifier = new Notifier(config =>
        {
            // Toasts sit at the bottom left of the main window. This initializer runs per view
            // model, so Application.Current.MainWindow must already exist when any view model is
            // created.
            config.PositionProvider = new WindowPositionProvider(
                parentWindow: Application.Current.MainWindow,
                corner: Corner.BottomLeft,
                offsetX: 10,
                offsetY: 10);

            // Each toast closes after 3 seconds, and at most 5 are shown at once.
            config.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(notificationLifetime: TimeSpan.FromSeconds(3), maximumNotificationCount: MaximumNotificationCount.FromCount(5));

            config.Dispatcher = Application.Current.Dispatcher;
        });

        /// <summary>
        /// The note notifier
        /// </summary>
        private Notifier noteNotifier = new Notifier(config =>
        {
            // Notes sit at the top left, 110 pixels down, so they do not overlap the bottom-left
            // toasts.
            config.PositionProvider = new WindowPositionProvider(
                parentWindow: Application.Current.MainWindow,
                corner: Corner.TopLeft,
                offsetX: 10,
                offsetY: 110);

            // Notes have no time limit and stay until closed or pushed out by a sixth note.
            config.LifetimeSupervisor = new CountBasedLifetimeSupervisor(MaximumNotificationCount.FromCount(5));

            config.Dispatcher = Application.Current.Dispatcher;

        });

        #endregion
        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase" /> class.
        /// </summary>
        protected ViewModelBase()
        {
            //Initial Setup
            var rodeoId = ActiveRodeoID;
            // A missing active rodeo is stored as 0, matching the RodeoId getter.
            RodeoId = rodeoId ?? 0;

            // CurrencySymbol is an auto-property, so this assignment does not raise a change or
            // mark the new instance dirty.
            CurrencySymbol = _currencySymbol;
            // Undefined makes the first GetActiveEvent call load the event selection from
            // StateManager.
            ActiveEventId = EventSelectionIds.Undefined;
            SetDefaultTitle();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public override void NotifyOfPropertyChange([CallerMemberName]string propertyName = null)
        {
            //Always set dirty unless we are reporting a change for the dirty flag.
            if (propertyName != nameof(IsDirty))
            {
                // Any bound property change counts as unsaved work, including Title and the active
                // rodeo properties. A screen must reset IsDirty after saving, or the navigation
                // warning will fire.
                IsDirty = true;
            }

            base.NotifyOfPropertyChange(propertyName);
        }

        #endregion

        #region Helpers

        #region View Changes
        /// <summary>
        /// Goes to the Home View
        /// </summary>
        protected void GoHome()
        {
            ChangeView<ContestantListViewModel>();
        }

        /// <summary>
        /// Changes to the next view.
        /// </summary>
        /// <param name="vm">The View Model to change views too.</param>
        protected void ChangeView(ViewModelBase vm)
        {
            //Stop if we are blocking navigation.
            if (BlockNavigation)
            {
                // Shows the block message and leaves the user on the current view. Blocking is
                // checked before the unsaved-changes prompt.
                BlockFromNavigation();
                return;
            }

            //Confirm user wants to leave the current view.
            var cont = WarnOnNavigation ? ContinueWithNavigation() : true;
            if (!cont)
            {
                return;
            }

            //If there was an error show the error view.
            if (vm != null &&
                vm.GetType() == typeof(ErrorListViewModel))
            {
                // An ErrorListViewModel target is swapped for a fresh instance from IoC, and it
                // bypasses the login and rodeo checks below.
                vm = IoC.Get<ErrorListViewModel>();
            }

            //Send the user to the login screen is they are not logged in.
            else if (ApplicationState.CurrentUser == null &&
                     (vm == null ||
                      vm.GetType() != typeof(LoginViewModel)))
            {
                //Show the login view model.
                vm = IoC.Get<LoginViewModel>();
            }

            //Handle the case where there is not an active Rodeo.
            else if (ApplicationState.CurrentUser != null && (ActiveRodeoID == null || ActiveRodeoID == 0))
            {
                //Send the user to the Select Rodeo screen if we have rodeos downloaded.
                if (RodeoService.GetAll().Count > 0)
                {
                    //Send the user to the select rodeo screen if they are not choosing a rodeo.
                    if (vm == null ||
                        (vm.GetType() != typeof(SelectRodeoViewModel) &&
                         vm.GetType() != typeof(RodeoDownloadViewModel)))
                    {
                        ShowMessage("No Rodeo Selected", "You must select or download a rodeo before you can access anything else.");
                        //Show the select rodeo view model.
                        vm = IoC.Get<SelectRodeoViewModel>();
                    }
                }
                //Send the user to the rodeo download screen if they have not downloaded anything.
                else if (vm == null ||
                         vm.GetType() != typeof(RodeoDownloadViewModel))
                {
                    //Special Message and handling for the guest user.
                    if (ApplicationState.CurrentUser.IsGuest)
                    {
                        ShowMessage(
                            "No Rodeo Downloaded",
                            "You must log in and download a rodeo before you can use the guest account.");
                        // The guest cannot download, so the user is signed out, other screens are
                        // told the user changed, and the login view is shown.
                        ApplicationState.CurrentUser = null;
                        EventAggregator.Publish(new UserChangedEvent(ApplicationState.CurrentUser));
                        vm = IoC.Get<LoginViewModel>();
                    }
                    else
                    {
                        ShowMessage(
                            "No Rodeo Downloaded",
                            "You must download a rodeo before you can access anything else.");
                        vm = IoC.Get<RodeoDownloadViewModel>();
                        ((RodeoDownloadViewModel)vm).RestoreMode = false;
                    }
                }
            }


            // A null target at this point means no view change happens. The previous screen stays,
            // and its bindings are left in place.
            if (vm != null)
            {
                //Clear out bindings no longer needed.
                ClearBindings();

                //Track the page view.
                LoggerService.Instance.DataLoggerService.TrackPageView(vm.Title);

                //publish the view change event.
                IoC.Get<IEventAggregator>().PublishViewChangedEvent(vm);
            }
        }

        /// <summary>
        /// Changes to the next view.
        /// </summary>
        protected void ChangeView<T>() where T : ViewModelBase
        {
            //Go straight to the view if the user is logged in and a rodeo is active or being chosen.
            if ((ApplicationState.CurrentUser != null ||
                 typeof(T) == typeof(LoginViewModel)) &&
                ((ActiveRodeoID != null && ActiveRodeoID != 0) ||
                 typeof(T) == typeof(SelectRodeoViewModel) ||
                 typeof(T) == typeof(RodeoDownloadViewModel)))
            {
                ChangeView(IoC.Get<T>());
            }
            else if (typeof(T) == typeof(ErrorListViewModel))
            {
                ChangeView(IoC.Get<T>());
            }
            else
            {
                ChangeView(null);
            }
        }

        #endregion
        #region Bindings

        /// <summary>
        /// Clears the bindings.
        /// </summary>
        public void ClearBindings()
        {
            var view = GetWindow(GetView() as FrameworkElement);
            view?.InputBindings.Clear();
        }

        #endregion
        #region Dialogs
        /// <summary>
        /// Shows a custom dialog.
        /// </summary>
        /// <param name="vm">The View Model to change views too.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="showOkButton">Include an OK button?</param>
        /// <param name="showCancelButton">Include a Cancel button?</param>
        /// <param name="showYesButton">Include an Yes button?</param>
        /// <param name="showNoButton">Include an No button?</param>
        /// <param name="okButtonText">The text for the button.</param>
        /// <param name="cancelButtonText">The text for the button.</param>
        /// <param name="yesButtonText">The text for the button.</param>
        /// <param name="noButtonText">The text for the button.</param>
        /// <returns></returns>
        protected bool? ShowCustomDialog(ViewModelBase vm, string title, bool showOkButton = false, bool showCancelButton = true, bool showYesButton = false, bool showNoButton = false, string okButtonText = "Ok", string cancelButtonText = "Close", string yesButtonText = "Yes", string noButtonText = "No")
        {
            // Each call resolves a DialogViewModel from IoC, so per-call settings are applied to
            // whatever instance IoC returns.
            var windowManager = IoC.Get<IWindowManager>();
            var dialog = IoC.Get<DialogViewModel>();

            // Marks the dialog as a dialog before setting its title, so the Title setter does not
            // publish a TitleChangedEvent for the main window.
            dialog.IsDialog = true;
            dialog.Title = title;
            dialog.PreviousTitle = Title;

            dialog.Content = vm;
            dialog.ShowOkButton = showOkButton;
            dialog.ShowCancelButton = showCancelButton;
            dialog.ShowYesButton = showYesButton;
            dialog.ShowNoButton = showNoButton;
            dialog.OkButtonText = okButtonText;
            dialog.CancelButtonText = cancelButtonText;
            dialog.YesButtonText = yesButtonText;
            dialog.NoButtonText = noButtonText;

            //Track the page view.
            LoggerService.Instance.DataLoggerService.TrackPageView(dialog.Title);

            // Returns null, true or false, as the window manager reports the close; callers must
            // handle null.
            return windowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// Shows the message to the user in a dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void ShowMessage(string message)
        {
            // Passes an empty title, so the dialog title becomes " - " followed by the application
            // title.
            ShowMessage("", message);
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        protected void ShowMessage(string title, string message)
        {
            ShowMessage(title, message, false, 0, 0);
        }

        /// <summary>
        /// Shows the message to the user in a dialog.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="doScrollableMessage">Should we use the enhanced message for longer messages that require scrolling?</param>
        /// <param name="scrollableMessageWidth">How wide should the scroll box be?</param>
        /// <param name="scrollableMessageHeight">How tall should the scroll box be?</param>
        protected void ShowMessage(string title, string message, bool doScrollableMessage, int scrollableMessageWidth, int scrollableMessageHeight)
        {
            ShowMessage(title, message, doScrollableMessage, scrollableMessageWidth, scrollableMessageHeight, DialogButtonType.Ok);
        }

        /// <summary>
        /// Shows the message to the user in a dialog.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="doScrollableMessage">Should we use the enhanced message for longer messages that require scrolling?</param>
        /// <param name="scrollableMessageWidth">How wide should the scroll box be?</param>
        /// <param name="scrollableMessageHeight">How tall should the scroll box be?</param>
        /// <param name="buttonType">Which buttons are to be displayed?</param>
        protected void ShowMessage(string title, string message, bool doScrollableMessage, int scrollableMessageWidth, int scrollableMessageHeight, DialogButtonType buttonType)
        {
            // Every message shown is also logged at Info level with the active rodeo id.
            LoggerService.Instance.Log(
                                       LogLevel.Info,
                                       message,
                                       ActiveRodeoID);

            var windowManager = IoC.Get<IWindowManager>();
            var dialog = IoC.Get<DialogViewModel>();
            // PreviousTitle is captured before Title is assigned, so it holds this view's title,
            // not the dialog's.
            dialog.PreviousTitle = Title;
            dialog.Title = title;
            dialog.Message = message;
            dialog.DialogButtonType = buttonType;

            dialog.DoScrollableMessage = doScrollableMessage;
            dialog.ScrollableContentWidth = scrollableMessageWidth;
            dialog.ScrollableContentHeight = scrollableMessageHeight;

            windowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// Shows a warning message with and Ok and Cancel button.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <returns>bool - true ok, false cancel</returns>
        protected bool ShowOkCancel(string title, string message)
        {
            var windowManager = IoC.Get<IWindowManager>();
            var dialog = IoC.Get<DialogViewModel>();
            dialog.PreviousTitle = Title;
            dialog.Title = title;
            dialog.Message = message;
            dialog.DialogButtonType = DialogButtonType.OkCancel;

            // A dialog closed without choosing Ok returns null, which is treated as Cancel.
            return windowManager.ShowDialog(dialog) == true;
        }

        /// <summary>
        /// Asks the yes no question.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="question">The question.</param>
        /// <returns>
        /// bool - true yes, false no
        /// </returns>
        protected bool AskYesNoQuestion(string title, string question)
        {
            return AskYesNoQuestion(title, question, null, null);
        }

        /// <summary>
        /// Asks the yes no question.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="question">The question.</param>
        /// <param name="dialogMinWidth">The dialog minimum width.</param>
        /// <param name="dialogMinHeight">The dialog minimum height.</param>
        /// <returns>
        /// bool - true yes, false no
        /// </returns>
        protected bool AskYesNoQuestion(string title, string question, int? dialogMinWidth, int? dialogMinHeight)
        {
            var windowManager = IoC.Get<IWindowManager>();
            var dialog = IoC.Get<DialogViewModel>();
            dialog.PreviousTitle = Title;
            dialog.Title = title;
            dialog.Message = question;
            dialog.DialogButtonType = DialogButtonType.YesNo;

            // Null or non-positive sizes leave the dialog's default minimum size.
            if (dialogMinWidth > 0)
            {
                dialog.MinWidth = (int)dialogMinWidth;
            }

            if (dialogMinHeight > 0)
            {
                dialog.MinHeight = (int)dialogMinHeight;
            }

            // Closing the dialog without answering counts as No.
            bool result = windowManager.ShowDialog(dialog) == true;

            //if they clicked yes stop checking
            if (result)
            {
                var nonPromptModel = new WarnOnNavigationModel()
                {
                    WarnOnNavigation = false,
                    Title = "",
                    Message = ""
                };

                // A Yes answer tells listeners to stop warning on navigation. Any Yes/No question
                // sends this, not only the unsaved-changes prompt.
                EventAggregator.Publish(new WarnOnNavigationEvent(nonPromptModel));
            }

            return result;
        }
        #endregion

        #region Task/Background Processing

        /// <summary>
        ///     Runs the in background asynchronous.
        /// </summary>
        /// <param name="actionAsync">The action asynchronous.</param>
        /// <param name="actionArgument">The action argument.</param>
        /// <param name="completed">The completed.</param>
        /// <returns> Task </returns>
        protected Task RunInBackgroundAsync(
            Func<object, DoWorkEventArgs, Task> actionAsync,
            object actionArgument,
            Action<object, RunWorkerCompletedEventArgs> completed = null)
        {
            // The returned task is settled from RunWorkerCompleted, so awaiting it resumes after
            // the worker reports completion.
            var tcs = new TaskCompletionSource<object>();

            var worker = new BackgroundWorker();
            worker.DoWork += async (sender, e) =>
            {
                try
                {
                    await actionAsync(sender, e);
                }
                catch (Exception ex)
                {
                    // Exceptions are stored in e.Result instead of thrown, so RunWorkerCompleted
                    // can turn them into a faulted task.
                    e.Result = ex;
                }
            };

            if (completed != null)
            {
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // A captured exception takes precedence over e.Error, then cancellation, then
                    // success.
                    if (e.Result is Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    else if (e.Error != null)
                    {
                        tcs.SetException(e.Error);
                    }
                    else if (e.Cancelled)
                    {
                        tcs.SetCanceled();
                    }
                    else
                    {
                        tcs.SetResult(null);
                    }

                    // The task is settled before the callback runs, so a failure thrown by the
                    // callback does not reach awaiters of the returned task.
                    completed(sender, e);
                };
            }
            else
            {
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Result is Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    else if (e.Error != null)
                    {
                        tcs.SetException(e.Error);
                    }
                    else if (e.Cancelled)
                    {
                        tcs.SetCanceled();
                    }
                    else
                    {
                        tcs.SetResult(null);
                    }
                };
            }

            worker.RunWorkerAsync(actionArgument);

            return tcs.Task;
        }

        /// <summary>
        /// Runs the in background.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="actionArgument">The action argument.</param>
        /// <param name="completed">The completed.</param>
        protected void RunInBackground(Action<object, DoWorkEventArgs> action, object actionArgument, Action<object, RunWorkerCompletedEventArgs> completed = null)
        {
            var worker = new BackgroundWorker();
            // Unlike the async variant, exceptions here surface only through e.Error in the
            // completed callback, and no task is returned.
            worker.DoWork += (sender, e) => { action(sender, e); };

            if (completed != null)
            {
                worker.RunWorkerCompleted += (sender, e) => { completed(sender, e); };
            }

            worker.RunWorkerAsync(actionArgument);
        }


        /// <summary>
        /// DO not use. All methods should now be async and awaited properly.
        /// Executes the task synchronously.
        /// </summary>
        /// <typeparam name="T">The Task Generic</typeparam>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        [Obsolete("Avoid blocking the UI. Prefer 'await' instead.")]
        protected T ExecuteTaskSynchronously<T>(Task<T> task)
        {
            // Blocks the calling thread. Failures are rethrown wrapped in an AggregateException.
            task.Wait();

            return task.Result;
        }

        /// <summary>
        /// DO not use. All methods should now be async and awaited properly.
        /// Executes the task synchronously.
        /// </summary>
        /// <param name="task">The task.</param>
        [Obsolete("Avoid blocking the UI. Prefer 'await' instead.")]
        protected void ExecuteTaskSynchronously(Task task)
        {
            task.Wait();
        }
        #endregion

        #region Prompt on Navigation

        private void BlockFromNavigation()
        {
            var title = "Cannot change pages";
            var message =
                "You cannot change pages.  Please contact your system administrator if this continues.";

            // Custom WarnOnNavigation texts, when not blank, replace the default title and
            // message.
            if (!string.IsNullOrWhiteSpace(WarnOnNavigationTitle))
            {
                title = WarnOnNavigationTitle;
            }

            if (!string.IsNullOrWhiteSpace(WarnOnNavigationMessage))
            {
                message = WarnOnNavigationMessage;
            }

            //Only display a message if we are blocking navigation.
            if (!BlockNavigation)
            {
                return;
            }

            ShowMessage(title, message);

        }

        /// <summary>
        /// Continues the with navigation.
        /// </summary>
        /// <returns>
        /// bool - true yes, false no
        /// </returns>
        private bool ContinueWithNavigation()
        {
            var title = "Continue Without Saving?";
            var message =
                "You have unsaved changes, do you want to continue without saving?\r\n\r\nClick 'Yes' to navigate from this screen, or click 'No' to stay and save your changes.";

            if (!string.IsNullOrWhiteSpace(WarnOnNavigationTitle))
            {
                title = WarnOnNavigationTitle;
            }

            if (!string.IsNullOrWhiteSpace(WarnOnNavigationMessage))
            {
                message = WarnOnNavigationMessage;
            }

            //Only prompt if we have unsaved changes.
            return !IsDirty || AskYesNoQuestion(title, message, 200, 100);
        }

        /// <summary>
        /// The warn on navigation message title
        /// </summary>
        public string WarnOnNavigationTitle { get; set; }

        /// <summary>
        /// The warn on navigation message
        /// </summary>
        public string WarnOnNavigationMessage { get; set; }
        #endregion

        #region Framework Element Helpers


        /// <summary>
        /// Gets the window.
        /// </summary>
        /// <param name="frameworkElement">The framework element.</param>
        /// <returns></returns>
        private Window GetWindow(FrameworkElement frameworkElement)
        {
            // Walks up the logical Parent chain to the hosting window. It returns null when the
            // chain ends without a window or the element is null.
            if (frameworkElement is Window window)
            {
                return window;
            }

            if (frameworkElement?.Parent is FrameworkElement parent)
            {
                return GetWindow(parent);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Gets the enum description.
        /// </summary>
        /// <param name="enumObj">The enum obj.</param>
        /// <returns>string - description</returns>
        protected string GetEnumDescription(Enum enumObj)
        {
            // Only the first custom attribute on the enum field is read as a DescriptionAttribute.
            object[] attribArray = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                DescriptionAttribute attrib = attribArray[0] as DescriptionAttribute;
                return attrib?.Description ?? enumObj.ToString();
            }
        }

        /// <summary>
        /// Gets the enum display.
        /// </summary>
        /// <param name="enumObj">The enum obj.</param>
        /// <returns>string - display</returns>
        protected string GetEnumDisplay(Enum enumObj)
        {
            object[] attribArray = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                // Reads the second custom attribute on the field as the DisplayAttribute. When it
                // is not one, the description is used.
                DisplayAttribute attrib = attribArray.Length > 1 ? attribArray[1] as DisplayAttribute : null;
                
                if (attrib == null)
                {
                    return this.GetEnumDescription(enumObj);
                }

                return attrib.Name;
            }
        }
        #endregion

        #region Rodeo and Event Data

        /// <summary>
        /// Set the default title of the application.
        /// </summary>
        void SetDefaultTitle()
        {
            // The rodeo-based title is used when a rodeo with a state is active; otherwise the
            // fixed application name is used.
            DefaultTitle = GetDefaultRodeoTitle() ?? "Secretary System ";
        }

        /// <summary>
        /// Gets the default rodeo title.
        /// </summary>
        /// <returns>System.String</returns>
        protected string GetDefaultRodeoTitle()
        {
            //if we have no rodeo or state just return.
            if (ActiveRodeo?.RodeoState == null)
            {
                return null;
            }

            //Return the state of the active rodeo.
            return string.Format("{0}, {1} - {2} start: {3}",
                ActiveRodeo.RodeoCity.ToUpper(),
                ActiveRodeo.RodeoState.Code.ToUpper(),
                ActiveRodeo.Number,
                ActiveRodeo.StartDate.ToShortDateString());
        }

        /// <summary>
        /// Get the active rodeo.
        /// </summary>
        protected async Task GetActiveRodeo()
        {
            //Pull out the user selected rodeo id.
            var rodeoId = StateManager.ActiveRodeoID;

            //If there is no rodeo selected from this session try to get it out of settings.
            if (rodeoId == null ||
                rodeoId <= 0)
            {
                var settingResponse = await UserSettingService.GetUserSetting(UserSettingType.SelectedRodeoID);
                if (settingResponse.Success &&
                    !string.IsNullOrEmpty(settingResponse.Result))
                {
                    rodeoId = IntegerUtil.Parse(settingResponse.Result);
                }
            }

            //Get the rodeo by id.
            ActiveRodeoID = rodeoId;
            if (rodeoId > 0)
            {
                ActiveRodeo = await RodeoService.Get((int)rodeoId);
                // A saved id that no longer matches a local rodeo is reset to 0 in user settings,
                // so it is not tried again.
                if (ActiveRodeo == null)
                {
                    UserSettingService.SaveUserSetting(UserSettingType.SelectedRodeoID, 0.ToString());
                }
            }
            else
            {
                // Clears any previously active rodeo when no valid id exists.
                ActiveRodeo = null;
            }
        }

        /// <summary>
        /// Loads the event selection once. An existing selection is kept until a rodeo change
        /// resets it to Undefined or null.
        /// </summary>
        protected async Task GetActiveEvent()
        {
            //Is there an active event?
            if (ActiveEventId == EventSelectionIds.Undefined ||
                ActiveEventSelection == null)
            {
                //Use the State Managers data for the event
                ActiveEventId = StateManager.SelectedEventId;

                // Negative selected ids, including any Undefined value below zero, skip the
                // lookup.
                if ((int)StateManager.SelectedEventId >= 0)
                {
                    //Populate the active event, as necessary.
                    if (ActiveRodeoID.HasValue)
                    {
                        var eventSelection = await EventSelectionService.GetEventSelectionForRodeo(ActiveRodeoID.Value, ActiveEventId);
                        ActiveEventSelection = eventSelection;
                    }
                }
            }
        }

        #endregion
        #region Toasts and Notification Messages
        protected enum MessageType
        {
            Success,
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// A non-blank message is put on a second line under the title, so one toast shows both.
        /// </summary>
        protected void AddMessage(MessageType type, string title, string message = "")
        {
            //Add the message into the notification area if one is present.
            if (!string.IsNullOrWhiteSpace(message))
            {
                title = $"{title}\r\n{message}";
            }

            switch (type)
            {
                case MessageType.Success:
                    notifier.ShowSuccess(title);
                    break;
                case MessageType.Info:
                    notifier.ShowInformation(title);
                    break;
                case MessageType.Warning:
                    notifier.ShowWarning(title);
                    break;
                case MessageType.Error:
                    notifier.ShowError(title);
                    break;
            }
        }

        /// <summary>
        /// Shows an information note unless the user turned this note type off. The note still
        /// shows if the setting cannot be read.
        /// </summary>
        protected async Task AddNote(UserSettingType settingType, string title, string message = "")
        {
            //Check to make sure we are still showing these.
            var response = await UserSettingService.GetUserSetting(settingType);
            if (!response.Success || (response.Success && StringUtil.DoBoolParseFromString(response.Result)))
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    title = $"{title}\r\n{message}";
                }

                var options = new MessageOptions
                {
                    NotificationClickAction = n =>
                    {
                        // Clicking the note or its close button stores false, so this note type is
                        // not shown again.
                        n.Close();
                        UserSettingService.SaveUserSetting(settingType, false.ToString());
                    },
                    CloseClickAction = n =>
                    {
                        UserSettingService.SaveUserSetting(settingType, false.ToString());
                    }
                };

                noteNotifier.ShowInformation(title, options);
            }
        }
        #endregion

        public virtual void Handle(RodeoChangedEvent message)
        {
            //Reset items on the main form
            ApplicationState.ActiveRodeo = message.Payload;
            // Both the shared id and the cached RodeoId are updated together. Event selection is
            // then cleared, so GetActiveEvent reloads for the new rodeo.
            ActiveRodeoID = RodeoId = message.Payload.RodeoId;

            StateManager.ActiveEventSelection = null;
            StateManager.SelectedEventId = EventSelectionIds.Undefined;

            if (string.IsNullOrWhiteSpace(Title))
            {
                return;
            }

            // Keeps only the part before the first " - " so the old rodeo suffix is dropped.
            // Setting Title rebuilds it with the new rodeo's default title.
            var pos = Title.IndexOf(" - ", System.StringComparison.Ordinal);
            Title = pos >= 0 ? Title.Substring(0, pos) : Title;
        }

        /// <summary>
        /// Closes the screen: a dialog's window closes, a conducted screen leaves its conductor.
        /// </summary>
        protected void Close()
        {
            TryClose();
        }

        /// <summary>
        /// The list is passed by ref so a null list can be replaced with a new one. Items already
        /// present, or repeated in newItems, are appended at most once as checked against the list
        /// before AddRange.
        /// </summary>
        protected void AddToListIfNotThere<T>(ref List<T> originalList, List<T> newItems)
        {
            if (originalList == null)
            {
                originalList = new List<T>();
            }
            List<T> daList = originalList;
            if ((newItems != null) && newItems.Any(x => !daList.Contains(x)))
            {
                originalList.AddRange(newItems.Where(x => !daList.Contains(x)));
            }
        }
    }
}
