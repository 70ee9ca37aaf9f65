/*
 * Keeps one position as both geographic and grid coordinates in a gtDatumCalc and brings the stale
 * side up to date on demand. Setting latitude or longitude marks the grid dirty, and setting
 * easting or northing marks the geographic side dirty. Getters first run m_recalc_lonlat or
 * m_recalc_grid, which call CalcLongLat or CalcGrid and copy any error. Most public methods run
 * between EnterLock and ExitLock, and datum or grid changes first bring latitude and longitude up
 * to date. Distance, BearingDeg and MoveDeg work on a sphere or on grid coordinates, converting
 * the other position through a temporary copy.
 */
namespace GpsToolsNET
{
    partial class gtPosition : gtObject
    {
        /// <summary>
        /// Holds the authoritative coordinates, datum, grid and zone; this class reads and writes
        /// its public fields directly.
        /// </summary>
        gtDatumCalc m_pDatumCalc;
        /// <summary>
        /// Height above sea level, kept apart from the datum height in m_pDatumCalc; datum shifts
        /// leave it unchanged.
        /// </summary>
        double m_alt_sea_level;
        /// <summary>
        /// Degree, minute and second magnitudes of the latitude, rounded to 0.001″ and rebuilt by
        /// m_set_lat_dms. The hemisphere comes from the sign in m_pDatumCalc.
        /// </summary>
        short m_lat_degrees;
        short m_lat_minutes;
        double m_lat_seconds;
        /// <summary>
        /// The same breakdown for longitude, rebuilt by m_set_long_dms after it wraps the longitude
        /// into ±π.
        /// </summary>
        short m_long_degrees;
        short m_long_minutes;
        double m_long_seconds;
        /// <summary>
        /// True when easting or northing was set after latitude and longitude, so CalcLongLat must
        /// recompute them before use.
        /// </summary>
        bool m_datum_dirty;
        /// <summary>
        /// True when latitude, longitude, datum or grid changed after the last projection, so
        /// CalcGrid must recompute easting, northing and zone.
        /// </summary>
        bool m_grid_dirty;
        bool m_fresh;
        /// <summary>
        /// Remembers a successful m_check_license, so a gtLicense is built only until one check
        /// passes; failures are not remembered.
        /// </summary>
        bool m_license_valid;
        /// <summary>
        /// Counts changes. Copy does not carry it, so a copy starts at 0.
        /// </summary>
        int m_modified_count;

        /// <summary>
        /// A new position lies at 0, 0 in WGS 84 with no grid; a copy (is_copy) gets its values
        /// from CopyData.
        /// </summary>
        public gtPosition(bool is_copy)
        {
            m_init();
            m_pDatumCalc = new gtDatumCalc();
        }

        /// <summary>
        /// A position from NMEA fields: latitude ddmm.mmmm with N/S, longitude dddmm.mmmm with
        /// E/W, the altitude above sea level and the geoid separation (the datum altitude is their
        /// sum), in the datum datum_inx. A missing field counts as 0, a missing hemisphere as N or E.
        /// </summary>
        public gtPosition(gtString latitude, gtString latitude_dir, gtString longitude,
            gtString longitude_dir, gtString altitude, gtString separation, short datum_inx)
            : this(false)
        {
            short degrees = 0, minutes = 0;
            double seconds = 0.0;
            gtNmeaSentence.ParseDDMM(latitude, ref degrees, ref minutes, ref seconds);
            // The latitude is negated only for 'S' and the longitude only for 'W', comparing the
            // first character of the direction field.
            m_pDatumCalc.latitude = m_dms_to_rads(degrees, minutes, seconds, latitude_dir, (sbyte)'S');
            gtNmeaSentence.ParseDDMM(longitude, ref degrees, ref minutes, ref seconds);
            m_pDatumCalc.longitude = m_dms_to_rads(degrees, minutes, seconds, longitude_dir, (sbyte)'W');
            // Rebuilding the DMS caches also wraps the longitude into ±π.
            m_set_lat_dms();
            m_set_long_dms();
            m_alt_sea_level = (altitude != null) ? altitude.ToDouble() : 0.0;
            // Datum altitude is sea level plus separation, so 545.4 m and 46.9 m give 592.3 m;
            // without a separation field the two heights are equal.
            m_pDatumCalc.altitude = m_alt_sea_level + ((separation != null) ? separation.ToDouble() : 0.0);
            m_pDatumCalc.datumInx = datum_inx;
            // The grid is marked stale so that the first grid read projects this position.
            m_grid_dirty = true;
        }

        private double m_dms_to_rads(double degrees, double minutes, double seconds, gtString hemi, sbyte negative)
        {
            // Degrees, minutes and seconds are each converted to radians and summed: 48°7′2.28″
            // gives 0.837758 + 0.002036 + 0.000011 = 0.839805 rad.
            double dec = degrees * 0.017453292519943295 +
                minutes * 0.0002908882086657216 +
                seconds * 4.84813681109536e-06;
            // A null hemisphere keeps the value positive.
            if (hemi != null && hemi.GetChar(0) == negative)
                dec = -dec;
            return dec;
        }

