using System.Runtime.InteropServices;

namespace PellaLor.Common.Parser.Spart.Scanners
{
    /// <summary>
    /// Scans the characters of a string, starting at the given offset.
    /// </summary>
    [ComVisible(false)]
    public sealed class StringScanner : IScanner<char, string>
    {
        private readonly string m_InputString;
        private long m_Offset;

        public StringScanner(string inputString)
            : this(inputString, 0)
        {
        }

        public StringScanner(string inputString, long offset)
        {
            m_InputString = inputString;
            m_Offset = offset;
        }

        public bool AtEnd
        {
            get
            {
                return m_Offset >= m_InputString.Length;
            }
        }

        public bool Read()
        {
            if (AtEnd)
            {
                return false;
            }
            ++m_Offset;
            return true;
        }

        public char Peek()
        {
            return m_InputString[(int)m_Offset];
        }

        public long Offset
        {
            get
            {
                return m_Offset;
            }
        }

        public void Seek(long offset)
        {
            m_Offset = offset;
        }

        public string Subvalue(long offset, int length)
        {
            return m_InputString.Substring((int)offset, length);
        }
    }
}
