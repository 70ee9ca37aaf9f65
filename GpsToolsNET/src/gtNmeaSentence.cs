/*
 * Holds one NMEA sentence and the time and fix types built from it. gtNmeaSentence keeps the
 * sentence text and splits it lazily into a field list keyed by field index. SetField edits that
 * list and marks the text stale, and GetSentence then rebuilds the text with a fresh checksum.
 * gtDateTime turns NMEA date and time fields into a DateTime, gtTimeSpan reads parts of a
 * TimeSpan, and gtGpsFix bundles a position, a UTC time and a command code. Shared strings are
 * reference counted: getters add a reference the caller releases, and __dtor runs only when
 * ReleaseObject returns 0.
 */
using System;
using System.Collections.Generic;

namespace GpsToolsNET
{
    /// <summary>
    /// gtNmeaSentence
    /// </summary>
    internal partial class gtNmeaSentence : gtObject
    {
        #region Instance Variables

        /// <summary>
        /// Current sentence text; this object holds one reference to it.
        /// </summary>
        private gtString m_sentence;
        /// <summary>
        /// Cached copy of m_sentence with CR LF appended. It is built on first request and dropped
        /// whenever the text is rebuilt.
        /// </summary>
        private gtString m_sentence_crlf;
        /// <summary>
        /// Field strings, each stored under a handle equal to its field index, with the command
        /// word at 0.
        /// </summary>
        private gtLinkedList m_fields;
        /// <summary>
        /// Highest field index, which after SetSentence equals the number of commas. The field
        /// count is one more.
        /// </summary>
        private int m_fields_count;
        /// <summary>
        /// Set by SetField so that the next GetSentence rebuilds the text from the fields.
        /// </summary>
        private bool m_sentence_dirty;
        /// <summary>
        /// Three-letter command such as GGA, which GetCmd matches.
        /// </summary>
        private gtString m_cmd_str;
        /// <summary>
        /// Command word without the '$', such as GPGGA.
        /// </summary>
        private gtString m_full_cmd_str;
        /// <summary>
        /// False only between SetSentence and the first field access, when m_populate_fields splits
        /// the text.
        /// </summary>
        private bool m_fields_populated;

        #endregion

        #region Class Methods        

        /// <summary>
        /// The command codes GetCmd gives; 0 for any other sentence.
        /// </summary>
        public const int CMD_RMC = 1;
        public const int CMD_GGA = 2;
        public const int CMD_GLL = 3;
        public const int CMD_GSV = 4;
        public const int CMD_GSA = 5;
        public const int CMD_VTG = 6;

        #endregion

        public gtNmeaSentence()
        {
            m_init();
        }

        #region Instance Methods

        #region Initialization

        /// <summary>
        /// Drops every string this object holds and resets the counters so that a new sentence can
        /// be set; SetSentence calls it first. m_fields_populated is set true because nothing
        /// remains to split.
        /// </summary>
        public override void Close()
        {
            m_clear_err();
            if (m_sentence != null)
            {
                if (m_sentence.ReleaseObject() == 0)
                {
                    m_sentence.__dtor();
                }
                m_sentence = null;
            }

            if (m_sentence_crlf != null)
            {
                if (m_sentence_crlf.ReleaseObject() == 0)
                {
                    m_sentence_crlf.__dtor();
                }
                m_sentence_crlf = null;
            }

            if (m_cmd_str != null)
            {
                if (m_cmd_str.ReleaseObject() == 0)
                {
                    m_cmd_str.__dtor();
                }
                m_cmd_str = null;
            }


            if (m_full_cmd_str != null)
            {
                if (m_full_cmd_str.ReleaseObject() == 0)
                {
                    m_full_cmd_str.__dtor();
                }
                m_full_cmd_str = null;
            }

            m_fields_count = 0;
            m_sentence_dirty = false;
            m_fields_populated = true;
            m_fields.Close();
        }
        #endregion
        #region Getters and Setters

        public gtString GetSentence()
        {
            return GetSentence(false);
        }

