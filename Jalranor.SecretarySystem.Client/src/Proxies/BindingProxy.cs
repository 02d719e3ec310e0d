/*
 * WPF Freezable that holds one object in its Data dependency property, which defaults to null.
 * Declared as a resource, it lets bindings reach data from places outside the visual tree.
 */
using System.Windows;

namespace Jalranor.SecretarySystem.Client.Proxies
{
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override so it can create new instances of the proxy when it is
        /// cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy),
                                        new UIPropertyMetadata(null));
    }
}
