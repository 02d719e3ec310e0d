// Stands in for Caliburn.Micro 3's ViewAware (package not served here).
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// Keeps the views a model is shown in, by the context they were located for, and tells the
    /// model when one has loaded.
    /// </summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        /// <summary>
        /// The key of a view located without a context.
        /// </summary>
        protected static readonly object DefaultContext = new object();

        /// <summary>
        /// Set by the WPF part: runs the action once the view has loaded (at once if it already
        /// has). Without it (no UI) an attached view counts as loaded at once.
        /// </summary>
        public static Action<object, System.Action> WhenViewLoaded { get; set; }

        public ViewAware()
        {
            Views = new Dictionary<object, object>();
        }

        /// <summary>
        /// The attached views by their context.
        /// </summary>
        protected IDictionary<object, object> Views { get; }

        public virtual void AttachView(object view, object context = null)
        {
            Views[context ?? DefaultContext] = view;

            var whenLoaded = WhenViewLoaded;
            if (whenLoaded == null)
            {
                OnViewLoaded(view);
            }
            else
            {
                whenLoaded(view, () => OnViewLoaded(view));
            }
        }

        public virtual object GetView(object context = null)
        {
            Views.TryGetValue(context ?? DefaultContext, out var view);
            return view;
        }

        /// <summary>
        /// Called when an attached view has loaded.
        /// </summary>
        protected virtual void OnViewLoaded(object view)
        {
        }
    }
}
