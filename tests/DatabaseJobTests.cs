using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using iAnywhere.Data.AsaClient;
using Intuit.SYBEVAN.Platform.QBLanShare;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;
using Xunit;

namespace QBLanShareSvc.Tests
{
    /// <summary>
    /// The service's jobs, in-process, against the stand-in database server. Every server is stopped
    /// afterwards, and every file that a test replaced is put back.
    /// </summary>
    public class DatabaseJobTests : IDisposable
    {
        private const string PERSONAL_SERVER = "QB_LocalServer_17";
        private const string READONLY_SERVER = "QB_ReadOnlyServer_17";
        /// <summary>
        /// The log and ini file names are appended to this folder by plain concatenation in
        /// LogServerMessages.
        /// </summary>
        private static readonly string s_serviceFolder = Utilities.GetLogFileLocation();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly CompanyFileService m_service = new CompanyFileService();
        /// <summary>
        /// Restore steps that ReplaceFile queues; Dispose runs them in the order they were added,
        /// after the servers are stopped.
        /// </summary>
        private readonly List<Action> m_restore = new List<Action>();

        public DatabaseJobTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            // The sharing mode is static on CompanyFileService, so a test that turned it on would
            // otherwise carry it into the next test.
            CompanyFileService.SetSharingMode(false);
            foreach (ServerType serverType in Enum.GetValues(typeof(ServerType)))
            {
                DBServer.StopServer(serverType, ServerHostingMode.PersonalServerMode);
            }
            DBServer.StopServer(ServerType.PrimaryServer, ServerHostingMode.NetworkServerMode);
            m_restore.ForEach(restore => restore());
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void OpenInfo_NotShared_StartsThePersonalServerOnce()
        {
            string file = CompanyFile("a.qbw", "log");
            string serverLog = LogServerMessages("PrimaryServer");

            string openInfo = m_service.GetCompanyFileOpenInfo(file);
            m_service.GetCompanyFileOpenInfo(file);

            // DBN is the Base64 SHA-1 of the path (see Hash), so the expected string depends only
            // on the file's full path.
            Assert.Equal("CON=%s;UID=\"%s\";PWD=\"%s\";DBF=" + file + ";ServerName=" + PERSONAL_SERVER + ";DBN=" + Hash(file), openInfo);
            string[] messages = File.ReadAllLines(serverLog);
            Assert.Single(messages, message => message.Contains("QBDBMgr.exe -n " + PERSONAL_SERVER + " "));
            Assert.Contains(messages, message => message.EndsWith("Database started: " + file));
        }

        [Fact]
        public void OpenInfo_Shared_StartsTheNetworkServer()
        {
            string file = CompanyFile("a.qbw", "log");
            string host = Dns.GetHostName();
            CompanyFileService.SetSharingMode(true);

            // This test writes no QBLanShare.ini, and the expected string then carries port 10172
            // and a server name built from the host name.
            Assert.Equal(string.Format("CON=%s;UID=\"%s\";PWD=\"%s\";DBF={0};CommLinks=\"tcpip(IP={1};TO=7;port=10172)\";ServerName=QB_{1}_17;DBN={2}", file, host, Hash(file)),
                m_service.GetCompanyFileOpenInfo(file));
            Assert.True(ServerRuns("QB_" + host + "_17"));
            Assert.False(ServerRuns(PERSONAL_SERVER));
        }

        [Fact]
        public void NetworkServer_OnTheConfiguredPort_IsNamedToClientsAndStopped()
        {
            string serverLog = LogServerMessages("PrimaryServerN", "PortNumber=10180");
            CompanyFileService.SetSharingMode(true);

            // PortNumber from QBLanShare.ini must reach both the clients' CommLinks and the
            // server's own command line, which is the first line of its log.
            Assert.Contains("port=10180)", m_service.GetCompanyFileOpenInfo(CompanyFile("a.qbw", "log")));
            Assert.Contains("port=10180)", File.ReadLines(serverLog).First());
            DBServer.StopServer(ServerType.PrimaryServer, ServerHostingMode.NetworkServerMode);
            Assert.False(ServerRuns("QB_" + Dns.GetHostName() + "_17"));
        }

