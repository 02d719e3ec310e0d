/*
 * Backs a dialog for voiding a payment: the contestant and payment are set from outside, and the
 * dialog can close only after the user enters a comment.
 */
using Jalranor.SecretarySystem.Services.Models;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class VoidPaymentViewModel : ViewModelBase, IDialogViewModel
    {
        #region Fields

        private string _comments;
        private ContestantViewModel _contestant;
        private FinancialItemModel _payment;

        #endregion Fields

        #region public properties

        public VoidPaymentViewModel()
        {
            Title = "Void Payment";
        }

        public ContestantViewModel Contestant
        {
            get => _contestant;
            set
            {
                _contestant = value;
                NotifyOfPropertyChange(() => Contestant);
            }
        }

        public FinancialItemModel Payment
        {
            get => _payment;
            set
            {
                _payment = value;
                NotifyOfPropertyChange(() => Payment);
            }
        }

        [Required]
        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                NotifyOfPropertyChange(() => Comments);
                // CanClose depends on Comments, so the view re-checks it on every edit.
                NotifyOfPropertyChange(() => CanClose);
            }
        }

        /// <summary>
        /// Whitespace-only text counts as empty, so "   " keeps the dialog open.
        /// </summary>
        public bool CanClose => !string.IsNullOrWhiteSpace(Comments);
        /// <summary>
        /// Cancelling is always allowed.
        /// </summary>
        public bool CanCancel => true;

        #endregion public properties
    }
}
