/*
 * Converts positions between datums, and between geographic and grid coordinates, for gtPosition,
 * which reads and writes the public fields directly. Latitude and longitude are radians and
 * altitude metres on datum datumInx; easting and northing are in grid units on grid gridInx, zone
 * zoneNum. ChangeDatum, CalcGrid and CalcLongLat resolve indices into ellipsoid, shift and
 * projection parameters through m_get_datum and m_get_grid. They move points between datums with
 * m_shift, which goes through geocentric coordinates and a seven-parameter shift via WGS 84, and
 * project with m_project, deriving one set of fields from the other. Failures found by the lookups
 * set error 10003 and leave the target fields untouched. The custom datum, custom grid and cached
 * zone string are reference-counted and released when replaced.
 */
using System;

namespace GpsToolsNET
{
    /// <summary>
    /// An ellipsoid: the semi-major axis in metres and the square of the eccentricity.
    /// </summary>
    struct gtEllipsoid { public double semiMajorAxis; public double e2; }

    /// <summary>
    /// A datum's shift to WGS 84 (Bursa-Wolf, position-vector rotations): deltas in metres,
    /// rotations in radians, the scale change in parts per million (0 keeps the scale).
    /// </summary>
    struct gtDatum { public double deltaX, deltaY, deltaZ, rotX, rotY, rotZ, scaleFactor; }

    /// <summary>
    /// A projection: algorithm 1 transverse Mercator (scaleFactor on the central meridian
    /// longitude_of_origin), 2 Lambert conformal conic (standard parallels latitude_sp1 and
    /// latitude_sp2), 3 Hotine oblique Mercator (centre at the origin, scaleFactor and azimuth of
    /// the central line); angles in radians, false easting and northing in grid units, unit the
    /// metres of one grid unit.
    /// </summary>
    struct gtGrid { public short algorithm; public short datumInx; public double false_easting, false_northing, latitude_sp1, latitude_sp2, latitude_of_origin, longitude_of_origin, scaleFactor, azimuth, unit; }

    /// <summary>
    /// Assigning a field recomputes nothing. After changing one side, a caller must run CalcGrid,
    /// CalcLongLat or ChangeDatum to bring the other side up to date.
    /// </summary>
    class gtDatumCalc : gtObject
    {
        /// <summary>
        /// Radians, east positive. CalcLongLat writes the inverse result without wrapping it into
        /// ±π.
        /// </summary>
        public double       longitude;
        /// <summary>
        /// Radians, north positive. m_get_grid also reads its sign to choose the UTM false
        /// northing.
        /// </summary>
        public double       latitude;
        /// <summary>
        /// Height in metres above the ellipsoid of datumInx. ChangeDatum updates it through
        /// m_shift; CalcLongLat does not write it.
        /// </summary>
        public double       altitude;
        /// <summary>
        /// In grid units: metres, except on grid 30, whose unit is the US survey foot (see
        /// m_get_grid).
        /// </summary>
        public double       easting;
        public double       northing;
        /// <summary>
        /// Values 1..27 index m_datums at row inx − 1; 28 means m_custom_datum.
        /// </summary>
        public short        datumInx;
        /// <summary>
        /// 0 is no grid, 1 UTM, 30 and 31 the 1927 and 1983 state plane tables, and 52
        /// m_custom_grid. m_get_grid rejects any other value with error 10003.
        /// </summary>
        public short        gridInx;
        /// <summary>
        /// A UTM zone 1..60, or, for grids 30 and 31, an NGS zone number matched against column 0
        /// of the table, such as 4204 or 101.
        /// </summary>
        public short        zoneNum;
        /// <summary>
        /// When nonzero, CalcGrid uses this as the UTM zone instead of the one derived from the
        /// longitude; 0 means none.
        /// </summary>
        public short        fixed_utm_zone;
        /// <summary>
        /// The zone the cached m_zone_str was built for. −1 matches no zone, so the next GetZoneStr
        /// rebuilds the string.
        /// </summary>
        private short       m_last_zone_num;
        /// <summary>
        /// Cached zone text. This object holds one reference, and each GetZoneStr caller gets
        /// another.
        /// </summary>
        private gtString    m_zone_str;
        private gtCustomGrid m_custom_grid;
        private gtCustomDatum m_custom_datum;

        /// <summary>
        /// The built-in datums 1..27: ellipsoid semi-major axis (m) and inverse flattening, then
        /// the shift to WGS 84: dX, dY, dZ (m), rotations (arc seconds, position vector) and scale
        /// (ppm). NIMA TR8350.2 values (regional means where it has several); WGS 72 and OSGB 36
        /// use the published 7-parameter sets, CH 1903 the Swiss national shift.
        /// </summary>
        private static readonly double[,] m_datums = {
            { 6378137.0, 298.257223563, 0, 0, 0, 0, 0, 0, 0 },                                 // 1 WGS 84
            { 6378135.0, 298.26, 0, 0, 4.5, 0, 0, 0.554, 0.219 },                              // 2 WGS 72
            { 6378206.4, 294.9786982, -8, 160, 176, 0, 0, 0, 0 },                              // 3 NAD 27 (CONUS)
            { 6378137.0, 298.257222101, 0, 0, 0, 0, 0, 0, 0 },                                 // 4 NAD 83 (GRS 80)
            { 6378388.0, 297.0, -87, -98, -121, 0, 0, 0, 0 },                                  // 5 ED 50
            { 6377563.396, 299.3249646, 446.448, -125.157, 542.060, 0.1502, 0.2470, 0.8421, -20.4894 }, // 6 OSGB 36
            { 6377397.155, 299.1528128, -148, 507, 685, 0, 0, 0, 0 },                          // 7 Tokyo
            { 6378160.0, 298.25, -133, -48, 148, 0, 0, 0, 0 },                                 // 8 AGD 66
            { 6378160.0, 298.25, -134, -48, 149, 0, 0, 0, 0 },                                 // 9 AGD 84
            { 6378388.0, 297.0, 84, -22, 209, 0, 0, 0, 0 },                                    // 10 NZGD 49
            { 6378160.0, 298.25, -57, 1, -41, 0, 0, 0, 0 },                                    // 11 SAD 69
            { 6378249.145, 293.465, -143, -90, -294, 0, 0, 0, 0 },                             // 12 Arc 1950
            { 6378249.145, 293.465, -166, -15, 204, 0, 0, 0, 0 },                              // 13 Adindan
            { 6378249.145, 293.465, -136, -108, -292, 0, 0, 0, 0 },                            // 14 Cape
            { 6377276.345, 300.8017, 209, 818, 290, 0, 0, 0, 0 },                              // 15 Indian 1975
            { 6377340.189, 299.3249646, 506, -122, 611, 0, 0, 0, 0 },                          // 16 Ireland 1965
            { 6378388.0, 297.0, -156, -271, -189, 0, 0, 0, 0 },                                // 17 Hong Kong 1963
            { 6378245.0, 298.3, 28, -130, -95, 0, 0, 0, 0 },                                   // 18 Pulkovo 1942
            { 6378206.4, 294.9786982, -10, 158, 187, 0, 0, 0, 0 },                             // 19 NAD 27 Canada
            { 6378206.4, 294.9786982, -5, 135, 172, 0, 0, 0, 0 },                              // 20 NAD 27 Alaska
            { 6378388.0, 297.0, -86, -98, -119, 0, 0, 0, 0 },                                  // 21 ED 79
            { 6377397.155, 299.1528128, 674.374, 15.056, 405.346, 0, 0, 0, 0 },                // 22 CH 1903
            { 6377304.063, 300.8017, -11, 851, 5, 0, 0, 0, 0 },                                // 23 Kertau 1948
            { 6377298.556, 300.8017, -679, 669, -48, 0, 0, 0, 0 },                             // 24 Timbalai 1948
            { 6378388.0, 297.0, 164, 138, -189, 0, 0, 0, 0 },                                  // 25 Qornoq
            { 6378388.0, 297.0, -288, 175, -376, 0, 0, 0, 0 },                                 // 26 PSAD 56
            { 6378206.4, 294.9786982, 61, -285, -181, 0, 0, 0, 0 }                             // 27 Old Hawaiian
        };

