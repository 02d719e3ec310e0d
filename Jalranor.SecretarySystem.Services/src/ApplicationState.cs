/*
 * Holds process-wide static session state: the signed-in account, the active rodeo, and flags for
 * network connectivity and log uploading, along with identity values derived from the account.
 */
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services
{
	public class ApplicationState
	{
		private static Account _currentUser;

		public static Rodeo ActiveRodeo { get; set; }

		/// <summary>
		/// Yields 0 when no rodeo is active.
		/// </summary>
		public static int RodeoId => ActiveRodeo?.RodeoId ?? 0;

		public static Account CurrentUser
		{
			get { return _currentUser; }
			set { _currentUser = value; }
		}

		/// <summary>
		/// Null when nobody is signed in; a guest always reports "Guest" rather than a stored user
		/// name.
		/// </summary>
		public static string UserName => CurrentUser == null ? null : CurrentUser.IsGuest ? "Guest" : CurrentUser.UserName;

		public static bool IsGuestUser => CurrentUser != null && CurrentUser.IsGuest;

		public static int? MemberNumber => CurrentUser?.MemberNumber;
		
		public static bool SecretaryOfRecord => CurrentUser != null && (CurrentUser.IsAdmin || CurrentUser.MemberNumber == ActiveRodeo.SecretaryMemberNumber);

		public static bool IsNetworkConnected { get; set; }

		public static bool UploadLogs { get; set; }
	}
}
