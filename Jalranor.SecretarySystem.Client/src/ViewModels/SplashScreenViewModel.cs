/*
 * Runs the application's startup sequence behind a splash screen. The constructor starts a
 * BackgroundWorker that prepares the local SQL Server database and then the logger. Progress codes
 * and dispatcher calls push status and error text to the bound properties on the UI thread.
 * Database preparation runs in a fixed order: an optional reset with backup, creation if missing,
 * a Report category conversion, pre-migration conversion, Entity Framework migrations,
 * post-migration conversion, and writing the reset marker. A worker run without error closes the
 * screen with a true result; after an error the screen stays open until the OK action closes it
 * with false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Caliburn.Micro;

// Data
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Migrations;
using System.Data.Entity.Migrations;

// Client
using Jalranor.SecretarySystem.Client.Helpers;
using System.Configuration;
using System.Data.SqlClient;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Data;
using Jalranor.SecretarySystem.Data.Local;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class SplashScreenViewModel : Screen
	{
		private string _fullError;
		private bool _fullErrorVisible;
		/// <summary>
		/// Created and started once in the constructor. RunInitialization also calls ReportProgress
		/// on it, so WorkerReportsProgress has to be enabled before the worker runs.
		/// </summary>
		private BackgroundWorker bgWkr;

		#region Properties
		public INotificationApiClient NotificationApiClient { get; set; }
		public CloseView SetCloseView { get; set; }

		#region Initialization Text
		private string _initializationText { get; set; }
		public string InitializationText
		{
			get
			{
				return _initializationText;
			}
			set
			{
				_initializationText = value;
				NotifyOfPropertyChange(() => InitializationText);
			}
		}
		#endregion

		#region Error Text
		private string _errorText { get; set; }
		public string ErrorText
		{
			get
			{
				return _errorText;
			}
			set
			{
				_errorText = value;
				NotifyOfPropertyChange(() => ErrorText);
			}
		}
		#endregion

		#region Is Error
		private bool _isError { get; set; }
		public bool IsError
		{
			get { return _isError; }
			set
			{
				_isError = value;
				NotifyOfPropertyChange(() => IsError);
			}
		}
		#endregion

		public string FullError
		{
			get { return _fullError; }
			set 
			{ 
				_fullError = value;
				NotifyOfPropertyChange(() => FullError);	
			}
		}

		public bool FullErrorVisible
		{
			get { return _fullErrorVisible; }
			set
			{
				_fullErrorVisible = value;
				NotifyOfPropertyChange(() => FullErrorVisible);
			}
		}

		/// <summary>
		/// Recomputed from the build helper on every read; anything assigned through the empty
		/// private setter is discarded.
		/// </summary>
		public String BuildDate
		{
			get
			{
				return "Build Date: " + ApplicationBuildDate().ToShortDateString();
			}
			private set
			{
			}
		}
		public String AppVersion
		{
			get
			{
				return "Version: " + ApplicationVersion().ToString();
			}
			private set
			{
			}
		}
		
		public delegate void CloseView(bool close);
		#endregion

		private DateTime ApplicationBuildDate()
		{
			return ApplicationBuildExtensions.ApplicationCompileDate();
		}
		private Version ApplicationVersion()
		{
			return ApplicationBuildExtensions.ApplicationVersion();
		}

		/// <summary>
		/// Initialization begins as soon as the view model is built, before the view is shown.
		/// ProgressChanged and RunWorkerCompleted are raised on the synchronization context
		/// captured by RunWorkerAsync, which is the UI thread when the view model is constructed
		/// there.
		/// </summary>
		public SplashScreenViewModel(INotificationApiClient notificationApiClient)
		{
			NotificationApiClient = notificationApiClient;
			IsError = false;
			bgWkr = new BackgroundWorker();
			bgWkr.DoWork += new DoWorkEventHandler(bw_DoWork);
			bgWkr.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
			bgWkr.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
			// Has to be true before any ReportProgress call, or BackgroundWorker throws
			// InvalidOperationException from the worker thread.
			bgWkr.WorkerReportsProgress = true;
			bgWkr.RunWorkerAsync();
		}

		#region Update Initializaton Text Method
		/// <summary>
		/// Called from both the worker thread and the UI thread. Dispatcher.Invoke is synchronous,
		/// so the worker waits until the text has been applied before it continues with the next
		/// step.
		/// </summary>
		private void UpdateText(String msg)
		{
			System.Action AddFolders = () =>
			{
				InitializationText = msg;
			};

			App.Current.Dispatcher.Invoke(AddFolders);
		}
		#endregion

		#region Update Error Text Method
		/// <summary>
		/// The short text is the exception message, prefixed with message when one is given: prefix
		/// 'Initialization of logging utility failed:' with message 'X' gives 'Initialization of
		/// logging utility failed: X'. FullError keeps the complete ToString output, including the
		/// stack trace, for ShowFullError.
		/// </summary>
		private void UpdateErrorText(Exception ex, String message = null)
		{
			System.Action AddFolders = () =>
			{
				var text = ex.Message;
				if (!String.IsNullOrWhiteSpace(message))
				{
					text = String.Format("{0} {1}", message, ex.Message);
				}
				ErrorText = text;
				FullError = ex.ToString();
			};

			App.Current.Dispatcher.Invoke(AddFolders);
		}
		#endregion
		
		public void RunWindow()
		{
		}

		#region Background Worker

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			RunInitialization();
		}

		/// <summary>
		/// Runs on the UI thread after RunInitialization returns. IsError, as left by the worker,
		/// decides whether the splash closes with a true result or stays open to show the error.
		/// </summary>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (IsError == false)
			{
				TryClose(true);
			}
		}

		/// <summary>
		/// Progress values are step codes, not percentages: 1 is the database step, 2 is the
		/// logging step, and 3 is a failure, which also sets IsError.
		/// </summary>
		private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage == 1)
			{
				UpdateText("Initializing Database...");
			}
			if (e.ProgressPercentage == 2)
			{
				UpdateText("Initializing Logging...");
			}
			if (e.ProgressPercentage == 3)
			{
				UpdateText("Error in database.");
				this.IsError = true;
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Runs on the worker thread. The logger is initialized only when the database step
		/// succeeded. A failure in either step reports code 3, so the status line reads as a
		/// database error even when logging failed.
		/// </summary>
		private void RunInitialization()
		{
			IsError = false;
			
			try
			{
				bgWkr.ReportProgress(1);
				InitializeDatabase();
			}
			catch (Exception ex)
			{
                // When the exception wraps another, only the inner exception is shown, without a
                // prefix; otherwise the outer exception gets the database failure prefix.
                if (ex.InnerException != null)
                {
                    UpdateErrorText(ex.InnerException);
                }
                else
                {
                    UpdateErrorText(ex, "Initialization of database failed:");
                }
                IsError = true;
                bgWkr.ReportProgress(3);
            }
			try
			{
                if (IsError == false)
				{
					bgWkr.ReportProgress(2);
					InitializeLogger();
				}
            }
            catch (Exception ex)
            {
                UpdateErrorText(ex, "Initialization of logging utility failed:");
                IsError = true;
                bgWkr.ReportProgress(3);
            }

			if (IsError == false)
			{
                UpdateText("Completed, starting Secretary System.");
            }
		}

		/// <summary>
		/// Any exception thrown here reaches RunInitialization and marks startup as failed. The
		/// steps must stay in this order: the database has to exist before the conversion checks
		/// and migrations run, and the reset marker is written last, after the schema has been
		/// migrated.
		/// </summary>
		private void InitializeDatabase()
        {
            var ConnectionString = ConfigurationManager.ConnectionStrings["SecSysLocal"].ConnectionString;
			// Takes the text from the last 'Initial Catalog', splits it on ';' and '=', and keeps
			// the second piece. For example, 'Data Source=S;Initial Catalog=Sec;Integrated
			// Security=True' gives 'Sec'. The setting must contain 'Initial Catalog=' with no
			// spaces around '='. Without that entry, LastIndexOf returns -1 and Substring throws;
			// with spaces, the spaces stay in the name.
			var DatabaseName = ConnectionString.Substring(ConnectionString.LastIndexOf("Initial Catalog")).Split(new[] { ';', '=' })[1];

			// True when the database was absent or was just backed up and dropped; this result
			// decides at the end whether the reset marker is written.
			var databaseNewlyCreated = ResetDatabase(ConnectionString, DatabaseName);
			VerifyDatabaseExistsOrCreate(ConnectionString, DatabaseName);

			// The pre-migration conversion has to run before DbMigrator.Update and the
			// post-migration step after it. The conversion object skips either step when it
			// reports that step is not required.
			var postExecutor = new PostAs400Conversion(ConnectionString, DatabaseName);
			if (postExecutor.IsPreMigrationRequired())
			{
				UpdateText("Converting database...");
				postExecutor.RunPreMigration(@"C:\JALRANOR\");
			}
			using (new SecretarySystemUnitOfWork(DatabaseName))
			{
				// Applies every pending Code First migration from SecretarySystemConfiguration to
				// the database.
				var migrator = new DbMigrator(new SecretarySystemConfiguration());
				migrator.Update();
			}

			if (postExecutor.IsPostMigrationRequired())
			{
				UpdateText("Finishing database conversion...");
				postExecutor.RunPostMigration();
			}
			// The marker is written only for a fresh database, so the next start finds the current
			// ResetDB key and leaves the database in place.
			if(databaseNewlyCreated)
			{
				AddFlag(ConnectionString, DatabaseName);
			}
		}

		/// <summary>
		/// Bracket-quotes a SQL Server identifier that is built into command text, doubling any ']'
		/// so it cannot end the quote early: 'a]b' becomes '[a]]b]'.
		/// </summary>
		private static string QuoteName(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Inserts the ResetDB app setting as a UserSetting row owned by 'system'. VALUES has no
		/// column list, so the insert relies on UserSetting having exactly these three columns in
		/// this order. Errors are rethrown, so a failed insert fails database initialization.
		/// </summary>
		private void AddFlag(string connStr, string dbName)
		{
			string key = ConfigurationManager.AppSettings["ResetDB"].ToString();
			try
			{
				SqlConnection consysDBConnection = new SqlConnection(connStr);
				using (consysDBConnection)
				{
					using (SqlCommand cmd = new SqlCommand(
						string.Format("USE {0}; INSERT INTO UserSetting VALUES (@key, 'system', CURRENT_TIMESTAMP)",
						QuoteName(dbName)),
						consysDBConnection
						))
					{
						cmd.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, -1).Value = key;
						consysDBConnection.Open();
						cmd.ExecuteNonQuery();
						consysDBConnection.Close();
					}
				}
			}
			catch(Exception) { throw; }
		}

		/// <summary>
		/// Treats the ResetDB app setting as a marker stored in UserSetting. If the database exists
		/// but lacks the current key, it is backed up to a timestamped .bak file and dropped so it
		/// will be recreated. Returns true when the database is missing or was dropped. Returns
		/// false when the key is present, or when any step throws; in that case startup continues
		/// with the database as it is.
		/// </summary>
		private bool ResetDatabase(string connStr, string dbName)
		{
			bool databaseNewlyCreated = true;
			string key = ConfigurationManager.AppSettings["ResetDB"].ToString();
			// Removes 'Initial Catalog=name;' so the existence check runs against the server's
			// default database. The removal only matches when a semicolon follows the catalog
			// entry.
			SqlConnection systemDBConnection = new SqlConnection(connStr.Replace("Initial Catalog=" + dbName + ";", ""));
			try
			{
				string scriptCheck = "SELECT database_id FROM sys.databases WHERE Name = @name";
				using (systemDBConnection)
				{
					using (SqlCommand cmd = new SqlCommand(scriptCheck, systemDBConnection))
					{
						cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 128).Value = dbName;
						systemDBConnection.Open();
						var dbcheck = cmd.ExecuteScalar();
						var dbcheckInt = 0;
						if (dbcheck != null)
						{
							int.TryParse(dbcheck.ToString(), out dbcheckInt);
						}
						systemDBConnection.Close();

						// At this point the flag means the database exists, because sys.databases
						// returned an id above zero. The flag is reassigned below with a different
						// meaning.
						databaseNewlyCreated = dbcheckInt > 0;
					}
				}

				systemDBConnection = new SqlConnection(connStr);
				using (systemDBConnection)
				{
					if (databaseNewlyCreated)
					{
						// query database for setting to confirm it was reset
						scriptCheck = "SELECT COUNT(*) FROM UserSetting WHERE [Key]=@key";
						using (SqlCommand cmd = new SqlCommand(scriptCheck, systemDBConnection))
						{
							cmd.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, -1).Value = key;
							systemDBConnection.Open();
							var dbcheck = cmd.ExecuteScalar();
							var dbcheckInt = 0;
							if (dbcheck != null)
							{
								int.TryParse(dbcheck.ToString(), out dbcheckInt);
							}
							systemDBConnection.Close();

							// True here means at least one UserSetting row already holds the
							// current key.
							databaseNewlyCreated = dbcheckInt > 0;
						}
						if (!databaseNewlyCreated)
						{
							// backup database before deleting
							scriptCheck = "BACKUP DATABASE @db TO DISK = @file;";
							string backupPath = @"C:\JALRANOR\";
							// The file name is the database name, a dash, and the local time to
							// the second in yyyyMMddHHmmss form, so backups taken in different
							// seconds get different names.
							string backupFileName = backupPath + dbName + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
							// If the folder still does not exist after CreateDirectory, the thrown
							// exception is caught at the end of this method and the reset is
							// abandoned with false.
							if (!System.IO.Directory.Exists(backupPath))
							{
								System.IO.Directory.CreateDirectory(backupPath);
								if(!System.IO.Directory.Exists(backupPath))
								{
									throw new Exception("File path " + backupPath + " does not exist and could not be created.");
								}
							}
							// The backup runs over the connection to the database itself, with the
							// database name and file path passed as parameters.
							using (SqlCommand cmd = new SqlCommand(scriptCheck, systemDBConnection))
							{
								cmd.Parameters.Add("@db", System.Data.SqlDbType.NVarChar, 128).Value = dbName;
								cmd.Parameters.Add("@file", System.Data.SqlDbType.NVarChar, 255).Value = backupFileName; 
								systemDBConnection.Open();
								cmd.ExecuteNonQuery();
								systemDBConnection.Close();
							}
							// delete database if reset key does not exist
							scriptCheck = string.Format("USE master; ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE {1};", QuoteName(dbName), QuoteName(dbName));
							// USE master moves the session off the database being dropped.
							// SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other
							// sessions so DROP DATABASE can proceed.
							using (SqlCommand cmd = new SqlCommand(scriptCheck, systemDBConnection))
							{
								systemDBConnection.Open();
								cmd.ExecuteNonQuery();
								systemDBConnection.Close();
								databaseNewlyCreated = true;
							}
						}
						else
						{
							// key value found in usersetting - not a new database
							databaseNewlyCreated = false;
						}
					}
					else
					{
						// database doesn't exist, it will be newly created
						return true;
					}
				}
			}
			catch(Exception sqlEx)
			{
				// could not reset the database, might cause other problems, but continue with app start
				return false;
			}

			return databaseNewlyCreated;
		}

		/// <summary>
		/// Connects without the catalog and creates the database, with explicitly named data and
		/// log files, when sys.databases has no entry. It then checks the Report.Category column
		/// type over the full connection string. Every exception is caught and turned into a false
		/// return, so failures here only surface later, when migrations or AddFlag use the
		/// database.
		/// </summary>
		private bool VerifyDatabaseExistsOrCreate(string ConnectionString, string DatabaseName)
        {
			SqlConnection conn = new SqlConnection(ConnectionString.Replace("Initial Catalog=" + DatabaseName + ";", ""));
			bool retVal = true;

			try
			{
				string script;

				// check if database exists
				script = "SELECT database_id FROM sys.databases WHERE Name = @name";
				using (conn)
				{
					using (SqlCommand cmd = new SqlCommand(script, conn))
					{
						cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 128).Value = DatabaseName;
						conn.Open();
						var dbcheck = cmd.ExecuteScalar();
						var dbcheckInt = 0;
						if (dbcheck != null)
						{
							Int32.TryParse(dbcheck.ToString(), out dbcheckInt);
						}
						conn.Close();

						retVal = (dbcheckInt > 0);
					}

					if(retVal == false)
					{
						// create database if not found
						string datafolder = @"C:\JALRANOR\";
						string dataFile = DatabaseName;
						if (!System.IO.Directory.Exists(datafolder))
						{
							System.IO.Directory.CreateDirectory(datafolder);
							if (!System.IO.Directory.Exists(datafolder))
							{
								throw new Exception("File path " + datafolder + " does not exist and could not be created.");
							}
						}

						// data file name can exist in this folder - counter allows creation of a new database that can coexist with the renamed file
						int counter = 0;
						// With 'SecData.mdf' already in the folder, the loop tries 'Sec1Data.mdf',
						// then 'Sec2Data.mdf', and so on until a free name is found. The logical
						// file names stay the database name and name_Log.
						while (System.IO.File.Exists(datafolder + dataFile + "Data.mdf"))
						{
							dataFile = DatabaseName + (++counter);
						}

						// The data file name has its single quotes doubled because it sits inside
						// a string literal; the database and logical log names are bracket-quoted.
						script = string.Format(
							"CREATE DATABASE {0} ON PRIMARY " +
							"(NAME = {0}, " +
							"FILENAME = '{2}{1}Data.mdf') " +
							"LOG ON " +
							"(NAME = {3}, " +
							"FILENAME = '{2}{1}Log.ldf')", 
							QuoteName(DatabaseName), dataFile.Replace("'", "''"), datafolder, QuoteName(DatabaseName + "_Log"));
						using (SqlCommand cmd = new SqlCommand(script, conn))
						{
							conn.Open();
							var dbcheck = cmd.ExecuteScalar();
							var dbcheckInt = 0;
							if (dbcheck != null)
							{
								Int32.TryParse(dbcheck.ToString(), out dbcheckInt);
							}
							conn.Close();

							retVal = (dbcheckInt > 0);
						}
					}

					SqlConnection dbConn;
					// DATA_TYPE is null when the Report table or its Category column does not
					// exist, and a null also takes the update branch below.
					script = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Report' AND COLUMN_NAME = 'Category'";
					dbConn = new SqlConnection(ConfigurationManager.ConnectionStrings["SecSysLocal"].ConnectionString);
					using (dbConn)
					{
						string dbResult = null;
						using (SqlCommand cmd = new SqlCommand(script, dbConn))
						{
							dbConn.Open();
							var res = cmd.ExecuteScalar();
							if (res != null)
							{
								dbResult = res.ToString();
							}
							dbConn.Close();
						}
						// Any type other than int means the column still holds category names. The
						// UPDATE rewrites the four listed names to '0' through '3' and every other
						// value to '4'. If Report does not exist, the UPDATE throws and the method
						// returns false.
						if (dbResult != "int")
						{
							script = "UPDATE Report SET Category = CASE Category WHEN 'Event Reports' THEN '0' WHEN 'Financial Reports' THEN '1' WHEN 'Rodeo Reports' THEN '2' WHEN 'NFR Reports' THEN '3' ELSE '4' END";
							using (SqlCommand cmd = new SqlCommand(script, dbConn))
							{
								dbConn.Open();
								var res = cmd.ExecuteScalar();
								dbConn.Close();
								retVal = (res != null);
							}
						}
					}
				}
			}
			catch (Exception sqlEx)
			{
				retVal = false;
			}
			return retVal;
        }

		/// <summary>
		/// IDataLoggerService has to be resolvable from the IoC container by this point. From then
		/// on LoggerService.Instance writes through that service, and the handler below logs each
		/// unhandled UI-thread exception as fatal.
		/// </summary>
		private void InitializeLogger()
		{			
			// Configure the logger
			var logger = IoC.Get<IDataLoggerService>();
			LoggerService.Instance.DataLoggerService = logger;

			Application.Current.DispatcherUnhandledException += AppDispatcherUnhandledException;
        }

		/// <summary>
		/// Leaves e.Handled unchanged, so WPF's normal unhandled-exception handling continues after
		/// the exception is logged.
		/// </summary>
		void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
			// Globally catch unhandled exceptions.
            LoggerService.Instance.Fatal(e.Exception);
        }
        #endregion

        #region Button Functions
        /// <summary>
        /// Closes with a false result, unlike the true result used after a successful
        /// initialization.
        /// </summary>
        public void OKButton()
		{
			TryClose(false);
		}

		/// <summary>
		/// Each call flips FullErrorVisible and also shows the full exception text in a message
		/// box.
		/// </summary>
		public void ShowFullError()
		{
			FullErrorVisible = !this.FullErrorVisible;
			MessageBox.Show(this.FullError);
		}
		#endregion
	}
}
