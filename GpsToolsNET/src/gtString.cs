/*
 * Text value for the library, holding a managed string and offering the parsing, slicing,
 * comparison and formatting the NMEA code uses. Numbers and angles are formatted with the
 * invariant culture, so the decimal point is always a dot. CharString gives a zero-terminated byte
 * copy in native memory, built on the first call and cached in m_char_string for later calls.
 */
namespace GpsToolsNET
{
    using System;
    using System.Runtime.InteropServices;
    using System.Globalization;

    internal partial class gtString : gtObject
    {
        /// <summary>
        /// Every constructor sets this, and it is never null: a null string or a null pointer
        /// becomes empty.
        /// </summary>
        private string m_pString;
        private unsafe sbyte* m_char_string;

        public gtString(string str)
        {
            this.m_init();
            this.m_pString = (str != null) ? str : string.Empty;
        }

        public unsafe gtString(sbyte* str)
        {
            this.m_init();
            this.m_create(str, null, null);
        }

        /// <summary>
        /// An angle as text: frm 0 degrees, minutes and seconds with the hemisphere letter hemi
        /// (none for 0), e.g. 40\u00b030'15.250"N; frm 1 the NMEA latitude ddmm.mmmm and frm 2
        /// the NMEA longitude dddmm.mmmm.
        /// </summary>
        public gtString(short degrees, short minutes, double seconds, sbyte hemi, int frm)
        {
            this.m_init();
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (frm == 0)
            {
                // Example: degrees 40, minutes 5, seconds 3.5 and hemi 'N' give 40°05'03.500"N.
                this.m_pString = degrees.ToString(inv) + "\u00b0" + minutes.ToString("00", inv) + "'" +
                    seconds.ToString("00.000", inv) + "\"" + ((hemi != 0) ? ((char)hemi).ToString() : "");
                return;
            }
            // Seconds fold into minutes rounded to four places: 30 minutes 15.25 seconds gives
            // 30.2542.
            double min = Math.Round(minutes + seconds / 60.0, 4);
            // Rounding can reach a full 60. For example, 59 minutes 59.999 seconds gives 59.99998,
            // which rounds to 60.0000, so minutes become 0, degrees rise by one, and 40 degrees
            // reads 4100.0000 rather than 4060.0000.
            if (min >= 60.0)
            {
                min -= 60.0;
                degrees++;
            }
            // frm 1 pads degrees to two digits and any other nonzero frm pads to three: 5 degrees
            // 30.2542 minutes gives 0530.2542 or 00530.2542.
            this.m_pString = degrees.ToString((frm == 1) ? "00" : "000", inv) + min.ToString("00.0000", inv);
        }

