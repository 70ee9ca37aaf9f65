using System;

namespace GpsToolsNET
{
    // PLACEHOLDER (issue 3)
    struct gtEllipsoid { public double semiMajorAxis; public double e2; }
    struct gtDatum { public double deltaX, deltaY, deltaZ, rotX, rotY, rotZ, scaleFactor; }
    struct gtGrid { public short algorithm; public short datumInx; public double false_easting, false_northing, latitude_sp1, latitude_sp2, latitude_of_origin, longitude_of_origin, scaleFactor; }
    // END PLACEHOLDER

    /// <summary>
    /// Working state for datum and grid conversion. Public fields are read and written directly by
    /// gtPosition.
    /// </summary>
    class gtDatumCalc : gtObject
    {
        public double       longitude;
        public double       latitude;
        public double       altitude;
        public double       easting;
        public double       northing;
        public short        datumInx;
        public short        gridInx;
        public short        zoneNum;
        public short        fixed_utm_zone;
        private short       m_last_zone_num;
        private gtString    m_zone_str;
        private gtCustomGrid m_custom_grid;
        private gtCustomDatum m_custom_datum;

        // PLACEHOLDER (issue 3 replaces everything up to END PLACEHOLDER)
        public gtDatumCalc()
        {
            datumInx = 1;
            m_last_zone_num = -1;
        }

