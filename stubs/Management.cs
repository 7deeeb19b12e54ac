// Stand-in for the framework's System.Management (WMI), whose query Mono does not implement: answers
// the one query that ConfigurationManager makes from this machine's /proc/meminfo, and refuses any other.
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string TOTAL_MEMORY_QUERY = "Select TotalPhysicalMemory from Win32_ComputerSystem";

        private readonly string m_queryString;

        public ManagementObjectSearcher(string queryString)
        {
            m_queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only this one query is answered, and any other throws NotSupportedException;
            // System.Management instead runs any WQL query against WMI.
            if (!string.Equals(Regex.Replace(m_queryString.Trim(), @"\s+", " "), TOTAL_MEMORY_QUERY, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This query is not supported: " + m_queryString);
            }
            Match memTotal = Regex.Match(File.ReadAllText("/proc/meminfo"), @"^MemTotal:\s*(\d+) kB", RegexOptions.Multiline);
            ulong totalPhysicalMemory = ulong.Parse(memTotal.Groups[1].Value) * 1024;
            return new ManagementObjectCollection(new ManagementBaseObject("TotalPhysicalMemory", totalPhysicalMemory));
        }

        /// <summary>
        /// The searcher, its results and their enumerator hold no handles here: nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private readonly ManagementBaseObject[] m_objects;

        internal ManagementObjectCollection(params ManagementBaseObject[] objects)
        {
            m_objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_objects);
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private readonly ManagementBaseObject[] m_objects;
            private int m_index = -1;

            internal ManagementObjectEnumerator(ManagementBaseObject[] objects)
            {
                m_objects = objects;
            }

            public bool MoveNext()
            {
                return ++m_index < m_objects.Length;
            }

            public void Dispose()
            {
            }

            public ManagementBaseObject Current
            {
                get
                {
                    return m_objects[m_index];
                }
            }
        }
    }

    /// <summary>
    /// One row of a query's result: a single property, the one that was asked for.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly string m_propertyName;
        private readonly object m_value;

        internal ManagementBaseObject(string propertyName, object value)
        {
            m_propertyName = propertyName;
            m_value = value;
        }

        public object this[string propertyName]
        {
            get
            {
                // A property that the row does not hold throws NotSupportedException in this stub,
                // where System.Management throws ManagementException.
                if (!string.Equals(propertyName, m_propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Not found: " + propertyName);
                }
                return m_value;
            }
        }
    }
}
