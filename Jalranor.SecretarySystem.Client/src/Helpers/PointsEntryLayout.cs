/*
 * Chooses one of two views for PointsMaintenanceViewModel from an application setting. Install
 * wraps Caliburn.Micro's ViewLocator.LocateForModel so that each context-free lookup for that
 * model reads the setting again. Every other lookup goes to the saved original locator.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.ViewModels;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.Helpers
{
    public static class PointsEntryLayout
    {
        public static bool UseNfrLayout(IApplicationSettingService applicationSettingService)
        {
            // The setting text must parse as a boolean. A null service, a missing value or text
            // like "yes" gives false.
            return bool.TryParse(applicationSettingService?.CheckApplicationSetting(ApplicationSettingType.UseNfrPointsEntryLayout), out var nfrLayout) && nfrLayout;
        }

        public static Type GetViewType(bool useNfrLayout)
        {
            return useNfrLayout ? typeof(NfrPointsMaintenanceView) : typeof(PointsMaintenanceView);
        }

        public static void Install()
        {
            var defaultLocateForModel = ViewLocator.LocateForModel;

            ViewLocator.LocateForModel = (model, displayLocation, context) =>
            {
                if (context == null && model is PointsMaintenanceViewModel pointsMaintenanceViewModel)
                {
                    var viewTypeToUse = GetViewType(UseNfrLayout(IoC.Get<IApplicationSettingService>()));
                    var currentView = pointsMaintenanceViewModel.GetView() as UIElement;
                    // A current view whose type already matches is reused rather than rebuilt, so
                    // after the setting flips, the next lookup creates the other view type.
                    return currentView?.GetType() == viewTypeToUse ? currentView : ViewLocator.GetOrCreateViewType(viewTypeToUse);
                }

                return defaultLocateForModel(model, displayLocation, context);
            };
        }
    }
}
