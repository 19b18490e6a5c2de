/*
 * Holds one map entry as three strings: a name, a CRC and a size. The size is stored as text, and
 * IntSize parses it into a 64-bit number, so the default constructor's "0" gives 0 for an empty
 * entry.
 */
using System;
using System.Windows.Forms;

namespace MapManager
{
    public class CsGoMap
    {
        public CsGoMap()
        {
            m_name = "";
            m_crc = "";
            m_size = "0";
        }
        public CsGoMap(string name, string crc, string size)
        {
            m_name = name;
            m_crc = crc;
            m_size = size;
        }

        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }

            set
            {
                m_name = value;
            }
        }

        private string m_crc;
        public string CRC
        {
            get
            {
                return m_crc;
            }

            set
            {
                m_crc = value;
            }
        }

        private string m_size;
        public string Size
        {
            get
            {
                return m_size;
            }

            set
            {
                m_size = value;
            }
        }
        /// <summary>
        /// Parsed again on every read; size text that is not a whole number makes Convert.ToInt64
        /// throw a FormatException.
        /// </summary>
        public Int64 IntSize
        {
            get
            {
                return Convert.ToInt64(m_size);
            }
        }
    }
}
