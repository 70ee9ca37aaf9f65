/*
 * Tests of NmeaParser and NmeaSentence on fixed NMEA sentences: values carried by each event, the
 * blocking getters and their timeouts, checksum and event switches, event throttling, which thread
 * handlers run on, and building and rereading sentences. Parsing runs off the test thread, so each
 * test waits with WaitFor until a handler or getter shows the expected state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    [Collection("Forms")]
    public class NmeaTests
    {
        /// <summary>
        /// Latitude 4807.038 is 48° 7.038' = 48 + 7.038/60 = 48.1173; longitude 01131.000 E is 11 +
        /// 31/60 = 11.516667. Altitude is 545.4 m, and the geoid separation 46.9 follows it.
        /// </summary>
        internal const string Gga = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";
        /// <summary>
        /// 4916.45 N = 49.274167 and 12311.12 W = −(123 + 11.12/60) = −123.185333.
        /// </summary>
        internal const string Gll = "$GPGLL,4916.45,N,12311.12,W,225444,A*31\r\n";
        /// <summary>
        /// Speed 022.4 knots, course 084.4, magnetic variation 003.1 W.
        /// </summary>
        internal const string Rmc = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n";
        const string Vtg = "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48\r\n";
        /// <summary>
        /// Satellites 04, 05, 09, 12 and 24 are used for the fix; PDOP 2.5, HDOP 1.3, VDOP 2.1.
        /// </summary>
        const string Gsa = "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n";
        /// <summary>
        /// Two-part GSV listing eight satellites, four per sentence: 01, 02, 12, 14, then 04, 05,
        /// 09, 24.
        /// </summary>
        const string Gsv = "$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75\r\n"
                         + "$GPGSV,2,2,08,04,50,100,40,05,30,200,35,09,10,300,20,24,60,050,48*77\r\n";

        /// <summary>
        /// Pumps messages in 10 ms steps until done holds or ms pass, and returns the final check.
        /// The pumping also lets handlers marshalled to a form's thread run.
        /// </summary>
        internal static bool WaitFor(Func<bool> done, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        [Fact]
        public void EveryEventCarriesWhatItsSentenceSays()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                var seen = new List<string>();
                Position gga = null, gll = null;
                NmeaRMC rmc = null;
                GpsFix fix = null;
                Satellites satellites = null;
                Movement movement = null;
                Quality quality = null;
                ComStatus status = null;
                // Generic fires for every sentence, including the ones that also have their own
                // event, so the list records all seven commands in input order.
                parser.Generic += s => { lock (seen) seen.Add(s.FullCommand); };
                parser.GGA += g => gga = g.Position;
                parser.GLL += g => { if (g.Valid) gll = g.Position; };
                parser.RMC += r => rmc = r;
                parser.OnGpsFix += f => fix = f;
                parser.OnSatellites += s => satellites = s;
                parser.OnMovement += m => movement = m;
                parser.OnQuality += q => quality = q;
                parser.OnComStatus += c => status = c;
                parser.Parse(Gga + Gll + Vtg + Gsa + Gsv + Rmc);

                // RMC comes last in the input; a fix of type 1 and the RMC arriving show the whole
                // batch has been handled.
                Assert.True(WaitFor(() => rmc != null && fix != null && fix.FixType == 1));
                Assert.Equal(new[] { "GPGGA", "GPGLL", "GPVTG", "GPGSA", "GPGSV", "GPGSV", "GPRMC" }, seen);
                Assert.Equal(48.1173, gga.Latitude, 4);
                Assert.Equal(11.516667, gga.Longitude, 5);
                Assert.Equal(545.4, gga.Altitude(0), 3);
                // Altitude(1) adds the geoid separation: 545.4 + 46.9 = 592.3.
                Assert.Equal(592.3, gga.Altitude(1), 3);
                Assert.Equal(49.274167, gll.Latitude, 5);
                Assert.Equal(-123.185333, gll.Longitude, 5);
                Assert.True(rmc.Valid);
                Assert.Equal(48.1173, rmc.Position.Latitude, 4);
                Assert.Equal(11.516667, rmc.Position.Longitude, 5);
                // GroundSpeed(2) converts knots to km/h: 22.4 × 1.852.
                Assert.Equal(22.4 * 1.852, rmc.GroundSpeed(2), 2);
                Assert.Equal(84.4, rmc.Heading);
                // A westerly variation comes out negative.
                Assert.Equal(-3.1, rmc.MagneticVariation);
                Assert.Equal(48.1173, fix.Position.Latitude, 4);
                Assert.Equal(84.4, movement.Heading);
                Assert.Equal(22.4, movement.Speed(0), 6);
                Assert.Equal(2.5, quality.PDOP);
                Assert.Equal(1.3, quality.HDOP);
                Assert.Equal(2.1, quality.VDOP);
                Assert.Equal(8, satellites.Count);
                Satellite first = satellites.Item(1), fourth = satellites.Item(4), fifth = satellites.Item(5);
                // Item is 1-based in GSV order: item 1 is satellite 1, which the GSA does not list
                // as used.
                Assert.Equal(new short[] { 1, 40, 83, 46 }, new[] { first.ID, first.Elevation, first.Azimuth, first.SNR });
                Assert.False(first.UsedForFix);
                Assert.Equal(14, fourth.ID);
                // Item 5 is satellite 04 from the second GSV, which the GSA lists as used.
                Assert.True(fifth.UsedForFix);
                // Only eight satellites exist, so index 9 throws.
                Assert.Throws<Exception>(() => satellites.Item(9));
                Assert.True(status.ValidNmea);
                Assert.True(status.ValidFix);
            }
        }

        [Fact]
        public void GettersHandOutTheLatestAndTimeOutToNull()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                // Before any input, each getter returns null once its wait ends, and the status
                // shows no valid NMEA yet.
                Assert.Null(parser.GetGpsFix(100, 0));
                Assert.Null(parser.GetSatellites(0));
                Assert.Null(parser.GetMovement(0));
                Assert.Null(parser.GetQuality(0));
                Assert.False(parser.GetComStatus().ValidNmea);

                // The datum chosen here is carried on the fixes that follow.
                parser.GpsDatum = Datum.NAD_27;
                parser.Parse(Gll + Gga + Vtg + Gsa + Gsv);
                // The first argument is the wait in ms; the second picks the fix type, and the
                // returned fix carries that same type.
                GpsFix fix = parser.GetGpsFix(5000, 2);
                Assert.Equal(2, fix.FixType);
                Assert.Equal(Datum.NAD_27, fix.Position.Datum);
                Assert.Equal(48.1173, fix.Position.Latitude, 4);
                Assert.Equal(3, parser.GetGpsFix(5000, 3).FixType);
                // Type 1 has nothing yet for this input, so a zero wait returns null.
                Assert.Null(parser.GetGpsFix(0, 1));
                // The VTG fields: Speed(0) is its 5.5 knots and Speed(2) about 10.2 km/h (5.5 ×
                // 1.852 = 10.186).
                Assert.Equal(5.5, parser.GetMovement(5000).Speed(0));
                Assert.Equal(10.19, parser.GetMovement(0).Speed(2), 1);
                Assert.Equal(1.3, parser.GetQuality(5000).HDOP);
                Assert.Equal(8, parser.GetSatellites(5000).Count);
                Assert.True(parser.GetComStatus().ValidFix);
                // Fix type 7 is outside the accepted range and throws.
                Assert.Throws<Exception>(() => parser.GetGpsFix(0, 7));

                // an invalid fix is no fix: the latest stays, ValidFix turns false
                parser.Parse("$GPGGA,123520,4807.038,S,01131.000,W,0,00,,,M,,M,,*57\r\n");
                Assert.True(WaitFor(() => !parser.GetComStatus().ValidFix));
                // The southern/western coordinates of the rejected sentence are not taken; the
                // stored fix still has 48.1173.
                Assert.Equal(48.1173, parser.GetGpsFix(0, 2).Position.Latitude, 4);
            }
        }

        [Fact]
        public void ChecksumAndEventSwitchesDecideWhatIsRaised()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                int generic = 0, gga = 0;
                parser.Generic += s => Interlocked.Increment(ref generic);
                parser.GGA += g => Interlocked.Increment(ref gga);

                // A checksum that does not match drops the sentence with no event at all.
                parser.Parse(Gga.Replace("*47", "*48"));                  // bad checksum
                parser.Parse("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,\r\n");
                // A sentence with no checksum is accepted while checksums are optional: one GGA
                // and one Generic.
                Assert.True(WaitFor(() => gga == 1));                    // no checksum: taken
                parser.ChecksumMandatory = true;
                // Once ChecksumMandatory is set, the same sentence is dropped.
                parser.Parse("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,\r\n");
                parser.AllEventsGeneric = true;
                // With AllEventsGeneric, a valid GGA raises only Generic (count 2), and GGA stays
                // at 1.
                parser.Parse(Gga);
                Assert.True(WaitFor(() => generic == 2));
                parser.NoEvents = true;
                // NoEvents suppresses every event, whatever AllEventsGeneric says; the sleep gives
                // late events time to show up before the final counts.
                parser.Parse(Gga);
                parser.AllEventsGeneric = false;
                parser.Parse(Gga);
                Thread.Sleep(300);
                Assert.Equal(2, generic);
                Assert.Equal(1, gga);
            }
        }

        [Fact]
        public void EventIntervalHoldsAnEventBack()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                int gga = 0, generic = 0;
                parser.GGA += g => Interlocked.Increment(ref gga);
                parser.Generic += g => Interlocked.Increment(ref generic);
                // With a 60000 ms interval, only the first of three GGA sentences raises GGA,
                // while Generic still fires for all three.
                parser.EventInterval(60000, 2);
                parser.Parse(Gga + Gga + Gga);
                Assert.True(WaitFor(() => generic == 3));
                Assert.Equal(1, gga);
                // The arguments (10, 10) are refused with an exception.
                Assert.Throws<Exception>(() => parser.EventInterval(10, 10));
            }
        }

        [Fact]
        public void WithAParentEventsRunOnTheControlsThread()
        {
            using (Form form = new Form())
            using (NmeaParser parser = new NmeaParser())
            {
                form.Show();
                int thread = -1;
                // With a Parent set, handlers run on that control's thread, here the test thread,
                // which WaitFor pumps. With Parent cleared they run on some other thread.
                parser.Parent = form;
                parser.RMC += r => thread = Thread.CurrentThread.ManagedThreadId;
                parser.Parse(Rmc);
                Assert.True(WaitFor(() => thread != -1));
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);

                parser.Parent = null;
                thread = -1;
                parser.Parse(Rmc);
                Assert.True(WaitFor(() => thread != -1));
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
            }
        }

        [Fact]
        public void SentenceIsBuiltFromFieldsAndReadBack()
        {
            NmeaSentence read = new NmeaSentence();
            read.Sentence = Rmc.TrimEnd();
            Assert.Equal("RMC", read.Command);
            Assert.Equal("GPRMC", read.FullCommand);
            // Fields are counted after the command and numbered from 1: field 2 is the status "A",
            // field 11 the last one, and field 12 does not exist.
            Assert.Equal(11, read.FieldsCount);
            Assert.Equal("A", read.Fields(2));
            Assert.Equal("W", read.Fields(11));
            Assert.Null(read.Fields(12));
            // Reading back gives the input text unchanged, checksum included.
            Assert.Equal(Rmc.TrimEnd(), read.Sentence);

            NmeaSentence built = new NmeaSentence();
            built.FullCommand = "GPGLL";
            built.SetField(1, "4916.45");
            built.SetField(2, "N");
            built.SetField(3, "12311.12");
            built.SetField(4, "W");
            built.SetField(5, "225444");
            built.SetField(6, "A");
            // Setting the command and fields yields the complete sentence with its checksum
            // appended, equal to the GLL constant.
            Assert.Equal(Gll.TrimEnd(), built.Sentence);
            Assert.Equal("GLL", built.Command);

            read.SetField(2, "V");
            // Changing a field rebuilds the sentence and recomputes the checksum.
            Assert.Equal("$GPRMC,123519,V,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*7D", read.Sentence);
        }
    }
}
