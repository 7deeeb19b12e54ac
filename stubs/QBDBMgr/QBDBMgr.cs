// Stand-in for the database server, a whole database engine that can't be had; built once and placed
// beside the service as QBDBMgr.exe (personal) and QBDBMgrN.exe (network). It serves the client
// stand-in (stubs/AsaClient.cs) on a free loopback port that it records under its name.
// Switches: -n NAME, -r (read-only), -f (write a missing or empty log), -o FILE (append messages),
// -x tcpip(...;port=N) (recorded, so that a client that asks for TCP port N finds this server); every
// other switch is accepted and ignored. A stand-in database is a text file whose first line is
// DATABASE_SIGNATURE and whose other lines are key=value pairs; its log is FILE.TLG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using iAnywhere.Data.AsaClient;

namespace QBDBMgr
{
    internal static class Program
    {
        private const string DATABASE_SIGNATURE = "QBDBMgr stand-in database";
        private const string LOG_FILE_EXTENSION = ".TLG";
        private const string METADATA_USERNAME = "metadata_user";
        private const string UTILITY_DATABASE = "UTILITY_DB";

        private static readonly Regex s_startDatabaseStatement = new Regex(
            "^START DATABASE '((?:[^']|'')*)' AS \"[^\"]*\" USING DISTINCT SQLSTATE$", RegexOptions.IgnoreCase);

        private enum DatabaseState { Ready, NotDatabase, LogMissing, LogEmpty }

        private static string s_serverName;
        private static string s_messageFile;
        private static string s_networkPort;
        private static bool s_readOnly;
        private static bool s_writeMissingLog;
        private static TcpListener s_listener;
        private static readonly HashSet<string> s_databases = new HashSet<string>();
        private static readonly object s_messageFileLock = new object();

        private static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-n": s_serverName = args[++i]; break;
                    case "-o": s_messageFile = args[++i]; break;
                    case "-r": s_readOnly = true; break;
                    case "-f": s_writeMissingLog = true; break;
                    case "-x": s_networkPort = Regex.Match(args[++i], @"port=(\d+)", RegexOptions.IgnoreCase).Groups[1].Value; break;
                }
            }
            WriteMessage(Environment.CommandLine);
            using (TcpClient running = AsaConnection.FindServer(s_serverName))
            {
                if (running != null)
                {
                    WriteMessage("A server named " + s_serverName + " is already running");
                    return 1;
                }
            }

            // Only a free loopback port is opened, and the -x port is merely recorded; a real
            // network server listens on that TCP port.
            s_listener = new TcpListener(IPAddress.Loopback, 0);
            s_listener.Start();
            File.WriteAllText(AsaConnection.GetServerRecordPath(s_serverName), ((IPEndPoint)s_listener.LocalEndpoint).Port + " " + s_networkPort);
            WriteMessage("Server " + s_serverName + " started");
            while (true)
            {
                TcpClient client = s_listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers the connection request, then each statement, until the client goes or STOP ENGINE.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    string answer = Connect(AsaConnection.ParseConnectionString(reader.ReadLine() ?? ""));
                    writer.WriteLine(answer);
                    for (string statement; answer == AsaConnection.OK_ANSWER && (statement = reader.ReadLine()) != null; )
                    {
                        if (statement.Trim().Equals("STOP ENGINE", StringComparison.OrdinalIgnoreCase))
                        {
                            s_listener.Stop();
                            File.Delete(AsaConnection.GetServerRecordPath(s_serverName));
                            WriteMessage("Server " + s_serverName + " stopped");
                            writer.WriteLine(AsaConnection.OK_ANSWER);
                            Environment.Exit(0);
                        }
                        writer.WriteLine(Execute(statement));
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static string Connect(Dictionary<string, string> parameters)
        {
            string file = AsaConnection.GetParameter(parameters, "DBF");
            string error = file == null ? null : StartDatabase(file);
            if (error != null)
            {
                return error;
            }
            // No password is checked. Any UID but the metadata user is let in, unlike a real
            // server, which authenticates each connection.
            if (string.Equals(AsaConnection.GetParameter(parameters, "UID"), METADATA_USERNAME, StringComparison.OrdinalIgnoreCase))
            {
                string application = AsaConnection.GetParameter(parameters, "APP");
                if (file != null && application != null)
                {
                    File.WriteAllLines(file + application,
                        new[] { "[METADATA]" }.Concat(File.ReadLines(file).Skip(1).Where(line => line.Contains("="))));
                }
                return "-103 Invalid user ID or password";
            }
            if (file == null && !string.Equals(AsaConnection.GetParameter(parameters, "DBN"), UTILITY_DATABASE, StringComparison.OrdinalIgnoreCase))
            {
                return "-83 Specified database not found";
            }
            return AsaConnection.OK_ANSWER;
        }

        /// <summary>
        /// Starts the database on this server unless it runs here already; null when it runs, else the error.
        /// </summary>
        private static string StartDatabase(string file)
        {
            lock (s_databases)
            {
                if (s_databases.Contains(file))
                {
                    return null;
                }
                DatabaseState state = GetDatabaseState(file);
                if (state == DatabaseState.NotDatabase)
                {
                    return "-84 Specified database is invalid";
                }
                if (state != DatabaseState.Ready && !s_readOnly)
                {
                    if (!s_writeMissingLog)
                    {
                        return "-82 Unable to start specified database: the transaction log is missing or empty";
                    }
                    File.WriteAllText(file + LOG_FILE_EXTENSION, "Transaction log started by " + s_serverName + Environment.NewLine);
                    WriteMessage("New transaction log written for " + file);
                }
                s_databases.Add(file);
                WriteMessage("Database started: " + file);
                return null;
            }
        }

        private static string Execute(string statement)
        {
            // Only START DATABASE is recognised, and every other statement answers -131; a real
            // database server executes any valid SQL statement.
            Match startDatabase = s_startDatabaseStatement.Match(statement.Trim());
            if (!startDatabase.Success)
            {
                return "-131 Syntax error";
            }
            switch (GetDatabaseState(startDatabase.Groups[1].Value.Replace("''", "'")))
            {
                case DatabaseState.NotDatabase:
                    return "-1004 The file is not a database";
                case DatabaseState.LogMissing:
                    return "-1017 The transaction log was not found";
                case DatabaseState.LogEmpty:
                    return "-1020 The transaction log is too short";
                default:
                    return AsaConnection.OK_ANSWER;
            }
        }

        private static DatabaseState GetDatabaseState(string file)
        {
            if (!File.Exists(file) || File.ReadLines(file).FirstOrDefault() != DATABASE_SIGNATURE)
            {
                return DatabaseState.NotDatabase;
            }
            FileInfo log = new FileInfo(file + LOG_FILE_EXTENSION);
            return !log.Exists ? DatabaseState.LogMissing : log.Length == 0 ? DatabaseState.LogEmpty : DatabaseState.Ready;
        }

        private static void WriteMessage(string message)
        {
            if (s_messageFile != null)
            {
                lock (s_messageFileLock)
                {
                    File.AppendAllText(s_messageFile, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
                }
            }
        }
    }
}