        /// <summary>
        /// The NGS state plane zones of 1927 (NAD 27, US survey feet), one a row: zone number,
        /// algorithm (1 TM, 2 Lambert, 3 oblique Mercator), latitude and longitude of origin, then
        /// the TM scale factor or the first standard parallel or the oblique scale factor, then
        /// 0, the second standard parallel or the azimuth of the central line, false easting and
        /// northing. Angles as ddd.mmss. 5400 (Guam) is polyconic; TM with scale 1 on its meridian
        /// stays within 0.05 m of it over the island. The Michigan Lambert zones 2111..2113 use
        /// Clarke 1866 enlarged to a = 6378450.047 m (see m_get_grid).
        /// </summary>
        private static readonly double[,] m_spcs27 = {
            { 101, 1, 30.30, -85.50, 0.99996, 0, 500000, 0 },
            { 102, 1, 30, -87.30, 0.9999333333333333, 0, 500000, 0 },
            { 201, 1, 31, -110.10, 0.9999, 0, 500000, 0 },
            { 202, 1, 31, -111.55, 0.9999, 0, 500000, 0 },
            { 203, 1, 31, -113.45, 0.9999333333333333, 0, 500000, 0 },
            { 301, 2, 34.20, -92, 36.14, 34.56, 2000000, 0 },
            { 302, 2, 32.40, -92, 34.46, 33.18, 2000000, 0 },
            { 401, 2, 39.20, -122, 41.40, 40, 2000000, 0 },
            { 402, 2, 37.40, -122, 39.50, 38.20, 2000000, 0 },
            { 403, 2, 36.30, -120.30, 38.26, 37.04, 2000000, 0 },
            { 404, 2, 35.20, -119, 37.15, 36, 2000000, 0 },
            { 405, 2, 33.30, -118, 35.28, 34.02, 2000000, 0 },
            { 406, 2, 32.10, -116.15, 33.53, 32.47, 2000000, 0 },
            { 407, 2, 34.08, -118.20, 34.25, 33.52, 4186692.58, 4160926.74 },
            { 501, 2, 39.20, -105.30, 40.47, 39.43, 2000000, 0 },
            { 502, 2, 37.50, -105.30, 39.45, 38.27, 2000000, 0 },
            { 503, 2, 36.40, -105.30, 38.26, 37.14, 2000000, 0 },
            { 600, 2, 40.50, -72.45, 41.52, 41.12, 600000, 0 },
            { 700, 1, 38, -75.25, 0.999995, 0, 500000, 0 },
            { 901, 1, 24.20, -81, 0.9999411764705882, 0, 500000, 0 },
            { 902, 1, 24.20, -82, 0.9999411764705882, 0, 500000, 0 },
            { 903, 2, 29, -84.30, 30.45, 29.35, 2000000, 0 },
            { 1001, 1, 30, -82.10, 0.9999, 0, 500000, 0 },
            { 1002, 1, 30, -84.10, 0.9999, 0, 500000, 0 },
            { 1101, 1, 41.40, -112.10, 0.9999473684210526, 0, 500000, 0 },
            { 1102, 1, 41.40, -114, 0.9999473684210526, 0, 500000, 0 },
            { 1103, 1, 41.40, -115.45, 0.9999333333333333, 0, 500000, 0 },
            { 1201, 1, 36.40, -88.20, 0.999975, 0, 500000, 0 },
            { 1202, 1, 36.40, -90.10, 0.9999411764705882, 0, 500000, 0 },
            { 1301, 1, 37.30, -85.40, 0.9999666666666667, 0, 500000, 0 },
            { 1302, 1, 37.30, -87.05, 0.9999666666666667, 0, 500000, 0 },
            { 1401, 2, 41.30, -93.30, 43.16, 42.04, 2000000, 0 },
            { 1402, 2, 40, -93.30, 41.47, 40.37, 2000000, 0 },
            { 1501, 2, 38.20, -98, 39.47, 38.43, 2000000, 0 },
            { 1502, 2, 36.40, -98.30, 38.34, 37.16, 2000000, 0 },
            { 1601, 2, 37.30, -84.15, 38.58, 37.58, 2000000, 0 },
            { 1602, 2, 36.20, -85.45, 37.56, 36.44, 2000000, 0 },
            { 1701, 2, 30.40, -92.30, 32.40, 31.10, 2000000, 0 },
            { 1702, 2, 28.40, -91.20, 30.42, 29.18, 2000000, 0 },
            { 1703, 2, 25.40, -91.20, 27.50, 26.10, 2000000, 0 },
            { 1801, 1, 43.50, -68.30, 0.9999, 0, 500000, 0 },
            { 1802, 1, 42.50, -70.10, 0.9999666666666667, 0, 500000, 0 },
            { 1900, 2, 37.50, -77, 39.27, 38.18, 800000, 0 },
            { 2001, 2, 41, -71.30, 42.41, 41.43, 600000, 0 },
            { 2002, 2, 41, -70.30, 41.29, 41.17, 200000, 0 },
            { 2101, 1, 41.30, -83.40, 0.9999428571428571, 0, 500000, 0 },
            { 2102, 1, 41.30, -85.45, 0.9999090909090909, 0, 500000, 0 },
            { 2103, 1, 41.30, -88.45, 0.9999090909090909, 0, 500000, 0 },
            { 2111, 2, 44.47, -87, 47.05, 45.29, 2000000, 0 },
            { 2112, 2, 43.19, -84.20, 45.42, 44.11, 2000000, 0 },
            { 2113, 2, 41.30, -84.20, 43.40, 42.06, 2000000, 0 },
            { 2201, 2, 46.30, -93.06, 48.38, 47.02, 2000000, 0 },
            { 2202, 2, 45, -94.15, 47.03, 45.37, 2000000, 0 },
            { 2203, 2, 43, -94, 45.13, 43.47, 2000000, 0 },
            { 2301, 1, 29.40, -88.50, 0.99996, 0, 500000, 0 },
            { 2302, 1, 30.30, -90.20, 0.9999411764705882, 0, 500000, 0 },
            { 2401, 1, 35.50, -90.30, 0.9999333333333333, 0, 500000, 0 },
            { 2402, 1, 35.50, -92.30, 0.9999333333333333, 0, 500000, 0 },
            { 2403, 1, 36.10, -94.30, 0.9999411764705882, 0, 500000, 0 },
            { 2501, 2, 47, -109.30, 48.43, 47.51, 2000000, 0 },
            { 2502, 2, 45.50, -109.30, 47.53, 46.27, 2000000, 0 },
            { 2503, 2, 44, -109.30, 46.24, 44.52, 2000000, 0 },
            { 2601, 2, 41.20, -100, 42.49, 41.51, 2000000, 0 },
            { 2602, 2, 39.40, -99.30, 41.43, 40.17, 2000000, 0 },
            { 2701, 1, 34.45, -115.35, 0.9999, 0, 500000, 0 },
            { 2702, 1, 34.45, -116.40, 0.9999, 0, 500000, 0 },
            { 2703, 1, 34.45, -118.35, 0.9999, 0, 500000, 0 },
            { 2800, 1, 42.30, -71.40, 0.9999666666666667, 0, 500000, 0 },
            { 2900, 1, 38.50, -74.40, 0.999975, 0, 2000000, 0 },
            { 3001, 1, 31, -104.20, 0.9999090909090909, 0, 500000, 0 },
            { 3002, 1, 31, -106.15, 0.9999, 0, 500000, 0 },
            { 3003, 1, 31, -107.50, 0.9999166666666667, 0, 500000, 0 },
            { 3101, 1, 40, -74.20, 0.9999666666666667, 0, 500000, 0 },
            { 3102, 1, 40, -76.35, 0.9999375, 0, 500000, 0 },
            { 3103, 1, 40, -78.35, 0.9999375, 0, 500000, 0 },
            { 3104, 2, 40.30, -74, 41.02, 40.40, 2000000, 100000 },
            { 3200, 2, 33.45, -79, 36.10, 34.20, 2000000, 0 },
            { 3301, 2, 47, -100.30, 48.44, 47.26, 2000000, 0 },
            { 3302, 2, 45.40, -100.30, 47.29, 46.11, 2000000, 0 },
            { 3401, 2, 39.40, -82.30, 41.42, 40.26, 2000000, 0 },
            { 3402, 2, 38, -82.30, 40.02, 38.44, 2000000, 0 },
            { 3501, 2, 35, -98, 36.46, 35.34, 2000000, 0 },
            { 3502, 2, 33.20, -98, 35.14, 33.56, 2000000, 0 },
            { 3601, 2, 43.40, -120.30, 46, 44.20, 2000000, 0 },
            { 3602, 2, 41.40, -120.30, 44, 42.20, 2000000, 0 },
            { 3701, 2, 40.10, -77.45, 41.57, 40.53, 2000000, 0 },
            { 3702, 2, 39.20, -77.45, 40.58, 39.56, 2000000, 0 },
            { 3800, 1, 41.05, -71.30, 0.99999375, 0, 500000, 0 },
            { 3901, 2, 33, -81, 34.58, 33.46, 2000000, 0 },
            { 3902, 2, 31.50, -81, 33.40, 32.20, 2000000, 0 },
            { 4001, 2, 43.50, -100, 45.41, 44.25, 2000000, 0 },
            { 4002, 2, 42.20, -100.20, 44.24, 42.50, 2000000, 0 },
            { 4100, 2, 34.40, -86, 36.25, 35.15, 2000000, 100000 },
            { 4201, 2, 34, -101.30, 36.11, 34.39, 2000000, 0 },
            { 4202, 2, 31.40, -97.30, 33.58, 32.08, 2000000, 0 },
            { 4203, 2, 29.40, -100.20, 31.53, 30.07, 2000000, 0 },
            { 4204, 2, 27.50, -99, 30.17, 28.23, 2000000, 0 },
            { 4205, 2, 25.40, -98.30, 27.50, 26.10, 2000000, 0 },
            { 4301, 2, 40.20, -111.30, 41.47, 40.43, 2000000, 0 },
            { 4302, 2, 38.20, -111.30, 40.39, 39.01, 2000000, 0 },
            { 4303, 2, 36.40, -111.30, 38.21, 37.13, 2000000, 0 },
            { 4400, 1, 42.30, -72.30, 0.9999642857142857, 0, 500000, 0 },
            { 4501, 2, 37.40, -78.30, 39.12, 38.02, 2000000, 0 },
            { 4502, 2, 36.20, -78.30, 37.58, 36.46, 2000000, 0 },
            { 4601, 2, 47, -120.50, 48.44, 47.30, 2000000, 0 },
            { 4602, 2, 45.20, -120.30, 47.20, 45.50, 2000000, 0 },
            { 4701, 2, 38.30, -79.30, 40.15, 39, 2000000, 0 },
            { 4702, 2, 37, -81, 38.53, 37.29, 2000000, 0 },
            { 4801, 2, 45.10, -90, 46.46, 45.34, 2000000, 0 },
            { 4802, 2, 43.50, -90, 45.30, 44.15, 2000000, 0 },
            { 4803, 2, 42, -90, 44.04, 42.44, 2000000, 0 },
            { 4901, 1, 40.40, -105.10, 0.9999411764705882, 0, 500000, 0 },
            { 4902, 1, 40.40, -107.20, 0.9999411764705882, 0, 500000, 0 },
            { 4903, 1, 40.40, -108.45, 0.9999411764705882, 0, 500000, 0 },
            { 4904, 1, 40.40, -110.05, 0.9999411764705882, 0, 500000, 0 },
            { 5001, 3, 57, -133.40, 0.9999, -36.52116315, 16404166.67, -16404166.67 },
            { 5002, 1, 54, -142, 0.9999, 0, 500000, 0 },
            { 5003, 1, 54, -146, 0.9999, 0, 500000, 0 },
            { 5004, 1, 54, -150, 0.9999, 0, 500000, 0 },
            { 5005, 1, 54, -154, 0.9999, 0, 500000, 0 },
            { 5006, 1, 54, -158, 0.9999, 0, 500000, 0 },
            { 5007, 1, 54, -162, 0.9999, 0, 700000, 0 },
            { 5008, 1, 54, -166, 0.9999, 0, 500000, 0 },
            { 5009, 1, 54, -170, 0.9999, 0, 600000, 0 },
            { 5010, 2, 51, -176, 53.50, 51.50, 3000000, 0 },
            { 5101, 1, 18.50, -155.30, 0.9999666666666667, 0, 500000, 0 },
            { 5102, 1, 20.20, -156.40, 0.9999666666666667, 0, 500000, 0 },
            { 5103, 1, 21.10, -158, 0.99999, 0, 500000, 0 },
            { 5104, 1, 21.50, -159.30, 0.99999, 0, 500000, 0 },
            { 5105, 1, 21.40, -160.10, 1, 0, 500000, 0 },
            { 5201, 2, 17.50, -66.26, 18.26, 18.02, 500000, 0 },
            { 5202, 2, 17.50, -66.26, 18.26, 18.02, 500000, 100000 },
            { 5300, 2, -14.16, -170, -14.16, -14.16, 500000, 312234.65 },
            { 5400, 1, 13.282087887, 144.445550254, 1, 0, 164041.6667, 164041.6667 }
        };

