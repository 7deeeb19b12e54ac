using System;
using System.Runtime.Remoting;
using System.Threading;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    /// <summary>
    /// Starts the QBLanShare service: sets the sharing mode and the stratum from the command line,
    /// registers QBLanShareRemoteService as the program's config file says, then serves until
    /// the process is killed.
    /// </summary>
    public class QBLanShareSvc
    {
        /// <param name="args">-shared turns sharing on; -enterprise sets the ENTERPRISE stratum.</param>
        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg == "-shared")
                {
                    CompanyFileService.SetSharingMode(true);
                }
                else if (arg == "-enterprise")
                {
                    ConfigurationManager.SetStratum(ConfigurationManager.STRATUM.ENTERPRISE);
                }
            }

            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
