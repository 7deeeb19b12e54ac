/*
 * Runs the service executable under mono as a separate process and calls it over .NET Remoting on
 * tcp port 10171. Each test starts a new process with StartService and gets a proxy through
 * Connect, which polls until the service answers. A finally block kills the process and waits for
 * it, so it has exited before the next test starts and before the log check reads the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Intuit.SYBEVAN.Platform.QBLanShare;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;
using Xunit;

namespace QBLanShareSvc.Tests
{
    /// <summary>
    /// The service started as a user starts it, and called over tcp as a client calls it.
    /// </summary>
    public class ServiceTests
    {
        private const string SERVICE_URL = "tcp://localhost:10171/QBLanShareRemoteService";

        static ServiceTests()
        {
            // A TcpChannel built without a port only sends calls. Registering a channel twice in
            // one AppDomain throws, so the static constructor, which runs once, does it.
            ChannelServices.RegisterChannel(new TcpChannel(), false);
        }

        [Theory]
        [InlineData("", false, "standard_stratum")]
        [InlineData("-shared -enterprise", true, "bel_stratum")]
        public void Start_ServesVersionSharingAndServiceInfo(string options, bool shared, string stratum)
        {
            // The expected version is read from the assembly this test references, so the service
            // must be built from that same assembly.
            string version = typeof(QBLanShareRemoteService).Assembly.GetName().Version.ToString();
            using (Process service = StartService(options))
            {
                try
                {
                    QBLanShareRemoteService remote = Connect();
                    Assert.Equal(version, remote.GetServerVersion());
                    Assert.Equal(shared, remote.IsServerShared());
                    // The port in the reported info is compared as the string form of the port in
                    // SERVICE_URL.
                    Assert.Equal(new QBLanServiceInfo { version = version, stratum = stratum, machineName = Dns.GetHostName(), portNumber = "10171" },
                        remote.GetQBLanServiceInfo());
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }

        [Fact]
        public void FailedCall_ReachesTheClientAndTheServiceLog()
        {
            // A new GUID name in the temp folder gives a path that does not exist.
            string missingFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".qbw");
            using (Process service = StartService(""))
            {
                try
                {
                    QBServerException error = Assert.Throws<QBServerException>(() => Connect().GetCompanyFileOpenInfo(missingFile));
                    Assert.Equal(LanShareError.FileNotExists, error.LanShareError);
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
            // The test looks for the log in the base directory, which StartService sets as the
            // service's working directory.
            string serviceLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QBLanShare_Server.log");
            Assert.Contains(File.ReadLines(serviceLog), line => line.Contains("ERROR [FileNotExists]") && line.Contains(missingFile));
        }

        private static Process StartService(string options)
        {
            // The executable is named by a relative path, so mono finds it through
            // WorkingDirectory.
            return Process.Start(new ProcessStartInfo("mono", "QBLanShareSvc.exe " + options)
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
        }

        /// <summary>
        /// The remote service, once it answers.
        /// </summary>
        private static QBLanShareRemoteService Connect()
        {
            // Activator.GetObject only builds a proxy and does not contact the server, so the
            // first real call below shows whether the service is up.
            QBLanShareRemoteService remote = (QBLanShareRemoteService)Activator.GetObject(typeof(QBLanShareRemoteService), SERVICE_URL);
            // Failed attempts 1 to 99 are caught and followed by a 200 ms pause, about 20 seconds
            // in all. On attempt 100 the filter is false, so the exception reaches the test.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    remote.GetServerVersion();
                    return remote;
                }
                catch (Exception) when (attempt < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
