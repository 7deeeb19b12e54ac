/*
 * Wraps two native calls from PermissionMgr.dll. One checks read permission on a path, and the
 * other grants read/write permission on a path to a fixed service account. The owner name and
 * error flag they hand back are discarded, so callers see only the boolean result.
 * FileServiceManager calls SetCompanyFilePermission on a company file first and then on its
 * folder.
 */
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
	/// <summary>
	/// Summary description for PermissionManager.
	/// </summary>
	internal class PermissionManager
	{
        [DllImport("PermissionMgr.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "ValidateUserRPermission")]
        public static extern bool ValidateUserRPermission(string filePath, ref string ownerName, int nameBufLen, bool checkGuestUser, ref bool errorOccurred);

        [DllImport("PermissionMgr.dll", CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "SetServiceUserRWPermission")]
        public static extern bool SetServiceUserRWPermission(string filePath, string serviceUsername, ref string ownerName, int bufLen, ref bool errorOccurred);

        private static readonly string s_QBLANSHARE_SERVICE_USER = "QBLanServiceUser";

        #region public methods

        public PermissionManager()
        {
        }

        public bool CheckCompanyFilePermission(string localPath)
        {
            bool checkGuestUser = false;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // The name comes as DOMAIN\user or MACHINE\user: only the user part is compared.
            string userName = identity.Name.Substring(identity.Name.LastIndexOf('\\') + 1); 
            identity.Dispose();
            // The Guest account is checked as well only when the current process runs as the
            // service account.
            if (userName == s_QBLANSHARE_SERVICE_USER)
            {
                //We want to check permission for 'Guest' account too
                checkGuestUser = true;
            }
            string ownerName = null;
            int nameBufLen = 0; 
            bool errorOccurred = false;
            bool permissionOk = ValidateUserRPermission(localPath, ref ownerName, nameBufLen, checkGuestUser, ref  errorOccurred);
            return permissionOk;
        }

        public bool SetCompanyFilePermission(string localPath)
        {
            bool errorOccurred = false;
            string ownerName = null;
            int bufLen = 0;
            // A false result here makes FileServiceManager throw FileNoAccessForDatabase.
            bool permissionOk = SetServiceUserRWPermission(localPath, s_QBLANSHARE_SERVICE_USER, ref ownerName, bufLen, ref  errorOccurred);
            return permissionOk;
        }
        #endregion 

	}
}
