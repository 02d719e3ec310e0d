/*
 * Lets an InputBinding declared on the trigger fire the trigger's actions. The trigger itself is
 * the binding's ICommand, and the binding is added to the enclosing Window's InputBindings, so the
 * gesture works anywhere in that window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Caliburn.Micro;
using ICommand = System.Windows.Input.ICommand;
using KeyBinding = System.Windows.Input.KeyBinding;
using MouseBinding = System.Windows.Input.MouseBinding;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public class InputBindingTrigger : TriggerBase<FrameworkElement>, ICommand
    {
        public static readonly DependencyProperty InputBindingProperty = DependencyProperty.Register(nameof(InputBinding), typeof(InputBinding), typeof(InputBindingTrigger), new UIPropertyMetadata(null));

        public InputBinding InputBinding
        {
            get { return (InputBinding)GetValue(InputBindingProperty); }
            set { SetValue(InputBindingProperty, value); }
        }

        #region Implementation of ICommand

        /// <summary>
        /// Always true, and CanExecuteChanged is never raised, so the gesture stays enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.InvokeActions(parameter);
        }

        #endregion

        protected override void OnAttached()
        {
            if (InputBinding != null)
            {
                InputBinding.Command = this;
                // The binding is added on Loaded because only then is the element in the tree and
                // its Parent chain can reach the Window; with no Window, nothing is added.
                AssociatedObject.Loaded += (a, b) =>
                {
                    GetWindow(AssociatedObject)?.InputBindings.Add(InputBinding);
                };
            }
            base.OnAttached();
        }

        /// <summary>
        /// Walks the logical Parent chain recursively. It returns null when a parent is not a
        /// FrameworkElement or the chain ends without a Window.
        /// </summary>
        private Window GetWindow(FrameworkElement frameworkElement)
        {
            if (frameworkElement is Window)
            {
                return frameworkElement as Window;
            }

            var parent = frameworkElement.Parent as FrameworkElement;

            if (parent != null)
            {
                return GetWindow(parent);
            }

            return null;
        }

        public event EventHandler CanExecuteChanged = delegate {};
    }
}
