using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    /// <summary>
    /// This class provides all static general purpose utilities for company file sharing
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Joined directly after the common application data path, so the leading and trailing
        /// backslashes supply both separators around the vendor folder.
        /// </summary>
        private const string APP_DATA_INTUIT_FOLDER = "\\" + "ExampleVendor" + "\\";
        private const string FOLDER_SLASH = "\\";
        private const string QBLANSHARE_DIR = "QBLanService";
        /// <summary>
        /// Capacity in characters handed to GetShortPathName; a short path needing more room leaves
        /// the buffer unfilled and the call's result at least this.
        /// </summary>
        private const int SHORT_FILE_PATH_BUFFER = 256;
        /// <summary>
        /// Doubles as the end-of-stream value from StreamReader.Peek and as the failure result of
        /// GetIntValueFromINIFile, so a stored value of -1 cannot be told apart from a missing key.
        /// </summary>
        private const int INVALID_INT_RETURN_VALUE = -1;

        // Summary
        //   Gets a short path for the specified path.
        // Parameters:
        //   longPath: The file path or network resource path to convert.
        //   shortPath: The converted short path.
        //   bufferSize: The buffer size.
        // Returns:
        //   The short path length. This long may be greater than bufferSize, if so the return value is the space required to store the return value in buffer.
        [DllImport("kernel32.dll")]
        private static extern uint GetShortPathName(
            string lpszLongPath,
            [Out] StringBuilder lpszShortPath,
            int cchBuffer
            );

        /// <summary>
        /// Retrieves a value from a given INI file based on the given Key and Section
        /// 
        /// This function iterates over all lines in the INI file until it finds the
        /// correct ini Header and then returns the value from its Key on the next line
        /// </summary>
        /// <param name="section">INI file header string such as [FEATURE]</param>
        /// <param name="key">string holding the Key to be used</param>
        /// <param name="fileName">Fully qualified INI file name to be used</param>
        /// <returns>value of the Key value pair specified</returns>
        public static string GetValueFromINIFile(string section, string key, string fileName)
        {
            // Stays null when the file, section or key is missing or the key has an empty value;
            // callers use null as "not found".
            string retVal = null;

            // A missing file or folder gives null; a malformed section name throws
            // ArgumentException out of this method, after the finally block closes the file.
            StreamReader fileReader = null;
            try
            {
                //Open the INI file
                fileReader = new StreamReader(fileName);

                // verify the section string passed is valid
                string sectionStr = GetValidSectionString(section);

                // iterate over all lines in the INI file
                while (fileReader.Peek() != INVALID_INT_RETURN_VALUE)
                {
                    // Read in the current line
                    string currentLine = fileReader.ReadLine();

                    // if we found the section we are looking for
                    // search the next couple of lines until we find our key
                    // or until we hit the next section header
                    if (currentLine.ToUpper() == sectionStr.ToUpper())
                    {
                        // Scans only the lines after the matched header; the first empty line, the
                        // next section header or the end of file ends the search.
                        while (fileReader.Peek() != INVALID_INT_RETURN_VALUE)
                        {
                            // Read in the current file line
                            currentLine = fileReader.ReadLine();

                            // if we hit blank line abort the search
                            // we are not able to find the requested key
                            if (currentLine.Length <= 0)
                            {
                                // A blank line is taken as the end of the section, so keys after a
                                // blank line inside the same section are never found.
                                break;
                            }

                            // a new section header ends the search too: the key is not in
                            // the requested section
                            if (currentLine[0] == '[' && currentLine[currentLine.Length - 1] == ']')
                            {
                                break;
                            }

                            // if this is not a new section header
                            // check for our Key value
                            if (currentLine[0] != '[' && currentLine[currentLine.Length - 1] != ']')
                            {
                                // A line with no '=' gives a one-element array: its key has no value.
                                string[] keyStrings = currentLine.Split('=');

                                // Key and section matching ignore case but not surrounding spaces,
                                // so "Key = x" does not match "Key".
                                if (keyStrings[0].ToUpper() == key.ToUpper())
                                {
                                    // the key was found, check to see if it has
                                    // a value assigned to it, then return it
                                    if (keyStrings.Length > 1 && keyStrings[1] != null && keyStrings[1] != "")
                                    {
                                        // handle the special case where
                                        // the key value itself contains an '='
                                        // Thus we need to put these values back
                                        // together again before we return them
                                        for (int i = 1; i < keyStrings.Length; i++)
                                        {
                                            // Rejoins the pieces split on '=', so "Key=a=b"
                                            // returns "a=b" rather than "a".
                                            if (i > 1)
                                            {
                                                retVal += String.Format("={0}", keyStrings[i]);
                                            }
                                            else
                                            {
                                                retVal += keyStrings[i];
                                            }
                                        }

                                        // break out of the INI iteration loop
                                        // since the key was found
                                        break;
                                    }
                                    else
                                    {
                                        // if no key was written, abort the iteration loop
                                        break;
                                    }
                                }
                            }
                        }

                        // break out of the INI iteration loop since the
                        // requested section was found and processed
                        break;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Do nothing now, just return null from the function call
            }
            catch (DirectoryNotFoundException)
            {
                // The folder is made at the first log line, so the file may be read before it is there
            }
            finally
            {
                // Close the INI file
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// This function returns the int value located at the given section and key
        /// if this value is unable to be found ( or an exception is thrown while parsing
        /// the INI file it returns INVALID_INT_RETURN_VALUE.
        /// 
        /// This function iterates over all lines in the INI file until it finds the
        /// correct ini Header and then returns the value from its Key on the next line
        /// </summary>
        /// <param name="section">INI file header string such as [FEATURE]</param>
        /// <param name="key">string holding the Key to be used</param>
        /// <param name="fileName">Fully qualified INI file name to be used</param>
        /// <returns>value of the Key value pair specified converted to an int, returns
        /// Utilities.INVALID_INT_RETURN_VALUE if unable to parse the return string as an
        /// int or unable to retrieve the Key value.</returns>
        public static int GetIntValueFromINIFile(string section, string key, string fileName)
        {
            // Returned unchanged when the key is missing, has no value or does not parse.
            int retVal = INVALID_INT_RETURN_VALUE;

            try
            {
                // ArgumentException from a malformed section name is also caught below and turns
                // into -1.
                string resultStr = GetValueFromINIFile(section, key, fileName);

                // A null result means the key was not found and is not logged; only parse or read
                // failures reach the log.
                if (resultStr != null)
                {
                    //Convert the string to an int to return
                    retVal = Int32.Parse(resultStr);
                }
            }
            catch (Exception)
            {
                //Log that an error occurred
                string logMsg = String.Format("Error retrieving the value of the key {0}", key);
                // The error is logged and swallowed; the caller sees only -1.
                Logger.Log(SpcfLevel.Error, logMsg);
            }
            

            return retVal;
        }


        /// <summary>
        /// This function can verify that the named section provided is valid. It 
        /// makes sure that the section string is in the format: [SECTION_NAME] so
        ///
        /// sample: FEATURE     is revised to    [FEATURE]
        /// sample: [FEATURE]   stays the same.
        /// sample: [FEATURE    throws ArgumentException
        /// </summary>
        /// <param name="sectionStr">string holding the section name to verify</param>
        /// <returns>string with the new section name</returns>
        private static string GetValidSectionString(string section)
        {
            // An empty section string throws IndexOutOfRangeException on section[0] before any
            // check.
            string retStr = "";

            // Check to see if the string passed is a valid INI File 
            // section string. 
            if (section[0] == '[' && section[section.Length - 1] == ']')
            {
                // Also matches a one-character "[" or "]", because the first and last characters
                // are the same one.
                retStr = section;
            }
            else if (section[0] != '[' && section[section.Length - 1] != ']')
            {
                // we didn't have the [] symbols,
                // add them to format the string
                retStr = String.Format("[{0}]", section);
            }
            else
            {
                // the string passed in was an error in the format
                throw new ArgumentException("Error verifying section string while trying to read ini file");
            }

            // Example: "FEATURE" becomes "[FEATURE]", while "[FEATURE" or "FEATURE]" throw
            // ArgumentException.
            return retStr;
        }

        /// <summary>
        /// This function can decode a string with hex values in its text into
        /// a single byte array with decoded characters.
        /// 
        /// sample:  3130323031302e3431320d null
        /// returns: 1020101.412<CR>
        /// </summary>
        /// <param name="encodedString">string holding the HEX values to decode</param>
        /// <returns>the decoded string</returns>
        public static string DecodeHexString(string encodedString)
        {
            // Repeated String.Concat copies the string on each pair, so cost grows with the square
            // of the input length.
            string result = "";

            // Steps two characters at a time; an odd-length input throws IndexOutOfRangeException
            // on encodedString[i + 1].
            for (int numBytes = encodedString.Length, i = 0; i < numBytes; i++, i++)
            {
                // Convert two characters at a time to the base 16 string  
                string hexStringToDecode = String.Format("{0}{1}", encodedString[i], encodedString[i + 1]);

                // Each pair is one byte value 0 to 255, e.g. "41" gives 65.
                int hexValue = Int32.Parse(hexStringToDecode, System.Globalization.NumberStyles.HexNumber);

                // Each byte maps straight to the char with the same code, so multi-byte encodings
                // are not reassembled.
                result = String.Concat(result, Convert.ToChar(hexValue).ToString());
            }

            return result;
        }

        /// <summary>
        /// This functions retrieve the local IP address of the machine
        /// currently running the QBLan service
        /// </summary>
        /// <returns>string holding the Local IP address</returns>
        public static string GetLocalIPAddresses()
        {
            // Stays empty when the host resolves to no addresses.
            string ipAddress = String.Empty;
            try
            {
                string hostName = Dns.GetHostName();
                // Dns.GetHostByName is obsolete in .NET and returns IPv4 addresses only.
                IPHostEntry hostEntry = Dns.GetHostByName(hostName);
                IPAddress[] addrs = hostEntry.AddressList;

                if (addrs.Length > 0)
                {
                    // Takes the first address the resolver lists; on a machine with several
                    // adapters it may not be the one clients reach.
                    ipAddress = addrs[0].ToString();
                }
            }
            catch (Exception e)
            {
                // Throw an exception
                throw new QBServerException("Error retrieving Local IP address", e, LanShareError.InternalError);
            }

            // Any lookup failure is rethrown as QBServerException with InternalError.
            return ipAddress;
        }

        /// <summary>
        /// This functions valid to validate the UNC path of the company file. 
        /// </summary>
        /// <param name="filePath">Path to company file</param>
        /// <returns>true if UNC is valid, false otherwise</returns>
        public static bool IsFilePathInUncFormat(string filePath)
        {
            // Sanity check, if the file path is empty
            // Return false
            if (filePath.Length == 0)
            {
                // A null path throws NullReferenceException here rather than returning false.
                return false;
            }

            // If the fil path is in UNC format, simply return true, 
            // Since we don't care about it is valid or not 
            if (filePath.StartsWith(@"\\"))
            {
                // Only the leading double backslash is checked; "\\" alone counts as UNC.
                return true;
            }

            return false;
        }

        /// <summary>
        /// This function returns the machine name part of a UNC path. 
        /// </summary>
        /// <param name="uncFilePath">UNC path to company file</param>
        /// <returns>machine name, or an empty string if the path is not a valid UNC path</returns>
        public static string GetMachineNameFromUncPath(string uncFilePath)
        {
            // Sanity check, if the file path is empty
            // Return an empty string
            if (uncFilePath.Length == 0)
            {
                // A null path throws NullReferenceException here rather than returning empty.
                return string.Empty;
            }

            // If the file path is in UNC format, parse the machine name to return it
            if (uncFilePath.StartsWith(@"\\"))
            {
                // Skips the two leading backslashes.
                int startIndex = 2;

                // skip the leading two slashes and look for the next slash
                int stopIndex = uncFilePath.IndexOf(FOLDER_SLASH, startIndex);

                // the length of stringt to copy is the length of the host
                if (stopIndex > startIndex)
                {
                    // Example: "\\HOST\share\a.qbw" gives "HOST"; "\\HOST" with no further
                    // backslash gives empty.
                    return uncFilePath.Substring(startIndex, stopIndex - startIndex);
                }

                // we didn't get a good UNC path
                return string.Empty;
            }

            // its not a UNC path
            return string.Empty;
        }

        /// <summary>
        /// This function will remove the UID and PWD portions of a 
        /// connection string so that it can be logged without exposing
        /// sensitive username or password information
        /// </summary>
        /// <param name="connectString">Connection String to obfuscate</param>
        /// <returns>new Connect string with UID and PWD removed</returns>
        public static string ObfuscateConnectionString(string connectString)
        {
            // Stays null for input whose only parts are UID or PWD.
            string returnString = null;
            // split the connect string into substrings at each semi-colon

            string[] semicolonSubStrings = connectString.Split(';');

            // Every kept part gets a ';' added, so "A=1;B=2" returns "A=1;B=2;" and an input
            // ending in ';' gains an empty part that is kept as a bare ';'.
            for (int i = 0; i < semicolonSubStrings.Length; i++)
            {
                string tokenSubString = semicolonSubStrings[i];

                // Only the text before the first '=' is the token name, compared trimmed and
                // case-insensitively.
                string[] tokenStrings = tokenSubString.Split('=');

                string tokenName = tokenStrings[0].Trim().ToUpperInvariant();

                // if the token is a UID or PWD append its value to the
                // return string. otherwise don't put it in the 
                if ((tokenName != "UID") && (tokenName != "PWD"))
                {
                    // The kept part is copied as written, including spaces and original case.
                    returnString += semicolonSubStrings[i];
                    returnString += ';';
                }
            }

            return returnString;
        }

        /// <summary>
        /// This function returns the name of the read-only server that the metadata
        /// connection reaches.
        /// </summary>
        /// <returns>the metadata server name</returns>
        public static string GetMetaDataServerName()
        {
            return DBServer.GetServerName(ServerType.ReadOnlyServer, ServerHostingMode.PersonalServerMode);
        }

        /// <summary>
        /// This function returns the short file name of a 
        /// file path given. 
        /// </summary>
        /// <param name="filePath">Path to company file</param>
        /// <returns>the short file path, or the given path if it could not be converted</returns>
        public static string GetShortFilePath(string filePath)
        {
            //Make to copy of the filepath to convert
            string tempLongPathString = filePath;

            // Create a string buffer to write out the new short file path into
            StringBuilder shortFilePathString = new StringBuilder(SHORT_FILE_PATH_BUFFER);

            // Capacity can be more than the 256 requested, and this real size is what the API is
            // told.
            int bufferSize = shortFilePathString.Capacity;

            // Call the windows short path function
            uint result = GetShortPathName(tempLongPathString, shortFilePathString, bufferSize);
            // Zero means the call failed, and a result not below the buffer size means the short
            // path did not fit; either way the long path is returned unchanged.
            if (result != 0 && result < bufferSize)
            {
                tempLongPathString = shortFilePathString.ToString();
            }
            return tempLongPathString;
        }

        /// <summary>
        /// This function returns the location where the QBLanService will write its
        /// log files.
        /// </summary>
        /// <returns>string with path to logging directory</returns>
        public static string GetLogFileLocation()
        {
            // The returned path ends with a backslash so file names can be appended directly.
            string returnString = "";

            string appDataString = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // Folder name comes from ConfigurationManager.GetQuickBooksFolderName; if empty the
            // path gains two adjacent backslashes.
            returnString = appDataString + APP_DATA_INTUIT_FOLDER + ConfigurationManager.GetQuickBooksFolderName + FOLDER_SLASH + QBLANSHARE_DIR + FOLDER_SLASH;

            return returnString;
        }

        /// <summary>
        /// Checks to see if the Log Directory exists... if
        /// it doesn't then this function creates a new directory
        /// for storing the log files.
        /// 
        /// if any errors occurred a QBServerException is thrown
        /// 
        /// </summary>
        public static void CreateLogFileDirectory()
        {
            // retrieve the Log File Directory
            string logDirectory = GetLogFileLocation();

            // Path-building errors occur before this try and are not wrapped in QBServerException.
            try
            {
                // If the directory doesn't exist, make it
                if (false == Directory.Exists(logDirectory))
                {
                    // CreateDirectory also creates missing parent folders and does nothing when
                    // the folder already exists.
                    Directory.CreateDirectory(logDirectory);
                }
            }
            catch (Exception e)
            {
                // Throw an exception
                throw new QBServerException("Error verifying logging location", e, LanShareError.SPCFLoadError);
            }
        }


        // end of class
    }

    // end of namespace
}
