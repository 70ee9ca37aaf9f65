/*
 * Checks Position's conversions between latitude/longitude, grid coordinates, datums, distances
 * and text forms against published worked examples, and checks that the round trips come back to
 * the starting values. Two helpers build positions either from geographic coordinates or from a
 * grid, zone, easting and northing. Each test then changes Datum, Grid, Zone or the custom
 * definitions and reads the derived values, so it relies on Position recomputing them after each
 * change. The last test expects each bad argument to throw a plain Exception with a bracketed code
 * and to leave the stored latitude unchanged.
 */
using System;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    public class PositionTests
    {
        /// <summary>
        /// Sets the datum before latitude and longitude so they are taken in that datum, and sets a
        /// zero altitude so the datum-shift test can read a known starting height back with
        /// Altitude(1).
        /// </summary>
        static Position At(Datum datum, double lat, double lon)
        {
            Position p = new Position { Datum = datum };
            p.Latitude = lat;
            p.Longitude = lon;
            p.SetAltitude(0.0, 1);
            return p;
        }

        static Position FromGrid(Datum datum, Grid grid, string zone, double e, double n)
        {
            // Datum, grid and zone are set before easting and northing so the grid values are read
            // in that zone; the tests then read latitude and longitude as the inverse projection.
            Position p = new Position { Datum = datum, Grid = grid, Zone = zone };
            p.Easting = e;
            p.Northing = n;
            return p;
        }

        [Fact]
        public void UtmMatchesSnyderExampleBothWaysAndInTheSouth()
        {
            // USGS Professional Paper 1395 (Snyder), transverse Mercator on Clarke 1866: 40.5 N 73.5 W,
            // zone 18: x = 127106.5 (+500000), y = 4484124.4.
            Position p = At(Datum.NAD_27, 40.5, -73.5);
            // With no zone given, the zone comes from the longitude: floor((-73.5 + 180) / 6) + 1
            // = 17 + 1 = 18.
            p.Grid = Grid.UTM;
            Assert.Equal("18", p.Zone);
            Assert.Equal(627106.5, p.Easting, 1);
            Assert.Equal(4484124.4, p.Northing, 1);
            // The inverse takes the hemisphere of the latitude held.
            Position q = At(Datum.NAD_27, 1.0, 0.0);
            q.Grid = Grid.UTM;
            // The zone is set explicitly because longitude 0 would otherwise select zone 31.
            q.Zone = "18";
            q.Easting = 627106.5;
            q.Northing = 4484124.4;
            Assert.Equal(40.5, q.Latitude, 5);
            Assert.Equal(-73.5, q.Longitude, 5);

            // South of the equator the northing carries 10 000 000 m; a fixed zone projects there.
            p = At(Datum.WGS_84, -33.9, 10.0);
            // Longitude 10 E gives zone 32 (central meridian 9 E), so the point lies east of it
            // and the easting is above 500000.
            p.Grid = Grid.UTM;
            Assert.Equal(592457.694, p.Easting, 2);
            Assert.Equal(6248481.692, p.Northing, 2);
            // Moving 1 km east barely changes the latitude, and the position stays in the southern
            // hemisphere.
            p.Easting += 1000.0;
            Assert.Equal(-33.9, p.Latitude, 3);
            // Forcing zone 33 (central meridian 15 E) on a point near 10 E projects it about 460
            // km west of that meridian, so the easting drops below 100000 instead of the zone
            // being chosen again.
            p.Zone = "33";
            Assert.True(p.Easting < 100000.0);
        }

        [Fact]
        public void StatePlaneMatchesEpsgTexasExampleAndWorksInItsOwnDatum()
        {
            // EPSG Guidance Note 7-2, Lambert conic conformal (2SP): NAD27 / Texas South Central.
            Position p = At(Datum.NAD_27, 28.5, -96.0);
            p.Grid = Grid.SPCS27;
            p.Zone = "4204";
            Assert.Equal(2963503.91, p.Easting, 2);
            Assert.Equal(254759.80, p.Northing, 2);
            Position q = FromGrid(Datum.NAD_27, Grid.SPCS27, "4204", 2963503.91, 254759.80);
            // Seven decimals of a degree is about 1 cm on the ground.
            Assert.Equal(28.5, q.Latitude, 7);
            Assert.Equal(-96.0, q.Longitude, 7);

            // SPCS 83 works on NAD 83 whatever datum the position is in.
            Position r = p.Copy();
            r.Datum = Datum.NAD_83;
            p.Grid = r.Grid = Grid.SPCS83;
            p.Zone = r.Zone = "4204";
            Assert.Equal(r.Easting, p.Easting, 3);
            Assert.Equal(r.Northing, p.Northing, 3);
            // The inverse gives back 28.5 in the position's own NAD 27 datum, not in NAD 83.
            Assert.Equal(28.5, FromGrid(Datum.NAD_27, Grid.SPCS83, "4204", p.Easting, p.Northing).Latitude, 7);
        }

        [Fact]
        public void DatumShiftMatchesEpsgWgs72ExampleAndReturns()
        {
            // EPSG Guidance Note 7-2, position vector transformation WGS 72 to WGS 84 at 55 N 4 E:
            // X = 3657660.78, Y = 255778.43, Z = 5201387.75, which is the latitude, longitude and
            // height below.
            Position p = At(Datum.WGS_72, 55.0, 4.0);
            // Changing Datum transforms the stored coordinates rather than relabelling them, and
            // the height rises from 0 to about 3.218 m.
            p.Datum = Datum.WGS_84;
            Assert.Equal(55.000024885, p.Latitude, 8);
            Assert.Equal(4.000153889, p.Longitude, 8);
            Assert.Equal(3.218, p.Altitude(1), 2);
            // Going back restores the coordinates to 1e-9 degrees and the height to 1e-4 m, so the
            // shift is reversible.
            p.Datum = Datum.WGS_72;
            Assert.Equal(55.0, p.Latitude, 9);
            Assert.Equal(4.0, p.Longitude, 9);
            Assert.Equal(0.0, p.Altitude(1), 4);

            // The same shift as a custom datum (rotations in seconds, scale in ppm).
            Position c = At(Datum.WGS_72, 55.0, 4.0);
            // c gets the WGS 84 ellipsoid with no shift, and w gets the WGS 72 ellipsoid with the
            // example's shift parameters; c ending at its starting 55 N 4 E shows that the custom
            // parameters reproduce the built-in shift.
            c.CustomDatum = new CustomDatum { SemiMajorAxis = 6378137.0, E2 = 0.00669437999014 };
            Position w = At(Datum.WGS_72, 55.0, 4.0);
            w.CustomDatum = new CustomDatum { SemiMajorAxis = 6378135.0, E2 = 0.006694317778, DeltaZ = 4.5, RotZ = 0.554, ScaleFactor = 0.219 };
            c.MakeSameDatum(w);
            Assert.Equal(55.0, c.Latitude, 9);
            Assert.Equal(4.0, c.Longitude, 9);
        }

        [Fact]
        public void CustomGridMatchesEpsgBritishNationalGrid()
        {
            // EPSG Guidance Note 7-2, transverse Mercator: OSGB 1936 / British National Grid.
            CustomGrid grid = new CustomGrid
            {
                Datum = Datum.OSGB_36, Algorithm = Algorithm.TRANSVERSE_MERCATOR, LatitudeOfOrigin = 49.0,
                LongitudeOfOrigin = -2.0, ScaleFactor = 0.9996012717, FalseEasting = 400000.0, FalseNorthing = -100000.0
            };
            Position p = At(Datum.OSGB_36, 50.5, 0.5);
            // The grid and the position share OSGB 36, so no datum shift is involved here; the
            // results match the example to 0.1 m.
            p.CustomGrid = grid;
            Assert.Equal(577274.99, p.Easting, 1);
            Assert.Equal(69740.50, p.Northing, 1);

            // A WGS 84 position goes through OSGB 36 there and back.
            Position w = p.Copy();
            w.Datum = Datum.WGS_84;
            // After w moves to WGS 84 its easting is unchanged to 1 mm, so the custom grid
            // projects in its own datum.
            Assert.Equal(p.Easting, w.Easting, 3);
            w.Easting = 500000.0;
            w.Northing = 100000.0;
            double lat = w.Latitude, lon = w.Longitude;
            // Overwriting the northing and then setting the saved latitude and longitude must
            // rebuild both grid values through the WGS 84 to OSGB 36 shift, to 1 cm.
            w.Northing = 0.0;
            w.Latitude = lat;
            w.Longitude = lon;
            Assert.Equal(500000.0, w.Easting, 2);
            Assert.Equal(100000.0, w.Northing, 2);
        }

        [Fact]
        public void DistanceBearingAndMoveAgreeForEachMethod()
        {
            // Aviation Formulary example LAX to JFK: great circle 0.623585 rad at 65.89 degrees,
            // rhumb line 0.629650 rad at 79.32 degrees.
            Position lax = new Position(), jfk = new Position();
            lax.SetLatitudeDMS(33, 57, 0, "N");
            lax.SetLongitudeDMS(118, 24, 0, "W");
            jfk.SetLatitudeDMS(40, 38, 0, "N");
            jfk.SetLongitudeDMS(73, 47, 0, "W");
            // Dividing by the 6371008.8 m radius turns metres into the example's angular distance
            // in radians, which shows that these methods use a sphere of that radius.
            Assert.Equal(0.623585, lax.Distance(jfk, DistanceMethod.GREAT_CIRCLE) / 6371008.8, 6);
            Assert.Equal(65.892, lax.Bearing(jfk, DistanceMethod.GREAT_CIRCLE), 3);
            Assert.Equal(0.629650, lax.Distance(jfk, DistanceMethod.RHUMB_LINE) / 6371008.8, 6);
            Assert.Equal(79.32, lax.Bearing(jfk, DistanceMethod.RHUMB_LINE), 2);

            Position a = At(Datum.WGS_84, 47.0, 11.9);
            // a needs a grid because PROJECTION moves fail on Grid.NONE, as the last test shows.
            a.Grid = Grid.UTM;
            foreach (DistanceMethod m in new[] { DistanceMethod.GREAT_CIRCLE, DistanceMethod.RHUMB_LINE, DistanceMethod.PROJECTION })
            {
                Position b = a.Copy();
                b.Move(25000.0, 120.0, m);
                b.Datum = Datum.ED_50;     // taken back to a's datum and grid to measure
                b.Grid = Grid.NONE;
                Assert.Equal(25000.0, a.Distance(b, m), 3);
                Assert.Equal(120.0, a.Bearing(b, m), 5);
            }
        }

        [Fact]
        public void DmsStringsAndComparisons()
        {
            Position p = new Position();
            p.SetLatitudeDMS(40, 30, 15.25, "S");
            p.SetLongitudeDMS(73, 5, 0, "W");
            Assert.Equal(-(40 + 30 / 60.0 + 15.25 / 3600.0), p.Latitude, 9);
            Assert.Equal("40\u00b030'15.250\"S", p.LatitudeString(0));
            Assert.Equal("73\u00b005'00.000\"W", p.LongitudeString(0));
            // Mode 1 gives degrees and decimal minutes with no hemisphere: 30'15.25" is
            // 30.2541667', printed as 4030.2542; longitude degrees are padded to three digits.
            Assert.Equal("4030.2542", p.LatitudeString(1));
            Assert.Equal("07305.0000", p.LongitudeString(1));
            p.LongitudeDMS(out short d, out short m, out double s, out string h);
            Assert.Equal(((short)73, (short)5, 0.0, "W"), (d, m, s, h));

            Position a = At(Datum.WGS_84, 47.0, 11.9);
            a.Grid = Grid.UTM;
            Position b = At(Datum.NAD_27, 47.0, 12.1);
            // a is WGS 84 on UTM and b is NAD 27 with no grid, so neither datum nor grid matches
            // before the Make calls.
            Assert.False(a.IsSameDatum(b) || a.IsSameGrid(b));
            int count = b.ModifiedCount;
            b.MakeSameDatum(a);
            b.MakeSameGrid(a);
            Assert.True(a.IsSameDatum(b) && a.IsSameGrid(b) && b.ModifiedCount > count);
            // MakeSameGrid copies a's zone: b's own 12.1 E would give zone 33, but a at 11.9 E is
            // in zone 32.
            Assert.Equal("32", b.Zone);
            Position c = b.Copy();
            // Copy is independent; changing c's grid leaves b on UTM.
            c.Grid = Grid.SPCS83;
            Assert.Equal(Grid.UTM, b.Grid);
            Assert.False(c.IsSameGrid(b));

            // A custom grid whose datum went back to a built-in one keeps its old custom datum.
            CustomDatum cd = new CustomDatum { SemiMajorAxis = 6378135.0, E2 = 0.006694317778 };
            Position own = a.Copy(), other = a.Copy();
            own.CustomGrid = new CustomGrid { Algorithm = Algorithm.TRANSVERSE_MERCATOR, CustomDatum = cd };
            other.CustomGrid = new CustomGrid { Algorithm = Algorithm.TRANSVERSE_MERCATOR, CustomDatum = cd, Datum = Datum.WGS_84 };
            // Both grids share cd, so IsSameGrid must be telling them apart by their Datum
            // setting.
            Assert.False(own.IsSameGrid(other));
        }

        [Fact]
        public void WrongArgumentsThrowTheCodesError()
        {
            Position p = At(Datum.WGS_84, 10.0, 10.0);
            // The lambdas share p and run in order; reading the easting depends on the previous
            // one having left p on SPCS83 with no accepted zone.
            Action[] wrong =
            {
                () => p.Latitude = 91.0,
                () => p.SetLatitudeDMS(91, 0, 0, "N"),
                () => p.LatitudeString(2),
                () => p.Altitude(2),
                () => p.Datum = (Datum)29,
                () => p.Datum = Datum.CUSTOM_DATUM,    // no custom datum set
                () => { p.Grid = Grid.UTM; p.Zone = "61"; },
                () => { p.Grid = Grid.SPCS83; p.Zone = "9999"; },
                () => { double e = p.Easting; },      // state plane without a zone
                () => p.Grid = (Grid)2,
                () => p.Distance(p.Copy(), 4),
                () => p.Bearing(null, DistanceMethod.GREAT_CIRCLE),
                () => { p.Grid = Grid.NONE; p.Move(1.0, 0.0, DistanceMethod.PROJECTION); },
                () => { p.CustomGrid = new CustomGrid(); double e = p.Easting; }   // no algorithm
            };
            foreach (Action a in wrong)
                Assert.StartsWith("[10003] ", Assert.Throws<Exception>(a).Message);
            // The first lambda's 91 was rejected, so the latitude from At is still in place.
            Assert.Equal(10.0, p.Latitude, 9);
        }
    }
}
