/*
 * Runs the tool in one of two modes, chosen by a "-silent" argument. Silent mode parses named
 * command-line values into ConnectionProperties, picks the helper for the dbtype value and writes
 * the type and built string to temp.dat, logging any failure. GUI mode builds a Terminal.Gui
 * window where the radio handler sets the current frame, helper and database type in static
 * fields, and the button handlers read them. Approve tests the connection and, on success, writes
 * the same two lines and stops the application.
 */
using DbConfigurationTool.DbFrames;
using NStack;
using BravaTia.Shared.Db;
using BravaTia.Shared.Db.ConnectionString;
using BravaTia.Shared.Db.Enums;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Terminal.Gui;
using DbConfigurationTool.ConnectionString;

namespace DbConfigurationTool
{
	public class Program
	{
		public static RadioGroup dbTypesRadioGroup;
		public static TextField connectionstringCreated;
		
		/// <summary>
		/// _selectedFrame, _baseConnectionString and _selectedDbType are set together by the radio
		/// handler, and the button handlers assume all three refer to the same database type.
		/// </summary>
		private static BaseDbParamsFrame _selectedFrame;
		public static MySqlFrame mySQLFrame;
		public static MSSQL_SQLAuthFrame msSQL_SQLAuthFrame;
		public static MSSQL_WinAuthFrame msSQL_WinAuthFrame;
		public static MariaDBFrame mariaDBFrame;
		
		private static BaseConnectionString _baseConnectionString;
		
		public static ConStringMariaDB conStringMariaDB = new ConStringMariaDB();
		public static ConStringMySQL conStringMySQL = new ConStringMySQL();
		public static ConStringSQLServerAuth conStringSQLServerAuth = new ConStringSQLServerAuth();
		public static ConStringSQLWinAuth  conStringSQLWinAuth = new ConStringSQLWinAuth();
		
		public static FrameView ButtonsFrame;
		public static FrameView dbParamsFrame;

		public static DatabaseTypes _selectedDbType;

		[STAThread]
		public static void Main(string[] args)
		{
			Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File("DbConfigurationTool.log").CreateLogger();
			// Console.SetWindowSize is supported only on Windows, so other platforms keep their
			// terminal size. The 117 by 32 size fits the 31-row window below the one-row menu.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				Console.SetWindowSize(117, 32);
			}
			// Contains compares whole elements case-sensitively, so "-Silent" or "--silent" opens
			// the GUI instead.
			if (args.Contains("-silent")) // Start from installer
			{
				StartFromCommandLine();
			}
			else // Start from GUI
			{
                Application.Init();
				var top = Application.Top;
				// This one rectangle is shared by all four parameter frames, so each fills the
				// same place inside dbParamsFrame.
				var paramsFrameRect = new Rect(0, 0, 74, 17);
				var menu = new MenuBar(new MenuBarItem[] {
					new MenuBarItem ("_File", new MenuItem []{
						new MenuItem ("_Quit", "", () => { Application.RequestStop(); })
					}),
					new MenuBarItem ("_Help", new MenuItem [] {
						new MenuItem ("_Version", "", () => MessageBox.Query (10, 7, "Version", "DbConfigurationTool\n\nVersion: 1.0.0\n\n", "Ok")),
						new MenuItem ("_About", "", () => MessageBox.Query (30, 22, "About", Properties.Resources.About, "Ok"))
					})
				});
				top.Add(menu);
				var container = new Window(new Rect(0, 1, 117, 31), "DbConnectionTool");
				top.Add(container);
				
				FrameView dbTypeFrame = new FrameView(new Rect(0, 8, 115, 21), "Connection String parameters");
				FrameView connectionStringFrame = new FrameView(new Rect(0, 29, 115, 5), "Connection String")
				{
					Visible = false // hidden
				};
				
				// DB Types frameView
				BuildDbTypesRadioGroup(container);
				
				// Create connection string frameView
				Label connectionstring = new Label("ConnectionString: ")
				{
					X = 2,
					Y = Pos.Center(),
				};
				connectionstringCreated = new TextField()
				{
					X = Pos.Right(connectionstring) + 1,
					Y = Pos.Center(),
					Width = 90
				};
                connectionStringFrame.Add(connectionstring, connectionstringCreated);
				
				container.Add(dbTypeFrame);
				container.Add(connectionStringFrame);
				
				// FrameViews
				dbParamsFrame = new FrameView(new Rect(0, 0, 76, 19), "DbParameters");
				ButtonsFrame = new FrameView(new Rect(77, 0, 36, 19), "Action");
				
				// Buttons
				Button createConBtn = new Button(2, 3, "Create connection string")
				{
					Visible = false
				};
				Button testConnectionBtn = new Button(7, 6, "Test connection");
				Button approveBtn = new Button(11, 9, "Approve");
				
				ButtonsFrame.Add(createConBtn, testConnectionBtn, approveBtn);
				
				// init all frames
				mariaDBFrame = new MariaDBFrame(paramsFrameRect, $"{DatabaseTypes.MariaDB}");
				// Each frame is built once here and reused. The radio handler only swaps which one
				// sits in dbParamsFrame.
				msSQL_WinAuthFrame = new MSSQL_WinAuthFrame(paramsFrameRect, $"{DatabaseTypes.MsSqlWindowsAuthentication}");
				msSQL_SQLAuthFrame = new MSSQL_SQLAuthFrame(paramsFrameRect, $"{DatabaseTypes.MsSqlAuthentication}");
				mySQLFrame = new MySqlFrame(paramsFrameRect, $"{DatabaseTypes.MySql}");
				
				dbTypeFrame.Add(dbParamsFrame, ButtonsFrame);
				
				// onClicks buttons
				createConBtn.Clicked += CreateConBtn_Clicked;
				testConnectionBtn.Clicked += TestConBtn_Clicked;
				approveBtn.Clicked += ApproveBtn_Clicked;
				
				// enable event selectedItemChanged
				dbTypesRadioGroup.SelectedItemChanged += DbTypesRadioGroup_SelectedItemChanged;
				// The handler is attached before this assignment so that any change event it
				// raises fills the parameter panel. Until the handler runs, the selected frame,
				// helper and type fields are unset.
				dbTypesRadioGroup.SelectedItem = 0;
				
				Application.Run();
			}
			Log.CloseAndFlush();
		}
		