        /// <summary>
        /// The NGS state plane zones of 1983 (NAD 83, metres), rows as in m_spcs27.
        /// </summary>
        private static readonly double[,] m_spcs83 = {
            { 101, 1, 30.30, -85.50, 0.99996, 0, 200000, 0 },
            { 102, 1, 30, -87.30, 0.9999333333333333, 0, 600000, 0 },
            { 201, 1, 31, -110.10, 0.9999, 0, 213360, 0 },
            { 202, 1, 31, -111.55, 0.9999, 0, 213360, 0 },
            { 203, 1, 31, -113.45, 0.9999333333333333, 0, 213360, 0 },
            { 301, 2, 34.20, -92, 36.14, 34.56, 400000, 0 },
            { 302, 2, 32.40, -92, 34.46, 33.18, 400000, 400000 },
            { 401, 2, 39.20, -122, 41.40, 40, 2000000, 500000 },
            { 402, 2, 37.40, -122, 39.50, 38.20, 2000000, 500000 },
            { 403, 2, 36.30, -120.30, 38.26, 37.04, 2000000, 500000 },
            { 404, 2, 35.20, -119, 37.15, 36, 2000000, 500000 },
            { 405, 2, 33.30, -118, 35.28, 34.02, 2000000, 500000 },
            { 406, 2, 32.10, -116.15, 33.53, 32.47, 2000000, 500000 },
            { 501, 2, 39.20, -105.30, 40.47, 39.43, 914401.8289, 304800.6096 },
            { 502, 2, 37.50, -105.30, 39.45, 38.27, 914401.8289, 304800.6096 },
            { 503, 2, 36.40, -105.30, 38.26, 37.14, 914401.8289, 304800.6096 },
            { 600, 2, 40.50, -72.45, 41.52, 41.12, 304800.6096, 152400.3048 },
            { 700, 1, 38, -75.25, 0.999995, 0, 200000, 0 },
            { 901, 1, 24.20, -81, 0.9999411764705882, 0, 200000, 0 },
            { 902, 1, 24.20, -82, 0.9999411764705882, 0, 200000, 0 },
            { 903, 2, 29, -84.30, 30.45, 29.35, 600000, 0 },
            { 1001, 1, 30, -82.10, 0.9999, 0, 200000, 0 },
            { 1002, 1, 30, -84.10, 0.9999, 0, 700000, 0 },
            { 1101, 1, 41.40, -112.10, 0.9999473684210526, 0, 200000, 0 },
            { 1102, 1, 41.40, -114, 0.9999473684210526, 0, 500000, 0 },
            { 1103, 1, 41.40, -115.45, 0.9999333333333333, 0, 800000, 0 },
            { 1201, 1, 36.40, -88.20, 0.999975, 0, 300000, 0 },
            { 1202, 1, 36.40, -90.10, 0.9999411764705882, 0, 700000, 0 },
            { 1301, 1, 37.30, -85.40, 0.9999666666666667, 0, 100000, 250000 },
            { 1302, 1, 37.30, -87.05, 0.9999666666666667, 0, 900000, 250000 },
            { 1401, 2, 41.30, -93.30, 43.16, 42.04, 1500000, 1000000 },
            { 1402, 2, 40, -93.30, 41.47, 40.37, 500000, 0 },
            { 1501, 2, 38.20, -98, 39.47, 38.43, 400000, 0 },
            { 1502, 2, 36.40, -98.30, 38.34, 37.16, 400000, 400000 },
            { 1600, 2, 36.20, -85.45, 37.05, 38.40, 1500000, 1000000 },
            { 1601, 2, 37.30, -84.15, 38.58, 37.58, 500000, 0 },
            { 1602, 2, 36.20, -85.45, 37.56, 36.44, 500000, 500000 },
            { 1701, 2, 30.30, -92.30, 32.40, 31.10, 1000000, 0 },
            { 1702, 2, 28.30, -91.20, 30.42, 29.18, 1000000, 0 },
            { 1703, 2, 25.30, -91.20, 27.50, 26.10, 1000000, 0 },
            { 1801, 1, 43.40, -68.30, 0.9999, 0, 300000, 0 },
            { 1802, 1, 42.50, -70.10, 0.9999666666666667, 0, 900000, 0 },
            { 1900, 2, 37.40, -77, 39.27, 38.18, 400000, 0 },
            { 2001, 2, 41, -71.30, 42.41, 41.43, 200000, 750000 },
            { 2002, 2, 41, -70.30, 41.29, 41.17, 500000, 0 },
            { 2111, 2, 44.47, -87, 47.05, 45.29, 8000000, 0 },
            { 2112, 2, 43.19, -84.22, 45.42, 44.11, 6000000, 0 },
            { 2113, 2, 41.30, -84.22, 43.40, 42.06, 4000000, 0 },
            { 2201, 2, 46.30, -93.06, 48.38, 47.02, 800000, 100000 },
            { 2202, 2, 45, -94.15, 47.03, 45.37, 800000, 100000 },
            { 2203, 2, 43, -94, 45.13, 43.47, 800000, 100000 },
            { 2301, 1, 29.30, -88.50, 0.99995, 0, 300000, 0 },
            { 2302, 1, 29.30, -90.20, 0.99995, 0, 700000, 0 },
            { 2401, 1, 35.50, -90.30, 0.9999333333333333, 0, 250000, 0 },
            { 2402, 1, 35.50, -92.30, 0.9999333333333333, 0, 500000, 0 },
            { 2403, 1, 36.10, -94.30, 0.9999411764705882, 0, 850000, 0 },
            { 2500, 2, 44.15, -109.30, 49, 45, 600000, 0 },
            { 2600, 2, 39.50, -100, 43, 40, 500000, 0 },
            { 2701, 1, 34.45, -115.35, 0.9999, 0, 200000, 8000000 },
            { 2702, 1, 34.45, -116.40, 0.9999, 0, 500000, 6000000 },
            { 2703, 1, 34.45, -118.35, 0.9999, 0, 800000, 4000000 },
            { 2800, 1, 42.30, -71.40, 0.9999666666666667, 0, 300000, 0 },
            { 2900, 1, 38.50, -74.30, 0.9999, 0, 150000, 0 },
            { 3001, 1, 31, -104.20, 0.9999090909090909, 0, 165000, 0 },
            { 3002, 1, 31, -106.15, 0.9999, 0, 500000, 0 },
            { 3003, 1, 31, -107.50, 0.9999166666666667, 0, 830000, 0 },
            { 3101, 1, 38.50, -74.30, 0.9999, 0, 150000, 0 },
            { 3102, 1, 40, -76.35, 0.9999375, 0, 250000, 0 },
            { 3103, 1, 40, -78.35, 0.9999375, 0, 350000, 0 },
            { 3104, 2, 40.10, -74, 41.02, 40.40, 300000, 0 },
            { 3200, 2, 33.45, -79, 36.10, 34.20, 609601.22, 0 },
            { 3301, 2, 47, -100.30, 48.44, 47.26, 600000, 0 },
            { 3302, 2, 45.40, -100.30, 47.29, 46.11, 600000, 0 },
            { 3401, 2, 39.40, -82.30, 41.42, 40.26, 600000, 0 },
            { 3402, 2, 38, -82.30, 40.02, 38.44, 600000, 0 },
            { 3501, 2, 35, -98, 36.46, 35.34, 600000, 0 },
            { 3502, 2, 33.20, -98, 35.14, 33.56, 600000, 0 },
            { 3601, 2, 43.40, -120.30, 46, 44.20, 2500000, 0 },
            { 3602, 2, 41.40, -120.30, 44, 42.20, 1500000, 0 },
            { 3701, 2, 40.10, -77.45, 41.57, 40.53, 600000, 0 },
            { 3702, 2, 39.20, -77.45, 40.58, 39.56, 600000, 0 },
            { 3800, 1, 41.05, -71.30, 0.99999375, 0, 100000, 0 },
            { 3900, 2, 31.50, -81, 34.50, 32.30, 609600, 0 },
            { 4001, 2, 43.50, -100, 45.41, 44.25, 600000, 0 },
            { 4002, 2, 42.20, -100.20, 44.24, 42.50, 600000, 0 },
            { 4100, 2, 34.20, -86, 36.25, 35.15, 600000, 0 },
            { 4201, 2, 34, -101.30, 36.11, 34.39, 200000, 1000000 },
            { 4202, 2, 31.40, -98.30, 33.58, 32.08, 600000, 2000000 },
            { 4203, 2, 29.40, -100.20, 31.53, 30.07, 700000, 3000000 },
            { 4204, 2, 27.50, -99, 30.17, 28.23, 600000, 4000000 },
            { 4205, 2, 25.40, -98.30, 27.50, 26.10, 300000, 5000000 },
            { 4301, 2, 40.20, -111.30, 41.47, 40.43, 500000, 1000000 },
            { 4302, 2, 38.20, -111.30, 40.39, 39.01, 500000, 2000000 },
            { 4303, 2, 36.40, -111.30, 38.21, 37.13, 500000, 3000000 },
            { 4400, 1, 42.30, -72.30, 0.9999642857142857, 0, 500000, 0 },
            { 4501, 2, 37.40, -78.30, 39.12, 38.02, 3500000, 2000000 },
            { 4502, 2, 36.20, -78.30, 37.58, 36.46, 3500000, 1000000 },
            { 4601, 2, 47, -120.50, 48.44, 47.30, 500000, 0 },
            { 4602, 2, 45.20, -120.30, 47.20, 45.50, 500000, 0 },
            { 4701, 2, 38.30, -79.30, 40.15, 39, 600000, 0 },
            { 4702, 2, 37, -81, 38.53, 37.29, 600000, 0 },
            { 4801, 2, 45.10, -90, 46.46, 45.34, 600000, 0 },
            { 4802, 2, 43.50, -90, 45.30, 44.15, 600000, 0 },
            { 4803, 2, 42, -90, 44.04, 42.44, 600000, 0 },
            { 4901, 1, 40.30, -105.10, 0.9999375, 0, 200000, 0 },
            { 4902, 1, 40.30, -107.20, 0.9999375, 0, 400000, 100000 },
            { 4903, 1, 40.30, -108.45, 0.9999375, 0, 600000, 0 },
            { 4904, 1, 40.30, -110.05, 0.9999375, 0, 800000, 100000 },
            { 5001, 3, 57, -133.40, 0.9999, -36.52116315, 5000000, -5000000 },
            { 5002, 1, 54, -142, 0.9999, 0, 500000, 0 },
            { 5003, 1, 54, -146, 0.9999, 0, 500000, 0 },
            { 5004, 1, 54, -150, 0.9999, 0, 500000, 0 },
            { 5005, 1, 54, -154, 0.9999, 0, 500000, 0 },
            { 5006, 1, 54, -158, 0.9999, 0, 500000, 0 },
            { 5007, 1, 54, -162, 0.9999, 0, 500000, 0 },
            { 5008, 1, 54, -166, 0.9999, 0, 500000, 0 },
            { 5009, 1, 54, -170, 0.9999, 0, 500000, 0 },
            { 5010, 2, 51, -176, 53.50, 51.50, 1000000, 0 },
            { 5101, 1, 18.50, -155.30, 0.9999666666666667, 0, 500000, 0 },
            { 5102, 1, 20.20, -156.40, 0.9999666666666667, 0, 500000, 0 },
            { 5103, 1, 21.10, -158, 0.99999, 0, 500000, 0 },
            { 5104, 1, 21.50, -159.30, 0.99999, 0, 500000, 0 },
            { 5105, 1, 21.40, -160.10, 1, 0, 500000, 0 },
            { 5200, 2, 17.50, -66.26, 18.26, 18.02, 200000, 200000 }
        };

