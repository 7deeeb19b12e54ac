/*
 * Keeps one process-wide edition setting and derives database cache limits, an edition label and a
 * folder name from it. The setting lives in a static field that starts at CORE. SetStratum changes
 * it for every caller, including the instance Stratum property, which reads the same field. For
 * ENTERPRISE, the cache limits come from the machine's physical memory, queried through WMI on
 * first use and kept in static fields after that.
 */
using System;
using System.Xml.Serialization;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Primary.Logging;
using System.Management;

namespace Intuit.SYBEVAN.Platform.QBLanShare.QBLanShareCore
{
    public class ConfigurationManager
    {
        public enum STRATUM
        {
            CORE,
            ENTERPRISE
        }

        /// <summary>
        /// Shared by all instances and static members; it stays CORE until SetStratum is called.
        /// </summary>
        private static STRATUM m_stratum = STRATUM.CORE;

        public ConfigurationManager()
        {
        }

        public STRATUM Stratum
        {
            get
            {
                return m_stratum;
            }
        }

        private const string STD_STRATUM_TXT = "standard_stratum";
        private const string BEL_STRATUM_TXT = "bel_stratum";

        private const int MIN_CACHE_SIZE_STANDARD_STRATUM = 64;
        private const int MAX_CACHE_SIZE_STANDARD_STRATUM = 128;


        private const int MIN_CACHE_SIZE_BASIC_SERVER = 4;
        private const int MAX_CACHE_SIZE_BASIC_SERVER = 8;

        private static int s_ESMaxCacheSizeForDB = 0;
        private static int s_ESMinCacheSizeForDB = 0;
        private const int MB_RATE = 1048576;

        /// <summary>
        /// Any value other than ENTERPRISE, including CORE, falls through to the standard constant.
        /// </summary>
        public static int MinCacheSizeForDB
        {
            get
            {
                switch (m_stratum)
                {
                    case STRATUM.ENTERPRISE:
                        return GetESMinCacheSizeForDB();
                    case STRATUM.CORE:
                    default:
                        return MIN_CACHE_SIZE_STANDARD_STRATUM;
                }
            }
        }

        public static int MaxCacheSizeForDB
        {
            get
            {
                switch (m_stratum)
                {
                    case STRATUM.ENTERPRISE:
                        return GetESMaxCacheSizeForDB();
                    case STRATUM.CORE:
                    default:
                        return MAX_CACHE_SIZE_STANDARD_STRATUM;
                }
            }
        }

        public static void SetStratum(STRATUM newStratum)
        {
            m_stratum = newStratum;
        }

        public static string GetStratumString
        {
            get
            {
                switch (m_stratum)
                {
                    case STRATUM.ENTERPRISE:
                        return BEL_STRATUM_TXT;
                    case STRATUM.CORE:
                    default:
                        return STD_STRATUM_TXT;
                }
            }
        }

        #region const strings
        private const string BEL_QUICKBOOKS_FOLDER_NAME = "QuickBooks Enterprise Solutions 7.0";
        private const string STD_QUICKBOOKS_FOLDER_NAME = "QuickBooks 2007";
        #endregion // const strings


        public static string GetQuickBooksFolderName
        {
            get
            {
                switch (m_stratum)
                {
                    case STRATUM.ENTERPRISE:
                        return BEL_QUICKBOOKS_FOLDER_NAME;
                    case STRATUM.CORE:
                    default:
                        return STD_QUICKBOOKS_FOLDER_NAME;
                }
            }
        }

        /// <summary>
        /// Sets the maximum to 80% of total physical memory in megabytes, and in the same pass sets
        /// the minimum to half of that. Example: 8589934592 bytes gives 8589934592*80/104857600 =
        /// 6553 after integer division, and a minimum of 3276. A stored maximum of 0 counts as not
        /// yet computed, so the query runs again only while it is 0.
        /// </summary>
        private static int GetESMaxCacheSizeForDB()
        {
            if (s_ESMaxCacheSizeForDB == 0)
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select TotalPhysicalMemory from Win32_ComputerSystem");

                // PhysicalMemory is in Bytes.. Converting it to MB and to 80%
                ulong memInBytes = 0;
                ManagementObjectCollection queryResults = searcher.Get();
                ManagementObjectCollection.ManagementObjectEnumerator queryEnum = queryResults.GetEnumerator();
                // Only the first result row is read.
                queryEnum.MoveNext();
                memInBytes = Convert.ToUInt64(queryEnum.Current["TotalPhysicalMemory"]);
                // The query's handles are released as soon as the value is read.
                queryEnum.Dispose();
                queryResults.Dispose();
                searcher.Dispose();
                s_ESMaxCacheSizeForDB = (int)((memInBytes * 80) / (100 * MB_RATE));
                s_ESMinCacheSizeForDB = s_ESMaxCacheSizeForDB / 2;
            }
            return s_ESMaxCacheSizeForDB;
        }

        /// <summary>
        /// Fills the minimum through GetESMaxCacheSizeForDB while it is 0. If the maximum was
        /// already set, that call returns early and the minimum keeps its stored value.
        /// </summary>
        private static int GetESMinCacheSizeForDB()
        {
            if (s_ESMinCacheSizeForDB == 0)
            {
                GetESMaxCacheSizeForDB();
            }
            return s_ESMinCacheSizeForDB;
        }
    }
}
