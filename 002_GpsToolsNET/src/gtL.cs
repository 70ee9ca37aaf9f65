namespace GpsToolsNET
{
    partial class gtL : gtObject
    {
        private int m_l_handle;
        private int m_error_handle;

        /// <summary>
        /// A null email or key is passed on as null. Errors from registration are picked up by
        /// m_check_err.
        /// </summary>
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
