// Stand-in for the database server's ADO.NET client (iAnywhere.Data.AsaClient), which no registry
// serves: only the members that the project calls. It talks to the stand-in server (stubs/QBDBMgr)
// over loopback TCP, one line a request (the connection string, then each statement), each answered
// by "0" or by "SQLCODE message". A server is found by its name through the port it records in the
// temp folder; a connection whose COMMLINKS names a TCP port finds only a server that listens on it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;

namespace iAnywhere.Data.AsaClient
{
    [Serializable]
    public class AsaException : Exception
    {
        public AsaException(int nativeError, string message) : base(message)
        {
            NativeError = nativeError;
        }

        protected AsaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The server's SQLCODE, a negative number.
        /// </summary>
        public int NativeError { get; private set; }
    }

    public class AsaConnection : IDisposable
    {
        internal const string OK_ANSWER = "0";
        private const int SERVER_START_WAIT_MS = 10000;

        private TcpClient m_client;
        private StreamReader m_reader;
        private StreamWriter m_writer;

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get
            {
                return m_client == null ? ConnectionState.Closed : ConnectionState.Open;
            }
        }

        /// <summary>
        /// Connects to the server that ENG (or ServerName) names, launching its StartLine when it is not
        /// running, and hands it the connection's parameters.
        /// </summary>
        public void Open()
        {
            Dictionary<string, string> parameters = ParseConnectionString(ConnectionString);
            string serverName = GetParameter(parameters, "ENG") ?? GetParameter(parameters, "ServerName");
            Match tcpPort = Regex.Match(GetParameter(parameters, "COMMLINKS") ?? "", @"PORT=(\d+)", RegexOptions.IgnoreCase);
            string networkPort = tcpPort.Success ? tcpPort.Groups[1].Value : null;
            TcpClient client = FindServer(serverName, networkPort);
            if (client == null)
            {
                string startLine = GetParameter(parameters, "StartLine");
                if (startLine == null || string.Equals(GetParameter(parameters, "AutoStart"), "NO", StringComparison.OrdinalIgnoreCase))
                {
                    throw new AsaException(-100, "Database server not found");
                }
                int executableEnd = startLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + ".exe".Length;
                Process.Start(new ProcessStartInfo(startLine.Substring(0, executableEnd), startLine.Substring(executableEnd)) { UseShellExecute = false });
                for (Stopwatch waited = Stopwatch.StartNew(); client == null && waited.ElapsedMilliseconds < SERVER_START_WAIT_MS; )
                {
                    Thread.Sleep(100);
                    client = FindServer(serverName, networkPort);
                }
                if (client == null)
                {
                    throw new AsaException(-80, "Unable to start database server");
                }
            }
            m_client = client;
            m_reader = new StreamReader(client.GetStream());
            m_writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            try
            {
                Request(ConnectionString);
            }
            catch (AsaException)
            {
                Close();
                throw;
            }
        }

        public void Close()
        {
            if (m_client != null)
            {
                m_client.Close();
                m_client = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Sends one line to the server and throws the error it answers, if any.
        /// </summary>
        internal void Request(string line)
        {
            m_writer.WriteLine(line);
            string answer = m_reader.ReadLine();
            if (answer == null)
            {
                throw new AsaException(-85, "Communication error");
            }
            if (answer != OK_ANSWER)
            {
                int space = answer.IndexOf(' ');
                throw new AsaException(int.Parse(answer.Substring(0, space)), answer.Substring(space + 1));
            }
        }

        /// <summary>
        /// The file in the temp folder that holds the port of the server of this name, then the TCP port
        /// that its -x asked for, if any.
        /// </summary>
        internal static string GetServerRecordPath(string serverName)
        {
            return Path.Combine(Path.GetTempPath(), "QBDBMgr_" + serverName + ".port");
        }

        /// <summary>
        /// A connection to the running server of this name, or null when none answers (on networkPort,
        /// when that is given).
        /// </summary>
        internal static TcpClient FindServer(string serverName, string networkPort = null)
        {
            TcpClient client = new TcpClient();
            try
            {
                string[] ports = File.ReadAllText(GetServerRecordPath(serverName)).Split(' ');
                if (networkPort != null && (ports.Length < 2 || ports[1] != networkPort))
                {
                    client.Close();
                    return null;
                }
                client.Connect(IPAddress.Loopback, int.Parse(ports[0]));
                return client;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is FormatException || e is ArgumentException)
            {
                client.Close();
                return null;
            }
        }

        /// <summary>
        /// Reads key=value pairs separated by ';', keys in any case; a ';' inside parentheses or double
        /// quotes belongs to the value.
        /// </summary>
        internal static Dictionary<string, string> ParseConnectionString(string connectionString)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i <= connectionString.Length; i++)
            {
                char c = i < connectionString.Length ? connectionString[i] : ';';
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '(' || c == ')'))
                {
                    depth += c == '(' ? 1 : -1;
                }
                else if (!quoted && depth == 0 && c == ';')
                {
                    string pair = connectionString.Substring(start, i - start);
                    int equalSign = pair.IndexOf('=');
                    if (equalSign > 0)
                    {
                        parameters[pair.Substring(0, equalSign).Trim()] = pair.Substring(equalSign + 1).Trim();
                    }
                    start = i + 1;
                }
            }
            return parameters;
        }

        internal static string GetParameter(Dictionary<string, string> parameters, string key)
        {
            string value;
            return parameters.TryGetValue(key, out value) ? value : null;
        }
    }

    public class AsaCommand : IDisposable
    {
        private readonly string m_commandText;
        private readonly AsaConnection m_connection;

        public AsaCommand(string commandText, AsaConnection connection)
        {
            m_commandText = commandText;
            m_connection = connection;
        }

        public int ExecuteNonQuery()
        {
            m_connection.Request(m_commandText);
            return 0;
        }

        /// <summary>
        /// A command holds nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
