/*
 * Exposes company-file operations to remote callers as a MarshalByRefObject, so calls reach this
 * object by reference and run in the service process. Each method forwards to the one
 * CompanyFileService made in the constructor and returns its result or lets its exceptions
 * through. A QBServerException keeps its LanShareError across the boundary.
 */
using System;
using Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore;

namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    /// <summary>
    /// This class represents the base Remoting class for exposing the 
    /// File Service functionality.
    /// <see href="http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dndotnet/html/introremoting.asp"/>
    /// </summary>
    public class QBLanShareRemoteService : MarshalByRefObject, ICompanyFileService
    {      
        /// <summary>
        /// Made once for each remote object and shared by all its calls.
        /// </summary>
        private CompanyFileService m_FileService;

        public QBLanShareRemoteService()
        {
            /*
             * CRITICAL:
             *      If this base class implementation is modified,
             *      make the same changes to:
             *      
             *        CompanyFileService::CompanyFileService()   
             *      
             */
            m_FileService = new CompanyFileService();
        }
        #region ICompanyFileService Members

        public string GetCompanyFileOpenInfo(string companyFilePath)
        {
            return  m_FileService.GetCompanyFileOpenInfo(companyFilePath);
        }

        public FileMetaData GetFileMetadata(string companyFileUncPath)
        {
            return  m_FileService.GetFileMetadata(companyFileUncPath);
        }

        public string GetServerVersion()
        {
            return  m_FileService.GetServerVersion();
        }

        public bool IsServerShared()
        {
            return m_FileService.IsServerShared();
        }

        public QBLanServiceInfo GetQBLanServiceInfo()
        {
            return m_FileService.GetQBLanServiceInfo();
        }

        public void StopPrimaryPersonalServer()
        {
            // The personal-mode primary server is stopped only when the service is not shared. In
            // shared mode this call does nothing.
            if (false == m_FileService.IsServerShared())
            {
                m_FileService.StopPrimaryPersonalServer();                
            }

        }
        
        #endregion

    }
}
