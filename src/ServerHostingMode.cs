namespace Intuit.SYBEVAN.Platform.QBLanShare
{
    /// <summary>
    /// This enum descripes which mode the QBLanshare should be 
    /// hosted in.... Network or personal
    /// </summary>
    public enum ServerHostingMode
    {
        /// <summary>
        /// Numbered from 0, so the default value of this enum is NetworkServerMode.
        /// </summary>
        NetworkServerMode = 0,
        PersonalServerMode
    } 
}