        /// <summary>
        /// The sentence text, with CR LF when crlf is set. After a field changed, the text is
        /// rebuilt from the fields with '$' and a fresh checksum. Adds a reference that the caller
        /// must release; null when no sentence is set.
        /// </summary>
        public gtString GetSentence(bool crlf)
        {
            m_clear_err();
            if (m_sentence_dirty)
            {
                System.Text.StringBuilder text = new System.Text.StringBuilder();
                // The loop runs up to and including m_fields_count, so absent indices leave empty
                // slots. Example: fields 0 GPGGA and 2 x with count 2 give GPGGA,,x.
                for (int i = 0; i <= m_fields_count; i++)
                {
                    gtString field = (gtString)m_fields.GetByHandle(i);
                    if (i > 0) text.Append(',');
                    if (field != null)
                    {
                        text.Append(field.TString());
                        // GetByHandle hands back an added reference, which is released here once
                        // the text is copied.
                        if (field.ReleaseObject() == 0) field.__dtor();
                    }
                }
                // The checksum is the XOR of every character between '$' and '*', written as two
                // uppercase hex digits. For text AB, 0x41 XOR 0x42 gives *03.
                int checksum = 0;
                for (int i = 0; i < text.Length; i++)
                    checksum ^= (byte)text[i];
                gtString sentence = new gtString("$" + text.ToString() + "*" + checksum.ToString("X2"));
                if (m_sentence != null && m_sentence.ReleaseObject() == 0) m_sentence.__dtor();
                m_sentence = sentence;
                // The CR LF copy no longer matches the new text, so it is released and rebuilt on
                // demand.
                if (m_sentence_crlf != null && m_sentence_crlf.ReleaseObject() == 0) m_sentence_crlf.__dtor();
                m_sentence_crlf = null;
                m_sentence_dirty = false;
            }
            if (m_sentence == null)
                return null;
            if (crlf)
            {
                // Built once and reused until the text changes.
                if (m_sentence_crlf == null)
                    m_sentence_crlf = new gtString(m_sentence.TString() + "\r\n");
                m_sentence_crlf.AddReference();
                return m_sentence_crlf;
            }
            m_sentence.AddReference();
            return m_sentence;
        }

        /// <summary>
        /// Field 0 is the command word ("GPGGA"), then the fields between the commas; the *hh
        /// checksum is no part of the last field. Adds a reference that the caller must release;
        /// null past the last field.
        /// </summary>
        public gtString GetField(int inx)
        {
            m_clear_err();
            // Splitting happens here on first access, so a sentence that is never read field by
            // field is never split.
            m_populate_fields();
            return (gtString)m_fields.GetByHandle(inx);
        }

        /// <summary>
        /// Sets the command word (field 0) and the command that GetCmd reads from its last three
        /// characters.
        /// </summary>
        public void SetCmdStr(gtString cmd)
        {
            m_clear_err();
            if (cmd == null) return;
            // Field 0 gets its own copy, and SetField marks the sentence for rebuild.
            SetField(0, cmd.Mid(0));
            if (m_cmd_str != null && m_cmd_str.ReleaseObject() == 0) m_cmd_str.__dtor();
            if (m_full_cmd_str != null && m_full_cmd_str.ReleaseObject() == 0) m_full_cmd_str.__dtor();
            m_full_cmd_str = cmd.Mid(0);
            // Example: GPRMC gives RMC. A command of three characters or fewer is kept whole.
            m_cmd_str = (cmd.Len() > 3) ? cmd.Mid((short)(cmd.Len() - 3)) : cmd.Mid(0);
        }

        /// <summary>
        /// The command code (CMD_RMC ...) of the sentence; 0 for any other.
        /// </summary>
        public int GetCmd()
        {
            m_clear_err();
            if (m_cmd_str == null) return 0;
            // Matching ignores case, so rmc also gives CMD_RMC.
            switch (m_cmd_str.TString().ToUpperInvariant())
            {
                case "RMC": return CMD_RMC;
                case "GGA": return CMD_GGA;
                case "GLL": return CMD_GLL;
                case "GSV": return CMD_GSV;
                case "GSA": return CMD_GSA;
                case "VTG": return CMD_VTG;
            }
            return 0;
        }

        public unsafe void SetSentence(sbyte* sentence)
        {
            m_clear_err();
            gtString str = new gtString(sentence);
            // SetSentence adds its own reference when it keeps the string, so the temporary built
            // here is released afterwards.
            this.SetSentence(str);
            if (str != null)
            {
                if (str.ReleaseObject() == 0)
                {
                    str.__dtor();
                }
            }
        }

