namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Key and value store for application settings. Key is the primary key and holds at most 255
	/// characters.
	/// </summary>
	public class ApplicationSetting
	{
		[Key]
		[StringLength( 255 )]
		public string Key { get; set; }
		/// <summary>
		/// Always text, so numbers and flags must be parsed by the reader.
		/// </summary>
		public string Value { get; set; }
	}

	/// <summary>
	/// DefaultValue is a string on most members but a bool on RealTimeScoringEnabled. Code reading
	/// defaults must accept both.
	/// </summary>
	public enum ApplicationSettingType
	{
		[DefaultValue( @"http://localhost:52799/api/" )]
		ServiceUrl,							// Url for the service that talks to the data
		/// <summary>
		/// Has no DefaultValue, unlike most members.
		/// </summary>
		Security,							// Key used to encrypt data passed between SecSys and the ZENSAVAN Server, done in addition to SSL
		[DefaultValue( "1024" )]
		WindowWidth,						// Application's width
		[DefaultValue( "800" )]
		WindowHeight,						// Application's height
		/// <summary>
		/// Left and Top both default to -1, not to a screen position.
		/// </summary>
		[DefaultValue( "-1" )]
		Left,								// Position on the screen, left
		[DefaultValue( "-1" )]
		Top,								// Position on the screen, top
		[DefaultValue( "Large" )]
		FontSize,							// Size of the Draw Out Window and Referee boxes.
		/// <summary>
		/// Has no DefaultValue.
		/// </summary>
		WindowState,						// Normal (not maximized) or maximized.
		[DefaultValue( true )]
		RealTimeScoringEnabled,				// The left and right Real-time flag, just storing -- do not use as the settings for the buckles
		ScoreboardExportPath,				// Path to export the XML files for the scoreboard
		RodeoDownload,                      // Last Rodeo Download Time
		/// <summary>
		/// The e-mail members default to an empty string rather than having no default.
		/// </summary>
		[DefaultValue( "" )]
		MediaToEmailAddress,				// Email address from SettingID.MediaReports for media reports
		[DefaultValue( "" )]
		EmailSMTPHost,						// STMP Host from SettingID.MediaReports to connect to for SMTP Server
		[DefaultValue( "" )]
		EmailPort,							// STMP Port from SettingID.MediaReports to connect to for SMTP Server
		[DefaultValue( "" )]
		EmailUsername,						// email user from SettingID.MediaReports to connect to for SMTP Server
		[DefaultValue( "" )]
		EmailPassword,						// password for SMTP from SettingID.MediaReports to connect to for SMTP Server
		TurnoutsAndTradeListsDownload,      // Last time the turnouts and trade lists were pulled from the server 
		TurnoutsAndTradeListsLastProcessed, // Last time local turnouts and trade lists were processed and replaced orginial database tables
		[DefaultValue( "false" )]
		ShowPrintDialog,					// True/False if the print dialog should be used for automatic printing
		[DefaultValue( "false" )]
		UseNfrPointsEntryLayout,                      //use nfr point layout or old layout.
		ContestantOnlineFile,				// The offline file of the last online login: the encrypted accounts for offline login.
		[DefaultValue( "" )]
		IPAddress,							// Settings screen: the IP address entered
		[DefaultValue( "" )]
		Port,								// Settings screen: the port entered
		[DefaultValue( "" )]
		Username,							// Settings screen: the user name entered
		[DefaultValue( "" )]
		Password,							// Settings screen: the password entered
		NFR_Reports_From_Email,
		PrintLegendPath
	}
}
