/*
 * Turns native error codes from failed ASA database connections into either a QBServerException
 * for the caller or a recovery step on disk. ASAConnectionErrorHandler is the entry point: some
 * codes throw at once, some pause or return quietly, and the start-database codes go to
 * Handle82Error. Handle82Error starts the company file again on a personal-mode utility server and
 * reads the more specific error. From that error it rejects the file, regenerates a missing
 * transaction log, or deletes a mismatched one, then stops the utility server.
 */
using System;
using System.Linq;
using iAnywhere.Data.AsaClient;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    internal class ASAHandler
    {
        /// <summary>
        /// Native error codes in the form AsaException.NativeError reports them; the switch in
        /// ASAConnectionErrorHandler and the catch in Handle82Error branch on them.
        /// </summary>
        internal const int SQLE_ALIAS_CLASH = -77;
        internal const int SQLE_UNABLE_TO_START_DATABASE = -82;
        internal const int SQLE_INVALID_DATABASE = -84;
        internal const int SQLE_COMMUNICATIONS_ERROR = -85;
        internal const int SQLE_ENGINE_NOT_RUNNING = -100;
        internal const int SQLE_INVALID_PASSWORD = -103;
        internal const int SQLE_UNABLE_TO_CONNECT = -105;
        internal const int SQLE_FILE_IN_USE = -816;
        internal const int SQLE_UNABLE_TO_START_DATABASE_VER_NEWER = -934;
        internal const int SQLE_UNABLE_TO_START_DATABASE_LOG_ERROR = -935;
        internal const int SQLE_FILE_NOT_DB = -1004;
        internal const int SQLE_FILE_BAD_DB = -1006;
        internal const int SQLE_CORRUPT_REDO = -1007;
        internal const int SQLE_EXPECTING_NO_REDO = -1010;
        internal const int SQLE_LOG_NEWER_THAN_DB = -1016;
        internal const int SQLE_LOG_NOT_FOUND = -1017;
        internal const int SQLE_LOG_OFFSETS_DONT_MATCH = -1018;
        internal const int SQLE_LOG_OLDER_THAN_DB = -1019;
        internal const int SQLE_LOG_TOO_SHORT = -1020;

        public ASAHandler()
        { }

        /// <summary>
        /// {0} is the path with its single quotes doubled, and {1} is a new GUID string used as the
        /// database name for this one attempt.
        /// </summary>
        private const string ERROR_82_START_COMMAND = "START DATABASE '{0}' AS \"{1}\" USING DISTINCT SQLSTATE";
        private const string ERROR_82_STOP_COMMAND = "STOP DATABASE '{0}'";
        private const string TLG_FILE_EXTN = ".TLG";
        private const string SINGLE_QUOTE_STRING = "'";
        private const string SQL_FRIENDLY_SINGLE_QUOTE_STRING = "''";
        /// <summary>
        /// Milliseconds, so the -105 and -77 cases block the calling thread for three seconds
        /// before returning.
        /// </summary>
        private const int CONN_RETRY_SLEEP_TIME = 3000;

        /// <summary>
        /// Returns the connection already open, and the caller must close and dispose it; any error
        /// from Open propagates unchanged.
        /// </summary>
        internal static AsaConnection GetServerConnection(string connectionString)
        {
            AsaConnection conn = new AsaConnection();
            conn.ConnectionString = connectionString;
            try
            {
                conn.Open();
            }
            catch
            {
                // A connection that did not open is released before the error goes on.
                conn.Dispose();
                throw;
            }
            return conn;
        }

        /// <summary>
        /// Either throws a QBServerException naming the problem or returns normally. It returns for
        /// -82 and -935 once Handle82Error has finished its repair, for -105 and -77 after a pause,
        /// and at once for -100 and -816, leaving the next step to the caller. The -82 and -935
        /// path calls Replace on fileNameWithPath, so the path must not be null there.
        /// </summary>
        internal static void ASAConnectionErrorHandler(AsaException ex, string fileNameWithPath)
        {
            // Every code is logged before any branch runs, including codes that end in a quiet
            // return.
            Logger.Log(SpcfLevel.Error, "Connection error code : " + ex.NativeError, ex);
            switch (ex.NativeError)
            {
                case SQLE_UNABLE_TO_START_DATABASE_VER_NEWER:
                    throw new QBServerException("The file has been opened with a newer server version", LanShareError.DBNewerServerVersionError);
                case SQLE_UNABLE_TO_START_DATABASE_LOG_ERROR:
                case SQLE_UNABLE_TO_START_DATABASE:
                {
                    Handle82Error(fileNameWithPath);
                    break;
                }
                case SQLE_INVALID_DATABASE:
                {
                    string message = string.Format("The {0} is not a valid QuickBooks company file", fileNameWithPath);
                    throw new QBServerException(message, ex, LanShareError.DBInvalidCompanyFile);
                }
                case SQLE_UNABLE_TO_CONNECT:
                case SQLE_ALIAS_CLASH:
                    System.Threading.Thread.Sleep(CONN_RETRY_SLEEP_TIME);
                     break;
                case SQLE_ENGINE_NOT_RUNNING:
                case SQLE_FILE_IN_USE:
                     break;
                default:
                {
                    // for all unknown errors up the exception chain.
                    string message = "";
                    if(fileNameWithPath != null)
                        message = string.Format("Cannot handle unknown error code {0} on the file {1}", ex.NativeError, fileNameWithPath);
                    else
                        message = string.Format("Cannot handle unknown error code {0} ", ex.NativeError);

                    throw new QBServerException(message, ex, LanShareError.ServerUnknownConnectionError);
                }
            }
        }

        /// <summary>
        /// When the START DATABASE command succeeds, only the cleanup in finally follows. A
        /// file-format error throws DBInvalidCompanyFile, -1017 regenerates the log, any of six
        /// log-mismatch codes deletes the log, and any other code throws DBUnknown82Error.
        /// Exceptions from the recovery helpers also pass through the finally block.
        /// </summary>
        private static void Handle82Error(string fileNameWithPath)
        {
            Logger.Log(SpcfLevel.Error, string.Format("Starting to analyze -82 error on the file {0}", fileNameWithPath));
            Guid uniqueGuid;
            uniqueGuid = Guid.NewGuid();

            string fileName = MakeFileNameSQLFriendly(fileNameWithPath);

            string handlingCommand = string.Format(ERROR_82_START_COMMAND, fileName, uniqueGuid.ToString());

            // The utility server has to be running before the connection string below can reach
            // it.
            DBServer.StartServer(ServerType.UtilityDBServer, ServerHostingMode.PersonalServerMode, null);
            string conStr = string.Format(DBServer.PING_PS_SERVER_WITHOUT_FILE_CONN_STRING, DBServer.GetServerName(ServerType.UtilityDBServer, ServerHostingMode.PersonalServerMode), DBServer.UTILITYDB_USERNAME, "<DBA_PASSWORD>", DBServer.UTILITYDB_DSN);
            // An empty connection is created here so that the finally block always has something
            // to close, even when connecting to the utility server throws.
            AsaConnection conn = new AsaConnection();
            try
            {
                conn = GetServerConnection(conStr);
                // Only this altered form of the string is logged, never conStr itself.
                string obfuscatedConStr = QBLanShareCore.Utilities.ObfuscateConnectionString(conStr);
                Logger.Log(SpcfLevel.Debug, string.Format("Successfully connected to the UtilityDBServer with connection string {0}", obfuscatedConStr));
                using (AsaCommand startDatabaseCommand = new AsaCommand(handlingCommand, conn))
                {
                    Logger.Log(SpcfLevel.Info, string.Format("Executing the -82 handling command on the file {0}", fileNameWithPath));
                    // An error here carries the specific code that the catch block below sorts.
                    startDatabaseCommand.ExecuteNonQuery();
                }
            }
            catch (AsaException ex)
            {
                string message = string.Format("Attempting to resolve the -82 error :{0} on the file {1}", ex.NativeError, fileNameWithPath);
                Logger.Log(SpcfLevel.Error, message);
                if (ex.NativeError == SQLE_FILE_NOT_DB ||
                    ex.NativeError == SQLE_FILE_BAD_DB)
                {
                    string errorMessage = string.Format("The {0} is not a valid QuickBooks company file or it is corrupted.", fileNameWithPath);
                    throw new QBServerException(errorMessage, ex, LanShareError.DBInvalidCompanyFile);
                }
                else if (ex.NativeError == SQLE_LOG_NOT_FOUND)
                {
                    RecoverMissingLogFile(fileNameWithPath);
                }
                else if (ex.NativeError == SQLE_CORRUPT_REDO ||
                         ex.NativeError == SQLE_EXPECTING_NO_REDO ||
                         ex.NativeError == SQLE_LOG_NEWER_THAN_DB ||
                         ex.NativeError == SQLE_LOG_OFFSETS_DONT_MATCH ||
                         ex.NativeError == SQLE_LOG_OLDER_THAN_DB ||
                         ex.NativeError == SQLE_LOG_TOO_SHORT)
                {
                    DeleteDBLogFile(fileNameWithPath);
                }
                else
                {
                    string errorMessage = string.Format("Cannot perform -82 error handling with unknown error code {0} on the file {1}", ex.NativeError, fileNameWithPath);
                    throw new QBServerException(errorMessage, ex, LanShareError.DBUnknown82Error);
                }
                
            }
            finally
            {
                // Runs after success and after each handled or rethrown error, so the utility
                // server started above is stopped again.
                conn.Close();
                conn.Dispose();
                DBServer.StopServer(ServerType.UtilityDBServer, ServerHostingMode.PersonalServerMode);
            }
        }

        /// <summary>
        /// Runs STOP DATABASE for dbName over an existing server connection and wraps any
        /// AsaException as a QBServerException with DB82HandlingError.
        /// </summary>
        private static void StopDatabase(AsaConnection serverConn, string dbName)
        {
            string stopCommand = string.Format(ERROR_82_STOP_COMMAND, dbName);

            try
            {
                AsaCommand stopDatabaseCommand = new AsaCommand(stopCommand, serverConn);
                stopDatabaseCommand.ExecuteNonQuery();
            }
            catch (AsaException ex)
            {
                throw new QBServerException("Error stopping database during 82 handling", ex, LanShareError.DB82HandlingError);
            }
        }

        /// <summary>
        /// Starts the recovery server on the company file and judges success only by whether the
        /// log file then exists at the expected path. If it is still absent, DBLogFileMissing is
        /// thrown. If the log was already on disk at entry, nothing is started and the method
        /// throws instead.
        /// </summary>
        private static void RecoverMissingLogFile(string fileNameWithPath)
        {
            string logFileNameWithPath = GetLogFileNameWithPathFromCompanyFileName(fileNameWithPath);

            if (!System.IO.File.Exists(logFileNameWithPath))
            {
                //DO NOT show this error message to customer since its recoverable.
                string message = string.Format("The database log file for the file {0} is missing.", fileNameWithPath);
                Logger.Log(SpcfLevel.Error, message);

                DBServer.StartServer(ServerType.MissingLogFileRecoveryServer, ServerHostingMode.PersonalServerMode, fileNameWithPath);
                if (!System.IO.File.Exists(logFileNameWithPath))
                {
                    string errorMessage = string.Format("Unable to recover the log file for the company file {0}", fileNameWithPath);
                    throw new QBServerException(errorMessage, LanShareError.DBLogFileMissing);
                }

                message = string.Format("The database log file for the file {0} was successfully recovered.", fileNameWithPath);
                Logger.Log(SpcfLevel.Info, message);
            }
            else
            {
                // Shouldnt happen in real world.
                // for QA. passing off as database -82 error.
                string errorMessage = string.Format("Trying to recover the log file {0} for the company file {1} when it already exists", logFileNameWithPath, fileNameWithPath);
                throw new QBServerException(errorMessage, LanShareError.DB82HandlingError);
            }
        }

        /// <summary>
        /// Removes a transaction log that does not match its company file and returns normally once
        /// it is gone; a log that is not on disk is treated as an error.
        /// </summary>
        private static void DeleteDBLogFile(string fileNameWithPath)
        {
            string logFileNameWithPath = GetLogFileNameWithPathFromCompanyFileName(fileNameWithPath);

            //DO NOT show this error message to customer since its recoverable.
            string message = string.Format("The database log file {0} for the file {1} is out of sync.", logFileNameWithPath, fileNameWithPath);
            Logger.Log(SpcfLevel.Error, message);
            if (System.IO.File.Exists(logFileNameWithPath))
            {
                // set the file attributes to NORMAL if its read only.
                System.IO.File.SetAttributes(logFileNameWithPath, System.IO.FileAttributes.Normal);
                // The attribute reset must come first, because File.Delete throws
                // UnauthorizedAccessException on a read-only file.
                System.IO.File.Delete(logFileNameWithPath);
                message = string.Format("The database log file for the file {0} was deleted.", fileNameWithPath);
                Logger.Log(SpcfLevel.Info, message);
            }
            else
            {
                // Shouldnt happen in real world.
                // for QA. passing off as database -82 error.
                string errorMessage = string.Format("Unable to find the out of sync log file {0} while trying to recover from it.", logFileNameWithPath);
                throw new QBServerException(errorMessage, LanShareError.DB82HandlingError);
            }
        }

        private static string GetLogFileNameWithPathFromCompanyFileName(string fileNameWithPath)
        {
            // For example, C:\Data\co.qbw gives C:\Data\co.qbw.TLG.
            return fileNameWithPath + TLG_FILE_EXTN;
        }

        private static string MakeFileNameSQLFriendly(string fileName)
        {
            // Doubles each single quote so the path can sit inside a quoted SQL literal; for
            // example, C:\a'b.qbw becomes C:\a''b.qbw.
            return fileName.Replace(SINGLE_QUOTE_STRING, SQL_FRIENDLY_SINGLE_QUOTE_STRING);
        }
    }
}
