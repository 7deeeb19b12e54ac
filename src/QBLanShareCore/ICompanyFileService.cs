using System;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    /// <summary>
    /// This structure describes the FileMetaData read from the database specified
    /// </summary>
    [Serializable]
    public struct FileMetaData
    {
        /// <summary>
        /// Binary-serialized struct; renaming or retyping fields breaks data written by other
        /// builds.
        /// </summary>
        public string dataVersion;
        public string qbMajorVersion;
        public string qbReleaseNumber;
        public string qbFlavorNumber;
        public string adminName;    
        /// <summary>
        /// The key is carried here as a string and this struct does not decode it.
        /// </summary>
        public string adminKey; // encripted 
        /// <summary>
        /// Always 0 for this version.
        /// </summary>
        public int userCount;   //always 0 for this version
        /// <summary>
        /// Always 1 for v1.
        /// </summary>
        public int fileMode;    //always 1 for v1
        public string CFName;
        /// <summary>
        /// Names are separated by '\n' and are for display only.
        /// </summary>
        public string userList; //list of users separated by '\n', for display only, not supported in QBLanShare yet.
        public string schemaVersion;
        public string incrementalSchemaVersion;
        public bool fileIsSample;
        public string dbType;
        public string challengeText;
    }
    
    /// <summary>
    /// This structure describes the QBLan service on the machine
    /// running it.
    /// </summary>
    [Serializable]
    public struct QBLanServiceInfo
    {
        /// <summary>
        /// All fields, including the port, are strings and are serialized as the struct's layout.
        /// </summary>
        public string version;
        public string stratum;
        public string machineName;
        public string portNumber;
    } 

    /// <summary>
    /// This class describes the internal interface for any CompanyFile services
    /// that can be passed between different vern
    /// </summary>
    public interface ICompanyFileService
    {
        /// <summary>
        /// Gets the open info from the specified company file
        /// </summary>
        /// <param name="companyFilePath">Path to company file open info will be retrieved from</param>
        /// <returns>string holding open information retrieved</returns>
        string GetCompanyFileOpenInfo(string companyFilePath);

        /// <summary>
        /// This function retrieved the open information from the specified company file.
        /// </summary>
        /// <param name="companyFilePath">
        /// string - holds the path to company file to have its information retrieve from
        /// </param>
        /// <returns>
        /// FileMetaData - structure holding the details of the Company File
        /// </returns>
        FileMetaData GetFileMetadata(string companyFileUncPath);
    }
}  
