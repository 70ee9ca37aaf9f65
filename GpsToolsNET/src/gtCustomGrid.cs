/*
 * Holds the parameters of one user-defined projection for gtDatumCalc's grid 52: an algorithm
 * number, false easting and northing, origin, scale factor and two standard parallels, with angles
 * stored in radians. It also holds a datum, given either as a built-in index or as a gtCustomDatum
 * the grid owns. Each getter and setter clears the gtObject error state first, and the DecDeg
 * accessors only convert through the radian ones. The custom datum is reference-counted: the
 * getter hands out an extra reference the caller must release, and the setter takes one on the new
 * datum before dropping the old. Compare matches every parameter exactly and then the datums.
 */
namespace GpsToolsNET
{
    class gtCustomGrid : gtObject
    {
        /// <summary>
        /// Datum number in 1..28. The value 28 means the datum is m_custom_datum, which
        /// gtDatumCalc.m_get_grid then reads through GetCustomDatum.
        /// </summary>
        private short         m_datum_inx;
        /// <summary>
        /// Null until GetCustomDatum creates an empty one or SetCustomDatum stores one. Each holder
        /// of a reference calls ReleaseObject and runs __dtor when the count reaches 0.
        /// </summary>
        private gtCustomDatum m_custom_datum;
        /// <summary>
        /// gtDatumCalc.m_get_grid accepts 1 (transverse Mercator) and 2 (Lambert conformal conic)
        /// here and sets error 10003 for any other value; SetAlgorithm itself does not check it.
        /// </summary>
        private int           m_algorithm;
        private double        m_false_easting;
        private double        m_false_northing;
        /// <summary>
        /// The origin and the standard parallels are in radians, and the DecDeg accessors convert;
        /// for example 45 degrees is stored as 0.7854.
        /// </summary>
        private double        m_longitude_of_origin;
        private double        m_latitude_of_origin;
        /// <summary>
        /// Of the algorithms a custom grid may use, only transverse Mercator reads this; Lambert
        /// takes its scale from the standard parallels.
        /// </summary>
        private double        m_scale_factor;
        /// <summary>
        /// Lambert standard parallels. Equal values give a single-parallel cone, with n = sin of
        /// that parallel in gtDatumCalc.m_project.
        /// </summary>
        private double        m_latitude_sp1;
        private double        m_latitude_sp2;


        /// <summary>
        /// A new grid refers to WGS 84 (datum 1) until another datum is set.
        /// </summary>
        public gtCustomGrid()
        {
            m_datum_inx = 1;
        }

        /// <summary>
        /// Copies the parameters and builds its own copy of the custom datum.
        /// </summary>
        public gtCustomGrid(gtCustomGrid src)
        {
            m_datum_inx = src.m_datum_inx;
            m_custom_datum = (src.m_custom_datum != null) ? new gtCustomDatum(src.m_custom_datum) : null;
            m_algorithm = src.m_algorithm;
            m_false_easting = src.m_false_easting;
            m_false_northing = src.m_false_northing;
            m_longitude_of_origin = src.m_longitude_of_origin;
            m_latitude_of_origin = src.m_latitude_of_origin;
            m_scale_factor = src.m_scale_factor;
            m_latitude_sp1 = src.m_latitude_sp1;
            m_latitude_sp2 = src.m_latitude_sp2;
        }

        /// <summary>
        /// Equality is exact, bit for bit, on every double, and then on the datum. A null v returns
        /// false.
        /// </summary>
        public bool Compare(gtCustomGrid v)
        {
            m_clear_err();
            gtCustomDatum custom_datum;
            bool          b = false;

            if (v != null && m_algorithm == v.m_algorithm &&
                             m_false_easting == v.m_false_easting &&
                             m_false_northing == v.m_false_northing &&
                             m_longitude_of_origin == v.m_longitude_of_origin &&
                             m_latitude_of_origin == v.m_latitude_of_origin &&
                             m_scale_factor == v.m_scale_factor &&
                             m_latitude_sp1 == v.m_latitude_sp1 &&
                             m_latitude_sp2 == v.m_latitude_sp2)
            {
                // Datum index 28 is the one SetCustomDatum assigns, so when both grids have it the
                // datum comparison is by content rather than by index.
                if (m_datum_inx == 28 && v.m_datum_inx == 28)
                {
                    // When this grid has datum 28 but no datum object yet, b stays false whatever
                    // v holds.
                    if (m_custom_datum != null)
                    {
                        // v.GetCustomDatum creates an empty datum on v if it has none and adds a
                        // reference, which is released just below, so v's count ends where it
                        // started.
                        custom_datum = v.GetCustomDatum();
                        b = m_custom_datum.Compare(custom_datum);
                        if (custom_datum != null)
                            if (custom_datum.ReleaseObject() == 0)
                                custom_datum.__dtor();
                    }
                }
                else
                    b = (m_datum_inx == v.m_datum_inx);
            }

            return b;
        }

