// Stands in for Caliburn.Micro 3's Message.Attach (package not served here).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// cal:Message.Attach="[Event KeyDown] = [Action HandleKeyPress($executionContext)]": calls the
    /// method, on the nearest DataContext that has it, when the element raises the event. Several
    /// messages are separated by ';'; "[Action Name(...)]" or "Name(...)" alone uses the element's
    /// default event, and a name without parentheses fills the parameters by type and by name.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex EventAndAction = new Regex(
            @"^\s*(?:\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*)?(?:\[\s*Action\s+)?(?<method>\w+)\s*(?:\((?<params>[^)]*)\))?\s*\]?\s*$",
            RegexOptions.IgnoreCase);

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element) || string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                return;
            }

            foreach (var text in ((string)e.NewValue).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = EventAndAction.Match(text);
                if (!match.Success)
                {
                    throw new FormatException($"Cannot read the message \"{text.Trim()}\".");
                }

                var eventName = match.Groups["event"].Success ? match.Groups["event"].Value : ConventionManager.DefaultEvent(element);
                var methodName = match.Groups["method"].Value;
                var parameters = match.Groups["params"].Success
                    ? match.Groups["params"].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray()
                    : null;

                ActionInvoker.Attach(element, eventName, methodName, parameters,
                    () => ActionInvoker.FindTargetWithMethod(element, methodName, parameters?.Length), null);
            }
        }
    }
}
