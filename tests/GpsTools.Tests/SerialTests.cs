/*
 * Drives NmeaParser's serial-port handling with no hardware: each port number is mapped through a
 * GPSTOOLS_COM environment variable to a temporary file that the parser reads sentences from and
 * writes data to. Status and sentence events arrive asynchronously, so the tests poll with
 * NmeaTests.WaitFor. The second test checks the error codes for a missing port and a busy port.
 */
using System;
using System.IO;
using System.Threading;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    public class SerialTests
    {
        static string PortPath(int port, string content)
        {
            // The Guid keeps runs from sharing a file; the environment variable is process-wide,
            // so each test uses its own port numbers.
            string path = Path.Combine(Path.GetTempPath(), "gpstools-com" + port + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, content);
            Environment.SetEnvironmentVariable("GPSTOOLS_COM" + port, path);
            return path;
        }

        [Fact]
        public void SentencesFromThePortArriveAndWrittenDataReachesIt()
        {
            string path = PortPath(7, NmeaTests.Rmc);
            using (NmeaParser parser = new NmeaParser())
            {
                NmeaRMC rmc = null;
                int statuses = 0;
                ComStatus status = null;
                parser.RMC += r => rmc = r;
                // Interlocked is used because the handler may run on another thread than the test.
                parser.OnComStatus += c => { status = c; Interlocked.Increment(ref statuses); };
                parser.ComPort = 7;
                parser.BaudRate = 9600;
                // Setting the port and baud rate raises a ComStatus even before the port is
                // enabled.
                Assert.True(NmeaTests.WaitFor(() => status != null && status.ComPort == 7 && status.BaudRate == 9600));
                parser.PortEnabled = true;

                GpsFix fix = parser.GetGpsFix(5000, 0);
                // 4807.038 minutes is 48 + 7.038 / 60 = 48.1173 degrees.
                Assert.Equal(48.1173, fix.Position.Latitude, 4);
                Assert.True(NmeaTests.WaitFor(() => rmc != null && status.ValidFix));
                Assert.True(status.ValidNmea);
                ComStatus now = parser.GetComStatus();
                Assert.Equal(new object[] { (short)7, 9600, true, true }, new object[] { now.ComPort, now.BaudRate, now.ValidNmea, now.ValidFix });

                parser.WriteData("$PSRF100,1,4800,8,1,0*0E\r\n");
                Assert.True(NmeaTests.WaitFor(() => File.ReadAllText(path).EndsWith("$PSRF100,1,4800,8,1,0*0E\r\n")));

                // A GGA fix quality of 0 marks no fix, so ValidFix drops while ValidNmea stays
                // true; this also shows that the parser keeps reading lines appended to the file.
                File.AppendAllText(path, "$GPGGA,123520,4807.038,S,01131.000,W,0,00,,,M,,M,,*57\r\n");
                Assert.True(NmeaTests.WaitFor(() => !status.ValidFix && status.ValidNmea));
                Assert.False(parser.GetComStatus().ValidFix);

                parser.PortEnabled = false;
                // Disabling the port clears ValidNmea, and the out-of-range baud rate and port 0
                // are rejected.
                Assert.False(parser.GetComStatus().ValidNmea);
                Assert.Throws<Exception>(() => parser.BaudRate = 1234);
                Assert.Throws<Exception>(() => parser.ComPort = 0);
            }
            File.Delete(path);
        }

        [Fact]
        public void AMissingOrBusyPortThrows()
        {
            // Clearing the variable leaves port 8 with no file, which gives code 2 on enable.
            Environment.SetEnvironmentVariable("GPSTOOLS_COM8", null);
            string path = PortPath(9, "");
            using (NmeaParser first = new NmeaParser())
            using (NmeaParser second = new NmeaParser())
            {
                first.ComPort = 8;
                Exception missing = Assert.Throws<Exception>(() => first.PortEnabled = true);
                Assert.StartsWith("[2] ", missing.Message);

                first.ComPort = 9;
                first.PortEnabled = true;
                // The port cannot be changed while enabled.
                Assert.Throws<Exception>(() => first.ComPort = 8);
                second.ComPort = 9;
                Exception busy = Assert.Throws<Exception>(() => second.PortEnabled = true);
                Assert.StartsWith("[5] ", busy.Message);
                first.PortEnabled = false;
                // This succeeds only because disabling the first parser released the file.
                second.PortEnabled = true;
            }
            File.Delete(path);
        }
    }
}
