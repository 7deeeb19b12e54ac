using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    /// <summary>
    /// Summary description for PathConverter.
    /// </summary>
    internal partial class PathConverter
    {
        /// <summary>
        /// The GUID must match the interface ID of the COM class, and the members must keep the
        /// order of the native interface.
        /// </summary>
        [ComImport, Guid("9193A58C-BFDD-4788-80A5-F1D08EC78D44")]
        public interface IShareInfoSession 
        { 
            FCSErrors GetLocalSharePath( 
                // [in] string ShareName - The share name (that appears in network 
                //                          neighborhood) without slashes in front and 
                //                          without the hostname part 
                string ShareName,  
                // [out]                  - The full path of the shared folder  
                out string TranslatedPath 
                ); 
        } 


        #region interop definitions
        protected const int NO_ERROR                    = 0; 
        protected const int UNIVERSAL_NAME_INFO_LEVEL   = 0x00000001; 

        protected const int ERROR_BAD_DEVICE             = 1200; 
        protected const int ERROR_CONNECTION_UNAVAIL     = 1201; 
        protected const int ERROR_EXTENDED_ERROR         = 1208; 
        protected const int ERROR_MORE_DATA              = 234; 
        protected const int ERROR_NOT_SUPPORTED          = 50; 
        protected const int ERROR_NO_NET_OR_BAD_PATH     = 1203; 
        protected const int ERROR_NO_NETWORK             = 1222; 

        protected const int ERROR_NOT_CONNECTED          = 2250; 
 

        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)] 
        private struct UNIVERSAL_NAME_INFO 
        { 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string lpUniversalName; 
        }; 
 
        /// <summary>
        /// Two imports of one function: this one passes the struct sized for itself alone; the
        /// IntPtr one below takes a buffer of whatever size the first call asks for.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetUniversalName", CharSet = System.Runtime.InteropServices.CharSet.Auto)] 
        private static extern int WNetGetUniversalName(string lpLocalPath, 
            int dwInfoLevel, 
            ref UNIVERSAL_NAME_INFO lpBuffer, 
            ref int lpBufferSize); 
 
        [DllImport("mpr", EntryPoint = "WNetGetUniversalName", CharSet = System.Runtime.InteropServices.CharSet.Auto)] 
         protected static extern int WNetGetUniversalName(string lpLocalPath, 
            Int32 dwInfoLevel, 
            IntPtr lpBuffer, 
            ref Int32 lpBufferSize); 


		private string m_FcsErrorFormatter = "There is an error occurred in FCS. Error code {0}";

		/// <summary>
		/// Error codes that are expected from the IShareInfoSession::GetLocalSharePath method
		/// </summary>
		public enum FCSErrors
		{
			Operation_Success					= 0,
			NetError_General					= 2100,
			NetError_NetNameNotFound			= 2310,
			NetError_ShareTypeNotSupported		= 2311,
			NetError_Access_Denied				= 5,
			NetError_InvalidParameter			= 87
		}

		public enum StatusCode
		{
			Success,							// Path convertion was successful.
			ShareNotExists,						// Share name doesn't exist.
			InvalidShare,						// Share name is invalid (e.g. empty string).
			InvalidPath							// The given file path is invalid (e.g. empty string).
		}


        #endregion
		
		public PathConverter()
        {
        }
        /// <exception cref="QBServerException">LanShareError.FcsError</exception>
        public StatusCode GetLocalPathFromUncPath(string uncPath, StringBuilder localPath)
        {
			// Extract the root from the UNC path. The root contains share name (\\hostname\\share. 
			// e.g \\hostname\share\..\..\) 
			string rootPath = System.IO.Path.GetPathRoot(uncPath);

            // Path.GetPathRoot returns null only for a null path.
            if (null == rootPath)
            {
				return StatusCode.InvalidPath;
			}

			// An empty root means a relative path, which holds no share name.
			if (rootPath.Length == 0)
			{
				return StatusCode.InvalidShare;
			}

            // Local paths such as C:\... are returned unchanged as Success.
            if (false == Utilities.IsFilePathInUncFormat(uncPath))
            {
                localPath.Append(uncPath);
                return StatusCode.Success;
            }

			// Mono reads a UNC path as a Unix one and gives "/" as its root, so the \\hostname\share
			// root is taken from the path itself.
			rootPath = Regex.Match(uncPath, @"^\\\\[^\\]+\\[^\\]+").Value;

			// Extract the share name. (e.g. \\hostname\share\ => share)
			int lastSlash				= rootPath.LastIndexOf("\\");
			// Example: \\srv\Data\Co\a.qbw gives root \\srv\Data and share name Data. If the
			// pattern does not match, the root is empty and so is the share name.
			string shareName			= rootPath.Substring(lastSlash + 1);
			
			// Get the local path for the given session.
            string sharedFolder = "";
            // A new COM object is created for each conversion.
            IShareInfoSession objShareInfoSession = (IShareInfoSession)new ShareInfoSession();
			FCSErrors fcsErrorCode				= objShareInfoSession.GetLocalSharePath(shareName, out sharedFolder);

			if (FCSErrors.Operation_Success != fcsErrorCode)
			{
				// Only an unknown share becomes a status code; every other FCS error throws
				// FcsError.
				if (fcsErrorCode == FCSErrors.NetError_NetNameNotFound)
				{
					return StatusCode.ShareNotExists;
				}
				else
				{
					string exceptionMsg = string.Format(m_FcsErrorFormatter, fcsErrorCode);
                    throw new QBServerException(exceptionMsg, LanShareError.FcsError);
				}
			}

		    // The rest after the root starts with a backslash: shared folder D:\Shared plus
		    // \Co\a.qbw gives D:\Shared\Co\a.qbw. A trailing backslash on the shared folder would
		    // double the separator.
		    localPath.Append(sharedFolder + uncPath.Substring(rootPath.Length));
            return StatusCode.Success;
        }

        public StatusCode GetUncPathFromLocalPath(string localPath, StringBuilder uncPath) 
        {
            if (true == Utilities.IsFilePathInUncFormat(localPath))
            {
                uncPath.Append(localPath);
                return StatusCode.Success;
            }

            UNIVERSAL_NAME_INFO unf;
            unf = new UNIVERSAL_NAME_INFO(); 
            // Starts with the size of the struct alone; WNetGetUniversalName stores the string
            // after the struct in the buffer, so this first call normally returns ERROR_MORE_DATA
            // with the size it needs.
            int structSize = Marshal.SizeOf(unf); 

            int rValue = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, ref unf, ref structSize); 

            if (ERROR_MORE_DATA == rValue) 
            { 
                IntPtr ptrBuf; 
                ptrBuf = Marshal.AllocHGlobal(structSize); 
                try 
                { 
                    rValue = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, ptrBuf, ref structSize); 
                    if (NO_ERROR == rValue) 
                    { 
                        // The string is copied out here, before the buffer is freed in finally.
                        unf = (UNIVERSAL_NAME_INFO)Marshal.PtrToStructure(ptrBuf, typeof(UNIVERSAL_NAME_INFO)); 
                    } 
                } 
                finally 
                { 
                    Marshal.FreeHGlobal(ptrBuf); 
                } 
            }

            // rValue comes from the second call when a larger buffer was needed.
            if (rValue == NO_ERROR) 
            { 
                uncPath.Append(unf.lpUniversalName); 
            }
            else
            {
                // A path that is not on a network drive, or a failed lookup, has no UNC path.
                return StatusCode.InvalidPath;
            }
            
            return StatusCode.Success;
        }
    }
}
