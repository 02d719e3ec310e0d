/*
 * Backs a dialog window that puts keyboard focus on its first focusable element once loaded and
 * can be dragged by the left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : Window
    {
        public DialogView()
        {
            InitializeComponent();

            // Focus moves on Loaded rather than in the constructor, because the visual tree must
            // exist before focus can move.
            Loaded += (sender, args) =>
                {
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                };
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
