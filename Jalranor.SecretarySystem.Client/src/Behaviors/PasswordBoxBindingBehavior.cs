/*
 * Copies the PasswordBox's SecurePassword into the source property that Password is bound to on
 * every change. It writes to the binding's data item by reflection rather than through the
 * binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public class PasswordBoxBindingBehavior : Behavior<PasswordBox>
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(System.Security.SecureString), typeof(PasswordBoxBindingBehavior), new PropertyMetadata(null));

        public System.Security.SecureString Password
        {
            get { return (System.Security.SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        protected override void OnAttached()
        {
            AssociatedObject.PasswordChanged += OnPasswordChanged;
        }

        private void OnPasswordChanged (object sender, RoutedEventArgs e)
        {
            // With no binding set on Password, nothing is written.
            var bindingExpression = BindingOperations.GetBindingExpression(this, PasswordProperty);

            if (bindingExpression != null)
            {
                // The path is used as a single property name on the data item, so a nested path
                // finds no property and nothing is written.
                var property = bindingExpression.DataItem.GetType().GetProperty(bindingExpression.ParentBinding.Path.Path);
                if (property != null)
                {
                    property.SetValue(bindingExpression.DataItem, AssociatedObject.SecurePassword, null);
                }
            }
        }
    }
}