		static void BuildDbTypesRadioGroup(Window window)
		{
			FrameView dbTypes = new FrameView(new Rect(0, 0, 115, 8), "DB Type");

			// The order of this list fixes the indexes the radio handler switches on: 0 is SQL
			// login, 1 is Windows login, 2 is MySQL and 3 is MariaDB.
			List <string> list = new List <string> { DatabaseTypes.MsSqlAuthentication.ToString(),
				DatabaseTypes.MsSqlWindowsAuthentication.ToString(),
				DatabaseTypes.MySql.ToString(),
				DatabaseTypes.MariaDB.ToString()
			};
			
			Label selectDbTypeLabel = new Label(1, 1, "Select DB Type: ");
			dbTypesRadioGroup = new RadioGroup(20,1, list.Select(lb => (ustring)lb).ToArray())
			{ HotKeySpecifier = new Rune() };
			dbTypes.Add(selectDbTypeLabel, dbTypesRadioGroup);
			window.Add(dbTypes);
		}
		
		/// <summary>
		/// Any exception from parsing, type lookup or building is caught once at the end and
		/// written to the log. Nothing is shown in a console dialog here.
		/// </summary>
		private static void StartFromCommandLine()
		{
			try
			{
				Log.Debug("************************************************************  Start running DbConfigurationTool....  ************************************************************");
				// This reads the process arguments again instead of using Main's array. Index 0 is
				// the program path, which Main's args does not contain.
				string[] args = Environment.GetCommandLineArgs();
				// Each argument containing "password" is logged as ***, and so is the argument
				// after it, unless the password argument already carried its value with = or :.
				// For example, "-password secret -server db" logs as "***, ***, -server, db" after
				// the path, while "password=secret" masks only itself.
				Log.Debug("Command line arguments:... {0}", string.Join(", ", args.Select((v, i) => IsPasswordArgument(v) || (i > 0 && IsPasswordArgument(args[i - 1]) && !args[i - 1].Contains('=') && !args[i - 1].Contains(':')) ? "***" : v))); // log all the command line arguments

				var arguments = new Arguments(args);

				ConnectionProperties parameters = Parse(arguments);

				// Parse returns null when a numeric value fails to convert. Throwing here routes
				// that case to the logged stop below.
				if (parameters == null)
				{
					throw new Exception("DbConfigurationTool stopped.");
				}

				// The parse ignores case, so "mysql" and "MySql" both match. A missing value or an
				// unknown name throws into the catch below.
				var dbType = Enum.Parse<DatabaseTypes>(arguments.GetValue("dbtype"), true);
				BaseConnectionString stringConnectionByType = null;

				switch (dbType)
				{
					case DatabaseTypes.MySql:
						stringConnectionByType = new ConStringMySQL();
						break;
					case DatabaseTypes.MariaDB:
						stringConnectionByType = new ConStringMariaDB();
						break;
					case DatabaseTypes.MsSqlWindowsAuthentication:
						stringConnectionByType = new ConStringSQLWinAuth();
						break;
					case DatabaseTypes.MsSqlAuthentication:
						stringConnectionByType = new ConStringSQLServerAuth();
						break;
					default:
						// This is reached when dbtype is a number that Enum.Parse accepts but that
						// is none of the four handled members.
						throw new ApplicationException("unknown db type");
				}
				CreateAndReturnConnectionString(parameters, dbType.ToString(), stringConnectionByType);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Reading received parameters failed. DbConfigurationTool stopped.");
				if (ex.InnerException != null)
				{
					Log.Error(ex.InnerException, "Reason: {0}");
				}
			}
		}

