namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    /// <summary>
    /// This enum lists the different types of QBLan servers
    /// that can handle Open requests
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Explicit 0 makes PrimaryServer the default; later members follow in declaration order.
        /// </summary>
        PrimaryServer = 0,
        MissingLogFileRecoveryServer,
        UtilityDBServer,
        ReadOnlyServer
    }

    /// <summary>
    /// This enum describes the possible LanShare errors
    /// that can be thrown back to QBLanShare over COM
    /// </summary>
    public enum LanShareError
    {
        /// <summary>
        /// Values are positional from 0 and cross COM, so inserting or reordering members changes
        /// the codes both sides see.
        /// </summary>
        ServerStartError = 0,
        ServerStopError,
        ServerPingFailure,
        ServerInvalidOperation,
        ServerUnknownConnectionError,
        DBLogFileMissing,       // No Log File 
        DBNewerServerVersionError,     // Most Likely, the file is corrupted and unable to read.
        DBUnknown82Error, // None of the above, need more to handle this case
        DB82HandlingError,    // Error in recovering the 82 Format
        DBInvalidCompanyFile,     // Database engine returns invalid company file error
        SPCFLoadError,
        SPCFLogFailure,
        SPCFConfigFileError,
        MetadataError,
        MetadataFileNotFound,   // User is not allowed access to company file.
        MetadataSuccessfulLoginError,
        NoSharing,
        FcsError,
        InvalidFilePath,            // Error when Unc path is not correct, or connect cannot be opened to that file.
        FileNotExists,          // Error when trying to check file existence
        FileNoAccessForUser,    // Error when trying to take actions on a file that non-admin user does not have access to
        FileNoAccessForDatabase,
        FileOpenInfoErro,
        /// <summary>
        /// New codes must be appended after this member to keep existing numbers stable.
        /// </summary>
        InternalError,

    }
}
