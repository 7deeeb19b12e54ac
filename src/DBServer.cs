using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.ComponentModel;
using iAnywhere.Data.AsaClient;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using System.IO;
using System.Reflection;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
	/// <summary>
	/// Starts, pings and stops the database servers.
	/// </summary>
	public class DBServer
	{

		#region Constants

		// Cache sizes recommended for 32 bit x86 Slice
		private const int MIN_CACHE_SIZE_STANDARD_STRATUM			= 64;
		private const int MAX_CACHE_SIZE_STANDARD_STRATUM			= 128;

		private const int MIN_CACHE_SIZE_BEL_STRATUM				= 256;
		private const int MAX_CACHE_SIZE_BEL_STRATUM				= 512;

		// BasicServers has a minumum and maximum cache size. We do not
		// want to take up too much memory in the kernel just for a heart
		// beat service.
		private const int MIN_CACHE_SIZE_BASIC_SERVER				= 4;
		private const int MAX_CACHE_SIZE_BASIC_SERVER				= 8;

		// Version of the DB lava files we are using
		private const int LAVA_VERSION_NUM							= 17;
		private const int QUICKBOOKS_MAJOR_VERSION_NUM				= 17;

		// PersonalServer Name Consatnts - Must be unique on the machine
		// and adhere to Sybase restrictions on engine names
		private const string PERSONAL_SERVER_NAME					= "QB_LocalServer_{0}";
		private const string PERSONAL_SERVER_NAME_2					= "QB_LocalServer2_{0}";

		// format QB_[machine name]_[lava version]
		private const string NETWORK_SERVER_NAME					= "QB_{0}_{1}";			

		// Recovery Server Names
		private const string RECOVERY_SERVER_NAME					= "QB_RecoveryServer_{0}";
		private const string RECOVERY_SERVER_NAME_2					= "QB_RecoveryServer2_{0}";

		// Utility DB Server Name
		private const string UTILITYDB_SERVER_NAME					= "QB_UtilityDBServer_{0}";
		private const string UTILITYDB_SERVER_NAME_2				= "QB_UtilityDBServer2_{0}";

		// ReadOnly Server Names
		private const string READONLY_SERVER_NAME					= "QB_ReadOnlyServer_{0}";
		private const string READONLY_SERVER_NAME_2					= "QB_ReadOnlyServer2_{0}";

		// Server Startup Constants

		// DB Server Startup argument strings
		private const string NETWORK_SERVER_LAUNCH_STRING	=	"{0} -n {1} -gd ALL -gk ALL -gu ALL -gp {2}  -ch {3}M -c {4}M -ti 0 -oe {5} -x tcpip(BroadcastListener=NO;port={6})  -ec simple -ct-";
		
		private const string PERSONAL_SERVER_LAUNCH_STRING =	"{0} -n {1} -gd ALL -gk ALL -gu ALL -gp {2}  -ch {3}M -c {4}M -ti 0 -oe {5} -x none -ct-";

		// Server connect string - startup with db file
		private const string START_SERVER_WITH_FILE_CONN_STRING  = "UID={0};PWD={1};AutoStop=NO;StartLine={2};DBF={3};ENG={4};POOLING=FALSE";

		// Server connect string - startup without db file 
		private const string START_SERVER_WITHOUT_FILE_CONN_STRING  = "UID={0};PWD={1};AutoStop=NO;DBN={2};StartLine={3};ENG={4};POOLING=FALSE"; 

		// Server pinging connection string
		private const string PING_PS_SERVER_WITH_FILE_CONN_STRING		= "ENG={0};UID={1};PWD={2};DBF={3};AutoStart=NO;POOLING=FALSE";
		internal const string PING_PS_SERVER_WITHOUT_FILE_CONN_STRING	= "ENG={0};UID={1};PWD={2};DBN={3};AutoStart=NO;POOLING=FALSE";
		private const string PING_NW_SERVER_WITHOUT_FILE_CONN_STRING	= "ENG={0};UID={1};PWD={2};DBN={3};AutoStart=NO;COMMLINKS=TCPIP(TIMEOUT={4};IP={5};PORT={6});POOLING=FALSE";

		// Server stop connection string
		private const string STOP_PERSONAL_SERVER_CONN_STRING		= "UID={0};PWD={1};DBN={2};ENG={3};POOLING=FALSE";
		private const string STOP_NETWORK_SERVER_CONN_STRING		= "UID={0};PWD={1};DBN={2};ENG={3};COMMLINKS=TCPIP(TIMEOUT={4};IP={5};PORT={6});POOLING=FALSE";

		// Server command
		private const string STOP_SERVER_COMMAND						= "STOP ENGINE";

		// Metadata information
		internal const string METADATA_USERNAME						= "metadata_user";
		internal const string METADATA_PASSWORD						= "metadata_pwd";
		
		// UtilityDB information
		internal const string UTILITYDB_USERNAME						= "DBA";
		internal const string UTILITYDB_PASSWORD						= "SQL";
		internal const string UTILITYDB_DSN							= "UTILITY_DB";

		// Utility DB INI file section
		private const string UTILDB_INI_FILE_SECTION					= "[UTILITY_DB]";

		// Utility DB INI File password format
		private const string UTILDB_INI_FILE_PWD_FORMAT				= "PWD={0}";

		// Executable file names
		private const string PERSONAL_SERVER_EXE					= "QBDBMgr.exe";
		private const string NETWORK_SERVER_EXE						= "QBDBMgrN.exe";

		// Directory seperator string
		private const string DIR_BACKSLASH_FORMATTER				= "\\";

		// DBServer executable path format
		private const string DBSERVER_EXE_PATH_FORMAT				= "{0}\\{1}";

		// DBServer Log file name format
		private const string DBSERVER_LOG_FILE_FORMAT				= "\"{0}\"";

		// Server specific switches

		// ReadOnly server switch
		private const string READONLY_SWITCH						= " -r ";
		
		// Missing log file recovery server switch
		private const string RECOVERY_SWITCH						= " -f ";

		// Quiet server switches
		private const string QUIET_SERVER_SWITCH					= " -qw -qi -qs";
		
		// Liveness timeout switch
		private const string LIVENESS_TIMEOUT_SWITCH				= " -tl {0}";

		// Server logging switch
		private const string SERVER_LOGGING_SWITCH					= " -o {0} ";

		// Detailed Server logging switch
		private const string SERVER_DETAILED_LOGGING_SWITCH			= " -z ";

		// Server request level logging switch
		private const string SERVER_REQUEST_LEVEL_LOGGING_SWITCH	= " -zr all -zo {0}";

		// String delimiter to seperate server name from DBServer executable launch string
		private const string SERVER_STARTUP_STRING_DELIMITER		= "-n";

		// Liveness timeout default value
		private const int	LIVENESS_TIMEOUT_DEFAULT_VALUE			= 120;

		// Server startup constants
		private const int SERVER_PAGE_SIZE							= 4096;
		internal const int SERVER_PORT								= 10172;

		// Max seconds for ADO.NET connect timeout
		private const int SERVER_TIMEOUT							= 5;

		// Sleep slice (in ms) to allow DB server startup
		private const int SERVER_STARTUP_SLEEP_TIME					= 1000;

		// Sleep slice (in ms) to allow DB server Recovery startup.
		private const int SERVER_STARTUP_RECOVERY_SLEEP_TIME		= 30000;
		internal const int SERVER_MAX_RECONNECTS					= 5;

		// This setting is used in PingServer to check whether the server process has started only
		// if server was launched outside ADO.NET. With 1 second sleep slice, by default we will actually wait
		// for 22 seconds. This fits nicely within our contract that the API should not take more than 30 seconds.
		private const int PING_MAX_RETRY_ATTEMPTS					= 22;

		// Log files

		private const string PERSONAL_SERVER_LOGFILE				= "{0}_LogFile.log";
		private const string NETWORK_SERVER_LOGFILE					= "{0}N_LogFile.log";

		private const string PERSONAL_SERVER_REQUEST_LEVEL_LOGFILE_NAME = "{0}_RequestLevelLogging.log";
		private const string NETWORK_SERVER_REQUEST_LEVEL_LOGFILE_NAME	= "{0}N_RequestLevelLogging.log";

		private const string SERVER_STARTUP_ERROR_LOGFILE_NAME			= "DBStartup.log";

		// Utility DB INI file
		private const string UTIL_DB_INI_FILE						= "Util_db.ini";

		// QBLanShare INI File 
		private const string QBLANSHARE_INI_FILE					= "QBLanShare.ini";

		// INI file key values
		private const string INI_KEY_VALUE_ON						= "ON";
		private const string INI_KEY_VALUE_OFF						= "OFF";

		// DBServer INI file section
		internal const string DBSERVER_INI_SECTION					= "DATABASE_SERVER";

		// DB Server logging
		private const string DBSERVER_INI_KEY_SERVER_LOGGING		= "DBServerLogging";

		// Detailed dbserver logging
		private const string DBSERVER_INI_KEY_DETAILED_SERVER_LOGGING = "DetailedServerLogging";
		
		// Detailed request level logging
		private const string DBSERVER_INI_KEY_REQUEST_LEVEL_LOGGING = "RequestLevelLogging";
		
		// Turning server in to a loud server
		private const string DBSERVER_INI_KEY_LOUD_SERVER			= "LoudServer";
		
		// Server liveness timeout value
		private const string DBSERVER_INI_KEY_LIVENESS_TIMEOUT		= "LivenessTimeout";		
		
		// Server port number
		internal const string DBSERVER_INI_KEY_PORT					= "PortNumber";

		//Max Ping Attempt settings
		private const string DBSERVER_INI_KEY_PING_RETRY_ATTEMPTS	= "MaxPingRetryAttempts";
		
		#endregion 

		#region Public methods

		/// <summary>
		/// This method starts a DB server of the given type
		/// in the given mode and connects to the supplied dbfile
		/// if the dbfile name is null then the DB server will be started
		/// using the UtilityDB file and connect to that.
		/// </summary>
		/// <param name="serverType">DB Server type</param>
		/// <param name="serverMode">Server hosting mode</param>
		/// <param name="fileNameWithPath">DB file name with path</param>
		public static void StartServer(ServerType serverType, ServerHostingMode serverMode, String fileNameWithPath)
		{
			try
			{
				// The server type and mode are checked when the parameters are built, so an
				// unsupported pair such as a network ReadOnlyServer throws before any ping or
				// launch is tried.
				DBServerParameters serverInfo = GetServerStartupParameters(serverType, serverMode);

				bool serverStarted = false;
				
				// First ping the server
				serverStarted = PingServer(serverInfo, fileNameWithPath);

				// Only a failed ping leads to a launch, so calling StartServer twice in a row
				// starts at most one server.
				if (! serverStarted)
				{
					String startupString = BuildServerLaunchString(serverInfo);

					StartServerProcessUsingADONET(startupString, fileNameWithPath, serverInfo);			
				}
			}
			catch(AsaException Ex)
			{
				
				String errorMessage = String.Format("QBLanShare failed to start {0}", serverType.ToString());
				throw new QBServerException(errorMessage, Ex, LanShareError.ServerStartError);
			}
			catch(Exception Ex)
			{
				String errorMessage = String.Format("QBLanShare failed to start {0}", serverType.ToString());
				throw new QBServerException(errorMessage, Ex, LanShareError.ServerStartError);
			}
			finally
			{
				// Delete the temp password file
				lock (typeof(DBServer))
				{
					// This runs on success and on failure, so the generated network password never
					// stays in the ini file after a start attempt.
					DBServer.DeleteUtilDBIniFile();
				}
			}			
		}

		/// <summary>
		/// This method starts the server process using congfigured startup parameters
		/// </summary>
		private static void StartServerProcessUsingADONET(String startupString, String fileNameWithPath, DBServerParameters serverInfo)
		{
			// The ADO.NET connect string carries the server launch line in StartLine. Opening the
			// connection is what launches the server process when no engine with this name is
			// running.
			String cachedConnectString = "";			
			bool retryConnect = false;			
			int reconnectCounter = 0;

			// With a database file, the connection uses the metadata credentials and the short
			// path of the file. Without one, it connects to the utility database with the password
			// for this hosting mode.
			if (fileNameWithPath != null) 
			{
				// The short form of the path is used inside the connect string. A long path
				// containing spaces or semicolons could otherwise break the key=value parsing.
				String shortFilePath = Utilities.GetShortFilePath(fileNameWithPath);

				cachedConnectString = String.Format(START_SERVER_WITH_FILE_CONN_STRING, METADATA_USERNAME, 
					METADATA_PASSWORD, startupString, shortFilePath, serverInfo.serverName);
			}
			else
			{
				// In network mode this call writes a new random password to the util ini file
				// before the server is started.
				cachedConnectString = String.Format(START_SERVER_WITHOUT_FILE_CONN_STRING, UTILITYDB_USERNAME, 
					GenerateUtilDBPassword(serverInfo.serverHostingMode), UTILITYDB_DSN, startupString, serverInfo.serverName);
			}

			Logger.Log(SpcfLevel.Info,
				String.Format("Starting {0} ...", serverInfo.serverType.ToString()));

			do
			{
				try 
				{
					String	obfuscatedString = Utilities.ObfuscateConnectionString(cachedConnectString);

					Logger.Log(SpcfLevel.Debug, 
						String.Format("Trying to start {0} with ADO.NET using connection string {1} ", serverInfo.serverType.ToString(), obfuscatedString));

					// This is reset at the start of each pass, so the loop ends unless a catch
					// block sets it again.
					retryConnect = false;

					// Once the connection opens, the server is running. The connection is only
					// needed for the launch and is closed right after.
					AsaConnection serverConnect = ASAHandler.GetServerConnection(cachedConnectString);
					
					String serverStartedMsg = String.Format("{0} started successfully with minCache : {1}MB, maxCache : {2}MB", 
						serverInfo.serverType.ToString(), serverInfo.minCacheSizeMB, serverInfo.maxCacheSizeMB);
					Logger.Log(SpcfLevel.Info, serverStartedMsg);

					serverConnect.Close();
					serverConnect.Dispose();
				}
				catch(AsaException Ex)
				{
					// Error -103 is taken to mean the launch through ADO.NET may not have
					// happened. A fresh ping decides whether the process has to be started
					// directly.
					if (Ex.NativeError == ASAHandler.SQLE_INVALID_PASSWORD)
					{
						// Try pinging the server before starting the process as
						// this seems to be a Windows 95/98 issue. Win 95/98 may not be able to 
						// create a child process and return just a warning. Manually pinging to make 
						// sure that the server is up. Wasting a bit of time here but its ok for now.
						if (! PingServer(serverInfo, fileNameWithPath))
						{
							// Start the DB server directly - do not use ADO.NET
							StartServerProcessWithoutADONET(startupString, serverInfo, fileNameWithPath);
						}
						else
						{
							String serverStartedMsg1 = String.Format("{0} started successfully with minCache : {1}MB, maxCache : {2}MB", 
								serverInfo.serverType.ToString(), serverInfo.minCacheSizeMB, serverInfo.maxCacheSizeMB);
							Logger.Log(SpcfLevel.Info, serverStartedMsg1);
						}
					}
						// We could receive connection closed exception while connecting and this 
						// should be retried with more attempts.
					else if (reconnectCounter < SERVER_MAX_RECONNECTS) 
					{
						reconnectCounter++;
						// The handler is called before each retry so it can react to the specific
						// connection error for this file.
						ASAHandler.ASAConnectionErrorHandler(Ex, fileNameWithPath); 
						retryConnect = true;
					}
					else
					{
						Logger.Log(SpcfLevel.Error, "Unable to recover from connection failures to the " + serverInfo.serverType.ToString() + ". Max retry attempts reached!.");
						throw;
					}
				}
			}
				// Try again
			while (retryConnect);
		}

		/// <summary>
		/// This method starts the server process without ADO.NET or any database connections
		/// This is only used as a last resort
		/// </summary>
		private static void StartServerProcessWithoutADONET(String startupString, DBServerParameters serverInfo, String fileNameWithPath)
		{		
			// Server executable
			// The launch string is split once, at the first " -n ", so a "-n" in a host name or a
			// log path stays in the arguments.
			String[] startStrings = startupString.Split(new String[] { " " + SERVER_STARTUP_STRING_DELIMITER + " " }, 2, StringSplitOptions.None);
			String serverExecutableString = startStrings[0];
			// The "-n" that the split removed is put back, so the arguments start with the engine
			// name switch again.
			String serverStartupString = SERVER_STARTUP_STRING_DELIMITER + " " + startStrings[1];

			Logger.Log(SpcfLevel.Info, 
				"Trying to start " + serverInfo.serverType.ToString() + " withouth ADO.NET with startup string " + startupString);

			// The process handle is not waited on, and is released at once. Whether the server is
			// up is decided only by pinging it.
			Process DBServerProcess = Process.Start(serverExecutableString, serverStartupString);
			DBServerProcess.Dispose();
			// The wait is at least 22 pings one second apart, about 22 seconds. The ini file can
			// only make it longer.
			int maxPingRetryAttempt = GetMaxPingRetryAttemptValue();
			bool serverStarted = false;
			
			// Ping repeatedly as DB Server may take very long to startup 
			// when there are lots of connecting clients and server become too busy
			for (int i  = 1 ; i <= maxPingRetryAttempt; i++)
			{
				serverStarted = PingServer(serverInfo, fileNameWithPath);
				if (serverStarted)
				{
					break;
				}
				Thread.Sleep(SERVER_STARTUP_SLEEP_TIME);
				Logger.Log(SpcfLevel.Warn, 
					String.Format("Unable to locate {0}. Pinging again after {1} second ...", serverInfo.serverType.ToString(), i));
			}

			// A failed ping after a direct launch is reported as ServerPingFailure rather than a
			// start error. StartServer still rewraps it as ServerStartError.
			if (!serverStarted)
			{
				String errorMessage = String.Format("Unable to ping {0} after creating the process without ADO.NET", 
					serverInfo.serverType.ToString());
				throw new QBServerException(errorMessage, LanShareError.ServerPingFailure);
			}


			Logger.Log(SpcfLevel.Info,
				serverInfo.serverType.ToString() + " started successfully with startup string " + startupString);
		}

		/// <summary>
		/// This method reads the ini file to read any retry attempt value that was configured.
		/// It also makes sure that the compiled value is the minimum of retry attempts
		/// </summary>
		/// <returns>retry attempt value</returns>
		private static int GetMaxPingRetryAttemptValue()
		{
			// The compiled value is the floor. A configured value of zero, a negative value or any
			// value of 22 or less leaves it at 22.
			int maxPingRetryAttempt = PING_MAX_RETRY_ATTEMPTS;
			String QBLanShareINIFile = Utilities.GetLogFileLocation() + QBLANSHARE_INI_FILE;
			int configuredPingRetryAttempt = Utilities.GetIntValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_PING_RETRY_ATTEMPTS, QBLanShareINIFile);
			if (configuredPingRetryAttempt > maxPingRetryAttempt)
			{
				maxPingRetryAttempt = configuredPingRetryAttempt;
			}
			return maxPingRetryAttempt;
		}

		/// <summary>
		/// This method starts pings the server with the supplied parameters.
		/// If a file name is supplied the DB file is also opened
		/// </summary>
		/// <param name="serverInfo">DB Server info</param>
		/// <param name="fileNameWithPath">supplied file name</param>
		private static bool PingServer(DBServerParameters serverInfo, String fileNameWithPath)
		{
			bool	serverPinged		= false;
			String	connectString		= "";
			String  obfuscatedString	= "";
			bool    retryConnect		= false;
			int     reconnectCounter    = 0;
		    // An empty connection is created here so that the finally block always has something
		    // to close, even when the very first connect attempt throws.
		    AsaConnection conn = new AsaConnection();

			// Assemble the connect string to ping the server with or without the file name
			if (fileNameWithPath != null)
			{
				connectString = String.Format(PING_PS_SERVER_WITH_FILE_CONN_STRING, serverInfo.serverName,
											METADATA_USERNAME, METADATA_PASSWORD, fileNameWithPath );
			}
			else
			{
				if (serverInfo.serverHostingMode == ServerHostingMode.PersonalServerMode)
				{
					connectString = String.Format(PING_PS_SERVER_WITHOUT_FILE_CONN_STRING, serverInfo.serverName,
												UTILITYDB_USERNAME, GenerateUtilDBPassword(serverInfo.serverHostingMode), UTILITYDB_DSN);
				}
				else if (serverInfo.serverHostingMode == ServerHostingMode.NetworkServerMode)
				{
					// A network ping goes to this machine's host name on the server's port: the
					// PortNumber from the ini file, or else SERVER_PORT.
					connectString = String.Format(PING_NW_SERVER_WITHOUT_FILE_CONN_STRING, serverInfo.serverName,
												UTILITYDB_USERNAME, GenerateUtilDBPassword(serverInfo.serverHostingMode), 
												UTILITYDB_DSN, SERVER_TIMEOUT, Dns.GetHostName(), serverInfo.portNumber);
				}
				else
				{
					String errorMessage = String.Format("Unknown server mode {0}", serverInfo.serverHostingMode.ToString());
					throw new QBServerException(errorMessage, LanShareError.ServerInvalidOperation);
				}
			}

			do
			{
				try
				{
					// Try pinging the server
					retryConnect = false;
					obfuscatedString = Utilities.ObfuscateConnectionString(connectString);
					Logger.Log(SpcfLevel.Debug, 
						String.Format("Trying to ping {0} with connection string {1} ", serverInfo.serverType.ToString(), obfuscatedString));

					conn = ASAHandler.GetServerConnection(connectString);						

					if (conn.State == ConnectionState.Open)
					{
						serverPinged = true;
						Logger.Log(SpcfLevel.Info, 	"Ping to " + serverInfo.serverType.ToString() + " successful.");
					}
				}
				catch (AsaException Ex)
				{
					// Expected Ping times out when no database is running
					if (Ex.NativeError == ASAHandler.SQLE_ENGINE_NOT_RUNNING)
					{
						Logger.Log(SpcfLevel.Warn, 
							"Ping to " + serverInfo.serverType.ToString() + " with connection string " + obfuscatedString + " Failed!.");
						serverPinged = false;
					}
					else if (Ex.NativeError == ASAHandler.SQLE_UNABLE_TO_START_DATABASE)
					{
						// Try connecting few times 
						Logger.Log(SpcfLevel.Error, 
							"Ping to " + serverInfo.serverType.ToString() + " with connection string " + obfuscatedString + " Failed with -82 error!.");
						if (reconnectCounter < SERVER_MAX_RECONNECTS) 
						{
							reconnectCounter++;						
							ASAHandler.ASAConnectionErrorHandler(Ex, fileNameWithPath); 
							retryConnect = true;
						}
						else
						{
							Logger.Log(SpcfLevel.Error, "Unable to recover from ping connection failures to the " + serverInfo.serverType.ToString() + ". Max retry attempts reached!.");
							throw;
						}
					}
					else
					{
						// Other errors can be tolerated for ping purposes
						serverPinged = true;
						Logger.Log(SpcfLevel.Info, "Ping to " + serverInfo.serverType.ToString() + " successful.");
					}

				}
				finally
				{
					// A successful ping does not keep the connection open; it is closed on every
					// pass through the loop.
					conn.Close();
					conn.Dispose();
				}
			}
			while (retryConnect);
			return serverPinged;
		}

		/// <summary>
		/// This method generates a random password if the given mode is network mode
		/// for personal server we just use a default password
		/// saves the script in a temp file to be used for ping/startup
		/// </summary>
		/// <param name="serverMode">Server hosting mode</param>
		/// <returns>the new password</returns>
		private static String GenerateUtilDBPassword(ServerHostingMode serverMode)
		{
			String utilDBpassword = "";
			// The password file has a fixed name and is shared by all threads. The lock keeps one
			// thread's write from interleaving with another's.
			lock (typeof(DBServer))
			{
				utilDBpassword = GenerateUtilDBPasswordInternal(serverMode);
			}

			return utilDBpassword;
		}

		/// <summary>
		/// Internal method to create UtilDBPass ini file
		/// </summary>
		/// <param name="serverMode">Server hosting mode</param>
		/// <returns>the new password</returns>
		private static String GenerateUtilDBPasswordInternal(ServerHostingMode serverMode)
		{			
			String password = null;
			// Each call in network mode creates a new GUID and overwrites the file. The password
			// that counts is the one generated closest to the server launch or connect that reads
			// it.
			if (serverMode == ServerHostingMode.NetworkServerMode)
			{
				password = Guid.NewGuid().ToString();
				// The path is relative, so the file is created in the process's current working
				// directory. DeleteUtilDBIniFile uses the same relative name and depends on that
				// directory not changing in between.
				StreamWriter writer = new StreamWriter(UTIL_DB_INI_FILE, false);				
				writer.WriteLine(UTILDB_INI_FILE_SECTION);
				writer.WriteLine(String.Format(UTILDB_INI_FILE_PWD_FORMAT, password));
				writer.Flush();
				writer.Close();
			}
			else
			{
				// Personal mode uses the fixed utility password and writes no file.
				password = UTILITYDB_PASSWORD;
			}

			return password;
		}

		/// <summary>
		/// Deletes the UtilDB ini file
		/// </summary>
		private static void DeleteUtilDBIniFile()
		{
			try
			{
				// If the file does not exist, File.Delete does not throw. Other failures are only
				// logged, so cleanup never hides the result of the start attempt.
				File.Delete(UTIL_DB_INI_FILE);
			}
			catch (Exception e)
			{
				Logger.Log(SpcfLevel.Error, "Unable to delete util_db file.", e);
			}
		}

		/// <summary>
		/// This method stops a DBServer based on server type. If the server is there it will be stopped.
		/// </summary>
		/// <param name="serverType">type of DBServer</param>
		/// <param name="mode">Hosting mode of the server</param>
		public static void StopServer(ServerType serverType, ServerHostingMode mode)
		{
			String connectString = "";
			String serverName = GetServerName(serverType, mode);

			// Build the connect string depending on the mode
			if (mode == ServerHostingMode.NetworkServerMode)
			{
				// A network stop uses a newly generated password. This has to match what the
				// running server accepts for the utility database. It goes to the server's port.
				connectString = String.Format(STOP_NETWORK_SERVER_CONN_STRING, UTILITYDB_USERNAME,
					GenerateUtilDBPassword(mode), UTILITYDB_DSN, serverName, SERVER_TIMEOUT, Dns.GetHostName(), GetPrimaryServerParameters(mode).portNumber);
			}
			else if (mode == ServerHostingMode.PersonalServerMode)
			{
				connectString = String.Format(STOP_PERSONAL_SERVER_CONN_STRING,UTILITYDB_USERNAME,
												UTILITYDB_PASSWORD, UTILITYDB_DSN, serverName);
			}
			else
			{
				String errorMessage = String.Format("Unknown server mode {0}", mode.ToString());
				throw new QBServerException(errorMessage, LanShareError.ServerInvalidOperation);
			}
			
			String obfuscatedString = Utilities.ObfuscateConnectionString(connectString);

			Logger.Log(SpcfLevel.Debug, 
				"Attempting to stop " + serverType.ToString() + " with connect string " + obfuscatedString);
			try
			{
				// Executing STOP ENGINE ends the server; the connection and command are released after it.
				using (AsaConnection conn = ASAHandler.GetServerConnection(connectString))
				using (AsaCommand stopServerCmd = new AsaCommand(STOP_SERVER_COMMAND, conn))
				{
					stopServerCmd.ExecuteNonQuery();
				}
			}
			catch (AsaException Ex)
			{
				// If no database exists ignore the ping failure error
				if ((Ex.NativeError != ASAHandler.SQLE_ENGINE_NOT_RUNNING) &&
					(Ex.NativeError != ASAHandler.SQLE_COMMUNICATIONS_ERROR))
				{					
					String errorMessage = String.Format("Error stopping {0} with error code {1} ", serverType.ToString(), Ex.NativeError);
					throw new QBServerException(errorMessage, Ex, LanShareError.ServerStopError);
				}
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// This method formulates the startup parameters based on 
		/// server type and mode
		/// </summary>
		/// <param name="serverType">type of DB Server</param>
		/// <param name="serverMode">Hosting mode of the server</param>
		/// <returns></returns>
		private static DBServerParameters GetServerStartupParameters(ServerType serverType, ServerHostingMode serverMode)
		{
			DBServerParameters serverInfo = new DBServerParameters();

            // Only the PrimaryServer supports network mode. Every other type always runs as a
            // personal server.
            if ((serverMode == ServerHostingMode.NetworkServerMode) && (serverType != ServerType.PrimaryServer))
            {
                String errorMessage = String.Format("You cannot use the network server for a {0}", serverType.ToString());
                throw new QBServerException(errorMessage, LanShareError.ServerInvalidOperation);
            }

			// Server type decides the startup parameters
			switch (serverType)
			{
				case ServerType.PrimaryServer:
					serverInfo = GetPrimaryServerParameters(serverMode);
					break;
				
				case ServerType.ReadOnlyServer:
					serverInfo = GetReadOnlyServerParameters();
					break;

				case ServerType.UtilityDBServer:
					serverInfo = GetUtilityDBServerParameters();
					break;

				case ServerType.MissingLogFileRecoveryServer:
					serverInfo = GetMissingLogFileServerParameters();
					break;

			}
			
			// Log the server info			
			LogServerStartupParameterInfo(serverInfo);
			
			return serverInfo;
		}

		/// <summary>
		/// Logs server parameters in debug mode for easier debugging
		/// </summary>
		/// <param name="serverInfo">startup information shtructure</param>
		private static void LogServerStartupParameterInfo(DBServerParameters serverInfo)
		{
			Logger.Log(SpcfLevel.Debug, 
				serverInfo.serverType.ToString() + " startup info ... ");

			Logger.Log(SpcfLevel.Debug, 
				String.Format("ServerName = {0}, ServerMode = {1}", serverInfo.serverName, 
				serverInfo.serverHostingMode.ToString()));

			Logger.Log(SpcfLevel.Debug, 
				String.Format("MinCacheSize : {0}MB, MaxCacheSize : {1}MB, PageSize : {2}KB", serverInfo.minCacheSizeMB, 
				serverInfo.maxCacheSizeMB, serverInfo.pageSize));

			Logger.Log(SpcfLevel.Debug, 
				String.Format("Server path = {0}, portNumber = {1}, specialServerSwitch = {2}", serverInfo.serverPath, 
				serverInfo.portNumber, serverInfo.serverStartupSpecialSwitch));

			Logger.Log(SpcfLevel.Debug, 
				String.Format("Server startup error log file location = {0}", serverInfo.startupErrorLogFileName));
		}
		
		/// <summary>
		/// This method generates the DBserver startup properties for a personal server
		/// </summary>
		/// <param name="serverMode">server hosting mode</param>
		/// <returns>server startup properties</returns>
		private static DBServerParameters GetPrimaryServerParameters(ServerHostingMode serverMode)
		{
			DBServerParameters serverInfo = GetDefaultServerParameters();

			// Use configured cache sizes
			serverInfo.minCacheSizeMB		= ConfigurationManager.MinCacheSizeForDB;
			serverInfo.maxCacheSizeMB		= ConfigurationManager.MaxCacheSizeForDB;
			
			serverInfo.serverType			= ServerType.PrimaryServer;
		
			if (serverMode == ServerHostingMode.PersonalServerMode)
			{			
				serverInfo.serverName = GetServerName(ServerType.PrimaryServer, ServerHostingMode.PersonalServerMode);
			}

			else if (serverMode == ServerHostingMode.NetworkServerMode)
			{
				serverInfo.serverHostingMode	= ServerHostingMode.NetworkServerMode;
			
				serverInfo.serverName			= GetServerName(ServerType.PrimaryServer, ServerHostingMode.NetworkServerMode);

				// Network mode swaps in the network executable. The executable search in
				// GetCurrentExecutionPath still looks only for the personal executable.
				serverInfo.serverPath			= GetCurrentExecutionPath() + NETWORK_SERVER_EXE;

				String QBLanShareINIFile		= Utilities.GetLogFileLocation() + QBLANSHARE_INI_FILE;
				String portNumStr				= Utilities.GetValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_PORT, QBLanShareINIFile);

				if (portNumStr != null)
				{
					// A PortNumber in the ini file that is not a number makes Int32.Parse throw
					// FormatException. StartServer reports this as a start failure.
					serverInfo.portNumber		= Int32.Parse(portNumStr);
				}
				else
				{
					serverInfo.portNumber		= SERVER_PORT;
				}
			}
			else
			{
				String errorMessage						= String.Format("Unknown server mode {0}", serverMode.ToString());
				throw new QBServerException(errorMessage, LanShareError.ServerInvalidOperation);
			}

			return serverInfo;
		} // end GetPrimaryServerParameters

		/// <summary>
		/// This method generates the server info for a utility DB server
		/// Useful only in this mode. No network mode available
		/// </summary>
		/// <returns>Utility server's parameters</returns>
		private static DBServerParameters GetUtilityDBServerParameters()
		{
			DBServerParameters serverInfo		= GetDefaultServerParameters();
			serverInfo.serverType				= ServerType.UtilityDBServer;
			serverInfo.serverName				= GetServerName(ServerType.UtilityDBServer, ServerHostingMode.PersonalServerMode);

			return serverInfo;
		}

		/// <summary>
		/// This method generates recovery server info 
		/// </summary>
		/// <returns>recover server parameters</returns>
		private static DBServerParameters GetMissingLogFileServerParameters()
		{
			DBServerParameters serverInfo		= GetDefaultServerParameters();
			serverInfo.serverType				= ServerType.MissingLogFileRecoveryServer;
			serverInfo.serverStartupSpecialSwitch = RECOVERY_SWITCH;

			serverInfo.serverName				= GetServerName(ServerType.MissingLogFileRecoveryServer, ServerHostingMode.PersonalServerMode);

			return serverInfo;
		}

		/// <summary>
		/// This method generates the ReadOnly Server parameters
		/// </summary>
		/// <returns>ReadOnly Server parameters</returns>
		private static DBServerParameters GetReadOnlyServerParameters()
		{
			DBServerParameters serverInfo		= GetDefaultServerParameters();
			serverInfo.serverType				= ServerType.ReadOnlyServer;
			serverInfo.serverStartupSpecialSwitch = READONLY_SWITCH;

			serverInfo.serverName				= GetServerName(ServerType.ReadOnlyServer, ServerHostingMode.PersonalServerMode);

			return serverInfo;
		}

		/// <summary>
		/// Gets the database server name based on mode and type
		/// </summary>
		/// <param name="serverType">DB server type</param>
		/// <param name="serverMode">DB server mode</param>
		/// <returns>server name computed</returns>
		internal static string GetServerName(ServerType serverType, ServerHostingMode serverMode)
		{
			String serverName = "";
			switch (serverType)
			{
				case ServerType.PrimaryServer:
					if (serverMode == ServerHostingMode.PersonalServerMode)
					{
						serverName = GetPersonalServerName(PERSONAL_SERVER_NAME, PERSONAL_SERVER_NAME_2);
					}
					else if (serverMode == ServerHostingMode.NetworkServerMode)
					{
						serverName = GetPrimaryNetworkServerName();
					}
					else
					{
						throw new QBServerException("Attempting to get an unknown mode of PrimaryServer", LanShareError.ServerInvalidOperation);
					}
					break;
				case ServerType.ReadOnlyServer:
					serverName = GetPersonalServerName(READONLY_SERVER_NAME, READONLY_SERVER_NAME_2);
					break;
				case ServerType.MissingLogFileRecoveryServer:
					serverName = GetPersonalServerName(RECOVERY_SERVER_NAME, RECOVERY_SERVER_NAME_2);
					break;
				case ServerType.UtilityDBServer:
					serverName = GetPersonalServerName(UTILITYDB_SERVER_NAME, UTILITYDB_SERVER_NAME_2);
					break;
				
			}

			return serverName;
		}
		
		/// <summary>
		/// This method computes the network primary server name
		/// </summary>
		/// <returns>Primary network server name</returns>
		internal static string GetPrimaryNetworkServerName()
		{
			return String.Format(NETWORK_SERVER_NAME, Dns.GetHostName(), LAVA_VERSION_NUM);
		}

		/// <summary>
		/// Computes a personal server names
		/// </summary>
		/// <param name="serverName1">first name</param>
		/// <param name="serverName2">second name</param>
		/// <returns>one of the two servers</returns>
		private static string GetPersonalServerName(string serverName1, string serverName2)
		{
			// There are two instances of server running in a single machine in EvolutionWorkgroup
			// When basic server is running in the machine where both the servers are running if you make a call for ping
			// then Primary server is restarted because of two instances of server running parallely with primary server as master.
			// To avoid this, basic server is used a different server but still makes a call form QBLanShare DLL
			// where as the Primary server runs open DB. So we need a distinct server to be running for basic server.

			String serverName = "";

			// For example, PERSONAL_SERVER_NAME with lava version 17 becomes "QB_LocalServer_17".
			serverName = String.Format(serverName1, LAVA_VERSION_NUM);

			// A machine whose host name is the formatted name gets the second name.
			if (Dns.GetHostName() == serverName)
			{
				serverName = String.Format(serverName2, LAVA_VERSION_NUM);
			}

			return serverName;
		}
		
		/// <summary>
		/// This method generates default common server parameters which will be overridden 
		/// by each server method
		/// </summary>
		/// <returns></returns>
		private static DBServerParameters GetDefaultServerParameters()
		{
			DBServerParameters serverInfo	= new DBServerParameters();

			// These are the basic-server defaults of 4 to 8 MB. Each type's method overrides only
			// the fields it needs.
			serverInfo.maxCacheSizeMB		= MAX_CACHE_SIZE_BASIC_SERVER;
			serverInfo.minCacheSizeMB		= MIN_CACHE_SIZE_BASIC_SERVER;
			
			serverInfo.pageSize				= SERVER_PAGE_SIZE;
			serverInfo.serverName			= "";
			serverInfo.serverStartupSpecialSwitch = "";
			// A port of 0 is never put on a command line, because only the network launch string
			// formats portNumber, and only GetPrimaryServerParameters sets network mode.
			serverInfo.portNumber			= 0;
								
			// Default error log file location
			serverInfo.startupErrorLogFileName	= FormatDBServerLogFileName(SERVER_STARTUP_ERROR_LOGFILE_NAME);

			// By default we are hosting in personal server mode
			// We might change this according to current evolution settings 
			// This will decide the type of db server .exe used
			serverInfo.serverHostingMode	= ServerHostingMode.PersonalServerMode;

			// Default server type is Primary
			serverInfo.serverType			= ServerType.PrimaryServer;

			// Server path is personal by default. Override where
			// necessary with network server name
			serverInfo.serverPath			= GetCurrentExecutionPath() + PERSONAL_SERVER_EXE;

			return serverInfo;
		}

		/// <summary>
		/// Formats the db server log file name as it is generally used everywhere
		/// </summary>
		/// <param name="logFileName">file name</param>
		/// <returns>DB server formatted log file name</returns>
		private static String FormatDBServerLogFileName(String logFileName)
		{
			// Log paths are wrapped in double quotes so that a log folder containing spaces stays
			// a single command-line argument.
			return String.Format(DBSERVER_LOG_FILE_FORMAT, Utilities.GetLogFileLocation() + logFileName);
		}

		/// <summary>
		/// This method computes the current execution location
		/// </summary>
		/// <returns>location where the current exe is running</returns>
		private static String GetCurrentExecutionPath()
		{
			String longFilePath = "";

			Logger.Log(SpcfLevel.Debug, "Locating DBServer executables...");
			Assembly currentExecutionAssembly = Assembly.GetExecutingAssembly();
			String currentExecutionAssemblyPath = Path.GetDirectoryName(currentExecutionAssembly.Location);
			// The personal executable decides the folder. The network executable is assumed to sit
			// next to it.
			String fullPath = String.Format(DBSERVER_EXE_PATH_FORMAT, currentExecutionAssemblyPath, PERSONAL_SERVER_EXE);
			
			if (!File.Exists(fullPath)) 
			{
				// GetCallingAssembly here returns this same assembly, because the call comes from
				// inside DBServer. The fallback path normally repeats the first check.
				Assembly callingAssembly = Assembly.GetCallingAssembly();
				String callingAssemblyPath = Path.GetDirectoryName(callingAssembly.Location);
				fullPath = String.Format(DBSERVER_EXE_PATH_FORMAT, callingAssemblyPath, PERSONAL_SERVER_EXE); 

				if (File.Exists(fullPath)) 
				{
					longFilePath = callingAssemblyPath + DIR_BACKSLASH_FORMATTER;
					Logger.Log(SpcfLevel.Debug, 
						String.Format("Found dbserver executables at the calling assembly location : {0}", longFilePath));
				} 
				else 
				{
					Logger.Log(SpcfLevel.Error, 					
						String.Format("Unable to locate dbserver executables at {0}", fullPath));
				}
			}
			else
			{
				longFilePath = currentExecutionAssemblyPath + DIR_BACKSLASH_FORMATTER;
				Logger.Log(SpcfLevel.Debug, 
					String.Format("Found dbserver executables at the executing assembly location : {0}", longFilePath));
			}

			// When neither location has the executable, this is an empty string, and the launch
			// string ends up with just the executable's file name.
			return longFilePath;
		}

		/// <summary>
		/// This method builds the server launch string used to programatically 
		/// start the DB server outside the ADO.NET framework. 
		/// </summary>
		/// <param name="serverInfo">DB Server info</param>
		/// <returns>startup string</returns>
		private static String BuildServerLaunchString(DBServerParameters serverInfo)
		{
			String serverLauncherString = "";

			if (serverInfo.serverHostingMode == ServerHostingMode.NetworkServerMode)
			{
				// The -ch switch gets the maximum cache size and -c the minimum. For example,
				// primary sizes of 64 and 128 give "-ch 128M -c 64M".
				serverLauncherString = String.Format(NETWORK_SERVER_LAUNCH_STRING, 
				    serverInfo.serverPath, serverInfo.serverName, serverInfo.pageSize,
				    serverInfo.maxCacheSizeMB, serverInfo.minCacheSizeMB, 
					serverInfo.startupErrorLogFileName, serverInfo.portNumber);
			}
			else
			{
				serverLauncherString = String.Format(PERSONAL_SERVER_LAUNCH_STRING, 
					serverInfo.serverPath, serverInfo.serverName, serverInfo.pageSize,
				    serverInfo.maxCacheSizeMB, serverInfo.minCacheSizeMB, 
					serverInfo.startupErrorLogFileName);
			}

			// Add the server quiet switches
			serverLauncherString += GetQuietServerSwitches();

			// Add server logging to the app
			serverLauncherString += GetServerLoggingSwitches(serverInfo.serverHostingMode, serverInfo.serverType);

			// Add server liveness timeout to the app
			serverLauncherString += GetLivenessTimeoutSwitch();

			// If requested append it to the end. This could be missing log file recovery switch
			// or read only switches as event
			serverLauncherString += serverInfo.serverStartupSpecialSwitch;

			Logger.Log(SpcfLevel.Debug, 
				String.Format("Server launch string = {0}", serverLauncherString));

			return serverLauncherString;
		}

		/// <summary>
		/// This method sees if the liveness timeout was set in the INI file.
		/// This is an advanced setting to override ASA heartbeat timeout.
		/// The existing heartbeat subsystem is killing some servers spuriously 
		/// causing app crashes and Windows DBT messages published by ASA. 
		/// The timeout is set to 2X the heartbeat frequency.
		/// </summary>
		private static String GetLivenessTimeoutSwitch()
		{
			String LivenessTimeoutSwitch = "";

			String QBLanShareINIFile	= Utilities.GetLogFileLocation() + QBLANSHARE_INI_FILE;
			String valueStr				= Utilities.GetValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_LIVENESS_TIMEOUT, QBLanShareINIFile);

			if (valueStr != null)
			{
				// The ini value is inserted without any checking. Whatever text is configured goes
				// straight onto the server command line.
				LivenessTimeoutSwitch = String.Format(LIVENESS_TIMEOUT_SWITCH, valueStr);
			}
			else
			{
				LivenessTimeoutSwitch = String.Format(LIVENESS_TIMEOUT_SWITCH, LIVENESS_TIMEOUT_DEFAULT_VALUE);
			}

			return LivenessTimeoutSwitch;
		}

		/// <summary>
		/// This method checks to see if a server logging switch is set in the INI file
		/// if it has been set to ON, we log all events to the DBServer startup file
		/// </summary>
		/// <param name="serverMode">Server mode</param>				
		/// <returns>server logging switch</returns>
		private static String GetServerLoggingSwitches(ServerHostingMode serverMode, ServerType serverType)
		{
			String serverLoggingSwitch = "";
			String typeStr = "";

			String QBLanShareINIFile = Utilities.GetLogFileLocation() + QBLANSHARE_INI_FILE;
			typeStr = Utilities.GetValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_SERVER_LOGGING, QBLanShareINIFile);

			// The ON test is case-insensitive. A missing key, or any value other than ON, leaves
			// logging off.
			if ((typeStr != null) && (typeStr.ToUpper() == INI_KEY_VALUE_ON))
			{
				if (serverMode == ServerHostingMode.PersonalServerMode)
				{
					// The log file name includes the server type, so each type writes to its own
					// file. For example, a ReadOnlyServer in personal mode writes to
					// "ReadOnlyServer_LogFile.log".
					String serverLogFileString = String.Format(PERSONAL_SERVER_LOGFILE, serverType.ToString());
					serverLogFileString = FormatDBServerLogFileName(serverLogFileString);
					serverLoggingSwitch += String.Format(SERVER_LOGGING_SWITCH, serverLogFileString);
				}
				else if (serverMode == ServerHostingMode.NetworkServerMode)
				{
					String serverLogFileString = String.Format(NETWORK_SERVER_LOGFILE, serverType.ToString());
					serverLogFileString = FormatDBServerLogFileName(serverLogFileString);
					serverLoggingSwitch += String.Format(SERVER_LOGGING_SWITCH, serverLogFileString);
				}
				else
				{
					throw new QBServerException("Unknown Mode", LanShareError.ServerInvalidOperation);
				}
			}

			//Attempt to see if detailed logging is ON. This is only used when the server is running in singe threaded mode.
			typeStr = Utilities.GetValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_DETAILED_SERVER_LOGGING, QBLanShareINIFile);

			// The -z switch is added in any hosting mode once the key is ON. The single-threaded
			// condition in the comment above is not checked here.
			if ((typeStr != null) && (typeStr.ToUpper() == INI_KEY_VALUE_ON))
			{
				serverLoggingSwitch += SERVER_DETAILED_LOGGING_SWITCH;
			}

			//Attempt to see if Request level logging is ON.
			typeStr = Utilities.GetValueFromINIFile(DBSERVER_INI_SECTION, DBSERVER_INI_KEY_REQUEST_LEVEL_LOGGING, QBLanShareINIFile);

			if ((typeStr != null) && (typeStr.ToUpper() == INI_KEY_VALUE_ON))
			{
				if (serverMode == ServerHostingMode.PersonalServerMode)
				{
					String requestLevelLogFileString = String.Format(PERSONAL_SERVER_REQUEST_LEVEL_LOGFILE_NAME, serverType.ToString());
					requestLevelLogFileString = FormatDBServerLogFileName(requestLevelLogFileString);
					serverLoggingSwitch += String.Format(SERVER_REQUEST_LEVEL_LOGGING_SWITCH, requestLevelLogFileString);
				}
				else if (serverMode == ServerHostingMode.NetworkServerMode)
				{
					String serverRequestLevelLogFileString = String.Format(NETWORK_SERVER_REQUEST_LEVEL_LOGFILE_NAME, serverType.ToString());
					serverRequestLevelLogFileString = FormatDBServerLogFileName(serverRequestLevelLogFileString);
					serverLoggingSwitch += String.Format(SERVER_REQUEST_LEVEL_LOGGING_SWITCH, serverRequestLevelLogFileString);
				}
				else
				{
					throw new QBServerException("Unknown Mode", LanShareError.ServerInvalidOperation);
				}
			}

			return serverLoggingSwitch;
		}

		/// <summary>
		/// This method adds the switches to quiet the server.
		/// This still needs to go away once we fix the externally visible
		/// problem of connection failure dialogs
		/// </summary>
		/// <returns>Server quietening switches</returns>
		private static String GetQuietServerSwitches()
		{
			String serverQuietSwitches = "";

			serverQuietSwitches += QUIET_SERVER_SWITCH;

			return serverQuietSwitches;
		}

		#endregion
	
		/// <summary>
		/// Holds server startup info and parameters
		///  </summary>
		private struct DBServerParameters
		{
			internal String serverPath;
			internal String serverName;
			/// <summary>
			/// pageSize is in bytes, 4096. It is passed straight to -gp, even though the debug log
			/// labels it KB.
			/// </summary>
			internal int	pageSize;
			internal int	minCacheSizeMB; 
			internal int	maxCacheSizeMB;
			internal int	portNumber;
			internal String startupErrorLogFileName;
			internal ServerHostingMode serverHostingMode;
			internal ServerType serverType;
			internal String serverStartupSpecialSwitch;
		}
	
	}
}
