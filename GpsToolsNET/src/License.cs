/*
 * Exposes licensing to .NET callers. GateLicense wraps the email and key in gtString objects,
 * passing null for either one that is null, and hands both to the static gtNmeaSerial.GateLicense.
 */
using System;

namespace GpsToolsNET
{
    public class License
    {
        #region CONSTRUCTORS
        public License()
        {
            m_pLicense = new gtLicense();
        }

        public void GateLicense(String Email, String Key)
        {
            gtString pKey = (Key != null) ? new gtString(Key) : null;
            gtString pEmail = (Email != null) ? new gtString(Email) : null;
            gtNmeaSerial.GateLicense(pEmail, pKey);
        } 
        #endregion

        #region Hidden
        gtLicense m_pLicense;                
        #endregion
    }
}