        public short GetDatumInx()
        {
            m_clear_err();
            return m_datum_inx;
        }

        public void SetDatumInx(short v)
        {
            m_clear_err();

            // Out-of-range values leave the index unchanged. Choosing 28 here attaches no datum;
            // m_custom_datum stays as it is, possibly null.
            if (v >= 1 && v <= 28)
                m_datum_inx = v;
            else
                m_set_err(10003, Module.ERRMSG_UNKNOWN_DATUM);
        }

        public gtCustomDatum GetCustomDatum()
        {
            m_clear_err();
            // The datum is created lazily, so the result is never null; the added reference is the
            // caller's to release.
            if (m_custom_datum == null)
                m_custom_datum = new gtCustomDatum();
            if (m_custom_datum != null)
                m_custom_datum.AddReference();
            return m_custom_datum;
        }
        public void SetCustomDatum(gtCustomDatum v)
        {
            m_clear_err();
            // Adding the reference before releasing the old datum keeps v alive when v is the
            // datum already held.
            if (v != null)
                v.AddReference();
            if (m_custom_datum != null)
            {
                if (m_custom_datum.ReleaseObject() == 0)
                    m_custom_datum.__dtor();
                m_custom_datum = null;
            }
            m_custom_datum = v;
            // Storing a datum, even a null one, switches the grid to datum 28.
            m_datum_inx = 28;
        }

        public int GetAlgorithm()
        {
            m_clear_err();
            return m_algorithm;
        }

        public void SetAlgorithm(int v)
        {
            m_clear_err();
            m_algorithm = v;
        }

        public double GetFalseEasting()
        {
            m_clear_err();
            return m_false_easting;
        }

        public double GetFalseNorthing()
        {
            m_clear_err();
            return m_false_northing;
        }

        public void SetFalseEasting(double v)
        {
            m_clear_err();
            m_false_easting = v;
        }

        public void SetFalseNorthing(double v)
        {
            m_clear_err();
            m_false_northing = v;
        }

        public double GetLongitudeOfOriginRads()
        {
            m_clear_err();
            return m_longitude_of_origin;
        }

        public double GetLatitudeOfOriginRads()
        {
            m_clear_err();
            return m_latitude_of_origin;
        }

        public void SetLongitudeOfOriginRads(double v)
        {
            m_clear_err();
            m_longitude_of_origin = v;
        }

        public void SetLatitudeOfOriginRads(double v)
        {
            m_clear_err();
            m_latitude_of_origin = v;
        }

        public double GetLatitudeSP1Rads()
        {
            m_clear_err();
            return m_latitude_sp1;
        }

        public double GetLatitudeSP2Rads()
        {
            m_clear_err();
            return m_latitude_sp2;
        }

        public void SetLatitudeSP1Rads(double v)
        {
            m_clear_err();
            m_latitude_sp1 = v;
        }

        public void SetLatitudeSP2Rads(double v)
        {
            m_clear_err();
            m_latitude_sp2 = v;
        }

        public double GetLongitudeOfOriginDecDeg()
        {
            // 57.29577951308232 is 180/π, so 0.5 rad reads back as 28.6479 degrees.
            return GetLongitudeOfOriginRads() * 57.29577951308232;
        }

        public double GetLatitudeOfOriginDecDeg()
        {
            return GetLatitudeOfOriginRads() * 57.29577951308232;
        }

        public void SetLongitudeOfOriginDecDeg(double v)
        {
            // 0.017453292519943295 is π/180, so −75.5 degrees is stored as −1.31772 rad.
            SetLongitudeOfOriginRads(v * 0.017453292519943295);
        }

        public void SetLatitudeOfOriginDecDeg(double v)
        {
            SetLatitudeOfOriginRads(v * 0.017453292519943295);
        }

        public double GetLatitudeSP1DecDeg()
        {
            return GetLatitudeSP1Rads() * 57.29577951308232;
        }

        public double GetLatitudeSP2DecDeg()
        {
            return GetLatitudeSP2Rads() * 57.29577951308232;
        }

        public void SetLatitudeSP1DecDeg(double v)
        {
            SetLatitudeSP1Rads(v * 0.017453292519943295);
        }

        public void SetLatitudeSP2DecDeg(double v)
        {
            SetLatitudeSP2Rads(v * 0.017453292519943295);
        }


        public double GetScaleFactor()
        {
            m_clear_err();
            return m_scale_factor;
        }

        /// <summary>
        /// The scale factor is not range-checked. A value of 0 makes forward transverse Mercator
        /// output 0 and makes the inverse divide by zero.
        /// </summary>
        public void SetScaleFactor(double v)
        {
            m_clear_err();
            m_scale_factor = v;
        }
    }
}