        public void SetSentence(gtString sentence)
        {
            m_clear_err();
            // Close runs first, so a null or too-short sentence leaves the object empty rather
            // than holding the old text.
            this.Close();
            if ((sentence != null) && (sentence.Len() >= 6))
            {
                // The caller's string is shared, not copied. This reference keeps it alive after
                // the caller releases its own.
                sentence.AddReference();
                if (m_sentence != null)
                {
                    if (m_sentence.ReleaseObject() == 0)
                    {
                        m_sentence.__dtor();
                    }
                    m_sentence = null;
                }
                m_sentence = sentence;
                // The slices assume '$' plus a two-letter talker: $GPGGA,... gives GGA and GPGGA.
                m_cmd_str = m_sentence.Mid(3, 3);
                m_full_cmd_str = m_sentence.Mid(1, 5);
                {
                    int len = m_sentence.Len();
                    int i;
                    i = 0;
                    if (i < len) do
                    {
                        // Example: $GPGGA,1,2*hh has two commas, so m_fields_count becomes 2.
                        if (m_sentence.GetChar(i) == ',')
                        {
                            m_fields_count++;
                        }
                        i = i + 1;
                    }
                    while (i < len);
                }

                // The field list is emptied and marked unsplit, so the first GetField or SetField
                // splits the new text.
                m_fields.Close();
                m_fields_populated = false;
            }
        }

        public void SetField(int inx, double v, int decimals)
        {
            // The value is formatted with the given number of decimals. The temporary's own
            // reference is released after SetField returns, as in the other overloads.
            gtString str = new gtString(v, decimals);
            SetField(inx, str);
            if (str != null)
            {
                if (str.ReleaseObject() == 0)
                {
                    str.__dtor();
                }
            }
        }

        public void SetField(int inx, int v)
        {
            gtString str = new gtString(v);
            SetField(inx, str);
            if (str != null)
            {
                if (str.ReleaseObject() == 0)
                {
                    str.__dtor();
                }
            }
        }

        public unsafe void SetField(int inx, sbyte* field)
        {
            gtString str = new gtString(field);
            SetField(inx, str);
            if (str != null)
            {
                if (str.ReleaseObject() == 0)
                {
                    str.__dtor();
                }
            }
        }

        public void SetField(int inx, gtString field)
        {
            m_clear_err();
            // Splitting first keeps the other fields of the current text, so editing one field
            // does not lose the rest when the sentence is rebuilt.
            this.m_populate_fields();
            // The passed string's own handle is changed to the index, because the list keys fields
            // by handle.
            field.SetHandle(inx);
            // A field already stored at this index is replaced rather than duplicated.
            if (m_fields.Exists(inx))
            {
                m_fields.Remove(inx);
            }
            m_fields.Insert(field);
            // The count only grows. Example: count 5 with SetField at 8 gives 8, and fields 6 and
            // 7 are empty in the rebuilt text.
            m_fields_count = (m_fields_count > inx) ? m_fields_count : inx;
            m_sentence_dirty = true;
        }

        public Int16 GetCount()
        {
            this.m_clear_err();
            return (Int16)m_fields_count;
        }

        public gtString GetCmdStr()
        {
            this.m_clear_err();
            if (m_cmd_str != null)
            {
                // The caller gets an added reference and must release it; GetFullCmdStr works the
                // same way. Null when no command is set.
                m_cmd_str.AddReference();
            }
            return m_cmd_str;
        }

        public unsafe void SetCmdStr(sbyte* cmd)
        {
            gtString str = new gtString(cmd);
            SetCmdStr(str);
            if (str != null)
            {
                if (str.ReleaseObject() == 0)
                {
                    str.__dtor();
                }
            }
        }

        public gtString GetFullCmdStr()
        {
            this.m_clear_err();
            if (m_full_cmd_str != null)
            {
                m_full_cmd_str.AddReference();
            }
            return m_full_cmd_str;
        }

        /// <summary>
        /// Splits an NMEA ddmm.mmmm value. Example: 4807.038 gives integer part 4807, minutes 7,
        /// degrees 48, and seconds equal to 0.038 times 60, about 2.28. A null string gives all
        /// zeros.
        /// </summary>
        public static void ParseDDMM(gtString nmea_str, ref Int16 degrees, ref Int16 minutes, ref double seconds)
        {
            double raw;
            int intpart;
            Int16 s_min;
            Int16 s_deg;
            double s_sec;
            s_deg = 0;
            s_min = 0;
            s_sec = 0.0;
            if (nmea_str != null)
            {
                raw = nmea_str.ToDouble();
                intpart = (int)raw;
                s_min = (Int16)(intpart % 100);
                s_deg = (Int16)((intpart - s_min) / 100);
                s_sec = (raw - intpart) * 60.0;
            }
            degrees = s_deg;
            minutes = s_min;
            seconds = s_sec;
        }
        #endregion