		private static bool IsPasswordArgument(string argument)
		{
			return argument != null && argument.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0;
		}
		
		private static void CreateAndReturnConnectionString(ConnectionProperties parameters, string dbType, 
			BaseConnectionString baseConnectionString)
		{
			// On failure the helper shows a box and returns null, and ToString then throws before
			// temp.dat is created, so the caller logs the failure.
			var conString = baseConnectionString.CreateConnectionString(parameters).ToString();
			// write output in file
			using (StreamWriter outputFile = File.CreateText("temp.dat"))
			{
				// The file holds two lines, the type name and then the connection string.
				// File.CreateText replaces any earlier temp.dat in the current working directory.
				outputFile.WriteLine(dbType);
				outputFile.WriteLine(conString);
			}
		}
		
		private static ConnectionProperties Parse(Arguments arguments)
		{
			var server = arguments.GetValue("server");
			var database = arguments.GetValue("database");
			var userId = arguments.GetValue("userid");
			var port = arguments.GetValue("port");
			var password = arguments.GetValue("password");
			var minPoolSize = arguments.GetValue("minpoolsize");
			var maxPoolSize = arguments.GetValue("maxpoolsize");
			var connectionLifetime = arguments.GetValue("connectionlifetime");

			// Only server and database are required. userId and password pass through as null, and
			// absent numeric values become 0.
			if (server == null || database == null)
			{
				throw new Exception("In command line mode must be provided the follow params: server, database, userId, password, port, maxPoolSize, connectionLifetime");
			}
			
			ConnectionProperties serverParams = null;
			// A non-numeric port or pool value makes int.Parse throw. The error is logged and null
			// is returned, rather than a partly filled object.
			try
			{
				serverParams = new ConnectionProperties
				{
					Server = server,
					Database = database,
					UserId = userId,
					Port = port != null ? int.Parse(port) : 0,
					Password = password,
					MaxPoolSize = maxPoolSize != null ? int.Parse(maxPoolSize) : 0,
					MinPoolSize = minPoolSize != null ? int.Parse(minPoolSize) : 0,
					ConnectionLifetime = connectionLifetime != null ? int.Parse(connectionLifetime) : 0
				};
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Reading received parameters failed.");
			}
			return serverParams;
		}

		private static void DbTypesRadioGroup_SelectedItemChanged(SelectedItemChangedArgs obj)
		{
			// Each case sets the frame, helper and type together and clears the text field,
			// because a string built earlier belongs to the previous type.
			switch (dbTypesRadioGroup.SelectedItem)
			{
				case 2: //MySQL
					_selectedFrame = mySQLFrame;
					_baseConnectionString = conStringMySQL;
					_selectedDbType = DatabaseTypes.MySql;
					mySQLFrame.Visible = true;
					connectionstringCreated.Text = "";
					break;
				case 0: // MS SQL
					_selectedFrame = msSQL_SQLAuthFrame;
					_baseConnectionString = conStringSQLServerAuth;
                    _selectedDbType = DatabaseTypes.MsSqlAuthentication;
                    msSQL_SQLAuthFrame.Visible = true;
					connectionstringCreated.Text = "";
					break;
				case 1: // MS SQL WIN
					_selectedFrame = msSQL_WinAuthFrame;
					_baseConnectionString = conStringSQLWinAuth;
                    _selectedDbType = DatabaseTypes.MsSqlWindowsAuthentication;
                    msSQL_WinAuthFrame.Visible = true;
					connectionstringCreated.Text = "";
					break;
				case 3: // MariaDB
					_selectedFrame = mariaDBFrame;
					_baseConnectionString = conStringMariaDB;
                    _selectedDbType = DatabaseTypes.MariaDB;
                    mariaDBFrame.Visible = true;
					connectionstringCreated.Text = "";
					break;
				default:
					// Any index other than the four labels built by BuildDbTypesRadioGroup lands
					// here.
					throw new ApplicationException("unknown db type");
			}
			// RemoveAll before Add keeps one parameter frame in the panel. Without it, earlier
			// frames would stay stacked in the same rectangle.
			dbParamsFrame.RemoveAll();
			dbParamsFrame.Add(_selectedFrame);
		}

