/*
 * Wraps a native object that Module reaches through integer handles. The constructor creates it
 * and fetches its error handle, and SetLicense passes it the e-mail text, the key text and the day
 * count. m_check_err then copies the native error number and UTF-16 description into this object's
 * error state.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    partial class gtL : gtObject
    {
        private int m_l_handle;
        private int m_error_handle;

        public gtL()
        {
            m_l_handle = Module.L_New();
            m_error_handle = Module.L_GetErrHandle(m_l_handle);
        }

        public override void Close()
        {
            // The handle is zeroed so that a second Close does not delete it again.
            if (m_l_handle != 0)
            {
                Module.L_Delete(m_l_handle);
                m_l_handle = 0;
            }
        }

        /// <summary>
        /// Copies the gate program's last error into this object; returns true if there is one.
        /// </summary>
        private bool m_check_err()
        {
            short num = Module.Error_ErrNum(m_error_handle);
            if (num != 0)
            {
                IntPtr desc = IntPtr.Zero;
                Module.Error_ErrDesc(m_error_handle, ref desc);
                m_set_err(num, Marshal.PtrToStringUni(desc));
            }
            else
                m_clear_err();
            return num != 0;
        }

        public void SetLicense(gtString email, gtString key, int days)
        {
            string mail, code;
            if (key != null)
                code = key.TString();
            else
                code = null;
            if (email != null)
                mail = email.TString();
            else
                mail = null;

            Module.L_Reg(m_l_handle, mail, code, days);
            m_check_err();
        }
    }
}