        /// <summary>
        /// Starts on WGS 84 (datum 1). gridInx, zoneNum and fixed_utm_zone keep their default 0, so
        /// there is no grid until one is set.
        /// </summary>
        public gtDatumCalc()
        {
            datumInx = 1;
            m_last_zone_num = -1;
        }

        /// <summary>
        /// Converts latitude, longitude and altitude to datum inx (28: custom_datum, which is then
        /// kept). An unknown datum sets error 10003 and changes nothing.
        /// </summary>
        public unsafe void ChangeDatum(short inx, gtCustomDatum custom_datum)
        {
            gtEllipsoid e1, e2;
            gtDatum d1, d2;
            m_clear_err();
            // Both datums are resolved before anything moves, so a failure leaves latitude,
            // longitude, altitude and datumInx unchanged. Inx 28 with a null custom_datum fails
            // this way too, because m_get_datum uses the custom datum only when it is non-null.
            if (!m_get_datum(datumInx, m_custom_datum, &e1, &d1) || !m_get_datum(inx, custom_datum, &e2, &d2))
                return;
            // The shift runs even when inx equals datumInx. The trip out to WGS 84 and back then
            // returns nearly the same point.
            m_shift(&e1, &d1, &e2, &d2, ref latitude, ref longitude, ref altitude);
            // SetCustomDatum adds its own reference to custom_datum and sets datumInx to 28; the
            // caller keeps its own reference and releases it.
            if (inx == 28)
                SetCustomDatum(custom_datum);
            else
                datumInx = inx;
        }