        [Fact]
        public void OpenInfo_TranslatesAUncPathThroughTheSambaShare()
        {
            string file = CompanyFile("a.qbw", "log");
            ReplaceFile("/etc/samba/smb.conf", "[global]\n   workgroup = WORKGROUP\n\n[Company]\n   comment = company files\n   path = " + m_folder + "\n");

            // The share is written as Company in smb.conf but asked for as company, and the lookup
            // still matches; the folder is joined to the rest of the path with a backslash.
            Assert.Contains(";DBF=" + m_folder + @"\a.qbw;", m_service.GetCompanyFileOpenInfo(@"\\" + Dns.GetHostName() + @"\company\a.qbw"));
            // A share that smb.conf does not list cannot be translated, and the service reports
            // InvalidFilePath.
            QBServerException error = Assert.Throws<QBServerException>(() => m_service.GetCompanyFileOpenInfo(@"\\host\other\a.qbw"));
            Assert.Equal(LanShareError.InvalidFilePath, error.LanShareError);
        }

        [Fact]
        public void StopPrimaryPersonalServer_StopsItOnlyWhenNotShared()
        {
            QBLanShareRemoteService remote = new QBLanShareRemoteService();
            remote.GetCompanyFileOpenInfo(CompanyFile("a.qbw", "log"));

            CompanyFileService.SetSharingMode(true);
            // While sharing is on, the call leaves the personal server running; only after sharing
            // is turned off does the same call stop it.
            remote.StopPrimaryPersonalServer();
            Assert.True(ServerRuns(PERSONAL_SERVER));

            CompanyFileService.SetSharingMode(false);
            remote.StopPrimaryPersonalServer();
            Assert.False(ServerRuns(PERSONAL_SERVER));
        }

