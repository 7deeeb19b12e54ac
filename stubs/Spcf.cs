// Stand-in for the maker's logging and configuration framework, which no registry serves: only the
// members that Logger.cs and QBServerException.cs call. The logging itself is handed on to log4net.
using System;
using System.IO;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Core;
using Intuit.Spc.Foundations.Primary.Config;

namespace Intuit.Spc.Foundations.Primary.Config
{
    /// <summary>
    /// The running program's configuration file.
    /// </summary>
    public class SpcfConfigurationManager
    {
        private static SpcfConfigurationManager s_instance;

        /// <summary>
        /// Null when the program has no configuration file.
        /// </summary>
        internal XmlDocument Document { get; private set; }

        public static SpcfConfigurationManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    SpcfConfigurationManager configuration = new SpcfConfigurationManager();
                    string fileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    if (File.Exists(fileName))
                    {
                        configuration.Document = new XmlDocument();
                        configuration.Document.Load(fileName);
                    }
                    s_instance = configuration;
                }
                return s_instance;
            }
        }
    }
}

namespace Intuit.Spc.Foundations.Primary.Logging
{
    public enum SpcfLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class SpcfLogManager
    {
        private const string LOG4NET_NODE = "/configuration/SpcfConfig/SpcfLogger-1/entry/log4net";

        private static SpcfLogger s_logger;

        /// <summary>
        /// Configures log4net from the configuration's log4net element. Without one, logging stays off.
        /// </summary>
        /// <param name="reset">true drops whatever configuration was made before.</param>
        public static void SetConfiguration(SpcfConfigurationManager configuration, bool reset)
        {
            if (reset)
            {
                LogManager.ResetConfiguration();
            }
            XmlElement log4netElement = configuration.Document == null ? null :
                configuration.Document.SelectSingleNode(LOG4NET_NODE) as XmlElement;
            if (log4netElement != null)
            {
                XmlConfigurator.Configure(log4netElement);
            }
            s_logger = new SpcfLogger(LogManager.GetLogger(typeof(SpcfLogManager)));
        }

        public static SpcfLogger Logger
        {
            get
            {
                return s_logger;
            }
        }
    }

    public class SpcfLogger
    {
        private static readonly Level[] s_levels = { Level.Debug, Level.Info, Level.Warn, Level.Error };

        private readonly ILog m_log;

        internal SpcfLogger(ILog log)
        {
            m_log = log;
        }

        public void Log(SpcfLevel level, string message)
        {
            Log(level, message, null);
        }

        public void Log(SpcfLevel level, string message, Exception exception)
        {
            m_log.Logger.Log(typeof(SpcfLogger), s_levels[(int)level], message, exception);
        }
    }
}