        /// <summary>
        /// Projects latitude and longitude on grid gridInx into easting, northing and, for UTM,
        /// zoneNum (fixed_utm_zone, else the 6 degree zone of the longitude). Grid 0 has nothing
        /// to project.
        /// </summary>
        public unsafe void CalcGrid()
        {
            gtGrid grid;
            gtEllipsoid ge, pe;
            gtDatum gd, pd;
            m_clear_err();
            if (gridInx == 0)
                return;
            // Unless a zone is fixed, the zone follows the longitude: (degrees + 180) / 6,
            // truncated, plus 1. For example, 9.5° gives 189.5 / 6 = 31.58, so zone 32, and
            // Math.Min keeps 180° in zone 60. zoneNum is written even when m_get_grid then fails.
            if (gridInx == 1)
                zoneNum = (fixed_utm_zone != 0) ? fixed_utm_zone : (short)Math.Min(60, (int)((longitude * 57.29577951308232 + 180.0) / 6.0) + 1);
            if (!m_get_grid(&grid, &ge, &gd, &pe, &pd))
                return;
            // Works on copies, so the position's own latitude, longitude and altitude stay in
            // datumInx.
            double lat = latitude, lon = longitude, alt = altitude, x = 0.0, y = 0.0;
            // Datum 28 is always shifted, because two custom datums cannot be told apart by index.
            // For UTM on datum 28, m_get_grid gave ge and gd the position's own values, so this
            // becomes a round trip through WGS 84.
            if (grid.datumInx != datumInx || datumInx == 28)
                m_shift(&pe, &pd, &ge, &gd, ref lat, ref lon, ref alt);
            // x and y come back in metres from the projection origin, before the false offsets are
            // added.
            m_project(&grid, &ge, ref lat, ref lon, ref x, ref y, false);
            // Metres are divided by the unit before the false easting is added, because the tables
            // give that offset in grid units. For example, on grid 30 (unit 0.3048006 m), x = 1000
            // m becomes 3280.833 ft plus a Lambert zone's 2000000.
            easting = x / grid.unit + grid.false_easting;
            northing = y / grid.unit + grid.false_northing;
        }

        /// <summary>
        /// The inverse of CalcGrid: latitude and longitude from easting and northing in zone
        /// zoneNum. A UTM northing counts as southern (false northing 10 000 000 m) when the
        /// latitude held so far is south of the equator, the rule CalcGrid projects by.
        /// </summary>
        public unsafe void CalcLongLat()
        {
            gtGrid grid;
            gtEllipsoid ge, pe;
            gtDatum gd, pd;
            m_clear_err();
            // Grid 0 returns with no error and leaves latitude and longitude as they are.
            if (gridInx == 0 || !m_get_grid(&grid, &ge, &gd, &pe, &pd))
                return;
            double lat = 0.0, lon = 0.0, alt = altitude;
            // Undoes CalcGrid's last step: the false offsets come off in grid units, then the unit
            // converts to metres. For example, easting 2003280.833 ft on a grid 30 Lambert zone
            // gives x = 1000 m.
            double x = (easting - grid.false_easting) * grid.unit, y = (northing - grid.false_northing) * grid.unit;
            // The inverse yields latitude and longitude on the grid's ellipsoid, so the datum
            // shift follows it, in the opposite order to CalcGrid.
            m_project(&grid, &ge, ref lat, ref lon, ref x, ref y, true);
            if (grid.datumInx != datumInx || datumInx == 28)
                m_shift(&ge, &gd, &pe, &pd, ref lat, ref lon, ref alt);
            // Only latitude and longitude are stored; the height in alt is not written back.
            latitude = lat;
            longitude = lon;
        }

        /// <summary>
        /// The zone number as text ("32", "4204"), kept until the zone changes; empty without a
        /// grid. The caller releases the string.
        /// </summary>
        public gtString GetZoneStr()
        {
            // Returns a fresh empty string rather than the cache, so m_zone_str and
            // m_last_zone_num are left alone.
            if (gridInx == 0)
                return new gtString("");
            // The cache is rebuilt only when zoneNum has changed since it was built. The old
            // string loses this object's reference and is destroyed if no one else holds it.
            if (m_zone_str == null || m_last_zone_num != zoneNum)
            {
                if (m_zone_str != null && m_zone_str.ReleaseObject() == 0)
                    m_zone_str.__dtor();
                m_zone_str = new gtString(zoneNum);
                m_last_zone_num = zoneNum;
            }
            // The extra reference belongs to the caller, so the cached string survives the
            // caller's release.
            m_zone_str.AddReference();
            return m_zone_str;
        }

        /// <summary>
        /// The row of NGS zone number zone (0401 California I is 401) in m_spcs27, or -1.
        /// </summary>
        public short GetSpcs27Inx(short zone)
        {
            return m_find_zone(m_spcs27, zone);
        }

        /// <summary>
        /// The two tables list different zones. m_spcs83 has 1600, 2500, 2600, 3900 and 5200, which
        /// m_spcs27 lacks. It lacks 407, 2101–2103, 2501–2503, 2601–2602, 3901–3902, 5201–5202,
        /// 5300 and 5400. A zone found in one table can therefore give −1 in the other.
        /// </summary>
        public short GetSpcs83Inx(short zone)
        {
            return m_find_zone(m_spcs83, zone);
        }

        /// <summary>
        /// Linear search of column 0 that returns the first matching row. Zone numbers are whole
        /// numbers, so comparing the double with the short is exact; zone 0 or any unlisted number
        /// gives −1.
        /// </summary>
        private static short m_find_zone(double[,] table, short zone)
        {
            for (short i = 0; i < table.GetLength(0); i++)
                if (table[i, 0] == zone)
                    return i;
            return -1;
        }

        /// <summary>
        /// Ellipsoid and shift of datum inx (28: custom_datum). An unknown datum, or a custom one
        /// without an ellipsoid, sets error 10003 and returns false.
        /// </summary>
        private unsafe bool m_get_datum(short inx, gtCustomDatum custom_datum, gtEllipsoid* ellipsoid, gtDatum* datum)
        {
            // Zeroing the axis first is how failure is detected: if neither branch runs, or a
            // custom datum's axis is not positive, the check below fails.
            ellipsoid->semiMajorAxis = 0.0;
            // Datum 28 with a null custom_datum matches neither branch and so fails as an unknown
            // datum.
            if (inx == 28 && custom_datum != null)
                m_from_custom_datum(custom_datum, ellipsoid, datum);
            else if (inx >= 1 && inx <= 27)
            {
                // Table rows are 0-based and datum numbers 1-based, so datum 6 (OSGB 36) is row 5.
                int i = inx - 1;
                // The table holds inverse flattening, and e² = f(2 − f). For example,
                // 298.257223563 gives f = 0.0033528 and e² = 0.0066944.
                double f = 1.0 / m_datums[i, 1];
                ellipsoid->semiMajorAxis = m_datums[i, 0];
                ellipsoid->e2 = f * (2.0 - f);
                datum->deltaX = m_datums[i, 2];
                datum->deltaY = m_datums[i, 3];
                datum->deltaZ = m_datums[i, 4];
                // Rotations are stored in arc seconds and multiplied by 4.84813681109536e-06 rad
                // per second; for example, 0.8421″ becomes 4.0826e-6 rad.
                datum->rotX = m_datums[i, 5] * 4.84813681109536e-06;
                datum->rotY = m_datums[i, 6] * 4.84813681109536e-06;
                datum->rotZ = m_datums[i, 7] * 4.84813681109536e-06;
                // Left in ppm; m_helmert applies the factor 1e-6.
                datum->scaleFactor = m_datums[i, 8];
            }
            if (ellipsoid->semiMajorAxis > 0.0)
                return true;
            // Every failure here reports the unknown-datum text, whether the index or the custom
            // datum's axis is the cause.
            m_set_err(10003, Module.ERRMSG_UNKNOWN_DATUM);
            return false;
        }

