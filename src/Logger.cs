using System;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;
using System.Xml;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
	/// <summary>
	/// Responsible for all the logging tasks
	/// </summary>
	public class Logger
	{
        #region private members

		private const string LOGFILE_LOCATION_NODE = "/configuration/SpcfConfig/SpcfLogger-1/entry/log4net/appender";
		private const string LOGFILE_LOG4NET_NODE = "/configuration/SpcfConfig/SpcfLogger-1/entry/log4net";
		private const string LOGFILE_NAME = "QBLanShare_Server.log";
		private const string CONFIG_FILE_NAME = "nUnitTest.exe.config";
		private const string LOGFILE_PATH_PROPERTY_NAME = "File";

		/// <summary>
		/// Instance of the SPCF logger class
		/// </summary>
		private static SpcfLogger s_LoggerInstance = null;

        /// <summary>
        /// Flag to indicate whether the config load failed or not.
        /// </summary>
        private static bool s_configFailure = false;

        #endregion

        #region public methods

		/// <summary>
		/// Logs the message for the given level
		/// Does nothing if the SPCF config load failed earlier
		/// </summary>
		/// <param name="level">Log severity</param>
		/// <param name="message">Message to be logged</param>
        static public void Log(SpcfLevel level, string message)
        {
            // Once the SPCF setup has failed, every later call logs nothing; only the first caller
            // ever sees the exception.
            if (!s_configFailure)
            {
                SpcfLogger logger = GetLoggerInstance();
                logger.Log(level, message);
            }
        }

		/// <summary>
		/// Logs the message for the given level, along with the exception
        /// Does nothing if the SPCF config load failed earlier
		/// </summary>
		/// <param name="level">Log severity</param>
		/// <param name="message">Message to be logged</param>
		/// <param name="ex">Exception to be logged</param>
        static public void Log(SpcfLevel level, string message, Exception ex)
        {
            if (!s_configFailure)
            {
                SpcfLogger logger = GetLoggerInstance();
                logger.Log(level, message, ex);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Loads the configuration and retrieves the Logger instance from SPCF
        /// </summary>
        /// <returns>Instance of the SPCF logger</returns>
        static private SpcfLogger GetLoggerInstance()
        {
            // Setup runs on first use and is not locked, so two threads arriving together may both
            // run it; the last assignment wins.
            if (s_LoggerInstance == null)
            {
                try
                {
                    //create log file directory.
                    Utilities.CreateLogFileDirectory();

                    SpcfConfigurationManager configInstance = SpcfConfigurationManager.Instance;

                    SpcfLogManager.SetConfiguration(configInstance, true);

                    s_LoggerInstance = (SpcfLogger)SpcfLogManager.Logger;
                 }
                 catch (Exception ex)
                 {
                     // Set before the exception is built: the QBServerException constructor itself
                     // calls Log, and with the flag already set that call returns at once instead
                     // of re-entering this setup.
                     s_configFailure = true;
                     throw new QBServerException("SPCF load error", ex,
                         LanShareError.SPCFLoadError);
                 }

            }
            return s_LoggerInstance;
        }

		/// <summary>
		///  Modify XML file - Replace log file path for service on Vista
		/// </summary>
		static private string ModifyLogFilePathToAllUsersLocation()
		{
			string log4NetFileContents = null;	

			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, DTDs or entities named in the config are not fetched while
			// loading.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(CONFIG_FILE_NAME);
			XmlNode root = xmlDoc.DocumentElement;
			// The appender node must exist; otherwise SelectSingleNode returns null and the loop
			// throws.
			XmlNode logFilePathNode = root.SelectSingleNode(LOGFILE_LOCATION_NODE);
			foreach(XmlNode childNode in logFilePathNode.ChildNodes)
			{
				// Each child is expected to carry the property name as its first attribute and its
				// value as its second.
				if(childNode.Attributes[0].Value == LOGFILE_PATH_PROPERTY_NAME)
				{
					// The path changes only in the loaded document; the config file on disk is
					// left as is.
					childNode.Attributes[1].Value = Utilities.GetLogFileLocation() + LOGFILE_NAME;
					log4NetFileContents = root.SelectSingleNode(LOGFILE_LOG4NET_NODE).InnerXml;
					break;
				}
			}

			// Null when no child names the File property.
			return log4NetFileContents;
		}

        #endregion
    }
}
