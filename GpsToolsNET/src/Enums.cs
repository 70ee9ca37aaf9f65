namespace GpsToolsNET
{
    //! The datums a position can refer to: 1..27 built in, 28 the custom datum (CustomDatum)
    public enum Datum
    {
        WGS_84 = 1,
        WGS_72 = 2,
        NAD_27 = 3,
        NAD_83 = 4,
        ED_50 = 5,
        OSGB_36 = 6,
        TOKYO = 7,
        AGD_66 = 8,
        AGD_84 = 9,
        NZGD_49 = 10,
        SAD_69 = 11,
        ARC_1950 = 12,
        ADINDAN = 13,
        CAPE = 14,
        INDIAN_1975 = 15,
        IRELAND_1965 = 16,
        HONG_KONG_1963 = 17,
        PULKOVO_1942 = 18,
        NAD_27_CANADA = 19,
        NAD_27_ALASKA = 20,
        ED_79 = 21,
        CH_1903 = 22,
        KERTAU_1948 = 23,
        TIMBALAI_1948 = 24,
        QORNOQ = 25,
        PSAD_56 = 26,
        OLD_HAWAIIAN = 27,
        CUSTOM_DATUM = 28
    }

    //! The grids a position can be projected on
    public enum Grid
    {
        NONE = 0,           // plain latitude and longitude
        UTM = 1,            // Universal Transverse Mercator, zones 1..60
        SPCS27 = 30,        // State Plane Coordinate System of 1927, NAD 27, US survey feet
        SPCS83 = 31,        // State Plane Coordinate System of 1983, NAD 83, metres
        CUSTOM_GRID = 52    // the grid set with CustomGrid
    }

    //! The projections a custom grid can use
    public enum Algorithm
    {
        TRANSVERSE_MERCATOR = 1,
        LAMBERT_CONFORMAL_CONIC = 2
    }

    //! How Distance, Bearing and Move measure
    public enum DistanceMethod
    {
        GREAT_CIRCLE = 1,
        RHUMB_LINE = 2,
        PROJECTION = 3
    }
}