        public void GetLatitudeDMS(out short degrees, out short minutes, out double seconds, out gtString hemi)
        {
            EnterLock();
            m_clear_err();
            // Pending easting and northing are inverted first, so the DMS values reflect the
            // latest change.
            m_recalc_lonlat();
            m_fresh = false;
            degrees = m_lat_degrees;
            minutes = m_lat_minutes;
            seconds = m_lat_seconds;
            // The DMS fields are magnitudes; the hemisphere letter carries the sign.
            hemi = new gtString(m_pDatumCalc.latitude < 0.0 ? "S" : "N");
            ExitLock();
        }

        public void GetLongitudeDMS(out short degrees, out short minutes, out double seconds, out gtString hemi)
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;
            degrees = m_long_degrees;
            minutes = m_long_minutes;
            seconds = m_long_seconds;
            hemi = new gtString(m_pDatumCalc.longitude < 0.0 ? "W" : "E");
            ExitLock();
        }

        /// <summary>
        /// Converts the position to datum inx (1..27; 28 the custom datum already set).
        /// </summary>
        public void SetDatum(short inx)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Accepts 1..28. Setting the current index again does nothing, even for 28, so an
            // edited custom datum is applied only through SetCustomDatum.
            if (inx < 1 || inx > 28)
                m_set_err(10003, Module.ERRMSG_UNKNOWN_DATUM);
            else if (inx != m_pDatumCalc.datumInx)
            {
                // Latitude and longitude are brought up to date first, because ChangeDatum shifts
                // them. The shift then starts from the latest position, not from coordinates that
                // pending easting and northing replace.
                m_recalc_lonlat();
                if (m_err_num == 0)
                {
                    // For 28 the target is the datum m_pDatumCalc already holds. GetCustomDatum
                    // adds a reference, creating an empty datum if none was set, and that
                    // reference is released after the change.
                    gtCustomDatum custom_datum = (inx == 28) ? m_pDatumCalc.GetCustomDatum() : null;
                    m_change_datum(inx, custom_datum);
                    if (custom_datum != null && custom_datum.ReleaseObject() == 0)
                        custom_datum.__dtor();
                }
            }
            ExitLock();
        }

        /// <summary>
        /// Converts the position to the custom datum v (datum 28), which the position shares.
        /// </summary>
        public void SetCustomDatum(gtCustomDatum v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;
            m_recalc_lonlat();
            // No same-datum shortcut: the position is always shifted from its current datum to v,
            // even when the current datum is 28.
            if (m_err_num == 0)
                m_change_datum(28, v);
            ExitLock();
        }

        private void m_change_datum(short inx, gtCustomDatum custom_datum)
        {
            m_pDatumCalc.ChangeDatum(inx, custom_datum);
            // m_copy_err returns the error number it copied, 0 when ChangeDatum succeeded. Only
            // then are the DMS caches rebuilt and the grid marked stale.
            if (m_copy_err(m_pDatumCalc) == 0)
            {
                m_set_lat_dms();
                m_set_long_dms();
                m_grid_dirty = true;
                m_modified_count++;
            }
        }

        /// <summary>
        /// Selects grid inx (Grid); easting, northing and zone follow from the position.
        /// </summary>
        public void SetGrid(short inx)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Only 0 (none), 1 (UTM), 30, 31 and 52 are accepted here, the grids gtDatumCalc can
            // project.
            if (inx != 0 && inx != 1 && inx != 30 && inx != 31 && inx != 52)
                m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
            else
            {
                // Pending grid edits are turned into latitude and longitude before the grid
                // changes, because the new grid is then projected from them.
                m_recalc_lonlat();
                if (m_err_num == 0)
                {
                    m_pDatumCalc.gridInx = inx;
                    // Any fixed UTM zone is dropped, so UTM follows the longitude again until
                    // SetZoneStr fixes a zone.
                    m_pDatumCalc.fixed_utm_zone = 0;
                    m_grid_dirty = true;
                    m_modified_count++;
                }
            }
            ExitLock();
        }

        /// <summary>
        /// Selects the custom grid v (grid 52), which the position shares.
        /// </summary>
        public void SetCustomGrid(gtCustomGrid v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;
            m_recalc_lonlat();
            // m_pDatumCalc.SetCustomGrid takes a reference to v and selects grid 52.
            if (m_err_num == 0)
            {
                m_pDatumCalc.SetCustomGrid(v);
                m_grid_dirty = true;
                m_modified_count++;
            }
            ExitLock();
        }

        /// <summary>
        /// Great circle and rhumb line distances are in metres on a sphere of the mean earth
        /// radius; the projection distance is in units of this position's grid.
        /// </summary>
        const double m_earth_radius = 6371008.8;

        /// <summary>
        /// Distance to pos by method: 1 great circle, 2 rhumb line, 3 projection (grid
        /// coordinates, pos taken on this position's grid). A null pos, an unknown method or the
        /// projection without a grid set error 10003.
        /// </summary>
        public double Distance(gtPosition pos, int method)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;
            double dist, angle;
            // On any error dist stays 0.
            m_course(pos, method, out dist, out angle);
            ExitLock();
            return dist;
        }

        /// <summary>
        /// Bearing to pos in degrees clockwise from north (grid north for the projection): the
        /// initial course of the great circle, the constant course of the rhumb line.
        /// </summary>
        public double BearingDeg(gtPosition pos, int method)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;
            double dist, angle;
            // Returns 0 when m_course fails; otherwise m_course's math angle is turned into a
            // compass bearing.
            double bearing = m_course(pos, method, out dist, out angle) ? m_trig_to_bearing(angle) : 0.0;
            ExitLock();
            return bearing;
        }

        /// <summary>
        /// Moves the position by distance along bearing (degrees), the way Distance and BearingDeg
        /// measure with method.
        /// </summary>
        public void MoveDeg(double distance, double bearing, int method)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Method 3 needs a grid. Unknown methods, and method 3 without a grid, set error 10003
            // and leave the position as it is.
            if (method < 1 || method > 3 || (method == 3 && m_pDatumCalc.gridInx == 0))
                m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
            else if (method == 3)
            {
                // Grid values are brought up to date first, because the move adds to them.
                m_recalc_grid();
                if (m_err_num == 0)
                {
                    // Compass bearing to math angle: 90° (east) gives 0, so the whole distance
                    // goes into easting. The distance is in grid units.
                    double t = m_bearing_to_trig(bearing);
                    m_pDatumCalc.easting += distance * System.Math.Cos(t);
                    m_pDatumCalc.northing += distance * System.Math.Sin(t);
                    // The grid is now the authoritative side, and latitude and longitude are
                    // recomputed on the next read.
                    m_grid_dirty = false;
                    m_datum_dirty = true;
                    m_modified_count++;
                }
            }
            else
            {
                m_recalc_lonlat();
                if (m_err_num == 0)
                {
                    // d is the angular distance on a sphere of radius m_earth_radius; for example,
                    // 111195 m is about 0.0174533 rad, or 1°.
                    double lat = m_pDatumCalc.latitude, d = distance / m_earth_radius;
                    double b = bearing * 0.017453292519943295, lat2;
                    if (method == 1)
                    {
                        // Great-circle destination: the new latitude comes from the spherical law
                        // of cosines, then the longitude change from the start latitude and lat2.
                        // m_set_long_dms wraps the longitude.
                        lat2 = System.Math.Asin(System.Math.Sin(lat) * System.Math.Cos(d) + System.Math.Cos(lat) * System.Math.Sin(d) * System.Math.Cos(b));
                        m_pDatumCalc.longitude += System.Math.Atan2(System.Math.Sin(b) * System.Math.Sin(d) * System.Math.Cos(lat),
                            System.Math.Cos(d) - System.Math.Sin(lat) * System.Math.Sin(lat2));
                    }
                    else
                    {
                        // Rhumb line: latitude moves by d·cos b and longitude by d·sin b / q. Due
                        // east, q is cos lat, so at 60° a move of 0.01 rad changes longitude by
                        // 0.02 rad.
                        lat2 = lat + d * System.Math.Cos(b);
                        m_pDatumCalc.longitude += d * System.Math.Sin(b) / m_rhumb_q(lat, lat2);
                    }
                    m_pDatumCalc.latitude = lat2;
                    m_set_lat_dms();
                    m_set_long_dms();
                    // Latitude and longitude are authoritative again, and the grid is stale.
                    m_grid_dirty = true;
                    m_datum_dirty = false;
                    m_modified_count++;
                }
            }
            ExitLock();
        }

        /// <summary>
        /// Distance and math angle (counter-clockwise from east) from this position to pos, pos
        /// first brought to this position's datum (and grid for method 3). False on error.
        /// </summary>
        private bool m_course(gtPosition pos, int method, out double dist, out double angle)
        {
            dist = angle = 0.0;
            if (pos == null || method < 1 || method > 3 || (method == 3 && m_pDatumCalc.gridInx == 0))
            {
                m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                return false;
            }
            // This position's own coordinates, in the form the method measures, are brought up to
            // date first.
            if (method == 3)
                m_recalc_grid();
            else
                m_recalc_lonlat();
            if (m_err_num != 0)
                return false;

            double x2 = 0.0, y2 = 0.0;
            // pos is converted through a copy, so pos keeps its own datum and grid; the copy is
            // released below whatever happened.
            gtPosition p = pos.Copy();
            p.MakeSameDatum(this);
            // If the datum change failed, m_err_num is set, so the else-if branch is skipped as
            // well.
            if (m_copy_err(p) == 0 && method == 3)
            {
                // On the copy, MakeSameGrid also fixes this position's UTM zone, so both eastings
                // are in one zone.
                p.MakeSameGrid(this);
                if (m_copy_err(p) == 0)
                {
                    x2 = p.GetEasting();
                    if (m_copy_err(p) == 0)
                        y2 = p.GetNorthing();
                }
            }
            else if (m_err_num == 0)
            {
                // For methods 1 and 2, x2 and y2 hold the other point's longitude and latitude in
                // radians.
                x2 = p.GetLongitudeRads();
                y2 = p.GetLatitudeRads();
                m_copy_err(p);
            }
            if (p.ReleaseObject() == 0)
                p.__dtor();
            if (m_err_num != 0)
                return false;

            if (method == 3)
            {
                // Grid differences in grid units. The angle atan2(dN, dE) is counter-clockwise
                // from grid east.
                x2 -= m_pDatumCalc.easting;
                y2 -= m_pDatumCalc.northing;
                dist = System.Math.Sqrt(x2 * x2 + y2 * y2);
                angle = System.Math.Atan2(y2, x2);
                return true;
            }
            // The longitude difference is wrapped into ±π, so a pair across the ±180° meridian is
            // measured the short way.
            double lat = m_pDatumCalc.latitude, dlon = System.Math.IEEERemainder(x2 - m_pDatumCalc.longitude, 6.283185307179586);
            if (method == 1)
            {
                // Haversine of the central angle. The atan2 form keeps precision for both tiny and
                // near-antipodal distances.
                double h = System.Math.Pow(System.Math.Sin((y2 - lat) / 2.0), 2) + System.Math.Cos(lat) * System.Math.Cos(y2) * System.Math.Pow(System.Math.Sin(dlon / 2.0), 2);
                dist = 2.0 * m_earth_radius * System.Math.Atan2(System.Math.Sqrt(h), System.Math.Sqrt(1.0 - h));
                // Initial course as a math angle, atan2 of its north and east components: due
                // north gives π/2, which BearingDeg turns into 0.
                angle = System.Math.Atan2(System.Math.Cos(lat) * System.Math.Sin(y2) - System.Math.Sin(lat) * System.Math.Cos(y2) * System.Math.Cos(dlon),
                    System.Math.Sin(dlon) * System.Math.Cos(y2));
            }
            else
            {
                double q = m_rhumb_q(lat, y2);
                // Rhumb distance combines the latitude change with the east-west part q·Δλ. Due
                // east at 60° over 0.02 rad of longitude is 0.01 rad, or 63710 m.
                dist = m_earth_radius * System.Math.Sqrt((y2 - lat) * (y2 - lat) + q * q * dlon * dlon);
                angle = System.Math.Atan2(y2 - lat, q * dlon);
            }
            return true;
        }

        /// <summary>
        /// The ratio of the latitude change to the Mercator (isometric) latitude change between
        /// lat1 and lat2: east-west distance on a rhumb line is q times the longitude change.
        /// </summary>
        private double m_rhumb_q(double lat1, double lat2)
        {
            double dpsi = System.Math.Log(System.Math.Tan(0.7853981633974483 + lat2 / 2.0) / System.Math.Tan(0.7853981633974483 + lat1 / 2.0));
            // When the Mercator latitude barely changes, as on an east-west line, the ratio would
            // be 0/0, so its limit cos lat1 is used: 0.5 at 60°.
            return (System.Math.Abs(dpsi) > 1e-12) ? (lat2 - lat1) / dpsi : System.Math.Cos(lat1);
        }

        public gtPosition Copy()
        {
            EnterLock();
            m_clear_err();

            gtPosition pPosition = new gtPosition(true);

            // CopyData gives the copy its own custom datum and grid, so converting the copy does
            // not touch this position's objects. m_modified_count and m_license_valid are not
            // copied.
            pPosition.m_pDatumCalc.CopyData(m_pDatumCalc);
            pPosition.m_alt_sea_level = m_alt_sea_level;
            pPosition.m_lat_degrees = m_lat_degrees;
            pPosition.m_lat_minutes = m_lat_minutes;
            pPosition.m_lat_seconds = m_lat_seconds;
            pPosition.m_long_degrees = m_long_degrees;
            pPosition.m_long_minutes = m_long_minutes;
            pPosition.m_long_seconds = m_long_seconds;
            pPosition.m_datum_dirty = m_datum_dirty;
            pPosition.m_grid_dirty = m_grid_dirty;
            pPosition.m_fresh = m_fresh;
            ExitLock();
            return pPosition;
        }

        public double GetAltitude(short frm)
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;

            double alt = 0.0;
            // 0 selects the sea-level height and 1 the datum height; other values set error 10003
            // and return 0.
            switch (frm)
            {
                case 0:
                    alt = m_alt_sea_level;
                    break;
                case 1:
                    alt = m_pDatumCalc.altitude;
                    break;
                default:
                    m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                    break;
            }

            ExitLock();
            return alt;
        }

        public gtString GetLatitudeString(short frm)
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;

            gtString str = null;
            sbyte cHemi;
            if (m_pDatumCalc.latitude < 0.0)
                cHemi = (sbyte)'S';
            else
                cHemi = (sbyte)'N';
            // Format 0 includes the hemisphere letter and format 1 passes none; other values
            // return null with error 10003.
            switch (frm)
            {
                case 0:
                    str = new gtString(m_lat_degrees, m_lat_minutes, m_lat_seconds, cHemi, 0);
                    break;

                case 1:
                    str = new gtString(m_lat_degrees, m_lat_minutes, m_lat_seconds, (sbyte)0, 1);
                    break;

                default:
                    m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                    break;
            }

            ExitLock();
            return str;
        }

        public gtString GetLongitudeString(short frm)
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;

            gtString str = null;
            sbyte cHemi;

            if (m_pDatumCalc.longitude < 0.0)
                cHemi = (sbyte)'W';
            else
                cHemi = (sbyte)'E';

            // As for latitude: format 0 includes 'E' or 'W', format 1 passes none, and other
            // values return null with error 10003.
            switch (frm)
            {
                case 0:
                    str = new gtString(m_long_degrees, m_long_minutes, m_long_seconds, cHemi, 0);
                    break;

                case 1:
                    str = new gtString(m_long_degrees, m_long_minutes, m_long_seconds, (sbyte)0, 2);
                    break;

                default:
                    m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                    break;
            }

            ExitLock();
            return str;
        }

        public double GetLatitudeRads()
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;

            double lat = m_pDatumCalc.latitude;
            ExitLock();
            return lat;
        }

        public double GetLongitudeRads()
        {
            EnterLock();
            m_clear_err();
            m_recalc_lonlat();
            m_fresh = false;

            double lng = m_pDatumCalc.longitude;
            ExitLock();
            return lng;
        }

        public void SetLatitudeRads(double v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Latitudes beyond ±π/2 are rejected. Longitude has no such check and is wrapped into
            // ±π instead.
            if (v > 1.5707963267948966 || v < -1.5707963267948966)
                m_set_err(10003, Module.ERRMSG_INVALID_LATITUDE);
            else
            {
                m_pDatumCalc.latitude = v;
                m_set_lat_dms();
                m_grid_dirty = true;
                // Latitude and longitude become authoritative and the grid stale.
                m_datum_dirty = false;
                m_modified_count++;
            }
            ExitLock();
        }

        public void SetLongitudeRads(double v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            m_pDatumCalc.longitude = v;
            m_set_long_dms();
            m_grid_dirty = true;
            m_datum_dirty = false;
            m_modified_count++;
            ExitLock();
        }

        public double GetLatitudeDecDeg()
        {
            return GetLatitudeRads() * 57.29577951308232;
        }

        public double GetLongitudeDecDeg()
        {
            return GetLongitudeRads() * 57.29577951308232;
        }

        public void SetLatitudeDecDeg(double v)
        {
            SetLatitudeRads(v * 0.017453292519943295);
        }

        public void SetLongitudeDecDeg(double v)
        {

            SetLongitudeRads(v * 0.017453292519943295);
        }

        public void SetLatitudeDMS(double degrees, double minutes, double seconds, gtString hemi)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Only degrees is range-checked, to 0..90, with the sign taken from hemi; minutes and
            // seconds are added as given.
            if (degrees > 90.0 || degrees < 0.0)
                m_set_err(10003, Module.ERRMSG_DEGREES_BETWEEN_0_AND_90);
            else
            {
                double dec = degrees * 0.017453292519943295 +
                    minutes * 0.0002908882086657216 +
                    seconds * 4.84813681109536e-06;
                // Only 'S' as the first character negates; any other letter means north.
                if (hemi.GetChar(0) == (sbyte)'S')
                    dec = -dec;
                m_pDatumCalc.latitude = dec;
                m_set_lat_dms();
                m_grid_dirty = true;
                m_datum_dirty = false;
                m_modified_count++;
            }
            ExitLock();
        }

        public void SetLongitudeDMS(double degrees, double minutes, double seconds, gtString hemi)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            double dec = degrees * 0.017453292519943295 +
                    minutes * 0.0002908882086657216 +
                    seconds * 4.84813681109536e-06;
            // Only 'W' as the first character negates. Degrees are not range-checked, and
            // m_set_long_dms wraps the result, so 190° E becomes −170°.
            if (hemi.GetChar(0) == (sbyte)'W')
                dec = -dec;
            m_pDatumCalc.longitude = dec;
            m_set_long_dms();
            m_grid_dirty = true;
            m_datum_dirty = false;
            m_modified_count++;
            ExitLock();
        }

        public void SetAltitude(double alt, short frm)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            // Only one height is set and the other keeps its value. Neither side is marked stale.
            switch (frm)
            {
                case 0:
                    m_alt_sea_level = alt;
                    break;
                case 1:
                    m_pDatumCalc.altitude = alt;
                    break;
                default:
                    m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                    break;
            }

            m_modified_count++;
            ExitLock();
        }

        public short GetDatum()
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            short inx = m_pDatumCalc.datumInx;
            ExitLock();
            return inx;
        }

        public double GetEasting()
        {
            EnterLock();
            m_clear_err();
            m_recalc_grid();
            m_fresh = false;

            double easting = m_pDatumCalc.easting;
            ExitLock();
            return easting;
        }

        public double GetNorthing()
        {
            EnterLock();
            m_clear_err();
            m_recalc_grid();
            m_fresh = false;

            double northing = m_pDatumCalc.northing;
            ExitLock();
            return northing;
        }

        public void SetEasting(double v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            m_pDatumCalc.easting = v;
            // The grid becomes authoritative. The next latitude or longitude read runs CalcLongLat
            // with this easting and the current northing and zone.
            m_grid_dirty = false;
            m_datum_dirty = true;
            m_modified_count++;
            ExitLock();
        }

        public void SetNorthing(double v)
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            m_pDatumCalc.northing = v;
            m_grid_dirty = false;
            m_datum_dirty = true;
            m_modified_count++;
            ExitLock();
        }

        /// <summary>
        /// Returns early without counting a change when the zone is already the fixed one (a UTM
        /// zone worked out from the longitude becomes fixed). fixed_utm_zone is cleared before
        /// validation, so a rejected zone still loses any earlier fixed zone.
        /// </summary>
        public void SetZoneStr(gtString zone_str)
        {
            EnterLock();
            m_clear_err();
            short zone = zone_str.ToShort();
            m_fresh = false;

            if (m_pDatumCalc.zoneNum == zone && m_pDatumCalc.fixed_utm_zone == zone)
            {
                ExitLock();
                return;
            }
            m_pDatumCalc.fixed_utm_zone = 0;
            // These grid indices take zone numbers 1..60. A valid zone becomes the fixed zone that
            // CalcGrid uses instead of the one derived from the longitude.
            if (m_pDatumCalc.gridInx == 1
                    || m_pDatumCalc.gridInx == 2
                    || m_pDatumCalc.gridInx == 13
                    || m_pDatumCalc.gridInx == 16
                    || m_pDatumCalc.gridInx == 15
                    || m_pDatumCalc.gridInx == 28
                    || m_pDatumCalc.gridInx == 33
                    || m_pDatumCalc.gridInx == 32
                    || m_pDatumCalc.gridInx == 47)
            {
                if (zone >= 1 && zone <= 60)
                {
                    // Latitude and longitude are updated first and the grid is then marked stale.
                    // The position is therefore reprojected into the new zone, rather than its old
                    // easting and northing being read in it.
                    m_recalc_lonlat();
                    m_pDatumCalc.fixed_utm_zone = zone;
                    m_grid_dirty = true;
                }
                else
                    m_set_err(10003, Module.ERRMSG_INVALID_ZONE);
            }
            else if (m_pDatumCalc.gridInx == 29)
            {
                // Grid 29 takes zones 1..10, also stored as the fixed zone.
                if (zone >= 1 && zone <= 10)
                {
                    m_recalc_lonlat();
                    m_pDatumCalc.fixed_utm_zone = zone;
                    m_grid_dirty = true;
                }
                else
                    m_set_err(10003, Module.ERRMSG_INVALID_ZONE);
            }
            else if (m_pDatumCalc.gridInx == 31)
            {
                // A state plane zone must exist in that grid's table. It is not stored as a fixed
                // zone; zoneNum alone selects the row.
                if (m_pDatumCalc.GetSpcs83Inx(zone) == -1)
                    m_set_err(10003, Module.ERRMSG_INVALID_ZONE);
                else
                {
                    m_recalc_lonlat();
                    m_grid_dirty = true;
                }
            }
            else if (m_pDatumCalc.gridInx == 30)
            {
                if (m_pDatumCalc.GetSpcs27Inx(zone) == -1)
                    m_set_err(10003, Module.ERRMSG_INVALID_ZONE);
                else
                {
                    m_recalc_lonlat();
                    m_grid_dirty = true;
                }
            }
            else if (m_pDatumCalc.gridInx == 48)
            {
                // Grid 48 takes zone 1 or 2.
                if (zone >= 1 && zone <= 2)
                {
                    m_recalc_lonlat();
                    m_grid_dirty = true;
                }
                else
                    m_set_err(10003, Module.ERRMSG_INVALID_ZONE);
            }
            else
            {
                // Other grids, including none (0) and custom (52), ignore the zone without an
                // error, although the fixed zone has already been cleared.
                ExitLock();
                return;
            }

            if (m_err_num == 0)
            {
                // zoneNum changes only on success, and CalcGrid then projects into that zone.
                m_pDatumCalc.zoneNum = zone;
                m_modified_count++;
            }
            ExitLock();
        }

        public gtString GetZoneStr()
        {
            EnterLock();
            m_clear_err();
            if (m_pDatumCalc.gridInx != 0)
            {
                // Projecting first makes a UTM zone derived from the longitude current before it
                // becomes text; without a grid there is nothing to recompute.
                m_recalc_grid();
                m_fresh = false;
            }

            // The returned string carries a reference the caller must release.
            gtString zone_str = m_pDatumCalc.GetZoneStr();
            ExitLock();
            return zone_str;
        }

        public short GetGrid()
        {
            EnterLock();
            m_clear_err();
            m_fresh = false;

            short inx = m_pDatumCalc.gridInx;
            ExitLock();
            return inx;
        }

        public int GetModifiedCount()
        {
            return m_modified_count;
        }

        public bool IsSameGrid(gtPosition pos)
        {
            EnterLock();
            m_clear_err();

            if (pos == null)
            {
                ExitLock();
                return false;
            }

            gtString zone_str;
            gtCustomGrid custom, custom_grid;
            bool b = false;

            // Positions without a grid never match, not even each other.
            if (m_pDatumCalc.gridInx != 0)
            {
                // Two custom grids match by their parameters and datums through
                // gtCustomGrid.Compare, not by identity. Both references fetched here are
                // released.
                if (m_pDatumCalc.gridInx == 52
                        && pos.GetGrid() == 52)
                {
                    custom_grid = pos.GetCustomGrid();
                    custom = GetCustomGrid();
                    b = custom.Compare(custom_grid);
                    if (custom_grid != null)
                        if (custom_grid.ReleaseObject() == 0)
                            custom_grid.__dtor();
                    if (custom != null)
                        if (custom.ReleaseObject() == 0)
                            custom.__dtor();
                }
                else if (m_pDatumCalc.gridInx == pos.GetGrid())
                {
                    // Both zones are brought up to date before they are compared.
                    m_recalc_grid();
                    // pos.GetZoneStr reprojects pos first. Its text is parsed back to a number,
                    // and a null string counts as zone 0.
                    zone_str = pos.GetZoneStr();
                    int iZone;
                    if (zone_str != null)
                        iZone = zone_str.ToInt();
                    else
                        iZone = 0;
                    if (m_pDatumCalc.zoneNum == iZone)
                        b = true;
                    if (zone_str != null)
                        if (zone_str.ReleaseObject() == 0)
                            zone_str.__dtor();
                }
            }
            ExitLock();
            return b;
        }

        public bool IsSameDatum(gtPosition pos)
        {
            EnterLock();
            m_clear_err();

            if (pos == null)
            {
                ExitLock();
                return false;
            }

            gtCustomDatum custom, custom_datum;
            bool b = false;

            // Two custom datums match by content through gtCustomDatum.Compare; all other datums
            // match by index.
            if (m_pDatumCalc.datumInx == 28
                && pos.GetDatum() == 28)
            {
                custom_datum = pos.GetCustomDatum();
                custom = GetCustomDatum();
                b = custom.Compare(custom_datum);
                if (custom_datum != null)
                    if (custom_datum.ReleaseObject() == 0)
                        custom_datum.__dtor();
                if (custom != null)
                    if (custom.ReleaseObject() == 0)
                        custom.__dtor();
            }
            else if (m_pDatumCalc.datumInx == pos.GetDatum())
                b = true;
            ExitLock();
            return b;
        }

        public void MakeSameGrid(gtPosition pos)
        {
            EnterLock();
            m_clear_err();

            // A null pos, or one without a grid, leaves this position as it is.
            if (pos == null || pos.GetGrid() == 0)
            {
                ExitLock();
                return;
            }
            gtString zone_str;
            if (pos.GetGrid() == 52)
            {
                // The custom grid becomes shared: SetCustomGrid keeps a reference to pos's grid,
                // not a copy.
                gtCustomGrid custom_grid = pos.GetCustomGrid();
                SetCustomGrid(custom_grid);
                if (custom_grid != null)
                    if (custom_grid.ReleaseObject() == 0)
                        custom_grid.__dtor();
            }
            else
            {
                // The zone is read before SetGrid, which clears the fixed zone. SetZoneStr then
                // fixes a UTM zone to pos's zone, even when this position's longitude lies in
                // another zone.
                zone_str = pos.GetZoneStr();
                SetGrid(pos.GetGrid());
                SetZoneStr(zone_str);
                if (zone_str != null)
                    if (zone_str.ReleaseObject() == 0)
                        zone_str.__dtor();
            }

            ExitLock();
        }

        public void MakeSameDatum(gtPosition pos)
        {
            EnterLock();
            m_clear_err();

            if (pos == null)
            {
                ExitLock();
                return;
            }

            if (pos.GetDatum() == 28)
            {
                // pos's custom datum is shared rather than copied, and this position is shifted
                // onto it.
                gtCustomDatum custom_datum = pos.GetCustomDatum();
                SetCustomDatum(custom_datum);
                if (custom_datum != null)
                    if (custom_datum.ReleaseObject() == 0)
                        custom_datum.__dtor();
            }
            else
                SetDatum(pos.GetDatum());
            ExitLock();
        }

        public gtCustomGrid GetCustomGrid()
        {
            EnterLock();
            gtCustomGrid custom_grid = m_pDatumCalc.GetCustomGrid();
            ExitLock();
            return custom_grid;
        }

        public gtCustomDatum GetCustomDatum()
        {
            EnterLock();
            gtCustomDatum customDatum = m_pDatumCalc.GetCustomDatum();
            ExitLock();
            return customDatum;
        }

        private void m_init()
        {
            m_alt_sea_level = 0.0;
            m_datum_dirty = false;
            m_grid_dirty = false;
            m_fresh = true;
            m_long_degrees = 0;
            m_long_minutes = 0;
            m_lat_minutes = 0;
            m_lat_degrees = 0;
            m_long_seconds = 0.0;
            m_lat_seconds = 0.0;
            m_license_valid = false;
            m_modified_count = 0;
        }

        private void m_recalc_lonlat()
        {
            // Runs only when easting and northing are newer. On error the flag stays set, so the
            // next read tries again.
            if (m_datum_dirty)
            {
                m_pDatumCalc.CalcLongLat();
                if (m_copy_err(m_pDatumCalc) == 0)
                {
                    m_set_lat_dms();
                    m_set_long_dms();
                    m_datum_dirty = false;
                }
            }
        }

        private void m_recalc_grid()
        {
            // On error m_grid_dirty stays set, so the next grid read retries the projection.
            if (m_grid_dirty)
            {
                m_pDatumCalc.CalcGrid();
                if (m_copy_err(m_pDatumCalc) == 0)
                    m_grid_dirty = false;
            }
        }

        private void m_set_long_dms()
        {
            // The longitude is wrapped into ±π and written back before the breakdown.
            m_pDatumCalc.longitude = m_mod_pi(m_pDatumCalc.longitude);
            double pos_dec = m_pDatumCalc.longitude * 57.29577951308232;
            if (pos_dec < 0.0)
                pos_dec = -pos_dec;
            // Degrees and minutes are truncated, and seconds rounded to 0.001″ by adding 0.0005
            // and truncating. For example, 12.3456789° gives 12°, 20′ and 44.44404″, stored as
            // 44.444″.
            m_long_degrees = (short)pos_dec;
            m_long_minutes = (short)((pos_dec - m_long_degrees) * 60.0);
            m_long_seconds = (pos_dec * 3600.0) -
                (m_long_degrees * 3600.0) - (m_long_minutes * 60.0);
            m_long_seconds = m_long_seconds + 5E-4;
            m_long_seconds = (int)(m_long_seconds * 1000) * (0.001);
            // Rounding can reach 60″: 59.9996″ becomes 60.000, which carries into the minutes and,
            // if needed, into the degrees.
            if (m_long_seconds >= 60)
            {
                m_long_seconds = (m_long_seconds - 60.0);
                ++m_long_minutes;
            }
            if (m_long_minutes >= 60)
            {
                m_long_minutes = (short)(m_long_minutes - 60.0);
                ++m_long_degrees;
            }
        }

        private void m_set_lat_dms()
        {
            double pos_dec = m_pDatumCalc.latitude * 57.29577951308232;
            if (pos_dec < 0.0)
                pos_dec = -pos_dec;
            // The 5e-11 nudges stop a whole-degree or whole-minute value that comes back from
            // radians a hair low, such as 29.999999999999996, from truncating one unit short.
            m_lat_degrees = (short)(pos_dec + 5e-11);
            m_lat_minutes = (short)((pos_dec - m_lat_degrees) * 60.0 + .00000000005);
            m_lat_seconds = (pos_dec * 3600.0) -
                (m_lat_degrees * 3600.0) - (m_lat_minutes * 60.0);
            m_lat_seconds = m_lat_seconds + 5E-4;
            m_lat_seconds = (int)(m_lat_seconds * 1000) * (0.001);
            if (m_lat_seconds >= 60)
            {
                m_lat_seconds = m_lat_seconds - 60.0;
                ++m_lat_minutes;
            }
            if (m_lat_minutes >= 60)
            {
                m_lat_minutes = (short)((m_lat_minutes - 60.0));
                ++m_lat_degrees;
            }
        }

        private bool m_check_license()
        {
            if (!m_license_valid)
            {
                // The check builds a new gtLicense on each call until one succeeds; on failure its
                // error is copied, and the object is always released.
                gtLicense license = new gtLicense();
                m_license_valid = license.LicenseKey(null);
                if (!m_license_valid)
                    m_copy_err(license);
                if (license != null)
                    if (license.ReleaseObject() == 0)
                        license.__dtor();
            }

            return m_license_valid;
        }

        private double m_trig_to_bearing(double v)
        {
            // Math angle, counter-clockwise from east, to compass bearing, clockwise from north. A
            // negative result is wrapped by a full turn, so bearings west of north come out near
            // 360°.
            v = Module.gtTrigAngle_HalfPi - v;
            if (v < 0.0)
                v = v + Module.gtTrigAngle_2Pi;
            return v * Module.gtBearingAngle_To_Degrees;
        }

        private double m_bearing_to_trig(double v)
        {
            // Compass bearing in degrees to math angle in radians, the inverse of
            // m_trig_to_bearing but without wrapping.
            return (Module.gtTrigAngle_HalfPi - (v * 0.017453292519943295));
        }

        private double m_mod_pi(double value)
        {
            if (value > 3.141592653589793 || value < -3.141592653589793)
            {
                // Whole turns are removed by truncating value × 1/(2π) toward zero, then one more
                // turn is removed if the value is still outside ±π. For example, 7 rad gives 7 −
                // 6.2832 = 0.7168, and 4 rad, with 0 whole turns, becomes −2.2832.
                value = value - ((int)(value * 0.15915494309189535) * Module.gtTrigAngle_2Pi);
            }
            if (value > 3.141592653589793)
                value = value - Module.gtTrigAngle_2Pi;
            else if (value < -3.141592653589793)
                value = value + Module.gtTrigAngle_2Pi;
            return value;
        }

    }
}
