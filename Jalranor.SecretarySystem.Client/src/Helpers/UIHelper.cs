/*
 * Visual-tree helpers that find an ancestor of a given type, find the item container under a
 * point, and tell which half of an element a point falls in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Jalranor.SecretarySystem.Client.Helpers
{
    internal static class UIHelper
    {
        /// <summary>
        /// The search starts at the element itself, so an element already of type T is returned.
        /// Otherwise it climbs until the root, or until a parent that is not a UIElement ends it
        /// with null.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            var parent = element;

            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        // Helper to search up the VisualTree
        internal static UIElement GetUIElement(ItemsControl container, Point position)
        {
            var element = container.InputHitTest(position) as UIElement;
            if (element != null)
            {
                while (element != null)
                {
                    // ItemFromContainer gives UnsetValue for any element that is not an item
                    // container, so the first ancestor of the hit element that is one is returned.
                    if (container.ItemContainerGenerator.ItemFromContainer(element) != DependencyProperty.UnsetValue)
                    {
                        return element;
                    }

                    element = VisualTreeHelper.GetParent(element) as UIElement;
                }
            }

            return null;
        }

        // Helper methods 
        internal static bool IsPositionAboveElement(UIElement i, Point relativePosition)
        {
            // Tests for the upper half: with ActualHeight 40, Y 15 is above and Y 20 is not. An
            // element that is not a FrameworkElement makes this cast throw.
            if (relativePosition.Y < ((FrameworkElement)i).ActualHeight / 2)
            {
                return true;
            }

            return false;
        }
    }
}