		private static void CreateConBtn_Clicked()
		{
            
            try
			{
				var connectionProperties = _selectedFrame.GetConnectionProperties();
				if (connectionProperties != null)
				{
					var builtConString = ConnectionStringHelper.BuildConnectionString(connectionProperties, true, _selectedDbType, Log.Logger);
					// The text field is updated only for a non-empty result, so a failed build
					// leaves the previous text in place.
					if (!ustring.IsNullOrEmpty(builtConString))
					{
						connectionstringCreated.Text = builtConString;
					}
				}
				else
				{
					connectionstringCreated.Text = "";
				}
			}
			catch (Exception ex)
			{
				MessageBox.ErrorQuery(25, 8, "Error", "Connection String not created.", "Ok");
			}
		}
		
		private static void TestConBtn_Clicked()
		{
			try
			{
				// CheckConnection reports connection failures itself. This catch covers exceptions
				// it lets through, such as those from reading the frame or building the string.
				CheckConnection();
			}
			catch (Exception ex)
			{
				MessageBox.ErrorQuery(25, 8, "Error", "Connection failed.", "Ok");
			}
		}

		private static void ApproveBtn_Clicked() 
		{
			// CreateText runs before the test, so every click replaces temp.dat. On success it
			// gets the type and string, and otherwise a starred diagnostic block.
			using (StreamWriter outputFile = File.CreateText("temp.dat"))
			{
				try
				{
					// The string written to the file is built with true as the helper's second argument.
					// The string that CheckConnection opens is built separately with false.
					var conString = ConnectionStringHelper.BuildConnectionString(_selectedFrame.GetConnectionProperties(), true, _selectedDbType, Log.Logger);

					if (CheckConnection())
					{
						outputFile.WriteLine(_selectedDbType);
						outputFile.WriteLine(conString);
						// The application stops only on success, so the window stays open for
						// another attempt after a failed test.
						Application.RequestStop();
					}
					else
					{
						outputFile.WriteLine($"***\nSelected DbType: {_selectedDbType}\nCreated connection string: {conString}\nTest connection for chosen DbType failed.\nPlease check the provided parameters.\n***");
					}
				}
				catch (Exception ex)
				{
					MessageBox.ErrorQuery(25, 20, "Error", "Parameters for creating connection string not provided correctly or connection string not created", "Exit");
					outputFile.WriteLine($"***\nSelected DbType: {_selectedDbType}\nParameters for creating connection string not provided correctly or connection string not created\nError: {ex}***");
				}
			}
		}

		/// <summary>
		/// The string is rebuilt from the current frame on each call and tested with the helper the
		/// radio handler last selected.
		/// </summary>
		private static bool CheckConnection(bool showSuccess = true)
		{
			var conString = ConnectionStringHelper.BuildConnectionString(_selectedFrame.GetConnectionProperties(), false, _selectedDbType, Log.Logger);
			bool isValidConnection = _baseConnectionString.CheckConnection(conString);
			if (isValidConnection)
			{
				CheckBravaTiaVersionDB(showSuccess);
			}
			return isValidConnection;
		}
		
		/// <summary>
		/// Shows the success box when showSuccess is set and returns true.
		/// </summary>
		private static bool CheckBravaTiaVersionDB(bool showSuccess)
		{
			if (showSuccess)
			{
				MessageBox.Query(25, 8, "DB Connection", "Connection Successful", "Ok");
			}
			return true;
		}
	}
}
