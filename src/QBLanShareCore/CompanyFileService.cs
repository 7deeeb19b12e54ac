namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    /// <summary>
    /// This class provides an implementation of the ICompanyFileService interface.
    /// </summary>
    public class CompanyFileService : ICompanyFileService
    {
        /// <summary>
        /// Every call is forwarded to this manager.
        /// </summary>
        private FileServiceManager m_serviceManager;
        /// <summary>
        /// The class has no parameters.
        /// </summary>
        public CompanyFileService()
        {
            // Each service instance owns its own manager.
            m_serviceManager = new FileServiceManager();
        }
        /// <summary>
        /// The input to the method is the UNC path of the file to be opened.
        /// The return value is the open information string.
        /// </summary>
        /// <param name="companyFileUncPath"></param>
        public string GetCompanyFileOpenInfo(string companyFileUncPath)
        {
            return m_serviceManager.GetCompanyFileOpenInfo(companyFileUncPath);
        }
        /// <summary>
        /// Gets the metadata of the company file.
        /// </summary>
        /// <param name="companyFileUncPath"></param>
        public FileMetaData GetFileMetadata(string companyFileUncPath)
        {
            return m_serviceManager.GetFileMetadata(companyFileUncPath);
        }
        public string GetServerVersion()
        {
            return m_serviceManager.GetServerVersion();
        }
        public QBLanServiceInfo GetQBLanServiceInfo()
        {
            return m_serviceManager.GetQBLanServiceInfo();
        }
		public bool IsServerShared()
        {
            return m_serviceManager.IsServerShared();
        }
		/// <summary>
		/// Static, so sharing can be changed without an instance; it calls the manager's static
		/// ShareServer.
		/// </summary>
		public static void SetSharingMode(bool sharingMode)
        {
            FileServiceManager.ShareServer(sharingMode);
        }
        public void StopPrimaryPersonalServer()
        {
            m_serviceManager.StopPrimaryPersonalServer();
        }
    }
}