        /// <summary>
        /// The grid of gridInx and zoneNum with its datum (ge, gd) and the position's datum (pe,
        /// pd): UTM on the position's datum, the state plane grids on NAD 27 and NAD 83, the
        /// custom grid on its own. An unknown zone, datum or custom algorithm sets error 10003.
        /// </summary>
        private unsafe bool m_get_grid(gtGrid* grid, gtEllipsoid* ge, gtDatum* gd, gtEllipsoid* pe, gtDatum* pd)
        {
            // The position's datum is resolved first; if it fails, no grid is considered.
            if (!m_get_datum(datumInx, m_custom_datum, pe, pd))
                return false;
            // Only grids 30 and 31 have a table; for any other grid i stays −1.
            double[,] t = (gridInx == 30) ? m_spcs27 : (gridInx == 31) ? m_spcs83 : null;
            int i = (t != null) ? m_find_zone(t, zoneNum) : -1;
            // Defaults that every branch starts from: metres, and the grid on the position's own
            // datum, which UTM keeps.
            grid->unit = 1.0;
            grid->datumInx = datumInx;
            // UTM needs a zone in 1..60. Otherwise gridInx 1 falls through to the invalid-zone
            // error, because i is −1.
            if (gridInx == 1 && zoneNum >= 1 && zoneNum <= 60)
            {
                grid->algorithm = 1;
                grid->latitude_of_origin = 0.0;
                // Central meridian at zone × 6 − 183 degrees: zone 32 gives 9° and zone 1 gives
                // −177°.
                grid->longitude_of_origin = (zoneNum * 6 - 183) * 0.017453292519943295;
                grid->scaleFactor = 0.9996;
                grid->false_easting = 500000.0;
                // The southern false northing applies only while the latitude field is negative.
                // CalcLongLat reads the latitude held before the inverse, so a point must already
                // be south for its northing to be read as southern.
                grid->false_northing = (latitude < 0.0) ? 10000000.0 : 0.0;
            }
            else if (i >= 0)
            {
                // Row columns: 1 algorithm, 2 and 3 origin, 4 scale factor or first parallel, 5
                // second parallel or azimuth, 6 and 7 false easting and northing.
                grid->algorithm = (short)t[i, 1];
                // Grids from the 1927 table are on datum 3 (NAD 27) and from the 1983 table on
                // datum 4 (NAD 83), whatever the zone's region.
                grid->datumInx = (short)((gridInx == 30) ? 3 : 4);
                grid->latitude_of_origin = m_dms_rads(t[i, 2]);
                grid->longitude_of_origin = m_dms_rads(t[i, 3]);
                // Columns 4 and 5 are stored under both readings, and m_project reads only the
                // fields its algorithm uses. A 0.9999 becomes scaleFactor for transverse Mercator;
                // its m_dms_rads form in latitude_sp1 is never read there.
                grid->scaleFactor = t[i, 4];
                grid->latitude_sp1 = m_dms_rads(t[i, 4]);
                grid->latitude_sp2 = grid->azimuth = m_dms_rads(t[i, 5]);
                grid->false_easting = t[i, 6];
                grid->false_northing = t[i, 7];
                // Grid 30 uses US survey feet (0.3048006096012192 m). For zones 2111–2113, where
                // zoneNum / 10 is 211 in integer division, the unit is also multiplied by
                // 6378206.4 / 6378450.047. The Lambert x and y here grow in proportion to the
                // semi-major axis, so dividing by this smaller unit scales them as the larger axis
                // would.
                if (gridInx == 30)
                    grid->unit = (zoneNum / 10 == 211) ? 0.3048006096012192 * 6378206.4 / 6378450.047 : 0.3048006096012192;
            }
            else if (gridInx == 52 && m_custom_grid != null)
            {
                // A custom grid supplies its own datum index, origin and false offsets; unit stays
                // 1 and azimuth is not set.
                m_from_custom_grid(m_custom_grid, grid);
                // Custom grids may use only transverse Mercator and Lambert, although m_project
                // also has the oblique Mercator used by zone 5001.
                if (grid->algorithm != 1 && grid->algorithm != 2)
                {
                    m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
                    return false;
                }
            }
            else
            {
                // Grid 52 without a custom grid reports an invalid argument. Every other failure,
                // including unknown grid numbers and unlisted zones, reports an invalid zone.
                m_set_err(10003, (gridInx == 52) ? Module.ERRMSG_INVALID_ARGUMENT : Module.ERRMSG_INVALID_ZONE);
                return false;
            }

            // UTM, and any grid on the same built-in datum as the position, reuse the position's
            // ellipsoid and shift and need no second lookup.
            if (gridInx == 1 || (grid->datumInx == datumInx && datumInx != 28))
            {
                *ge = *pe;
                *gd = *pd;
                return true;
            }
            // grid->datumInx is 28 only when set by m_from_custom_grid, so m_custom_grid is
            // non-null here. Its GetCustomDatum adds a reference, creating an empty datum if there
            // is none, and that reference is released once ge and gd are filled.
            gtCustomDatum custom_datum = (grid->datumInx == 28) ? m_custom_grid.GetCustomDatum() : null;
            bool b = m_get_datum(grid->datumInx, custom_datum, ge, gd);
            if (custom_datum != null && custom_datum.ReleaseObject() == 0)
                custom_datum.__dtor();
            return b;
        }

        /// <summary>
        /// An angle written ddd.mmss (-85.50 is 85 degrees 50 minutes west) in radians.
        /// </summary>
        private static double m_dms_rads(double v)
        {
            // Splits ddd.mmss: −85.50 gives d = 85 and m = 50. The 1e-9 lets (85.5 − 85) × 100,
            // which can land just below 50, floor to 50. What remains after the minutes is seconds
            // / 100, so dividing it by 36 gives degrees.
            double a = Math.Abs(v), d = Math.Floor(a), m = Math.Floor((a - d) * 100.0 + 1e-9);
            // −85.50 becomes −85.8333°, or −1.49808 rad. The sign is taken from v and applied to
            // the whole angle.
            return Math.Sign(v) * (d + m / 60.0 + ((a - d) * 100.0 - m) / 36.0) * 0.017453292519943295;
        }

        /// <summary>
        /// Moves a point from datum 1 to datum 2: geocentric on ellipsoid 1, datum 1's shift to
        /// WGS 84, datum 2's shift back, then latitude, longitude and height on ellipsoid 2.
        /// </summary>
        private unsafe void m_shift(gtEllipsoid* e1, gtDatum* d1, gtEllipsoid* e2, gtDatum* d2,
                                    ref double lat, ref double lon, ref double alt)
        {
            // Geodetic to geocentric on ellipsoid 1, with n the prime vertical radius a / √(1 − e²
            // sin²φ).
            double s = Math.Sin(lat), n = e1->semiMajorAxis / Math.Sqrt(1.0 - e1->e2 * s * s);
            double x = (n + alt) * Math.Cos(lat) * Math.Cos(lon), y = (n + alt) * Math.Cos(lat) * Math.Sin(lon);
            double z = (n * (1.0 - e1->e2) + alt) * s;
            // Into WGS 84 with datum 1's parameters, then out with the inverse of datum 2's. WGS
            // 84 has all zeros (k = 1), so its own step changes nothing.
            m_helmert(d1, 1.0, ref x, ref y, ref z);
            m_helmert(d2, -1.0, ref x, ref y, ref z);

            double p = Math.Sqrt(x * x + y * y);
            lon = Math.Atan2(y, x);
            // The starting latitude ignores height. Ten fixed rounds of φ = atan2(z + e² n sin φ,
            // p) then refine it, with no convergence test.
            lat = Math.Atan2(z, p * (1.0 - e2->e2));
            for (int i = 0; i < 10; i++)
            {
                s = Math.Sin(lat);
                n = e2->semiMajorAxis / Math.Sqrt(1.0 - e2->e2 * s * s);
                lat = Math.Atan2(z + e2->e2 * n * s, p);
            }
            s = Math.Sin(lat);
            n = e2->semiMajorAxis / Math.Sqrt(1.0 - e2->e2 * s * s);
            // Height from the final latitude: h = p cos φ + z sin φ − a²/n.
            alt = p * Math.Cos(lat) + z * s - e2->semiMajorAxis * e2->semiMajorAxis / n;
        }

