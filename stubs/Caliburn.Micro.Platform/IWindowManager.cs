// Stands in for Caliburn.Micro 3's IWindowManager (package not served here).
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the model's view in a modal window and returns its dialog result.
        /// </summary>
        /// <param name="rootModel">The view model.</param>
        /// <param name="context">The view context, if the model has more than one view.</param>
        /// <param name="settings">Window property names and the values to give them.</param>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>
        /// Shows the model's view in a window and returns at once.
        /// </summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