        /// <summary>
        /// Splits the sentence text into the field list once after each SetSentence.
        /// </summary>
        private void m_populate_fields()
        {
            // The flag is set before the null check, so a missing sentence is not looked at again.
            if (m_fields_populated) return;
            m_fields_populated = true;
            if (m_sentence == null) return;
            // Strips CR LF, everything from the last '*' onward and a leading '$', then splits on
            // commas. Example: $GPGLL,a,b*hh gives GPGLL, a and b under handles 0, 1 and 2.
            string text = m_sentence.TString().TrimEnd('\r', '\n');
            int star = text.LastIndexOf('*');
            if (star >= 0) text = text.Substring(0, star);
            if (text.StartsWith("$")) text = text.Substring(1);
            string[] parts = text.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                gtString field = new gtString(parts[i]);
                field.SetHandle(i);
                m_fields.Insert(field);
                // The reference from construction is released once the field is in the list.
                if (field.ReleaseObject() == 0) field.__dtor();
            }
        }

        private void m_init()
        {
            m_sentence = null;
            m_sentence_crlf = null;
            m_fields = new gtLinkedList();
            m_cmd_str = null;
            m_full_cmd_str = null;
            m_fields_count = 0;
            m_sentence_dirty = false;
            m_fields_populated = true;
        }


