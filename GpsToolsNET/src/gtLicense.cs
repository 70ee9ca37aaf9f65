/*
 * Holds the licence-key check and its character and digit helpers. LicenseKey records error 10005
 * and reports false on every call, keeping the result in a static flag shared by every instance.
 * The two character helpers map 0-9, A-Z and a-z onto 0..61, shift by a key value modulo 62 and
 * map back. One shifts forward and the other back, so each undoes the other.
 */
using System;

namespace GpsToolsNET
{
    /// <summary>
    /// gtLicense
    /// </summary>
    internal class gtLicense : gtObject
    {
        #region Class Variables
        private static gtLicense m_unload_stopper;
        private static bool m_license_key_valid;
        #endregion

        #region Instance Variables
        #endregion

        #region Instance Methods
        /// <summary>
        /// No key is known to this build, so every key is refused with the licence error.
        /// </summary>
        public bool LicenseKey(gtString key)
        {
            // The error is cleared first so that only the licence error set below is reported.
            m_clear_err();
            m_license_key_valid = false;
            m_set_err(10005, Module.ERRMSG_LICENSE_NOT_VALID);
            return m_license_key_valid;
        }

        private sbyte m_de_char(sbyte encoded, sbyte chiffer)
        {
            sbyte t;
            sbyte l;
            sbyte temp0;
            sbyte temp1;

            // ASCII 48..57 gives 0..9, 65..90 gives 10..35 and 97..122 gives 36..61; any other
            // byte counts as 0. Example: 'A' (65) gives 10, and with chiffer 3, l is 13 and the
            // result is 68, 'D'.
            if ((encoded >= 48) && (encoded <= 57))
            {
                t = (sbyte)(encoded - 48);
            }
            else if ((encoded >= 65) && (encoded <= 90))
            {
                t = (sbyte)(encoded - 55);
            }
            else if ((encoded >= 97) && (encoded <= 122))
            {
                t = (sbyte)(encoded - 61);
            }
            else
            {
                t = 0;
            }
            {
                int r = t + chiffer;
                // C# % keeps the sign, so a negative sum leaves l below 0, which matches no range
                // and yields 0.
                l = (sbyte)(r % 62);
            }
            if ((l >= 0) && (l <= 9))
            {
                temp0 = (sbyte)(l + 48);
            }
            else if ((l >= 10) && (l <= 35))
            {
                temp0 = (sbyte)(l + 55);
            }
            else if ((l >= 36) && (l <= 61))
            {
                temp0 = (sbyte)(l + 61);
            }
            else
            {
                temp0 = 0;
            }
            temp1 = temp0;
            return temp1;
        }

        private sbyte m_en_char(sbyte plain, sbyte chiffer)
        {
            sbyte t;
            sbyte l;
            sbyte temp0;
            sbyte temp1;

            if ((plain >= 48) && (plain <= 57))
            {
                t = (sbyte)(plain - 48);
            }
            else if ((plain >= 65) && (plain <= 90))
            {
                t = (sbyte)(plain - 55);
            }
            else if ((plain >= 97) && (plain <= 122))
            {
                t = (sbyte)(plain - 61);
            }
            else
            {
                t = 0;
            }
            {
                // Adding 62 keeps r non-negative for chiffer up to t + 62. Example: 'D' gives 13,
                // and with chiffer 3, r is 72, l is 10 and the result is 'A', which undoes
                // m_de_char.
                int r = t - chiffer + 62;
                l = (sbyte)(r % 62);
            }
            if ((l >= 0) && (l <= 9))
            {
                temp0 = (sbyte)(l + 48);
            }
            else if ((l >= 10) && (l <= 35))
            {
                temp0 = (sbyte)(l + 55);
            }
            else if ((l >= 36) && (l <= 61))
            {
                temp0 = (sbyte)(l + 61);
            }
            else
            {
                temp0 = 0;
            }
            temp1 = temp0;
            return temp1;
        }

        private Int16 m_array_to_short(sbyte[] arr, Int16 start, Int16 len)
        {
            Int16 v;
            v = 0;
            if (len == 4)
            {
                // Reads the four entries as decimal digits, with arr[start] highest, then adds the
                // fixed offset. The cast to Int16 wraps values past 32767.
                v = (Int16)(arr[start + 3] + (((arr[start + 1] + (arr[start] * 10)) * 10) + arr[start + 2]) * 10 + 12208);
            }
            else if (len == 2)
            {
                // Reads two entries as a two-digit number less a fixed offset. Any other len
                // returns 0.
                v = (Int16)(arr[start] * 10 + arr[start + 1] - 528);
            }
            return v;
        }
        #endregion
    }
}
