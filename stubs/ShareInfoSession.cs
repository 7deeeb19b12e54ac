// Stand-in for the outside file service's share-lookup COM class (there is no COM here): finds the
// share's folder in Samba's share table, the "path =" line of the share's section in smb.conf.
using System;
using System.IO;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    internal partial class PathConverter
    {
        private class ShareInfoSession : IShareInfoSession
        {
            private const string SAMBA_CONFIG_FILE = "/etc/samba/smb.conf";

            public FCSErrors GetLocalSharePath(string ShareName, out string TranslatedPath)
            {
                TranslatedPath = null;
                if (!File.Exists(SAMBA_CONFIG_FILE))
                {
                    return FCSErrors.NetError_NetNameNotFound;
                }
                string section = null;
                foreach (string rawLine in File.ReadAllLines(SAMBA_CONFIG_FILE))
                {
                    string line = rawLine.Trim();
                    int equalSign = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (equalSign > 0 && string.Equals(section, ShareName, StringComparison.OrdinalIgnoreCase) &&
                             string.Equals(line.Substring(0, equalSign).Trim(), "path", StringComparison.OrdinalIgnoreCase))
                    {
                        TranslatedPath = line.Substring(equalSign + 1).Trim();
                        return FCSErrors.Operation_Success;
                    }
                }
                return FCSErrors.NetError_NetNameNotFound;
            }
        }
    }
}