        /// <summary>
        /// Applies the datum's shift to WGS 84 (dir 1) or its inverse (dir -1) to x, y, z.
        /// </summary>
        private unsafe void m_helmert(gtDatum* d, double dir, ref double x, ref double y, ref double z)
        {
            // The inverse runs the forward steps backwards: the translation is removed first, then
            // the rotation is applied with negated angles and the reciprocal scale. Negating the
            // angles inverts the rotation only to first order, which is close for arc-second
            // rotations.
            if (dir < 0.0)
            {
                x -= d->deltaX;
                y -= d->deltaY;
                z -= d->deltaZ;
            }
            // k = (1 + s·1e-6)^dir. For example, OSGB 36's −20.4894 ppm gives 0.9999795106 forward
            // and its reciprocal backward.
            double k = Math.Pow(1.0 + d->scaleFactor * 1e-6, dir), rx = dir * d->rotX, ry = dir * d->rotY, rz = dir * d->rotZ;
            // Small-angle position-vector rotation matrix [1 −rz ry; rz 1 −rx; −ry rx 1],
            // multiplied by the scale.
            double x1 = k * (x - rz * y + ry * z), y1 = k * (rz * x + y - rx * z), z1 = k * (-ry * x + rx * y + z);
            x = x1;
            y = y1;
            z = z1;
            if (dir > 0.0)
            {
                x += d->deltaX;
                y += d->deltaY;
                z += d->deltaZ;
            }
        }

        /// <summary>
        /// Latitude and longitude to x, y in metres from the projection origin, or back
        /// (inverse), with the grid's algorithm on ellipsoid el.
        /// </summary>
        private unsafe void m_project(gtGrid* g, gtEllipsoid* el, ref double lat, ref double lon,
                                      ref double x, ref double y, bool inverse)
        {
            // ep2 is the second eccentricity squared, e²/(1 − e²).
            double a = el->semiMajorAxis, e2 = el->e2, e = Math.Sqrt(e2), ep2 = e2 / (1.0 - e2);
            double k0 = g->scaleFactor, lat0 = g->latitude_of_origin, lon0 = g->longitude_of_origin;
            // The longitude difference is wrapped into ±π, so a point at 179° on a −177° meridian
            // gives −4°, not 356°.
            double dl = Math.IEEERemainder(lon - lon0, 6.283185307179586);
            double s, c, t, C, n, A;

            if (g->algorithm == 1)
            {
                if (!inverse)
                {
                    s = Math.Sin(lat);
                    c = Math.Cos(lat);
                    t = s * s / (c * c);
                    C = ep2 * c * c;
                    n = a / Math.Sqrt(1.0 - e2 * s * s);
                    A = dl * c;
                    // Forward transverse Mercator by series in A = Δλ·cos φ, truncated at A⁵ for x
                    // and A⁶ for y, so accuracy falls off away from the central meridian.
                    x = k0 * n * (A + (1.0 - t + C) * A * A * A / 6.0
                        + (5.0 - 18.0 * t + t * t + 72.0 * C - 58.0 * ep2) * Math.Pow(A, 5) / 120.0);
                    // Northing is measured from the origin latitude as the meridian arc to lat
                    // minus the arc to lat0; for UTM, with lat0 = 0, it counts from the equator.
                    y = k0 * (m_transverse_M(lat, e2, a) - m_transverse_M(lat0, e2, a) + n * Math.Tan(lat) * (A * A / 2.0
                        + (5.0 - t + 9.0 * C + 4.0 * C * C) * Math.Pow(A, 4) / 24.0
                        + (61.0 - 58.0 * t + t * t + 600.0 * C - 330.0 * ep2) * Math.Pow(A, 6) / 720.0));
                    return;
                }
                // Inverse: the footpoint latitude p comes from mu by a series in e1 and is then
                // corrected by series in D = x/(n k0).
                double e1 = (1.0 - Math.Sqrt(1.0 - e2)) / (1.0 + Math.Sqrt(1.0 - e2));
                double mu = (m_transverse_M(lat0, e2, a) + y / k0) / (a * (1.0 - e2 / 4.0 - 3.0 * e2 * e2 / 64.0 - 5.0 * e2 * e2 * e2 / 256.0));
                double p = mu + (1.5 * e1 - 27.0 * Math.Pow(e1, 3) / 32.0) * Math.Sin(2.0 * mu)
                    + (21.0 * e1 * e1 / 16.0 - 55.0 * Math.Pow(e1, 4) / 32.0) * Math.Sin(4.0 * mu)
                    + 151.0 * Math.Pow(e1, 3) / 96.0 * Math.Sin(6.0 * mu) + 1097.0 * Math.Pow(e1, 4) / 512.0 * Math.Sin(8.0 * mu);
                s = Math.Sin(p);
                c = Math.Cos(p);
                t = s * s / (c * c);
                C = ep2 * c * c;
                n = a / Math.Sqrt(1.0 - e2 * s * s);
                double r = a * (1.0 - e2) / Math.Pow(1.0 - e2 * s * s, 1.5), D = x / (n * k0);
                lat = p - n * Math.Tan(p) / r * (D * D / 2.0
                    - (5.0 + 3.0 * t + 10.0 * C - 4.0 * C * C - 9.0 * ep2) * Math.Pow(D, 4) / 24.0
                    + (61.0 + 90.0 * t + 298.0 * C + 45.0 * t * t - 252.0 * ep2 - 3.0 * C * C) * Math.Pow(D, 6) / 720.0);
                // The longitude is not wrapped here; gtPosition's m_set_long_dms later brings it
                // into ±π.
                lon = lon0 + (D - (1.0 + 2.0 * t + C) * D * D * D / 6.0
                    + (5.0 - 2.0 * C + 28.0 * t - 3.0 * C * C + 8.0 * ep2 + 24.0 * t * t) * Math.Pow(D, 5) / 120.0) / c;
            }
            else if (g->algorithm == 2)
            {
                // Cone constant n from the two standard parallels. Equal parallels, as in zone
                // 5300 with −14.16 twice, use n = sin φ1 instead, which avoids 0/0.
                double sp1 = g->latitude_sp1, sp2 = g->latitude_sp2, m1 = m_lambert_m(sp1, e2), t1 = m_lambert_t(sp1, e);
                n = (sp1 == sp2) ? Math.Sin(sp1) : (Math.Log(m1) - Math.Log(m_lambert_m(sp2, e2))) / (Math.Log(t1) - Math.Log(m_lambert_t(sp2, e)));
                // rho0 is the cone radius at the origin latitude, and y is measured from it.
                double f = a * m1 / (n * Math.Pow(t1, n)), rho0 = f * Math.Pow(m_lambert_t(lat0, e), n), rho;
                if (!inverse)
                {
                    // Forward: the radius comes from the latitude and the angle is n·Δλ around the
                    // apex.
                    rho = f * Math.Pow(m_lambert_t(lat, e), n);
                    x = rho * Math.Sin(n * dl);
                    y = rho0 - rho * Math.Cos(n * dl);
                    return;
                }
                // Inverse: the radius takes the sign of n, so a southern cone with n < 0
                // round-trips. The latitude comes from t = (rho/f)^(1/n) through m_lat_from_t.
                rho = Math.Sign(n) * Math.Sqrt(x * x + (rho0 - y) * (rho0 - y));
                lat = m_lat_from_t(Math.Pow(rho / f, 1.0 / n), e);
                lon = lon0 + Math.Atan2(Math.Sign(n) * x, Math.Sign(n) * (rho0 - y)) / n;
            }
            else
            {
                // Hotine oblique Mercator, natural origin (EPSG variant A), the skew and rectified
                // grids at the same angle.
                s = Math.Sin(lat0);
                // Constants for an oblique Mercator centred at lat0. In the tables only zone 5001
                // uses it; its azimuth −36.52116315 becomes −36.86990° through m_dms_rads.
                c = Math.Cos(lat0);
                double B = Math.Sqrt(1.0 + e2 * Math.Pow(c, 4) / (1.0 - e2));
                double AA = a * B * k0 * Math.Sqrt(1.0 - e2) / (1.0 - e2 * s * s);
                double D = B * Math.Sqrt(1.0 - e2) / (c * Math.Sqrt(1.0 - e2 * s * s));
                // Math.Max stops a D that rounds just below 1 from taking the square root of a
                // negative number; the sign of lat0 selects the hemisphere's branch.
                double F = D + Math.Sign(lat0) * Math.Sqrt(Math.Max(D * D - 1.0, 0.0));
                double H = F * Math.Pow(m_lambert_t(lat0, e), B), g0 = Math.Asin(Math.Sin(g->azimuth) / D);
                double l0 = lon0 - Math.Asin((F - 1.0 / F) / 2.0 * Math.Tan(g0)) / B, gc = g->azimuth, Q, S, T, V, U, u, v;
                if (!inverse)
                {
                    Q = H / Math.Pow(m_lambert_t(lat, e), B);
                    S = (Q - 1.0 / Q) / 2.0;
                    T = (Q + 1.0 / Q) / 2.0;
                    dl = Math.IEEERemainder(lon - l0, 6.283185307179586);
                    V = Math.Sin(B * dl);
                    U = (-V * Math.Cos(g0) + S * Math.Sin(g0)) / T;
                    v = AA * Math.Log((1.0 - U) / (1.0 + U)) / (2.0 * B);
                    u = AA * Math.Atan2(S * Math.Cos(g0) + V * Math.Sin(g0), Math.Cos(B * dl)) / B;
                    // The skew u and v are rotated by the azimuth into grid x (east) and y
                    // (north).
                    x = v * Math.Cos(gc) + u * Math.Sin(gc);
                    y = u * Math.Cos(gc) - v * Math.Sin(gc);
                    return;
                }
                // The inverse rotates back to v and u, then runs the forward steps in reverse.
                v = x * Math.Cos(gc) - y * Math.Sin(gc);
                u = y * Math.Cos(gc) + x * Math.Sin(gc);
                Q = Math.Exp(-B * v / AA);
                S = (Q - 1.0 / Q) / 2.0;
                T = (Q + 1.0 / Q) / 2.0;
                V = Math.Sin(B * u / AA);
                U = (V * Math.Cos(g0) + S * Math.Sin(g0)) / T;
                lat = m_lat_from_t(Math.Pow(H / Math.Sqrt((1.0 + U) / (1.0 - U)), 1.0 / B), e);
                lon = l0 - Math.Atan2(S * Math.Cos(g0) - V * Math.Sin(g0), Math.Cos(B * u / AA)) / B;
            }
        }

