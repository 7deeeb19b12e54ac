/*
 * Deletes one file, named at construction, if it exists. A failed delete is logged, not thrown, so
 * RemoveFile can run as a thread's start method.
 */
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    /// <summary>
    /// Summary description for FileCleaner.
    /// </summary>
    internal class FileCleaner
    {
        private string m_fileToClean = null;

        public FileCleaner(string fileToClean)
        {
            m_fileToClean = fileToClean;
        }

        public void RemoveFile()
        {
            // A null path, as when metadata setup fails before the file name is built, does
            // nothing.
            if (m_fileToClean != null && File.Exists(m_fileToClean))
            {
                try
                {
                    File.Delete(m_fileToClean);
                }
                catch(Exception ex)
                {
                    Logger.Log(SpcfLevel.Error, "Failed to delete file " + m_fileToClean, ex);
                }
            }
        }

    }
}
