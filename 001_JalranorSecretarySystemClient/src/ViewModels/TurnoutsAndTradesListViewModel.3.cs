#pragma warning disable 1591

using System.Collections.Generic;
using System.Windows.Documents;
using Caliburn.Micro;
using FontAwesome.WPF;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Constants;
using Jalranor.Common.Extensions;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Models.Rodeos;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Constants;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Client.Events;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Turnouts and Trades List View View Model.
    /// </summary>
    public partial class TurnoutsAndTradesListViewModel : ViewModelBase
    {
        #region PROPERTIES AND FIELDS

        #region Services

        #endregion

        #region STYLING PROPERTIES AND FIELDS

        #endregion
        #endregion
    }
}
