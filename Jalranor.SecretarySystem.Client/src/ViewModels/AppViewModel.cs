/*
 * Shell screen for the client: the constructor pulls menu, status and toolbar view models from
 * IoC, subscribes to the event aggregator and applies the stored font size, and OnViewLoaded then
 * opens the login screen. Incoming messages swap the active screen, set the window title, start
 * payoff recalculation for a rodeo or a single event, and apply font scaling. Before the conductor
 * deactivates, the selected rodeo and the window position, size and state are saved. Its public
 * helpers write audit entries for button clicks and text changes, finding the enclosing button by
 * walking up the visual tree.
 */
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Behaviors;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Services.Contracts;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class AppViewModel : Conductor<object>, IHandle<ViewChangedEvent>, IHandle<TitleChangedEvent>, IHandle<UpdateStoredPayoffDataModel>, IHandle<FontScaleChangedEvent>
    {
        /// <summary>
        /// Static, so every instance and caller sees the value last stored by SetUniversalFont or
        /// the font-scale handler.
        /// </summary>
        public static string UniversalFontSize;
        public AppViewModel(
            IEventAggregator eventAggregator,
            IApplicationSettingService applicationSettingService,
            IPayoffCalculationService payoffCalculationService,
            IUserSettingService userSettingService,
            IRealTimeScoringService realTimeScoringService)
        {
            ApplicationSettingService = applicationSettingService;
            Menu = IoC.Get<MenuViewModel>();
            Status = IoC.Get<StatusViewModel>();
            Toolbar = IoC.Get<ToolbarViewModel>();
            RealTimeScoringService = realTimeScoringService;
            EventAggregator = eventAggregator;
            // Registers this object for all four IHandle message types, so messages published
            // after construction reach it.
            EventAggregator.Subscribe(this);
            PayoffCalculationService = payoffCalculationService;
            UserSettingService = userSettingService;
            // Runs last so that ApplicationSettingService is already assigned when the setting is
            // read.
            SetUniversalFont() ;
        }

        public void SetUniversalFont()
        {
            // The font size setting arrives as a string and goes unchanged to FontScalingBehavior.
            UniversalFontSize = ApplicationSettingService.CheckApplicationSetting(ApplicationSettingType.FontSize);
            FontScalingBehavior.UpdateFontScales(UniversalFontSize);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Login is always the first screen shown once the shell view exists.
            var nodeConfigurationViewModel = IoC.Get<LoginViewModel>();
            ActivateItem(nodeConfigurationViewModel);
            AttemptingDeactivation += AppViewModel_AttemptingDeactivation;
        }

        private IApplicationSettingService ApplicationSettingService { get; }

        /// <summary>
        /// Fires when the conductor is about to deactivate, so settings are persisted on shutdown.
        /// </summary>
        private async void AppViewModel_AttemptingDeactivation(object sender, DeactivationEventArgs e)
        {
            await SaveSettings();
        }

        private async Task SaveSettings()
        {
            // With no AppView attached there is no window to measure, and this guard also keeps
            // First below from throwing.
            if (!Views.Any(i => i.Value is AppView))
            {
                return;
            }

            UserSettingService.SaveUserSetting(UserSettingType.SelectedRodeoID, StateManager.Instance.ActiveRodeoID);

            var view = Views.First(i => i.Value is AppView).Value as AppView;

            // WindowState is stored as its enum name, for example "Maximized".
            var windowData = new WindowSettingsModel
            {
                Top = view.Top,
                Left = view.Left,
                Width = view.Width,
                Height = view.Height,
                WindowState = view.WindowState.ToString()
            };

            await ApplicationSettingService.SaveWindowSettings(windowData);
        }

        public string DefaultTitle => "Secretary System";

        private IEventAggregator EventAggregator { get; }
        public MenuViewModel Menu { get; private set; }
        public StatusViewModel Status { get; set; }
        public ToolbarViewModel Toolbar { get; set; }
        private IRealTimeScoringService RealTimeScoringService { get; set; }
        private IPayoffCalculationService PayoffCalculationService { get; set; }
        private IUserSettingService UserSettingService { get; }

        /// <summary>
        /// Only a ViewModelBase screen is asked to close before the payload becomes the active
        /// item.
        /// </summary>
        public void Handle(ViewChangedEvent message)
        {
            (ActiveItem as ViewModelBase)?.TryClose();
            ActivateItem(message.Payload);
        }

        public void Handle(TitleChangedEvent message)
        {
            SetWindowTitle(message.Payload);
        }

        public void Handle(UpdateStoredPayoffDataModel message)
        {
            // Unknown means no specific event, so the whole rodeo is recalculated; otherwise only
            // that event is.
            if (message.EventId == Common.Enum.EventIds.Unknown)
            {
                PayoffCalculationService.UpdateStoredPayoffDataAsync(message.RodeoId);
            }
            else
            {
                PayoffCalculationService.UpdateStoredPayoffDataAsync(message.RodeoId, message.EventId);
            }
        }

        /// <summary>
        /// Only mouse button events whose original source lies inside a Button are audited; any
        /// other args are ignored.
        /// </summary>
        public void LogClickEvent(UserControl view, EventArgs eventArgs, LogTaskType taskType)
        {
            if (eventArgs is MouseButtonEventArgs)
            {
                var mEvent = (MouseButtonEventArgs)eventArgs;
                var btn = FindVisualParent<Button>(mEvent.OriginalSource as DependencyObject);

                if (btn != null)
                {
                    // Label for the container: the event source's type when no view is given,
                    // otherwise the view's Name, or its type name if Name is empty.
                    string parent;
                    if (view == null)
                    {
                        parent = mEvent.Source.GetType().ToString();
                    }
                    else
                    {
                        parent = !String.IsNullOrEmpty(view.Name) ? view.Name : view.GetType().ToString();
                    }

                    // An unnamed button with content "Save" is logged as "Save"; when Name is
                    // empty and Content is null, the empty Name is logged.
                    var element = String.IsNullOrEmpty(btn.Name) && btn.Content != null ? btn.Content.ToString() : btn.Name;

                    LoggerService.Instance.Audit(taskType, "Button Clicked", parent, element, null, null);
                }
            }
        }

        /// <summary>
        /// Audits only events raised by a TextBox, recording the box's current text alongside the
        /// container and box name.
        /// </summary>
        public void LogTextEvent(UserControl view, EventArgs eventArgs, LogTaskType taskType)
        {
            if (eventArgs is RoutedEventArgs)
            {
                var mEvent = (RoutedEventArgs)eventArgs;
                if (mEvent.OriginalSource is TextBox)
                {
                    var txt = (TextBox)mEvent.OriginalSource;
                    string parent;
                    if (view == null)
                    {
                        parent = mEvent.Source.GetType().ToString();
                    }
                    else
                    {
                        parent = !String.IsNullOrEmpty(view.Name) ? view.Name : view.GetType().ToString();
                    }
                    // An unnamed TextBox is logged with an empty element name.
                    var element = String.IsNullOrEmpty(txt.Name) ? "" : txt.Name;

                    LoggerService.Instance.Audit(taskType, "Text Changed", parent, element, null, changedText: txt.Text);
                }

                // Runs for every routed event, including ones not raised by a TextBox.
                SetValidation(eventArgs);
            }
        }

        private void SetValidation(EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, never the child itself, and returns null when
        /// the tree ends first or the start is null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child)
        where T : DependencyObject
        {
            if (child == null)
            {
                return null;
            }

            // VisualTreeHelper.GetParent accepts only visuals, so content elements such as a Run
            // climb through their logical Parent until a Visual is reached.
            if (!(child is Visual))
            {
                var fce = child as FrameworkContentElement;

                if (fce != null)
                {
                    return FindVisualParent<T>(fce.Parent);
                }

                return null;
            }

            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                return null;
            }

            var parent = parentObject as T;

            if (parent != null)
            {
                return parent;
            }
            else
            {
                return FindVisualParent<T>(parentObject);
            }
        }

        /// <summary>
        /// A null, empty or whitespace title falls back to DefaultTitle; DisplayName is what
        /// Caliburn.Micro shows as the window title.
        /// </summary>
        private void SetWindowTitle(string title)
        {
            var newTitle = DefaultTitle;

            if (!string.IsNullOrWhiteSpace(title))
            {
                newTitle = title;
            }

            DisplayName = newTitle;
        }

        public void Handle(FontScaleChangedEvent message)
        {
            UniversalFontSize = message.Payload;
            SetUniversalFont();
        }
    }
}
