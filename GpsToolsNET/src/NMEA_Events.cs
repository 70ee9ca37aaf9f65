/*
 * Declares the public event delegates of NmeaParser and the internal callbacks that gtEngine's
 * m_dispatch calls with null as the first argument. It also gives the event wrappers their
 * members. Each wrapper holds one engine object from the callback. Each getter reads a value from
 * that object, then calls m_check_err, which hands the object's last error to RaiseErr, and only
 * then returns the value.
 */
namespace GpsToolsNET
{
    using System;

    // The events of NmeaParser and the callbacks gtEngine raises them through.
    public delegate void Generic(NmeaSentence Sentence);
    public delegate void GGA(NmeaGGA GGA);
    public delegate void GLL(NmeaGLL GLL);
    public delegate void RMC(NmeaRMC RMC);
    public delegate void OnGpsFix(GpsFix GpsFix);
    public delegate void OnSatellites(Satellites Satellites);
    public delegate void OnMovement(Movement Movement);
    public delegate void OnQuality(Quality Quality);
    public delegate void OnComStatus(ComStatus ComStatus);

    /// <summary>
    /// m_dispatch adds a reference to the object before it calls one of these, and the wrapper
    /// built from it keeps that reference.
    /// </summary>
    internal unsafe delegate void fpGeneric(void* dummy, gtNmeaSentence sentence);
    internal unsafe delegate void fpGGA(void* dummy, gtNmeaSentence sentence);
    internal unsafe delegate void fpGLL(void* dummy, gtNmeaSentence sentence);
    internal unsafe delegate void fpRMC(void* dummy, gtNmeaSentence sentence);
    internal unsafe delegate void fpGpsFix(void* dummy, gtGpsFix fix);
    internal unsafe delegate void fpSatellites(void* dummy, gtSatellites satellites);
    internal unsafe delegate void fpMovement(void* dummy, gtMovement movement);
    internal unsafe delegate void fpQuality(void* dummy, gtQuality quality);
    internal unsafe delegate void fpComStatus(void* dummy, gtComStatus status);

    public partial class NmeaGGA
    {
        private gtNmeaGGA m_pNmeaGGA;

        public Position Position
        {
            get
            {
                // The read comes before the error check, so a failed read is reported before a
                // Position is built from val.
                gtPosition val = this.m_pNmeaGGA.GetPosition();
                this.m_check_err();
                return new Position(val);
            }
        }

        /// <summary>
        /// No reference is added here; the wrapper keeps the one m_dispatch added before the
        /// callback.
        /// </summary>
        internal NmeaGGA(gtNmeaGGA val)
        {
            this.m_pNmeaGGA = val;
        }

        private void m_check_err() { this.m_pNmeaGGA.RaiseErr(); }
    }

    public partial class NmeaGLL
    {
        private gtNmeaGLL m_pNmeaGLL;

        public Position Position
        {
            get
            {
                gtPosition val = this.m_pNmeaGLL.GetPosition();
                this.m_check_err();
                return new Position(val);
            }
        }

        /// <summary>
        /// gtNmeaGLL sets this true only when field 6 starts with 'A'. A 'V' or an empty field
        /// gives false.
        /// </summary>
        public bool Valid
        {
            get
            {
                bool flag = this.m_pNmeaGLL.GetValid();
                this.m_check_err();
                return flag;
            }
        }

        internal NmeaGLL(gtNmeaGLL val)
        {
            this.m_pNmeaGLL = val;
        }

        private void m_check_err() { this.m_pNmeaGLL.RaiseErr(); }
    }

    public partial class Movement
    {
        private gtMovement m_pMovement;

        /// <summary>
        /// frm selects the unit: 0 knots, 1 m/s, 2 km/h, 3 mph.
        /// </summary>
        public double Speed(short frm)
        {
            // The engine stores speed in knots, so frm 0 returns the stored value and the other
            // units go through Module.ConvertSpeed.
            double num = this.m_pMovement.GetSpeed(frm);
            this.m_check_err();
            return num;
        }

        public double Heading
        {
            get
            {
                // Degrees, taken from RMC's heading or VTG field 1, whichever sentence arrived
                // last.
                double num = this.m_pMovement.GetHeading();
                this.m_check_err();
                return num;
            }
        }

        internal Movement(gtMovement val)
        {
            this.m_pMovement = val;
        }

        private void m_check_err() { this.m_pMovement.RaiseErr(); }
    }

    public partial class Satellite
    {
        private void m_check_err() { this.m_pSatellite.RaiseErr(); }
    }

    public partial class Satellites
    {
        private void m_check_err() { this.m_pSatellites.RaiseErr(); }
    }

    public partial class NmeaSentence
    {
        private void m_check_error() { this.m_pNmeaSentence.RaiseErr(); }
    }

    public partial class NmeaRMC
    {
        private void m_check_err() { this.m_pNmeaRMC.RaiseErr(); }
    }

    public partial class Quality
    {
        private void m_check_err() { this.m_pQuality.RaiseErr(); }
    }

    public partial class GpsFix
    {
        private void m_check_error() { this.m_pGpsFix.RaiseErr(); }
    }

    public partial class NmeaParser
    {
        private void m_check_err() { this.m_pEngine.RaiseErr(); }

        /// <summary>
        /// Guards members that must not run after the parser has been disposed.
        /// </summary>
        private void m_check_disposed()
        {
            if (this.m_disposed)
                throw new ObjectDisposedException("NmeaParser");
        }
    }
}