        [Fact]
        public void GetFileMetadata_ReadsEveryFieldThroughTheReadOnlyServer()
        {
            // A read-only server needs no log.
            FileMetaData metaData = m_service.GetFileMetadata(CompanyFile("a.qbw", null));

            Assert.Equal(new FileMetaData
            {
                dataVersion = "17.0", qbMajorVersion = "17", qbReleaseNumber = "R3", qbFlavorNumber = "2", adminName = "Admin",
                adminKey = "6b6579", userCount = 3, fileMode = 1, CFName = "Example Company", userList = "Admin", schemaVersion = "33",
                incrementalSchemaVersion = "4", fileIsSample = true, dbType = "QBW", challengeText = "pet?"
            }, metaData);
            Assert.False(ServerRuns(READONLY_SERVER));
            // Polls at most 50 times, 100 ms apart (about 5 s), for the files in the folder whose
            // names end in mta to be gone, because the test allows their removal to finish after
            // GetFileMetadata returns.
            for (int wait = 0; wait < 50 && Directory.GetFiles(m_folder, "*mta").Length > 0; wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Empty(Directory.GetFiles(m_folder, "*mta"));
        }

        [Fact]
        public void OpenInfo_RebuildsAMissingOrEmptyLog()
        {
            string missingLog = CompanyFile("missing.qbw", null);
            string emptyLog = CompanyFile("empty.qbw", "");

            m_service.GetCompanyFileOpenInfo(missingLog);
            m_service.GetCompanyFileOpenInfo(emptyLog);

            Assert.Contains("QB_RecoveryServer_17", File.ReadAllText(missingLog + ".TLG"));
            Assert.Contains("QB_RecoveryServer_17", File.ReadAllText(emptyLog + ".TLG"));
        }

        [Fact]
        public void Errors_CarryTheirLanShareError()
        {
            QBServerException error = Assert.Throws<QBServerException>(() => m_service.GetCompanyFileOpenInfo(Path.Combine(m_folder, "none.qbw")));
            Assert.Equal(LanShareError.FileNotExists, error.LanShareError);

            string notDatabase = Path.Combine(m_folder, "notes.qbw");
            File.WriteAllText(notDatabase, "not a database");
            File.WriteAllText(notDatabase + ".TLG", "log");
            error = Assert.Throws<QBServerException>(() => m_service.GetCompanyFileOpenInfo(notDatabase));
            Assert.Equal(LanShareError.ServerStartError, error.LanShareError);
            Assert.Equal(LanShareError.DBInvalidCompanyFile, ((QBServerException)error.InnerException).LanShareError);

            // A read-only server in network mode is refused: the inner exception carries
            // ServerInvalidOperation.
            error = Assert.Throws<QBServerException>(() => DBServer.StartServer(ServerType.ReadOnlyServer, ServerHostingMode.NetworkServerMode, null));
            Assert.Equal(LanShareError.ServerInvalidOperation, ((QBServerException)error.InnerException).LanShareError);
        }

        [Fact]
        public void IniSettings_ReachTheServerCommandLine()
        {
            string serverLog = LogServerMessages("UtilityDBServer", "LivenessTimeout=45");

            DBServer.StartServer(ServerType.UtilityDBServer, ServerHostingMode.PersonalServerMode, null);

            // LivenessTimeout=45 from the ini must appear as -tl 45 at the very end of the
            // server's command line.
            Assert.EndsWith(" -tl 45", File.ReadLines(serverLog).First());
            Assert.Contains(" -ch 8M -c 4M ", File.ReadLines(serverLog).First());
        }

        /// <summary>
        /// A stand-in database with its metadata lines, and its log unless log is null.
        /// </summary>
        private string CompanyFile(string name, string log)
        {
            string file = Path.Combine(m_folder, name);
            File.WriteAllLines(file, new[]
            {
                "QBDBMgr stand-in database", "DBVersion=17.0", "DBMajorVersion=17", "DBReleaseNumber=R3", "DBFlavorNumber=2", "Name=Admin",
                "Key=6b6579", "CompanyFileName=Example Company", "DBQBSchemaVersion=33", "DBIncrementalSchemaVersion=4", "UserCount=3",
                "FileMode=1", "List=Admin", "DBType=QBW", "FileIsSample=1", "ChallengeText=pet?"
            });
            if (log != null)
            {
                File.WriteAllText(file + ".TLG", log);
            }
            return file;
        }

        /// <summary>
        /// Turns the servers' -o logs on through QBLanShare.ini and gives the (emptied) log of this server type.
        /// </summary>
        private string LogServerMessages(string serverType, params string[] otherSettings)
        {
            Utilities.CreateLogFileDirectory();
            ReplaceFile(s_serviceFolder + "QBLanShare.ini",
                string.Join(Environment.NewLine, new[] { "[DATABASE_SERVER]", "DBServerLogging=ON" }.Concat(otherSettings)) + Environment.NewLine);
            string serverLog = s_serviceFolder + serverType + "_LogFile.log";
            // Deleting the log left by an earlier run means that First() reads the command line of
            // the server this test starts.
            File.Delete(serverLog);
            return serverLog;
        }

        private void ReplaceFile(string path, string content)
        {
            // saved is null when the file did not exist beforehand; in that case the restore step
            // deletes the file instead of writing the old content back.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            string folder = Path.GetDirectoryName(path);
            // The restore step deletes the folder only when this call created it.
            bool newFolder = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, content);
            m_restore.Add(() =>
            {
                if (saved == null)
                {
                    File.Delete(path);
                }
                else
                {
                    File.WriteAllText(path, saved);
                }
                if (newFolder)
                {
                    Directory.Delete(folder);
                }
            });
        }

        private static bool ServerRuns(string serverName)
        {
            // AutoStart=NO makes Open throw -100 when no server answers, instead of launching one.
            // A server that does answer accepts DBN=UTILITY_DB without a DBF, so the connection
            // opens. Any other error propagates to the caller.
            using (AsaConnection connection = new AsaConnection { ConnectionString = "ENG=" + serverName + ";UID=DBA;PWD=SQL;DBN=UTILITY_DB;AutoStart=NO" })
            {
                try
                {
                    connection.Open();
                    return true;
                }
                catch (AsaException e) when (e.NativeError == -100)
                {
                    return false;
                }
            }
        }

        private static string Hash(string path)
        {
            using (SHA1 sha = SHA1.Create())
            {
                // SHA-1 gives 20 bytes, which Base64 encodes as 28 characters ending in one '=';
                // trimming it leaves 27 characters.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(path))).TrimEnd('=');
            }
        }
    }
}