        /// <summary>
        /// The latitude whose m_lambert_t is t, by iteration.
        /// </summary>
        private double m_lat_from_t(double t, double e)
        {
            // Spherical first guess, then 15 fixed rounds of φ = π/2 − 2·atan(t·((1 − e sin φ)/(1
            // + e sin φ))^(e/2)), the inverse of m_lambert_t. With e = 0 the guess is already
            // exact.
            double lat = 1.5707963267948966 - 2.0 * Math.Atan(t);
            for (int i = 0; i < 15; i++)
            {
                double es = e * Math.Sin(lat);
                lat = 1.5707963267948966 - 2.0 * Math.Atan(t * Math.Pow((1.0 - es) / (1.0 + es), e / 2.0));
            }
            return lat;
        }

        /// <summary>
        /// Copies values but builds new custom datum and grid objects, so the copy shares no
        /// references with the source; the ones held before are released. The cached zone string
        /// is released and m_last_zone_num is reset to -1, forcing it to be rebuilt.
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
            // The string cached for the old zone may not match the copied zoneNum, so it is
            // dropped.
            if (m_zone_str != null && m_zone_str.ReleaseObject() == 0)
                m_zone_str.__dtor();
            m_zone_str = null;
            m_last_zone_num = -1;

            gtCustomDatum custom_datum;
            // A new datum object, so later edits to either side's datum do not reach the other.
            if (p_datum_calc.m_custom_datum != null)
                custom_datum = new gtCustomDatum(p_datum_calc.m_custom_datum);
            else
                custom_datum = null;
            if (m_custom_datum != null && m_custom_datum.ReleaseObject() == 0)
                m_custom_datum.__dtor();
            m_custom_datum = custom_datum;

            gtCustomGrid custom_grid;
            if (p_datum_calc.m_custom_grid != null)
                custom_grid = new gtCustomGrid(p_datum_calc.m_custom_grid);
            else
                custom_grid = null;
            if (m_custom_grid != null && m_custom_grid.ReleaseObject() == 0)
                m_custom_grid.__dtor();
            m_custom_grid = custom_grid;
        }

        public gtCustomGrid GetCustomGrid()
        {
            // Created lazily with gtCustomGrid's defaults (datum 1). Unlike SetCustomGrid, this
            // does not select grid 52.
            if (m_custom_grid == null)
                m_custom_grid = new gtCustomGrid();
            if (m_custom_grid != null)
                m_custom_grid.AddReference();
            return m_custom_grid;
        }

        public void SetCustomGrid(gtCustomGrid v)
        {
            // Referencing v before releasing the old grid keeps v alive when it is the grid
            // already held.
            if (v != null)
                v.AddReference();
            if (m_custom_grid != null)
            {
                if (m_custom_grid.ReleaseObject() == 0)
                    m_custom_grid.__dtor();
                m_custom_grid = null;
            }
            m_custom_grid = v;
            // Storing a grid, even a null one, selects grid 52; a null grid then fails in
            // m_get_grid with an invalid argument.
            gridInx = 52;
        }

        public gtCustomDatum GetCustomDatum()
        {
            // Created lazily; datumInx is not changed.
            if (m_custom_datum == null)
                m_custom_datum = new gtCustomDatum();
            if (m_custom_datum != null)
                m_custom_datum.AddReference();
            return m_custom_datum;
        }

        /// <summary>
        /// Only stores the datum and sets 28; no coordinates are shifted. ChangeDatum performs the
        /// shift before calling this.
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

        private double m_lambert_t(double lat, double e)
        {
            double x1n;
            double sinlat = System.Math.Sin(lat);
            x1n = System.Math.Pow((1 - sinlat * e) / (sinlat * e + 1), (e * 0.5));
            // t = tan(π/4 − φ/2) / ((1 − e sin φ)/(1 + e sin φ))^(e/2). It is 1 at the equator and
            // falls toward 0 at the north pole.
            return System.Math.Tan(0.7853981633974483 - (lat * 0.5)) / x1n;
        }

        private double m_transverse_M(double lat, double e2, double a)
        {
            double e4 = e2 * e2;
            double e6 = e4 * e2;
            double ef2;
            double s4lat, s6lat;
            s4lat = System.Math.Sin(lat * 4);
            s6lat = System.Math.Sin(lat * 6);
            ef2 = e6 * 4.39453125E-2;

            // Meridian arc length from the equator to lat, a series in e², e⁴ and e⁶ times a. It
            // is 0 at the equator and odd in lat, so southern latitudes give negative arcs.
            return ((1 - e2 * 2.5E-1 - e4 * 4.6875E-2 - e6 * 1.953125E-2) * lat
                    - System.Math.Sin(lat * 2.0) * (e4 * 9.375E-2 + e2 * 3.75E-1 + ef2)
                    + (e4 * 5.859375E-2 + ef2) * s4lat
                    - e6 * 1.1393229166666666E-2 * s6lat) * a;
        }

        private double m_lambert_m(double lat, double e2)
        {
            double smlat = System.Math.Sin(lat);
            double m1n = System.Math.Sqrt(1 - smlat * smlat * e2);
            // m = cos φ / √(1 − e² sin²φ), which is 1 at the equator and 0 at the poles.
            return System.Math.Cos(lat) / m1n;
        }

        private unsafe void m_from_custom_datum(gtCustomDatum custom_datum,
                                        gtEllipsoid* ellipsoid, gtDatum* datum)
        {
            // Custom rotations are fetched in radians and need no arc-second conversion. The scale
            // is passed through unchanged, and m_helmert treats it as ppm.
            datum->deltaX = custom_datum.GetDeltaX();
            datum->deltaY = custom_datum.GetDeltaY();
            datum->deltaZ = custom_datum.GetDeltaZ();
            datum->rotX = custom_datum.GetRotXRads();
            datum->rotY = custom_datum.GetRotYRads();
            datum->rotZ = custom_datum.GetRotZRads();
            datum->scaleFactor = custom_datum.GetScaleFactor();
            // A zero or negative axis from the custom datum makes m_get_datum report an unknown
            // datum.
            ellipsoid->e2 = custom_datum.GetE2();
            ellipsoid->semiMajorAxis = custom_datum.GetSemiMajorAxis();
        }

        private unsafe void m_from_custom_grid(gtCustomGrid custom_grid, gtGrid* grid)
        {
            // The int algorithm is narrowed to short, and m_get_grid then accepts only 1 and 2.
            // azimuth and unit are not touched here.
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
