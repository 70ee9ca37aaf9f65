using System;

namespace GpsToolsNET
{
    /// <summary>
    /// gtNmeaParser
    /// </summary>
    internal class gtNmeaParser : gtObject
    {
        /// <summary>
        /// Buffer size
        /// </summary>
        const int BUFSIZE = 512;

        #region Instance Variables

        /// <summary>
        /// Ring buffer. Indices grow without bound, are reduced modulo BUFSIZE when used and wrap
        /// at 65536, which 512 divides evenly.
        /// </summary>
        sbyte[] m_buf;                              //data cyclic buffer
        volatile UInt16 m_buf_end;                  //indicates the end of the data av. in the buffer
        volatile UInt16 m_sentence_end;             //indicates the end pointer for the last parsed sentence
        UInt16 m_buf_start;                         //indicates the start pointer for parse 
        UInt16 m_sentence_start;                    //indicates the start pointer for the last parsed sentence
        bool m_checksum_mandatory;                  //specifes if checksum is mandatory


        #endregion

        #region Instance Methods

        public gtNmeaParser()
        {
            m_buf = new sbyte[BUFSIZE];
            Reset();
        }

        /// <summary>
        /// The last sentence Parse found, without its CR LF.
        /// </summary>
        public gtString GetSentence()
        {
            Int16 len = m_sentence_len();
            char[] text = new char[len];
            for (int i = 0; i < len; i++)
            {
                text[i] = (char)(byte)m_buf[(m_sentence_start + i) % BUFSIZE];
            }
            return new gtString(new string(text));
        }

        public void Reset()
        {
            m_buf_end = 0;
            m_buf_start = 0;
            m_sentence_end = 0;
            m_sentence_start = 0;
        }

        /// <summary>
        /// Parses the buffer and calculates the checksum.
        /// In case it parses an entire and valid nmea sentence, the internal variables will be changed
        /// according to the differnce between the checksum and the one embeded in the sentence.
        /// </summary>
        ///<returns> TRUE if a valid sentence was found</returns>  
        public bool Parse()
        {
            m_clear_err();

            UInt16 i;
            Int32 r;
            sbyte prev;
            sbyte c;

            // Skips bytes until a '$' starts a candidate sentence.
            while (m_buf_start % BUFSIZE != m_buf_end % BUFSIZE)
            {
                if (m_buf[m_buf_start % BUFSIZE] != '$')
                {
                    m_buf_start++;
                    continue;
                }

                // Scans to CRLF. A later '$' restarts the sentence there, so a truncated sentence
                // is dropped. If the data runs out first, returns false and keeps m_buf_start at
                // the '$' so the next Parse resumes once more data arrives.
                i = m_buf_start;
                prev = 0;
                while (true)
                {
                    r = i % BUFSIZE;
                    if (r == m_buf_end % BUFSIZE)
                        return false;
                    c = m_buf[r];
                    if ((prev == '\r') && (c == '\n'))
                        break;
                    if (c == '$')
                    {
                        m_buf_start = i;
                    }
                    ++i;
                    prev = c;
                }
                if (m_check_checksum((Int16)m_buf_start))
                {
                    m_sentence_start = m_buf_start;
                    // The end points past '\n'. On success, parsing resumes after this sentence.
                    m_sentence_end = (UInt16)(i + 1);
                    m_buf_start = m_sentence_end;
                    return true;
                }
                else
                {
                    // A bad checksum discards the whole line, including its CRLF.
                    m_buf_start = (UInt16)(i + 1);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a string into the buffer at the end
        /// </summary>
        /// <param name="str">The string to be writte into the buffer</param>  
        /// <returns> TRUE if a 0x0A '\n' was written into the buffer</returns>  
        public bool Write(gtString str)
        {
            m_clear_err();
            uint l;
            int i;
            Int16 len;
            sbyte c;
            bool ret = false;

            len = str.Len();
            if (0 < len)
            {
                i = 0;
                l = (uint)len;
                do
                {
                    c = str.GetChar(i);
                    m_buf[m_buf_end % BUFSIZE] = c;
                    m_buf_end++;
                    if (c == '\n') ret = true;
                    i++;
                    l--;
                }
                while (l > 0);
            }

            return ret;
        }

        /// <summary>
        /// Writes a buffer into the parser's
        /// </summary>
        /// <param name="buf">Pointer to the buffer that needs to be written</param>  
        /// <param name="len">Number of bytes to write into the internal buffer</param>  
        /// <returns> TRUE if a 0x0A '\n' was written into the buffer</returns> 
        public unsafe bool Write(sbyte* buf, Int32 len)
        {
            m_clear_err();
            Int32 i;
            sbyte c;
            bool ret = false;

            i = 0;
            if (0 < len)
            {
                do
                {
                    c = buf[i];
                    m_buf[m_buf_end % BUFSIZE] = c;
                    m_buf_end++;
                    if (c == '\n') ret = true;
                    i++;
                }
                while (i < len);
            }

            return ret;
        }

        public void SetChecksumMandatory(bool v)
        {
            m_checksum_mandatory = v;
        }
        #endregion

        #region Aux. Methods
        /// <summary>
        /// XORs the bytes between '$' and '*'. Reaching '\r' with no '*' passes only if the
        /// checksum is optional. The two hex digits after '*' must be uppercase. For example,
        /// "GPGLL...*5C" compares b1*16+b2 = 92 with the running XOR.
        /// </summary>
        bool m_check_checksum(Int16 inx)
        {
            UInt16 pos;
            UInt16 it;
            Int32 r;
            byte b1;
            byte b2;
            sbyte crc;

            pos = (UInt16)(inx + 1);
            crc = 0;

            r = pos % BUFSIZE;
            sbyte char1 = m_buf[r];
            pos++;
            if (char1 != '*')
            {
                do
                {
                    if (char1 == '\r') return !m_checksum_mandatory; // just in case no checksum
                    crc = (sbyte)(char1 ^ crc);
                    r = pos % BUFSIZE;
                    char1 = m_buf[r];
                    pos++;
                }
                while (char1 != '*');
            }

            it = (UInt16)(pos % BUFSIZE);
            if (m_buf[it] >= '0' && m_buf[it] <= '9')
            {
                b1 = (byte)(m_buf[it] - '0');
            }
            else
            {
                b1 = (byte)(m_buf[it] - 'A' + 10);
            }

            r = (pos + 1) % BUFSIZE;
            if (m_buf[r] >= '0' && m_buf[r] <= '9')
            {
                b2 = (byte)(m_buf[r] - '0');
            }
            else
            {
                b2 = (byte)(m_buf[r] - 'A' + 10);
            }

            return (sbyte)(b1 * 16 + b2) == crc;
        }

        /// <summary>
        /// Length excluding the trailing CRLF. The else branch handles a sentence that wraps around
        /// the ring.
        /// </summary>
        Int16 m_sentence_len()
        {
            short start;
            short end;

            start = (short)(m_sentence_start % BUFSIZE);
            end = (short)(m_sentence_end % BUFSIZE);
            if (end > start)
            {
                return (short)(end - start - 2);
            }
            else
            {
                return (short)(end - start + BUFSIZE - 2);
            }
        }

        #endregion
    }
}
