using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
    // Positions cross to the map library (GpsViewNET's Map) as its position records, which hold a
    // WGS 84 latitude and longitude. Whoever is given a record takes it over and deletes it.
    public partial class Position
    {
        [DllImport("GpsLibCE", EntryPoint = "Position_New")]
        static extern int Position_New(double latitude, double longitude);
        [DllImport("GpsLibCE", EntryPoint = "Position_Get")]
        static extern void Position_Get(int handle, ref double latitude, ref double longitude);
        [DllImport("GpsLibCE", EntryPoint = "Position_Delete")]
        static extern void Position_Delete(int handle);

        /// <summary>
        /// A WGS 84 position from the map library's record, which is deleted once read.
        /// </summary>
        internal Position(int handle) : this()
        {
            double latitude = 0, longitude = 0;
            Position_Get(handle, ref latitude, ref longitude);
            Position_Delete(handle);
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary>
        /// A new record of the map library holding this position in WGS 84; the call it is
        /// given to deletes it.
        /// </summary>
        internal int Handle
        {
            get
            {
                Position wgs84 = this;
                if (this.Datum != Datum.WGS_84)
                {
                    wgs84 = this.Copy();
                    wgs84.Datum = Datum.WGS_84;
                }
                return Position_New(wgs84.Latitude, wgs84.Longitude);
            }
        }
    }
}