        public void ChangeDatum(short inx, gtCustomDatum custom_datum) { datumInx = inx; }
        public void CalcGrid() { m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT); }
        public void CalcLongLat() { m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT); }
        public gtString GetZoneStr() { return new gtString(zoneNum); }
        public short GetSpcs27Inx(short zone) { return -1; }
        public short GetSpcs83Inx(short zone) { return -1; }
        // END PLACEHOLDER

        /// <summary>
        /// Copies values but builds new custom datum and grid objects, so the copy shares no
        /// references with the source. The cached zone string is dropped and m_last_zone_num is
        /// reset to -1, forcing it to be rebuilt.
        /// </summary>
        public void CopyData(gtDatumCalc p_datum_calc)
        {
            altitude = p_datum_calc.altitude;
            datumInx = p_datum_calc.datumInx;
            gridInx = p_datum_calc.gridInx;
            latitude = p_datum_calc.latitude;
            longitude = p_datum_calc.longitude;
            zoneNum = p_datum_calc.zoneNum;
            northing = p_datum_calc.northing;
            easting = p_datum_calc.easting;
            fixed_utm_zone = p_datum_calc.fixed_utm_zone;
            m_zone_str = null;
            m_last_zone_num = -1;

            gtCustomDatum custom_datum;
            if (p_datum_calc.m_custom_datum != null)
                custom_datum = new gtCustomDatum(p_datum_calc.m_custom_datum);
            else
                custom_datum = null;
            m_custom_datum = custom_datum;

            gtCustomGrid custom_grid;
            if (p_datum_calc.m_custom_grid != null)
                custom_grid = new gtCustomGrid(p_datum_calc.m_custom_grid);
            else
                custom_grid = null;
            m_custom_grid = custom_grid;
        }

        /// <summary>
        /// Lazily creates the custom grid. Each call adds a reference that the caller must release.
        /// </summary>
        public gtCustomGrid GetCustomGrid()
        {
            if (m_custom_grid == null)
                m_custom_grid = new gtCustomGrid();
            if (m_custom_grid != null)
                m_custom_grid.AddReference();
            return m_custom_grid;
        }

        /// <summary>
        /// References v before releasing the old grid, so setting the same object again is
        /// harmless. The grid index becomes 52 even when v is null.
        /// </summary>
        public void SetCustomGrid(gtCustomGrid v)
        {
            if (v != null)
                v.AddReference();
            if (m_custom_grid != null)
            {
                if (m_custom_grid.ReleaseObject() == 0)
                    m_custom_grid.__dtor();
                m_custom_grid = null;
            }
            m_custom_grid = v;
            gridInx = 52;
        }

        public gtCustomDatum GetCustomDatum()
        {
            if (m_custom_datum == null)
                m_custom_datum = new gtCustomDatum();
            if (m_custom_datum != null)
                m_custom_datum.AddReference();
            return m_custom_datum;
        }

        /// <summary>
        /// Same ordering as SetCustomGrid. Datum index 28 marks the custom datum.
        /// </summary>
        public void SetCustomDatum(gtCustomDatum v)
        {
            if (v != null)
                v.AddReference();
            if (m_custom_datum != null)
            {
                if (m_custom_datum.ReleaseObject() == 0)
                    m_custom_datum.__dtor();
                m_custom_datum = null;
            }
            m_custom_datum = v;
            datumInx = 28;
        }

        /// <summary>
        /// Conformal-latitude term tan(pi/4 - lat/2) / ((1 - e sin lat) / (1 + e sin lat))^(e/2),
        /// used by Lambert-type projections. e is the eccentricity, not its square.
        /// </summary>
        private double m_lambert_t(double lat, double e)
        {
            double x1n, x2n;
            double b;
            double sinlat = System.Math.Sin(lat);
            b = System.Math.Sin(lat);
            x1n = System.Math.Pow((1 - sinlat * e) / (b * e + 1), (e * 0.5));
            return System.Math.Tan(0.7853981633974483 - (lat * 0.5)) / x1n;
        }

        /// <summary>
        /// Meridian arc length from the equator to lat, as a series in e2 up to e2 cubed, scaled by
        /// the semi-major axis a. At lat = 0 it returns 0.
        /// </summary>
        private double m_transverse_M(double lat, double e2, double a)
        {
            double e4 = e2 * e2;
            double e6 = e4 * e2;
            double ef2;
            double s4lat, s6lat;
            s4lat = System.Math.Sin(lat * 4);
            s6lat = System.Math.Sin(lat * 6);
            ef2 = e6 * 4.39453125E-2;

            return ((1 - e2 * 2.5E-1 - e4 * 4.6875E-2 - e6 * 1.953125E-2) * lat
                    - System.Math.Sin(lat * 2.0) * (e4 * 9.375E-2 + e2 * 3.75E-1 + ef2)
                    + (e4 * 5.859375E-2 + ef2) * s4lat
                    - e6 * 1.1393229166666666E-2 * s6lat) * a;
        }

        /// <summary>
        /// cos(lat) / sqrt(1 - e2 sin^2 lat). At lat = 0 this is 1.
        /// </summary>
        private double m_lambert_m(double lat, double e2)
        {
            double smlat = System.Math.Sin(lat);
            double m1n = System.Math.Sqrt(1 - smlat * smlat * e2);
            return System.Math.Cos(lat) / m1n;
        }

        /// <summary>
        /// Fills the unmanaged datum and ellipsoid structs from a custom datum. Rotations are taken
        /// in radians.
        /// </summary>
        private unsafe void m_from_custom_datum(gtCustomDatum custom_datum,
                                        gtEllipsoid* ellipsoid, gtDatum* datum)
        {
            datum->deltaX = custom_datum.GetDeltaX();
            datum->deltaY = custom_datum.GetDeltaY();
            datum->deltaZ = custom_datum.GetDeltaZ();
            datum->rotX = custom_datum.GetRotXRads();
            datum->rotY = custom_datum.GetRotYRads();
            datum->rotZ = custom_datum.GetRotZRads();
            datum->scaleFactor = custom_datum.GetScaleFactor();
            ellipsoid->e2 = custom_datum.GetE2();
            ellipsoid->semiMajorAxis = custom_datum.GetSemiMajorAxis();
        }

        /// <summary>
        /// Algorithm is narrowed from int to short.
        /// </summary>
        private unsafe void m_from_custom_grid(gtCustomGrid custom_grid, gtGrid* grid)
        {
            grid->algorithm = (short)custom_grid.GetAlgorithm();
            grid->datumInx = custom_grid.GetDatumInx();
            grid->false_easting = custom_grid.GetFalseEasting();
            grid->false_northing = custom_grid.GetFalseNorthing();
            grid->latitude_sp1 = custom_grid.GetLatitudeSP1Rads();
            grid->latitude_sp2 = custom_grid.GetLatitudeSP2Rads();
            grid->latitude_of_origin = custom_grid.GetLatitudeOfOriginRads();
            grid->longitude_of_origin = custom_grid.GetLongitudeOfOriginRads();
            grid->scaleFactor = custom_grid.GetScaleFactor();
        }

    }
}
