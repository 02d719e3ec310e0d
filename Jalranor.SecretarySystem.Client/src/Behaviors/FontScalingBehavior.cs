/*
 * Attached properties that, when enabled on a FrameworkElement, recompute the application-wide
 * font size resources. Enabling creates or reuses a per-element State kept in a private attached
 * property, hooks its Unloaded event and applies the current FontScale. Later FontScale changes go
 * through the same State while the element stays enabled. ApplyScale only acts on a scale that
 * differs from the last one it saw, and then runs UpdateFontScales on the UI thread. That method
 * derives the sizes from AppViewModel.UniversalFontSize and the system menu font size, with the
 * scale serving as the trigger.
 */
using Jalranor.SecretarySystem.Client.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public static class FontScalingBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FontScalingBehavior),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty FontScaleProperty =
            DependencyProperty.RegisterAttached("FontScale", typeof(double), typeof(FontScalingBehavior),
                new PropertyMetadata(1.0, OnFontScaleChanged));

        // holds internal state; not attached publicly
        private static readonly DependencyProperty _stateProperty =
            DependencyProperty.RegisterAttached("_state", typeof(State), typeof(FontScalingBehavior), new PropertyMetadata(null));

        public static void SetIsEnabled(DependencyObject d, bool v) => d.SetValue(IsEnabledProperty, v);
        public static bool GetIsEnabled(DependencyObject d) => (bool)d.GetValue(IsEnabledProperty);

        public static void SetFontScale(DependencyObject d, double v) => d.SetValue(FontScaleProperty, v);
        public static double GetFontScale(DependencyObject d) => (double)d.GetValue(FontScaleProperty);

        private static State GetState(DependencyObject d) => (State)d.GetValue(_stateProperty);
        private static void SetState(DependencyObject d, State s) => d.SetValue(_stateProperty, s);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements are ignored for both enabling and disabling.
            var fe = d as FrameworkElement;
            if (fe == null) return;

            var enabled = (bool)e.NewValue;
            var state = GetState(fe);

            if (enabled)
            {
                // An existing State is reused; Attach is guarded by its _attached flag, so
                // enabling twice does not subscribe twice.
                if (state == null)
                {
                    state = new State(fe);
                    SetState(fe, state);
                }
                state.Attach();

                // set immediately
                double scale = GetFontScale(fe);
                state.ApplyScale(scale);
            }
            else
            {
                // Clearing the stored State means re-enabling builds a fresh one whose last scale
                // is NaN, so the scale is applied again.
                state?.Detach();
                SetState(fe, null);
            }
        }

        private static void OnFontScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = d as FrameworkElement;
            var state = fe != null ? GetState(fe) : null;
            // Scale changes made while disabled are dropped; enabling later applies whatever
            // FontScale holds then.
            if (state == null || !GetIsEnabled(fe)) return;

            var newScale = (double)e.NewValue;
            state.ApplyScale(newScale);


        }

        public static void UpdateFontScales(string universalFontSize)
        {
            // "Small" gives 4, "Medium" gives 2, and any other value, including null, gives 0, so
            // the baseline menu size is 18, 16 or 14.
            double delta = 0;
            if (universalFontSize == "Small")
            { delta = 4; }
            else if (universalFontSize == "Medium")
            { delta = 2; }

            double baselineMenuFontSize = 14 + delta;
            double currentMenuFontSize = SystemFonts.MenuFontSize;

            // When the system menu font size equals the baseline, no resource is written and
            // earlier values stay.
            if (currentMenuFontSize != baselineMenuFontSize)
            {
                // Since 1 - d equals current / baseline, each size is scaled by that ratio. For
                // "Small" with a system menu font of 12, d = (18 - 12) / 18 = 1/3, so
                // FontSizeDefault becomes 18 × 2/3 = 12.
                var d = (baselineMenuFontSize - currentMenuFontSize) / baselineMenuFontSize;
                Action work = () =>
                {
                    var size = 18;
                    var scaledSize = (1 - d) * size;
                    // The five keys start from base sizes 18, 16, 18, 20 and 22 and replace the
                    // application resources; elements using them as DynamicResource update.
                    Application.Current.Resources["FontSizeDefault"] = scaledSize;
                    size = 16;
                    scaledSize = (1 - d) * size;
                    Application.Current.Resources["FontSizeSmall"] = scaledSize;
                    size = 18;
                    scaledSize = (1 - d) * size;
                    Application.Current.Resources["FontSizeSmaller"] = scaledSize;
                    size = 20;
                    scaledSize = (1 - d) * size;
                    Application.Current.Resources["FontSizeLarge"] = scaledSize;
                    size = 22;
                    scaledSize = (1 - d) * size;
                    Application.Current.Resources["FontSizeLarger"] = scaledSize;
                };
                // Without an Application nothing is written; from another thread the work is
                // queued on the dispatcher at Background priority.
                if (Application.Current != null)
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                        work();
                    else
                        Application.Current.Dispatcher.InvokeAsync(work, System.Windows.Threading.DispatcherPriority.Background);
                }

            }
        }

        // ===== implementation =====

        private sealed class State
        {
            /// <summary>
            /// The element whose Unloaded event is hooked; it is set once in the constructor.
            /// </summary>
            private readonly FrameworkElement _root;
            private bool _attached;
            /// <summary>
            /// NaN makes the first comparison in ApplyScale false, so the first real scale always
            /// goes through.
            /// </summary>
            private double _lastScale = double.NaN;

            public State(FrameworkElement root) { _root = root; }

            public void Attach()
            {
                if (_attached) return;
                _attached = true;
                _root.Unloaded += OnUnloaded;
            }

            public void Detach()
            {
                if (!_attached) return;
                _attached = false;
                _root.Unloaded -= OnUnloaded;

            }

            public void ApplyScale(double scale)
            {
                // NaN scales are ignored, and so are changes under 0.0001: going from 1.0 to
                // 1.00005 does nothing.
                if (double.IsNaN(scale)) return;
                if (Math.Abs(scale - _lastScale) < 0.0001) return;
                _lastScale = scale;

                var app = Application.Current;
                // Runs directly on the UI thread, otherwise queued at Background priority; either
                // way the universal font size is read when the update runs.
                if (app?.Dispatcher?.CheckAccess() == true)
                    FontScalingBehavior.UpdateFontScales(AppViewModel.UniversalFontSize);
                else
                    Application.Current?.Dispatcher?.BeginInvoke(new Action(() => FontScalingBehavior.UpdateFontScales(AppViewModel.UniversalFontSize)),
                    System.Windows.Threading.DispatcherPriority.Background);
            }

            private void OnUnloaded(object sender, RoutedEventArgs e)
            {
                // Only the event subscription is removed; the State stays stored on the element,
                // and Attach runs again only from OnIsEnabledChanged.
                Detach();
            }

        }
    }
}
