using System;

namespace GpsToolsNET
{
    ////////////////////////////////////////////////////////////////////////////
    //! Represents a GPS fix as a combination of UTC DateTime and a Position.
    ////////////////////////////////////////////////////////////////////////////
    public partial class GpsFix
    {
        #region Getters and Setters

        //! Retreives the Position property of the GpsFix as a position object.
        /*! \return the Position as a Position object*/
        public Position Position
        {
            // Each read returns a new Position around a copy, so changes to it never affect the
            // fix.
            get
            {
                gtPosition p = m_pGpsFix.GetPosition();
                m_check_error();
                return new Position(p);
            }
        }

        //! Retreives the type of the fix
        /*! \return the type of the fix */
        public Int32 FixType
        {
            get
            {
                Int32 result = m_pGpsFix.GetFixType();
                m_check_error();
                return result;
            }
        }
        #endregion

        #region Hidden
        gtGpsFix m_pGpsFix;

        #endregion
        /// <summary>
        /// Holds the fix as given, without adding a reference.
        /// </summary>
        internal GpsFix(gtGpsFix fix)
        {
            m_pGpsFix = fix;
        }
    }
}