        public gtString(int v)
        {
            this.m_init();
            this.m_pString = v.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value with the given number of decimals and a dot as the decimal point.
        /// </summary>
        public gtString(double v, int decimals)
        {
            this.m_init();
            this.m_pString = v.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        public double ToDouble()
        {
            if (this.m_pString.Length != 0)
            {
                try
                {
                    // Parses with a fixed culture's number format, not the thread's current
                    // culture. An empty string or a failed parse gives 0.0, so "abc" and "0" read
                    // the same.
                    return double.Parse(this.m_pString, NumberStyles.Float, new CultureInfo(0x409).NumberFormat);
                }
                catch (Exception)
                {
                }
            }
            return 0.0;
        }

        public short ToShort()
        {
            // The int from ToInt is cast down to 16 bits.
            return (short) this.ToInt();
        }

        public int ToInt()
        {
            // Reads only leading decimal digits and stops at the first other character: "123,4"
            // gives 123, while "-5" and "" give 0.
            int result = 0;
            int length = this.Len();
            for (int i = 0; i < length; i++)
            {
                int digit = this.GetChar(i);
                if ((digit < '0') || (digit > '9'))
                {
                    break;
                }
                // Builds the value one digit at a time: "42" goes 0, then 4, then 42.
                result = (digit + (result * 10)) - '0';
            }
            return result;
        }

        public short Len()
        {
            return (short) this.m_pString.Length;
        }

        public gtString Mid(short inx, short len)
        {
            try
            {
                // A len of 0 means up to the end, so Mid(2) of "GPGGA" gives "GGA"; an index or
                // length past the end yields null instead of an exception.
                if (len == 0)
                {
                    return new gtString(this.m_pString.Substring(inx));
                }
                return new gtString(this.m_pString.Substring(inx, len));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public gtString Mid(short inx)
        {
            return this.Mid(inx, 0);
        }

        public sbyte GetChar(int inx)
        {
            sbyte ch = 0;
            // Out-of-range indexes give 0, and the cast keeps only the low eight bits of the
            // character.
            if ((inx < this.Len()) && (inx >= 0))
            {
                ch = (sbyte) this.m_pString[inx];
            }
            return ch;
        }

        public unsafe void CopyToArray(sbyte* dest, int len)
        {
            int count = this.m_pString.Length;
            // Writes at most len - 1 characters plus a terminating 0: with len 4, "GPGGA" becomes
            // "GPG".
            if (count >= len)
            {
                count = len - 1;
            }
            dest[count] = 0;
            for (int i = 0; i < count; i++)
            {
                dest[i] = this.GetChar(i);
            }
        }

        public unsafe sbyte* CharString()
        {
            // The first call allocates Length + 1 bytes through Module.@new; m_pString is set only
            // during construction, so the cached copy stays in step with it.
            if (this.m_char_string == null)
            {
                int length = this.Len();
                this.m_char_string = (sbyte*)Module.@new((uint)(length + 1));
                this.m_char_string[length] = 0;
                for (int i = 0; i < length; i++)
                {
                    this.m_char_string[i] = (sbyte) this.m_pString[i];
                }
            }
            return this.m_char_string;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtString other, int len)
        {
            // Ignores case and compares at most len characters from the start of each string:
            // "GPGGA" and "gpgll" with len 3 match.
            return (string.Compare(this.m_pString, 0, other.m_pString, 0, len, true) == 0);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtString other)
        {
            return (string.Compare(this.m_pString, other.m_pString, true) == 0);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Compare(sbyte* other, int len)
        {
            // The pointer overloads read the native zero-terminated text into a string first, then
            // compare as above.
            return (string.Compare(this.m_pString, 0, new string(other), 0, len, true) == 0);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Compare(sbyte* other)
        {
            return (string.Compare(this.m_pString, new string(other), true) == 0);
        }

        /// <summary>
        /// TString and NETGetString both return the stored string itself.
        /// </summary>
        public string TString()
        {
            return this.m_pString;
        }

        public string NETGetString()
        {
            return this.m_pString;
        }

        /// <summary>
        /// Joins up to three parts, and a null part counts as empty.
        /// </summary>
        private void m_create(gtString first, gtString second, gtString third)
        {
            string str;
            string str2;
            string str3;
            if (first != null)
            {
                str = first.NETGetString();
            }
            else
            {
                str = string.Empty;
            }
            if (second != null)
            {
                str2 = second.NETGetString();
            }
            else
            {
                str2 = string.Empty;
            }
            if (third != null)
            {
                str3 = third.NETGetString();
            }
            else
            {
                str3 = string.Empty;
            }
            this.m_pString = (str + str2) + str3;
        }

        /// <summary>
        /// The same for native zero-terminated text; the sbyte* constructor passes only the first
        /// part.
        /// </summary>
        private unsafe void m_create(sbyte* first, sbyte* second, sbyte* third)
        {
            string str;
            string str2;
            string str3;
            if (first != null)
            {
                str = new string(first);
            }
            else
            {
                str = string.Empty;
            }
            if (second != null)
            {
                str2 = new string(second);
            }
            else
            {
                str2 = string.Empty;
            }
            if (third != null)
            {
                str3 = new string(third);
            }
            else
            {
                str3 = string.Empty;
            }
            this.m_pString = (str + str2) + str3;
        }

        private unsafe void m_init()
        {
            // Clears the cache pointer so that CharString allocates on its first use.
            this.m_char_string = null;
        }
    }
}
