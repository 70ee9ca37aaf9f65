// Reads the NMEA sentences of the file named on the command line with NmeaParser, prints each
// fix as latitude/longitude and as UTM, then shows the last fix on a Map, which closes itself
// once the map reports that it has drawn.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GpsToolsNET;
using GpsViewNET;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: GpsToolsExample <file of NMEA sentences>");
            return 2;
        }

        Position last = null;
        using (NmeaParser parser = new NmeaParser())
        {
            AutoResetEvent handled = new AutoResetEvent(false);
            parser.Generic += sentence => handled.Set();
            parser.OnGpsFix += fix =>
            {
                Position utm = fix.Position;
                utm.Grid = Grid.UTM;
                Console.WriteLine("fix: {0:F6} {1:F6}  UTM zone {2} E {3:F1} N {4:F1}",
                    utm.Latitude, utm.Longitude, utm.Zone, utm.Easting, utm.Northing);
                last = fix.Position;
            };
            foreach (string line in File.ReadAllLines(args[0]))
            {
                parser.Parse(line + "\r\n");
                handled.WaitOne(1000);
            }
        }   // Dispose lets the parser finish the last sentence
        if (last == null)
        {
            Console.WriteLine("no fix");
            return 1;
        }

        Form form = new Form { Text = "GpsToolsExample", Width = 400, Height = 300 };
        Map map = new Map { Dock = DockStyle.Fill };
        form.Controls.Add(map);
        map.OnDrawComplete += (sender, e) =>
        {
            Console.WriteLine("map drawn at {0:F6} {1:F6}", map.Position.Latitude, map.Position.Longitude);
            form.Close();
        };
        form.Shown += (sender, e) =>
        {
            map.Position = last;
            map.Update();
        };
        Application.Run(form);
        return 0;
    }
}
