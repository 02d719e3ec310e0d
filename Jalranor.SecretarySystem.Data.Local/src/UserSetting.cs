/*
 * Stores settings per user as key and value text, and names the known settings in UserSettingType,
 * most with a DefaultValue attribute.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	public class UserSetting
	{
		/// <summary>
		/// Composite key with UserName below; Column Order puts Key first, so each setting name can
		/// be stored once per user.
		/// </summary>
		[Key]
		[Column( Order = 0 )]
		[StringLength( 255 )]
		public string Key { get; set; }
		public string Value { get; set; }
		[Key]
		[Column( Order = 1 )]
		public string UserName { get; set; }
	}

	public enum UserSettingType
	{
		[DefaultValue( "0" )]
		SelectedRodeoID,
		[DefaultValue( "webmaster@sportsleague.example" )]
		EmailFromAddress,
		[DefaultValue( "info@sportsleague.example" )]
		ContactFormToEmailAddress,
		[DefaultValue( "Sample Sports League" )]
		EmailFromName,
		[DefaultValue( "mail.somedomain.com" )]
		EmailServer,
		[DefaultValue( "SuperSecretPassword" )]
		EmailFromPassword,
		[DefaultValue( @"donotreply@sportsleague.example" )]
		EmailFromUserName,
		Username,
		[DefaultValue( "1" )]
		SelectedEventId,
		SelectedGoID,
		SelectedCompetitionID,
		[DefaultValue( "1" )]
		SelectedSectionNumber,
		/// <summary>
		/// These pass bool, not string, to DefaultValue, so the attribute's Value is a bool here
		/// and a string on most other members.
		/// </summary>
		[DefaultValue( true )]
		UseRealTimeScoring,
		[DefaultValue( true )]
		ShowStandings,
		[DefaultValue( true )]
		OnlyEnterTotalScore,
		[DefaultValue( true )]
		ShowJudgesSheetNote,
		[DefaultValue( false )]
		ForceContractorForTD,
		[DefaultValue( false )]
		ForceContractorForSW,
		[DefaultValue( false )]
		ForceContractorForTR,
		[DefaultValue( false )]
		ForceContractorForGB,
		[DefaultValue( false )]
		ForceContractorForSR,
		[DefaultValue( true )]
		ForceContractorForRide,
		/// <summary>
		/// ResetDBDate is 22 by position, so the explicit 23 follows on; a member inserted above
		/// would shift it to 23 and duplicate ScoreboardUpdateData's value.
		/// </summary>
		ResetDBDate,

		/// <summary>
		/// ScoreboardUpdateData.
		/// </summary>
		ScoreboardUpdateData = 23,
		JudgesSheetNoteText = 24,
		PointsMaintenanceRenumberEntriesPostRun = 25,
		ResetPosAfterDrawHeeling = 26,
		ResetPosAfterDrawBreakaway = 27,
		ResetPosAfterDrawPerf = 28,
		ResetPosAfterDrawHeading = 29,
		ResetPosAfterDrawSteer = 30,
		ShowAdvanced = 31
	};
}
