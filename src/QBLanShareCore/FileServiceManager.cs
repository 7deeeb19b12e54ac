using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iAnywhere.Data.AsaClient;

using System.Collections.Generic;

//for the sha1 serviceprovider
using System.Security.Cryptography;

using System.Net;
using Intuit.Spc.Foundations.Primary.Logging;


namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
	/// <summary>
    /// Main Responsibility of File Service Manager is:
    /// 1. To get the file metadata from a given company file
    /// </summary>
    /// <remarks>
    /// This class assumes all the file paths are given in the format of "C:\.." 
    /// </remarks>
	internal class FileServiceManager
	{
		/****************Metadata dump specific constants*************************************/
			
		//Metadata dump COM/ODBC constants
		private const string METADATA_INI_SECTION			= "METADATA";
		private const string METADATA_KEY_DATA_VER			= "DBVersion";
		private const string METADATA_KEY_QB_MAJOR_VER		= "DBMajorVersion";
		private const string METADATA_KEY_QB_RELEASE_NUMBER = "DBReleaseNumber";
		private const string METADATA_KEY_FLAVOR			= "DBFlavorNumber";
		private const string METADATA_KEY_ADMIN_NAME		= "Name";
		private const string METADATA_KEY_ADMIN_PASSWORD	= "Key";
		private const string METADATA_KEY_COMPANY_FILE_NAME = "CompanyFileName";
		private const string METADATA_KEY_DB_SCHEMA_VER		= "DBQBSchemaVersion";
		private const string METADATA_KEY_DB_INC_SCHEMA_VER = "DBIncrementalSchemaVersion";
		private const string METADATA_KEY_USER_COUNT		= "UserCount";
		private const string METADATA_KEY_FILE_MODE			= "FileMode";
		private const string METADATA_KEY_USER_LIST			= "List";
		private const string METADATA_KEY_DBTYPE			= "DBType";
		private const string METADATA_KEY_SAMPLEFILE		= "FileIsSample";
		private const string METADATA_KEY_CHALLENGETEXT		= "ChallengeText";
        internal const string QBLANSHARE_INI_FILE           = "QBLanShare.ini";

		//Metadata connection strings
		private const string METADATA_CONN		    = "AutoStart=NO;CON=MetaDataDump\\{0};UID={1};PWD={2};DBF={3};ServerName={4};APP={5};DBN={6}";
		/// <summary>
		/// Suffix appended to the company file name, e.g. a GUID g gives "gmta". The same value is
		/// used as the connection name and the application name.
		/// </summary>
		private const string METADATA_APPINFO		= "{0}mta";
		/// <summary>
		/// Directory, file name and suffix with no separator before the suffix: C:\Data + Co.qbw +
		/// "gmta" gives C:\Data\Co.qbwgmta, next to the company file.
		/// </summary>
		private const string METADATA_FILE_WITH_PATH= "{0}\\{1}{2}";
		/// <summary>
		/// Reported to clients as the service port in GetQBLanServiceInfo; it is not read from the
		/// ini file.
		/// </summary>
		private const string QBLANSERVICE_PORT_NUM	= "10171";

		/*************************************************************************************/

		private static bool   s_IsShared			= false;

		/// <summary>
		/// string.Format fills only {0} to {4}; the %s markers for connection name, user and
		/// password pass through unchanged into the string returned to the client. {1} is this
		/// machine's host name and {2} the database server port.
		/// </summary>
		private static readonly string s_SHARING_MODE_CONN_STRING		  = "CON=%s;UID=\"%s\";PWD=\"%s\";DBF={0};CommLinks=\"tcpip(IP={1};TO=7;port={2})\";ServerName={3};DBN={4}";
		private static readonly string s_NOTSHARING_MODE_CONN_STRING	  = "CON=%s;UID=\"%s\";PWD=\"%s\";DBF={0};ServerName={1};DBN={2}";

		//replace the {0} with the company file path
		private static readonly string m_kExpMsgPathNotExists       = "The given file path does not exist: {0}";
		private static readonly string m_kExpMsgFileNoAccessForDatabase   = "Could not set proper access permission for database";
		private static readonly string m_kExpMsgMetadata                  = "Error in GetFileMetaData";
		/// <summary>
		/// Database server port used when the ini file gives no PortNumber.
		/// </summary>
		private static readonly string m_kDatabaseServerPortNumber  = "10172";
        private static readonly string m_kInvalidFilePath           = "There is a problem in the give company file path. Error code: {0}";
        private static readonly string m_kFcsError                  = "FCS failed to translate the file path. Error code: {0}";

		private PermissionManager                          m_permissionManager;
		private PathConverter							   m_pathConverter;

		public FileServiceManager() 
        {
			m_permissionManager          = new PermissionManager();
			m_pathConverter				= new PathConverter();

		}

        /// <exception cref="QBServerException">LanShareError.InvalidFilePath</exception>
        /// <exception cref="QBServerException">LanShareError.FcsError</exception>
        /// <exception cref="QBServerException">LanShareError.FileNotExists</exception>
        protected string GetLocalPathFromUNC(string uncPath)
        {
            StringBuilder localPathSb = new StringBuilder();
            // Only QBServerException is caught; any other failure of the lookup, such as a COM
            // error, passes through unwrapped.
            try
            {
                PathConverter.StatusCode errCode = m_pathConverter.GetLocalPathFromUncPath(uncPath, localPathSb);

                if (errCode != PathConverter.StatusCode.Success)
                {
                    // ShareNotExists, InvalidShare and InvalidPath all end here, with the status
                    // name in the message.
                    string errMsg = string.Format(m_kInvalidFilePath, errCode);
                    throw new QBServerException(errMsg, LanShareError.InvalidFilePath);
                }
            }
            catch (QBServerException lanShareException)
            {
                // A path that the converter rejects is reported as it is; only a failure of the lookup becomes FcsError.
                if (lanShareException.LanShareError == LanShareError.InvalidFilePath)
                {
                    throw;
                }
                string exceptionMsg = string.Format(m_kFcsError, lanShareException.LanShareError);
                // The converter's own FcsError is wrapped again; both constructors log, so the
                // failure appears twice in the log.
                throw new QBServerException(exceptionMsg, LanShareError.FcsError);
            }
            string localPath = localPathSb.ToString();
            // Non-UNC paths come back from the converter unchanged, so this is the only check they
            // get.
            if (false == File.Exists(localPath))
            {
                string sMessage = string.Format(m_kExpMsgPathNotExists, localPath);
                throw new QBServerException(sMessage, LanShareError.FileNotExists);
            }

            return localPath;
        }


        /// <exception cref="QBServerException">LanShareError.FileNoAccessForDatabase</exception>
        protected bool ValidateFileAccessPermission(string localFilePath)
        {

            //set file access permision for the service account
            bool ok = m_permissionManager.SetCompanyFilePermission(localFilePath);
            if (!ok)
            {
                throw new QBServerException(m_kExpMsgFileNoAccessForDatabase, LanShareError.FileNoAccessForDatabase);
            }

            //set file access permission for the folder containing the file
            string permissionDir = Path.GetDirectoryName(localFilePath); 
            // The folder must be granted too; failing either grant raises the same error, and a
            // file grant already made stays in place.
            ok = m_permissionManager.SetCompanyFilePermission(permissionDir);
		    if (!ok)
			{
                throw new QBServerException(m_kExpMsgFileNoAccessForDatabase, LanShareError.FileNoAccessForDatabase);
		    }

            return true;
        }

        /// <summary>
        /// Returns the sha1 hash of a given string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string HashString(string value)
        {
            // SHA-1 gives 20 bytes, which Base64 writes as 28 characters ending in one '=';
            // trimmed, the result is always 27 characters. It is used as the database name, so one
            // local path always maps to the same name, and paths differing only in case map to
            // different names.
            SHA1 sha = new SHA1CryptoServiceProvider();

            //encode the supplied string into a byte array 
            byte [] bufferedValue = Encoding.UTF8.GetBytes(value);

            //hash the encoded byte array
            byte [] hashedByteArray = sha.ComputeHash(bufferedValue);

            //release the cryptoprovider
            sha.Clear();

            //return the hashed string, without its trailing Equal signs
            return Convert.ToBase64String(hashedByteArray).TrimEnd(new char[] { '=' });
            

        }
        /// <summary>
        /// This function is used by PC/LAN clients to get the hash and connection info necessary to open a file in PASS.
        /// The connection info depends on whether the server is shared.
        /// this function will not check for file evaluation errors    
        /// </summary>
        /// <param name="uncPath"></param>
        /// <returns>The open string for the filepath given</returns>
        /// <exception cref="QBServerException">
        /// Throws an exception when the file path cannot be translated or accessed
        /// </exception>
		public string GetCompanyFileOpenInfo(string uncPath)
		{
			string localPath = GetLocalPathFromUNC(uncPath);
			//compute the sha1 hash on the local path
			string hash = HashString(localPath);
            // Permissions are set before any connection info is built, so a file that cannot be
            // granted yields only an exception.
            ValidateFileAccessPermission(localPath);
            string openInfo = null;
            string serverName = "";
            // The mode is read here and again in StartupDatabaseServer; both reads must see the
            // same value for the returned string to match the server that is started.
            if (IsServerShared())
            {
                serverName = DBServer.GetServerName(ServerType.PrimaryServer, ServerHostingMode.NetworkServerMode);
                // Clients get the port that the network server listens on: the PortNumber from the ini file, or else the default.
                string portNumber = Utilities.GetValueFromINIFile(DBServer.DBSERVER_INI_SECTION, DBServer.DBSERVER_INI_KEY_PORT, Utilities.GetLogFileLocation() + QBLANSHARE_INI_FILE);
                // The default applies only when the lookup returns null.
                openInfo = string.Format(s_SHARING_MODE_CONN_STRING, localPath, System.Net.Dns.GetHostName(), portNumber ?? m_kDatabaseServerPortNumber, serverName, hash);
			}
            else
            {
                serverName = DBServer.GetServerName(ServerType.PrimaryServer, ServerHostingMode.PersonalServerMode);
                openInfo = string.Format(s_NOTSHARING_MODE_CONN_STRING, localPath, serverName, hash);
            }
            // The server starts after the string is built; if it fails, the exception propagates
            // and no open info is returned.
            StartupDatabaseServer(localPath);
			return openInfo;
		}

		/// <summary>
		/// Retrieves the known server version.  This is the version 
		/// of QBLanShareSvc.exe
		/// </summary>
		/// <returns>The server version</returns>
		public string GetServerVersion()
		{
            // Version of the assembly that contains this class.
            return  System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// Retrieves the service information: version, stratum, 
		/// machine name and port number
		/// </summary>
		/// <returns>The service information</returns>
		public QBLanServiceInfo GetQBLanServiceInfo()
		{
			return new QBLanServiceInfo()
            {
                version = GetServerVersion(),
                stratum = ConfigurationManager.GetStratumString,
                machineName = System.Net.Dns.GetHostName(),
                portNumber = QBLANSERVICE_PORT_NUM
            };
		}

		/// <summary>
		/// Returns the sharing mode of the file service.  This is the share
        /// group of every company file being served.
		/// </summary>
		/// <returns>true if the QBLanShareSvc.exe service is shared, false otherwise.</returns>
		public bool IsServerShared()
		{
			// Static, so one setting covers every instance and stays until ShareServer is called
			// again.
			return s_IsShared;
		}
        /// <summary>
        /// Sets the sharing mode of the service
        /// </summary>
        /// <param name="toShare"></param>
        public static void ShareServer(bool toShare)
        {
            s_IsShared = toShare;
        }


		/// <summary>
        /// Startup the primary data server in either personal or shared server mode.
		/// Note: This is a mandatory operation for setting up a file for server based access.
		/// </summary>
		/// <param name="localFilePath">The local path of the data file.</param>
		/// <returns>True if server is started successfully. False otherwise.</returns>
		/// <exception cref="QBServerException"></exception>
		protected bool StartupDatabaseServer(string localFilePath)
		{
		    //startup the data file server
            if (IsServerShared())
            {
                DBServer.StartServer(ServerType.PrimaryServer, ServerHostingMode.NetworkServerMode, localFilePath);
            }
            else
            {
                DBServer.StartServer(ServerType.PrimaryServer, ServerHostingMode.PersonalServerMode,  localFilePath);
            }

		    return true;
        }

        public void StopPrimaryPersonalServer()
        {
            // Stop the primary database server.
            DBServer.StopServer(ServerType.PrimaryServer, ServerHostingMode.PersonalServerMode);
        }

		/// <summary>
		/// Gets the file meta data of a given file
		/// </summary>
		/// <param name="companyFileUncPath">The company file UNC path</param>
		/// <returns>The meta data of the file</returns>
		/// <exception cref="QBServerException">LanShareError.MetadataError</exception>
		public FileMetaData GetFileMetadata(string companyFileUncPath)
		{
            // These two run outside the try, so their QBServerExceptions reach the caller with
            // their own codes rather than MetadataError.
            string localPath = GetLocalPathFromUNC(companyFileUncPath);
            ValidateFileAccessPermission(localPath);
			FileMetaData metaData = new FileMetaData();
			string metaDataFileName = null;
			try
			{
			    //startup the metadata server
                DBServer.StartServer(ServerType.ReadOnlyServer, ServerHostingMode.PersonalServerMode, null);
				// A new GUID per call gives each request its own connection name and metadata
				// file, so concurrent requests on one company file do not share them.
				string uniqueRandomNumber = System.Guid.NewGuid().ToString();
				string appInfo = String.Format(METADATA_APPINFO, uniqueRandomNumber);
				string metaFileWithNoPath = Path.GetFileName(localPath);
				string metaFilePath = Path.GetDirectoryName(localPath);
				// Built from the same format and GUID as in ConnectAsMetaData; the two names must
				// stay identical for the file to be read and deleted.
				metaDataFileName = String.Format(METADATA_FILE_WITH_PATH, metaFilePath, metaFileWithNoPath, appInfo);

				// Connects first so the metadata file exists before it is read.
				ConnectAsMetaData(localPath, uniqueRandomNumber);
				metaData = ReadMetaDataFromIniFile(metaDataFileName);
			}
			catch(Exception e)
			{
                // Every failure inside, including the QBServerExceptions from ConnectAsMetaData,
                // becomes MetadataError with the original as inner exception.
                throw new QBServerException(m_kExpMsgMetadata, e, LanShareError.MetadataError);
			}
			finally
			{
                //Stop the metadata server and remove the metadata file, whether or not it was read
                DBServer.StopServer(ServerType.ReadOnlyServer, ServerHostingMode.PersonalServerMode);
				// Still null if the failure came before the name was built; FileCleaner ignores a
				// null path. Deletion runs on its own thread, so this returns without waiting.
				DeleteMtaFile(metaDataFileName);
			}
			return metaData;
		}

		private void DeleteMtaFile(string mtaFilePath)
		{
			FileCleaner deleter = new FileCleaner(mtaFilePath);
			// A new Thread is a foreground thread by default, so the process does not exit before
			// the delete finishes.
			System.Threading.Thread deleteThread = new System.Threading.Thread(new System.Threading.ThreadStart(deleter.RemoveFile));
			deleteThread.Start();
		}
		private FileMetaData ReadMetaDataFromIniFile(string metaDataFileName)
		{
			FileMetaData metaData = new FileMetaData();

			// Populate the MetaData structure
			metaData.dataVersion			= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_DATA_VER,		   metaDataFileName);	
			metaData.qbMajorVersion		= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_QB_MAJOR_VER,	   metaDataFileName);	
			metaData.qbReleaseNumber		= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_QB_RELEASE_NUMBER, metaDataFileName);	
			metaData.qbFlavorNumber		= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_FLAVOR,			   metaDataFileName);	
			metaData.schemaVersion		= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_DB_SCHEMA_VER,	   metaDataFileName);	
			metaData.incrementalSchemaVersion = Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_DB_INC_SCHEMA_VER, metaDataFileName);
			// Convert.ToInt16 turns a null value into 0, so a missing key reads as false or 0; a
			// non-numeric value throws FormatException, which GetFileMetadata wraps. Any non-zero
			// sample flag is true.
			metaData.fileIsSample         = Convert.ToBoolean(Convert.ToInt16(Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_SAMPLEFILE, metaDataFileName)));	
			metaData.fileMode				= Convert.ToInt16(Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_FILE_MODE, metaDataFileName));
			metaData.CFName					= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_COMPANY_FILE_NAME, metaDataFileName);
			metaData.userCount				= Convert.ToInt16(Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_USER_COUNT, metaDataFileName));
			metaData.adminName				= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_ADMIN_NAME, metaDataFileName);
			metaData.adminKey				= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_ADMIN_PASSWORD, metaDataFileName);
			metaData.userList				= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_USER_LIST, metaDataFileName);
			metaData.dbType				= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_DBTYPE, metaDataFileName);
			metaData.challengeText			= Utilities.GetValueFromINIFile(METADATA_INI_SECTION, METADATA_KEY_CHALLENGETEXT, metaDataFileName);

            // Replaced so callers never receive a null challenge text.
            if (null == metaData.challengeText)
            {
                metaData.challengeText = " ";
            }

			return metaData;
		}
        /// <exception cref="QBServerException">LanShareError.MetadataSuccessfulLoginError</exception>
        /// <exception cref="QBServerException">LanShareError.MetadataFileNotFound</exception>
        private void ConnectAsMetaData(string companyFileWithPath, string uniqueRandomNumber)
        {
            string metaFileWithPath = "";
            bool retryConnection = false;
            // File-in-use retries and other recoverable failures count against the one limit,
            // SERVER_MAX_RECONNECTS.
            int retryCounter = 0;
            string serverName= Utilities.GetMetaDataServerName();
            string appInfo = String.Format(METADATA_APPINFO, uniqueRandomNumber);
            string metaFileWithNoPath = Path.GetFileName(companyFileWithPath);
            string metaFilePath = Path.GetDirectoryName(companyFileWithPath);
            // Same hash GetCompanyFileOpenInfo computes for this local path, so both address the
            // same database name.
            string hash = HashString(companyFileWithPath);
            metaFileWithPath = string.Format(METADATA_FILE_WITH_PATH, metaFilePath, metaFileWithNoPath, appInfo);

            //Get Connection string
            string metadataConnStr = string.Format(METADATA_CONN, appInfo, DBServer.METADATA_USERNAME, DBServer.METADATA_PASSWORD, companyFileWithPath, serverName, appInfo, hash);
            
            //Open Connection
            do
            {
                try
                {
                    retryConnection = false;


                    // The password is masked before the string is logged.
                    string traceLog = string.Format("Attempting metadata connection with connection string : {0}", Regex.Replace(metadataConnStr, "PWD=[^;]*", "PWD=****"));
                    Logger.Log(SpcfLevel.Debug, traceLog);

                    //Open connection
                    AsaConnection metaDataConn = ASAHandler.GetServerConnection(metadataConnStr);

                    //For localhost connection, the above statement does not throw exception. Test for connection BE_STATE_Open is True, raise exception
                    if (System.Data.ConnectionState.Open == metaDataConn.State)
                    {
                        metaDataConn.Close();
                        metaDataConn.Dispose();
                        // Not an AsaException, so it leaves the loop uncaught and becomes
                        // MetadataError in GetFileMetadata.
                        throw new QBServerException("Successful metadata login", LanShareError.MetadataSuccessfulLoginError);
                    }
                }
                catch (AsaException asaException)
                {
                    //In the case of "-103" error, we are going to assume "Row was updated by another application and data is already changed"
                    if (asaException.NativeError == ASAHandler.SQLE_INVALID_PASSWORD)
                    {
                        // The refusal counts as success only if the metadata file is actually
                        // there.
                        if (false == System.IO.File.Exists(metaFileWithPath))
                        {
                            string message = string.Format("Metadata file not found for the company file {0}", companyFileWithPath);
                            throw new QBServerException(message, LanShareError.MetadataFileNotFound);
                        }
                        //iAnywhere also assume "Metadata login successful"
                        string traceString = string.Format("Metadata login successful for the file {0}", companyFileWithPath);
                        Logger.Log(SpcfLevel.Info, traceString);
                    }
                    else if (asaException.NativeError == ASAHandler.SQLE_FILE_IN_USE && retryCounter < DBServer.SERVER_MAX_RECONNECTS)
                    {
                        // Counted with the other retries: once they are spent, the error goes on below.
                        ++retryCounter;
                        retryConnection = true;
                            // Network server is not ready  Connect to remote server
                            metadataConnStr = string.Format(METADATA_CONN, appInfo, DBServer.METADATA_USERNAME, DBServer.METADATA_PASSWORD, companyFileWithPath, DBServer.GetPrimaryNetworkServerName(), appInfo, hash);
                    }
                    else
                    {
                        // Check for insufficient licenses if connection cannot be recovered
                        ASAHandler.ASAConnectionErrorHandler(asaException, companyFileWithPath);

                        // The error handler has already run once above and runs again before each
                        // retry; after the last attempt the original AsaException is rethrown.
                        if (retryCounter < DBServer.SERVER_MAX_RECONNECTS)
                        {
                            ++retryCounter;
                            //Attempt to connect to database
                            ASAHandler.ASAConnectionErrorHandler(asaException, companyFileWithPath);
                            retryConnection = true;
                        }
                        else
                        {
                            Logger.Log(SpcfLevel.Error,"Unable to recover from connection failures to the " + ServerType.ReadOnlyServer.ToString() + ". Max retry attempts reached!.");
                            // throw keeps the original AsaException and its stack trace.
                            throw;
                        }
                    }
                }
            }
            while (retryConnection);
        }
	}
}
