// Stands in for Caliburn.Micro 3's action messages (package not served here): calls a view-model
// method when a view element raises an event.
using System;
using System.ComponentModel;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Hooks an element's event to a method of the view model, filling the method's parameters.
    /// </summary>
    internal static class ActionInvoker
    {
        /// <summary>
        /// On each raise of the event, calls the method on the target found then.
        /// </summary>
        /// <param name="parameters">Parameter texts ($executionContext, $eventArgs, $source,
        /// $dataContext, $view, an element name or a literal); null fills the parameters by type and
        /// by the element named like each parameter.</param>
        public static void Attach(FrameworkElement source, string eventName, string methodName, string[] parameters,
            Func<object> findTarget, FrameworkElement view)
        {
            var eventInfo = source.GetType().GetEvent(eventName);
            if (eventInfo == null)
            {
                throw new InvalidOperationException($"{source.GetType().Name} has no event {eventName}.");
            }

            Action<object, object> callback = (sender, eventArgs) =>
                Invoke(source, methodName, parameters, eventArgs, findTarget(), view ?? FindView(source));
            eventInfo.AddEventHandler(source, CreateHandler(eventInfo.EventHandlerType, callback));
        }

        /// <summary>
        /// The public method of that name; with a parameter count, the overload with that many.
        /// </summary>
        public static MethodInfo FindMethod(Type type, string name, int? parameterCount)
        {
            // With no count, this stub takes the overload with the fewest parameters.
            // Caliburn.Micro matches an action only to a method whose parameter count equals the
            // number of parameters the message names.
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsSpecialName && !m.IsGenericMethodDefinition &&
                            (parameterCount == null || m.GetParameters().Length == parameterCount))
                .OrderBy(m => m.GetParameters().Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// The nearest object, from the element up, whose DataContext has the method.
        /// </summary>
        public static object FindTargetWithMethod(DependencyObject element, string methodName, int? parameterCount)
        {
            for (var current = element; current != null; current = Parent(current))
            {
                if (current is FrameworkElement fe && fe.DataContext != null &&
                    FindMethod(fe.DataContext.GetType(), methodName, parameterCount) != null)
                {
                    return fe.DataContext;
                }
            }
            return null;
        }

        private static void Invoke(FrameworkElement source, string methodName, string[] parameters, object eventArgs,
            object target, FrameworkElement view)
        {
            if (target == null)
            {
                throw new InvalidOperationException($"No target found for method {methodName}.");
            }
            var method = FindMethod(target.GetType(), methodName, parameters?.Length);
            if (method == null)
            {
                throw new InvalidOperationException($"{target.GetType().Name} has no method {methodName}.");
            }

            var context = new ActionExecutionContext
            {
                Source = source,
                EventArgs = eventArgs,
                View = view
            };

            var args = method.GetParameters()
                .Select((p, i) => parameters != null
                    ? Resolve(parameters[i], p.ParameterType, context)
                    : ResolveByParameter(p, context))
                .ToArray();

            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            if (result is Task task)
            {
                // A failed task is rethrown on the UI thread, as an async void handler's would be.
                var dispatcher = source.Dispatcher;
                task.ContinueWith(t => dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() => ExceptionDispatchInfo.Capture(t.Exception.GetBaseException()).Throw())),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Caliburn.Micro fills the parameters of a method bound by naming convention by parameter
        /// name only: a name matching a special value (eventArgs, executionContext, source,
        /// dataContext, view) gets that value, and any other name gets the element of that name.
        /// This stub also hands over the execution context and the event arguments by parameter
        /// type, whatever the parameter is called.
        /// </summary>
        private static object ResolveByParameter(ParameterInfo parameter, ActionExecutionContext context)
        {
            if (parameter.ParameterType == typeof(ActionExecutionContext))
            {
                return context;
            }
            if (context.EventArgs != null && parameter.ParameterType.IsInstanceOfType(context.EventArgs))
            {
                return context.EventArgs;
            }
            if (context.View is FrameworkElement view &&
                ViewModelBinder.FindNamedElements(view).TryGetValue(parameter.Name, out var element))
            {
                return Convert(ConventionManager.ElementValue(element), parameter.ParameterType);
            }
            return parameter.HasDefaultValue ? parameter.DefaultValue : Default(parameter.ParameterType);
        }

        private static object Resolve(string text, Type type, ActionExecutionContext context)
        {
            switch (text.ToLowerInvariant())
            {
                case "$executioncontext":
                    return context;
                case "$eventargs":
                    return context.EventArgs;
                case "$source":
                case "$this":
                    return context.Source;
                case "$datacontext":
                    return context.Source.DataContext;
                case "$view":
                    return context.View;
            }

            if (text.Length >= 2 && text.StartsWith("'", StringComparison.Ordinal) && text.EndsWith("'", StringComparison.Ordinal))
            {
                return Convert(text.Substring(1, text.Length - 2), type);
            }

            // ElementName or ElementName.Property.
            var dot = text.IndexOf('.');
            var name = dot < 0 ? text : text.Substring(0, dot);
            if (context.View is FrameworkElement view &&
                ViewModelBinder.FindNamedElements(view).TryGetValue(name, out var element))
            {
                if (dot < 0)
                {
                    return Convert(ConventionManager.ElementValue(element), type);
                }
                var property = ConventionManager.GetPropertyCaseInsensitive(element.GetType(), text.Substring(dot + 1));
                return Convert(property?.GetValue(element), type);
            }

            return Convert(text, type);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return Default(type);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(value);
            }
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }

        private static object Default(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// The nearest element, from this one up, that was bound to a view model.
        /// </summary>
        private static FrameworkElement FindView(DependencyObject element)
        {
            FrameworkElement top = null;
            for (var current = element; current != null; current = Parent(current))
            {
                if (current is FrameworkElement fe)
                {
                    top = fe;
                    if (ViewModelBinder.IsBound(fe))
                    {
                        return fe;
                    }
                }
            }
            return top;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var visualParent = VisualTreeHelper.GetParent(element);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// A delegate of the event's handler type that passes sender and arguments on.
        /// </summary>
        private static Delegate CreateHandler(Type handlerType, Action<object, object> callback)
        {
            var invoke = handlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                .ToArray();
            Expression sender = parameters.Length > 0
                ? Expression.Convert(parameters[0], typeof(object))
                : (Expression)Expression.Constant(null);
            Expression args = parameters.Length > 1
                ? Expression.Convert(parameters[1], typeof(object))
                : (Expression)Expression.Constant(null);
            var body = Expression.Invoke(Expression.Constant(callback), sender, args);
            return Expression.Lambda(handlerType, body, parameters).Compile();
        }
    }
}