        #endregion
    }

    /// <summary>
    /// gtTimeSpan
    /// </summary>
    internal class gtTimeSpan : gtObject
    {
        #region Instance Variables
        private TimeSpan m_time_span;
        #endregion

        #region Class Methods
        #endregion

        #region Instance Methods

        /// <summary>
        /// Part getters return one component, while total getters return the whole span truncated
        /// to an integer. Example: for one day and two hours, GetHours gives 2 and GetTotalHours
        /// gives 26.
        /// </summary>
        public Int32 GetHours()
        {
            return m_time_span.Hours;
        }

        public Int32 GetMinutes()
        {
            return m_time_span.Minutes;
        }

        public Int32 GetSeconds()
        {
            return m_time_span.Seconds;
        }

        public Int32 GetMiliseconds()
        {
            return m_time_span.Milliseconds;
        }

        public Int32 GetTotalDays()
        {
            return (Int32)(m_time_span.TotalDays);
        }

        public Int32 GetTotalHours()
        {
            return (Int32)(m_time_span.TotalHours);
        }

        public Int32 GetTotalMinutes()
        {
            return (Int32)(m_time_span.TotalMinutes);
        }

        public Int32 GetTotalSeconds()
        {
            return (Int32)(m_time_span.TotalSeconds);
        }

        public TimeSpan GetTimeSpanNET()
        {
            return m_time_span;
        }

        private void m_init()
        {
        }
        #endregion
    }

    /// <summary>
    /// gtDateTime
    /// </summary>
    internal partial class gtDateTime : gtObject
    {
        #region Instance Variables

        private DateTime m_date_time;

        /// <summary>
        /// Static start mark for Ticks, shared by all instances and set on the first Ticks call.
        /// </summary>
        private static long m_first_tick = 0;

        public gtDateTime(gtDateTime src)
        {
            m_init();
            m_date_time = src.m_date_time;
        }

        public gtDateTime(DateTime date_time)
        {
            m_init();
            m_date_time = date_time;
        }

        public gtDateTime(gtString date, gtString time)
        {
            m_init();
            m_set_date_time(date, time);
        }

        /// <summary>
        /// Returns a new object and leaves this one unchanged, as Substract does. A null span gives
        /// a plain copy.
        /// </summary>
        public gtDateTime Add(gtTimeSpan time_span)
        {
            if (time_span == null)
            {
                return new gtDateTime(this);
            }
            return new gtDateTime(this.m_date_time.Add(time_span.GetTimeSpanNET()));
        }

        public gtDateTime Substract(gtTimeSpan time_span)
        {
            if (time_span == null)
            {
                return new gtDateTime(this);
            }
            return new gtDateTime(this.m_date_time.Subtract(time_span.GetTimeSpanNET()));
        }

        public gtString ToString(Int32 frm)
        {
            return null;
        }

        public Int32 GetYear()
        {
            return this.m_date_time.Year;
        }

        public Int32 GetMonth()
        {
            return this.m_date_time.Month;
        }

        public Int32 GetDay()
        {
            return this.m_date_time.Day;
        }

        public Int32 GetHour()
        {
            return m_date_time.Hour;
        }

        public Int32 GetMinute()
        {
            return m_date_time.Minute;
        }

        public Int32 GetSecond()
        {
            return m_date_time.Second;
        }

        public Int32 GetMilisecond()
        {
            return m_date_time.Millisecond;
        }

        #endregion

        #region Class Methods

        public static gtDateTime Now()
        {
            return new gtDateTime(DateTime.Now);
        }

        public static gtDateTime UTC()
        {
            return new gtDateTime(DateTime.UtcNow);
        }

        public static Int32 DiffSeconds(gtDateTime first, gtDateTime last)
        {
            if ((first != null) && (last != null))
            {
                // Computes last minus first, truncated toward zero; if either argument is null the
                // result is 0. Example: 10:00:00 to 10:01:30.9 gives 90.
                return (Int32)last.m_date_time.Subtract(first.m_date_time).TotalSeconds;
            }
            return 0;
        }

        public static UInt32 Ticks()
        {
            if (m_first_tick == 0)
            {
                m_first_tick = DateTime.Now.Ticks;
            }
            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds since the first
            // call, which itself returns 0. The UInt32 cast wraps after about 49.7 days.
            return (UInt32)((DateTime.Now.Ticks - m_first_tick) / 10000);
        }

        public DateTime GetDateTimeNET()
        {
            return m_date_time;
        }
        #endregion

        private void m_init()
        {
        }

        private void m_set_date_time(gtString date, gtString time)
        {
            Int32 year = 1;
            double dtime;
            Int32 hour, minute, sec, msec;
            double seconds;

            Int32 month = 1;
            Int32 day = 1;

            if (date != null)
            {
                // The date field is ddmmyy. Example: 230394 splits into 23, 3 and 94. A yy of 80
                // to 99 maps to 19yy, and 00 to 79 maps to 20yy.
                Int32 _date = date.ToInt();
                day = _date / 10000;
                month = (_date / 100) % 100;
                year = (_date) % 100;
                if (year < 80)
                {
                    year += 2000;
                }
                else
                {
                    year += 1900;
                }
            }

            hour = minute = sec = msec = 0;

            if (time != null)
            {
                // The time field is hhmmss.sss. Example: 123519.5 gives hour 12, minute 35 and
                // seconds 19.5, so sec is 19 and msec is 500.
                dtime = time.ToDouble();

                hour = (Int32)(dtime * 0.0001);
                minute = ((Int32)(dtime * 0.01)) % 100;
                seconds = dtime - hour * 10000 - minute * 100;
                sec = (Int32)seconds;
                // The small addition keeps a fraction stored just under a whole millisecond from
                // truncating one too low.
                msec = (Int32)(((seconds - sec) * 1000) + 5E-06);
            }
            // Values that DateTime rejects, such as month 13 or day 0, fall back to the fixed
            // value built in the catch. A null date and null time give year 1, month 1, day 1 at
            // midnight.
            try
            {
                this.m_date_time = new DateTime(year, month, day, hour, minute, sec, msec);
            }
            catch
            {
                this.m_date_time = new DateTime(1, 1, 1, 1, 1, 1, 1);
            }
        }
    }

    /// <summary>
    /// gtGpsFix
    /// </summary>
    internal class gtGpsFix : gtObject
    {
        #region Instance Variables
        private double m_UTC;
        private Int32 m_FixType;

        private gtPosition m_pPosition;
        private gtDateTime m_pDate;

        #endregion

        /// <summary>
        /// Takes over the caller's references to position and utc. fix_type is the command code of
        /// the sentence the fix came from.
        /// </summary>
        public gtGpsFix(Int32 fix_type, gtPosition position, gtDateTime utc)
        {
            m_FixType = fix_type;
            m_pPosition = position;
            m_pDate = utc;
        }

        #region Class Methods

        #endregion

        #region Instance Methods

        /// <summary>
        /// GetUTC and GetPositionNoCopy share the stored object and add a reference the caller must
        /// release.
        /// </summary>
        public gtDateTime GetUTC()
        {
            m_clear_err();
            if (m_pDate != null)
            {
                m_pDate.AddReference();
            }
            return m_pDate;
        }

        public Int32 GetFixType()
        {
            m_clear_err();
            return m_FixType;
        }

        public gtPosition GetPosition()
        {
            m_clear_err();
            gtPosition copy;
            if (m_pPosition != null)
            {
                // GetPosition hands out a copy, so changes the caller makes never reach the stored
                // position.
                copy = m_pPosition.Copy();
            }
            else
            {
                copy = null;
            }
            return copy;
        }

        public gtPosition GetPositionNoCopy()
        {
            m_clear_err();
            if (m_pPosition != null)
            {
                m_pPosition.AddReference();
            }
            return m_pPosition;
        }
        #endregion
    }
}
