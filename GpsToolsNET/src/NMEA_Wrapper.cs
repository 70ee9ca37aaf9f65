/*
 * Public classes of the library, each wrapping one internal gt object and forwarding every
 * property or method to it. After the inner call returns, each member runs the wrapper's error
 * check before handing back the result. NmeaParser owns a gtEngine and binds the engine's nine
 * callback slots to its own Callback methods. Each callback becomes a .NET event that carries a
 * new wrapper around the engine's object. The m_shutting_down flag, cleared by Parse and set by
 * PortEnabled = false, stops those callbacks from raising events. Configuration setters and Get
 * methods pass straight to the engine, and Dispose closes the engine and releases its reference.
 */
namespace GpsToolsNET
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    public partial class Satellite
    {
        /// <summary>
        /// The wrapped satellite, set only by the internal constructor, so a Satellite is always
        /// built by the library around an existing gtSatellite.
        /// </summary>
        private gtSatellite m_pSatellite;

        public short ID
        {
            get
            {
                // The satellite ID is the object's handle, which gtSatellite sets to the satellite's
                // number from the GSV sentence, so it fits a short.
                short i = (short)(this.m_pSatellite.GetHandle());
                this.m_check_err();
                return i;
            }
        }

        public short SNR
        {
            get
            {
                // As in every getter here, the value is read first and the error check runs after
                // it, so the check covers this read before the caller gets the value.
                short i = this.m_pSatellite.GetSNR();
                this.m_check_err();
                return i;
            }
        }

        public short Elevation
        {
            get
            {
                short i = this.m_pSatellite.GetElevation();
                this.m_check_err();
                return i;
            }
        }

        public short Azimuth
        {
            get
            {
                short i = this.m_pSatellite.GetAzimuth();
                this.m_check_err();
                return i;
            }
        }

        public bool UsedForFix
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool flag = this.m_pSatellite.GetUsedForFix();
                this.m_check_err();
                return flag;
            }
        }

        /// <summary>
        /// Wraps the given object as is, without adding a reference to it.
        /// </summary>
        internal Satellite(gtSatellite val)
        {
            this.m_pSatellite = val;
        }
    }

    public partial class Satellites
    {
        private gtSatellites m_pSatellites;

        public Satellite Item(short Index)
        {
            // Each call builds a new Satellite around what gtSatellites returns, so two calls with
            // the same Index give two distinct wrappers.
            gtSatellite val = this.m_pSatellites.Item(Index);
            this.m_check_err();
            return new Satellite(val);
        }

        public short Count
        {
            get
            {
                short i = this.m_pSatellites.GetCount();
                this.m_check_err();
                return i;
            }
        }

        internal Satellites(gtSatellites val)
        {
            this.m_pSatellites = val;
        }
    }

    public partial class NmeaSentence
    {
        /// <summary>
        /// Either created empty by the public constructor or handed in by the engine through the
        /// internal one.
        /// </summary>
        private gtNmeaSentence m_pNmeaSentence;

        internal NmeaSentence(gtNmeaSentence val)
        {
            this.m_pNmeaSentence = val;
        }

        /// <summary>
        /// An empty sentence to be filled through Command, SetField or Sentence.
        /// </summary>
        public NmeaSentence()
        {
            this.m_pNmeaSentence = new gtNmeaSentence();
        }

        public string Fields(short Index)
        {
            gtString val = this.m_pNmeaSentence.GetField(Index);
            this.m_check_error();
            // A null field from the inner sentence is passed on as null, not as an empty string.
            if (val != null)
            {
                return val.TString();
            }
            return null;
        }

        public void SetField(short Index, string Value)
        {
            // gtString turns a null Value into an empty string, so SetField(i, null) writes an
            // empty field.
            gtString val = new gtString(Value);
            this.m_pNmeaSentence.SetField(Index, val);
            this.m_check_error();
        }

        public short FieldsCount
        {
            get
            {
                short i = this.m_pNmeaSentence.GetCount();
                this.m_check_error();
                return i;
            }
        }

        public string Command
        {
            get
            {
                gtString val = this.m_pNmeaSentence.GetCmdStr();
                this.m_check_error();
                if (val != null)
                {
                    return val.TString();
                }
                return null;
            }
            set
            {
                // As with SetField, a null command is stored as an empty string.
                gtString val = new gtString(value);
                this.m_pNmeaSentence.SetCmdStr(val);
                this.m_check_error();
            }
        }

        public string Sentence
        {
            get
            {
                gtString val = this.m_pNmeaSentence.GetSentence();
                this.m_check_error();
                if (val != null)
                {
                    return val.TString();
                }
                return null;
            }
            set
            {
                // The whole sentence text goes to SetSentence in one call; a null value is sent as
                // an empty string.
                gtString val = new gtString(value);
                this.m_pNmeaSentence.SetSentence(val);
                this.m_check_error();
            }
        }

        /// <summary>
        /// The setter writes through SetCmdStr, the same call the Command setter uses; it takes the
        /// whole command word, so the getter reads the written value back from GetFullCmdStr.
        /// </summary>
        public string FullCommand
        {
            set
            {
                gtString val = new gtString(value);
                this.m_pNmeaSentence.SetCmdStr(val);
                this.m_check_error();
            }
            get
            {
                gtString val = this.m_pNmeaSentence.GetFullCmdStr();
                this.m_check_error();
                if (val != null)
                {
                    return val.TString();
                }
                return null;
            }
        }
    }

    public partial class NmeaRMC
    {
        private gtNmeaRMC m_pNmeaRMC;

        public double GroundSpeed(short frm)
        {
            // frm is passed unchanged to the inner object, which alone interprets it.
            double num = this.m_pNmeaRMC.GetGroundSpeed(frm);
            this.m_check_err();
            return num;
        }

        public Position Position
        {
            get
            {
                // Each read builds a new Position wrapper around the position the inner object
                // returns.
                gtPosition val = this.m_pNmeaRMC.GetPosition();
                this.m_check_err();
                return new Position(val);
            }
        }

        public bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool flag = this.m_pNmeaRMC.GetValid();
                this.m_check_err();
                return flag;
            }
        }

        public double Heading
        {
            get
            {
                double num = this.m_pNmeaRMC.GetHeading();
                this.m_check_err();
                return num;
            }
        }

        public double MagneticVariation
        {
            get
            {
                double num = this.m_pNmeaRMC.GetMagneticVariation();
                this.m_check_err();
                return num;
            }
        }

        internal NmeaRMC(gtNmeaRMC val)
        {
            this.m_pNmeaRMC = val;
        }
    }

    public partial class Quality
    {
        private gtQuality m_pQuality;

        public double HDOP
        {
            get
            {
                // Each of the three getters reads one value from the wrapped gtQuality, then runs
                // the error check.
                double num = this.m_pQuality.GetHDOP();
                this.m_check_err();
                return num;
            }
        }

        public double VDOP
        {
            get
            {
                double num = this.m_pQuality.GetVDOP();
                this.m_check_err();
                return num;
            }
        }

        public double PDOP
        {
            get
            {
                double num = this.m_pQuality.GetPDOP();
                this.m_check_err();
                return num;
            }
        }

        internal Quality(gtQuality val)
        {
            this.m_pQuality = val;
        }
    }

    public partial class NmeaParser : IDisposable
    {
        /// <summary>
        /// Handler fields start null. The event accessors combine handlers into them, and each
        /// Callback method tests them so no wrapper is built when nobody listens.
        /// </summary>
        private Generic m_OnGeneric = null;
        private GGA m_OnGGA = null;
        private GLL m_OnGLL = null;
        private RMC m_OnRMC = null;
        private OnGpsFix m_OnOnGpsFix = null;
        private OnSatellites m_OnOnSatellites = null;
        private OnMovement m_OnOnMovement = null;
        private OnQuality m_OnOnQuality = null;
        private OnComStatus m_OnOnComStatus = null;
        private gtEngine m_pEngine;
        /// <summary>
        /// True after PortEnabled is set to false, and cleared again by Parse or by enabling the
        /// port; while it is true, every Callback method returns without raising its event.
        /// </summary>
        private bool m_shutting_down;
        private bool m_disposed;

        /// <summary>
        /// Creates the engine and points each of its nine callback slots at the matching Callback
        /// method below, so events can be raised as soon as construction ends.
        /// </summary>
        public unsafe NmeaParser()
        {
            this.m_shutting_down = false;
            this.m_pEngine = new gtEngine();
            this.m_pEngine.CallbackGeneric = new fpGeneric(this.CallbackGeneric);
            this.m_pEngine.CallbackGGA = new fpGGA(this.CallbackGGA);
            this.m_pEngine.CallbackGLL = new fpGLL(this.CallbackGLL);
            this.m_pEngine.CallbackRMC = new fpRMC(this.CallbackRMC);
            this.m_pEngine.CallbackGpsFix = new fpGpsFix(this.CallbackGpsFix);
            this.m_pEngine.CallbackSatellites = new fpSatellites(this.CallbackSatellites);
            this.m_pEngine.CallbackMovement = new fpMovement(this.CallbackMovement);
            this.m_pEngine.CallbackQuality = new fpQuality(this.CallbackQuality);
            this.m_pEngine.CallbackComStatus = new fpComStatus(this.CallbackComStatus);
        }

        public void Parse(string Sentence)
        {
            this.m_check_disposed();
            // Parsing clears the shutdown flag, so a sentence parsed after PortEnabled = false
            // still raises events.
            this.m_shutting_down = false;
            this.m_pEngine.Parse(new gtString(Sentence));
            this.m_check_err();
        }

        public GpsFix GetGpsFix(int Timeout, short FixType)
        {
            this.m_check_disposed();
            gtGpsFix val = this.m_pEngine.GetGpsFix(Timeout, FixType);
            this.m_check_err();
            // When the engine returns null, the caller gets null instead of a wrapper; the same
            // holds for GetSatellites, GetMovement and GetQuality.
            if (val != null)
            {
                return new GpsFix(val);
            }
            return null;
        }

        public Satellites GetSatellites(int Timeout)
        {
            this.m_check_disposed();
            gtSatellites val = this.m_pEngine.GetSatellites(Timeout);
            this.m_check_err();
            if (val != null)
            {
                return new Satellites(val);
            }
            return null;
        }

        public Movement GetMovement(int Timeout)
        {
            this.m_check_disposed();
            gtMovement val = this.m_pEngine.GetMovement(Timeout);
            this.m_check_err();
            if (val != null)
            {
                return new Movement(val);
            }
            return null;
        }

        public Quality GetQuality(int Timeout)
        {
            this.m_check_disposed();
            gtQuality val = this.m_pEngine.GetQuality(Timeout);
            this.m_check_err();
            if (val != null)
            {
                return new Quality(val);
            }
            return null;
        }

        public ComStatus GetComStatus()
        {
            this.m_check_disposed();
            gtComStatus val = this.m_pEngine.GetComStatus();
            this.m_check_err();
            // Unlike the other Get methods, this one has no null test, and its result is always
            // wrapped.
            return new ComStatus(val);
        }

        public bool PortEnabled
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_check_disposed();
                // The flag is set before the engine call, so callbacks that arrive while the port
                // is being disabled are already dropped; enabling clears the flag before the port
                // is opened.
                this.m_shutting_down = !value;
                this.m_pEngine.SetPortEnabled(value);
                this.m_check_err();
            }
        }

        public int BaudRate
        {
            set
            {
                this.m_check_disposed();
                this.m_pEngine.SetBaudRate(value);
                this.m_check_err();
            }
        }

        public short ComPort
        {
            set
            {
                this.m_check_disposed();
                this.m_pEngine.SetComPort(value);
                this.m_check_err();
            }
        }

        public Datum GpsDatum
        {
            set
            {
                this.m_check_disposed();
                // The engine receives the Datum's numeric value as a short.
                this.m_pEngine.SetGpsDatum((short)value);
                this.m_check_err();
            }
        }

        public bool AllEventsGeneric
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_check_disposed();
                this.m_pEngine.SetAllEventsGeneric(value);
                this.m_check_err();
            }
        }

        public bool NoEvents
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_check_disposed();
                this.m_pEngine.SetNoEvents(value);
                this.m_check_err();
            }
        }

        public System.Windows.Forms.Control Parent
        {
            set
            {
                this.m_check_disposed();
                // Points the engine's form sync object at the control, then calls ReleaseObject on
                // it and runs __dtor when no reference remains.
                gtFormSync fs = this.m_pEngine.GetFormSync();
                fs.SetSyncControl(value);
                if (fs != null)
                {
                    if (fs.ReleaseObject() == 0)
                    {
                        fs.__dtor();
                    }
                }
                // Multi-threading is on exactly when no control is given: Parent = null gives
                // SetMultiThreading(true), and a form gives false.
                this.m_pEngine.SetMultiThreading(value == null);
                this.m_check_err();
            }
        }

        public bool ChecksumMandatory
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_pEngine.SetChecksumMandatory(value);
                this.m_check_err();
            }
        }

        public void EventInterval(int Interval, int EventType)
        {
            // Interval and EventType go to the engine unchanged; the parser adds no checks of its
            // own.
            this.m_pEngine.EventInterval(Interval, EventType);
            this.m_check_err();
        }

        public void WriteData(string Data)
        {
            this.m_check_disposed();
            // A null Data string is sent as an empty string, since gtString maps null to empty.
            this.m_pEngine.WriteData(new gtString(Data));
            this.m_check_err();
        }

        internal unsafe void CallbackGeneric(void* dummy, gtNmeaSentence sentence)
        {
            // The handler is tested here before the wrapper is built, and raise_Generic tests it
            // again under its lock, because a handler may be removed in between.
            if ((this.m_OnGeneric != null) && !this.m_shutting_down)
            {
                this.raise_Generic(new NmeaSentence(sentence));
            }
        }

        internal unsafe void CallbackGGA(void* dummy, gtNmeaSentence sentence)
        {
            if ((this.m_OnGGA != null) && !this.m_shutting_down)
            {
                // The GGA view is built from the raw sentence plus the engine's datum as read at
                // this moment, so a GpsDatum change applies to every sentence reported after it;
                // GLL and RMC do the same.
                this.raise_GGA(new NmeaGGA(new gtNmeaGGA(sentence, this.m_pEngine.GetGpsDatum())));
            }
        }

        internal unsafe void CallbackGLL(void* dummy, gtNmeaSentence sentence)
        {
            if ((this.m_OnGLL != null) && !this.m_shutting_down)
            {
                this.raise_GLL(new NmeaGLL(new gtNmeaGLL(sentence, this.m_pEngine.GetGpsDatum())));
            }
        }

        internal unsafe void CallbackRMC(void* dummy, gtNmeaSentence sentence)
        {
            if ((this.m_OnRMC != null) && !this.m_shutting_down)
            {
                this.raise_RMC(new NmeaRMC(new gtNmeaRMC(sentence, this.m_pEngine.GetGpsDatum())));
            }
        }

        internal unsafe void CallbackGpsFix(void* dummy, gtGpsFix fix)
        {
            if ((this.m_OnOnGpsFix != null) && !this.m_shutting_down)
            {
                // Fix, satellite, movement, quality and status reports arrive already built by the
                // engine and are only wrapped here.
                this.raise_OnGpsFix(new GpsFix(fix));
            }
        }

        internal unsafe void CallbackSatellites(void* dummy, gtSatellites satellites)
        {
            if ((this.m_OnOnSatellites != null) && !this.m_shutting_down)
            {
                this.raise_OnSatellites(new Satellites(satellites));
            }
        }

        internal unsafe void CallbackMovement(void* dummy, gtMovement movement)
        {
            if ((this.m_OnOnMovement != null) && !this.m_shutting_down)
            {
                this.raise_OnMovement(new Movement(movement));
            }
        }

        internal unsafe void CallbackQuality(void* dummy, gtQuality quality)
        {
            if ((this.m_OnOnQuality != null) && !this.m_shutting_down)
            {
                this.raise_OnQuality(new Quality(quality));
            }
        }

        internal unsafe void CallbackComStatus(void* dummy, gtComStatus status)
        {
            if ((this.m_OnOnComStatus != null) && !this.m_shutting_down)
            {
                this.raise_OnComStatus(new ComStatus(status));
            }
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!this.m_disposed)
            {
                // Closes the engine, then drops this parser's reference and runs __dtor when no
                // other reference remains; m_pEngine is null afterwards.
                this.m_pEngine.Close();
                if (this.m_pEngine != null)
                {
                    if (this.m_pEngine.ReleaseObject() == 0)
                    {
                        this.m_pEngine.__dtor();
                    }
                    this.m_pEngine = null;
                }
            }
            // Set whether or not this call did the work, so a second Dispose does nothing.
            this.m_disposed = true;
        }

        public virtual void Dispose()
        {
            this.Dispose(true);
            // Finalization is skipped because the engine has already been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Synchronized instance accessors lock on this parser, so adding or removing handlers
        /// cannot interleave with each other or with a raise method.
        /// </summary>
        public event Generic Generic
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnGeneric += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnGeneric -= value; }
        }

        /// <summary>
        /// The parser's lock is held while handlers run: a handler on the same thread may add or
        /// remove handlers because the lock is reentrant, but another thread doing so waits until
        /// the handlers return.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_Generic(NmeaSentence i1)
        {
            if (this.m_OnGeneric != null)
            {
                this.m_OnGeneric( i1);
            }
        }

        /// <summary>
        /// GGA, GLL, RMC and the five On events below follow the same pattern as Generic: a
        /// synchronized add and remove, and a synchronized raise method that tests for null.
        /// </summary>
        public event GGA GGA
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnGGA += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnGGA -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_GGA(NmeaGGA i1)
        {
            if (this.m_OnGGA != null)
            {
                this.m_OnGGA( i1);
            }
        }

        public event GLL GLL
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnGLL += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnGLL -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_GLL(NmeaGLL i1)
        {
            if (this.m_OnGLL != null)
            {
                this.m_OnGLL( i1);
            }
        }

        public event RMC RMC
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnRMC += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnRMC -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_RMC(NmeaRMC i1)
        {
            if (this.m_OnRMC != null)
            {
                this.m_OnRMC( i1);
            }
        }

        public event OnGpsFix OnGpsFix
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnOnGpsFix += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnOnGpsFix -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnGpsFix(GpsFix i1)
        {
            if (this.m_OnOnGpsFix != null)
            {
                this.m_OnOnGpsFix( i1);
            }
        }

        public event OnSatellites OnSatellites
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnOnSatellites += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnOnSatellites -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnSatellites(Satellites i1)
        {
            if (this.m_OnOnSatellites != null)
            {
                this.m_OnOnSatellites( i1);
            }
        }

        public event OnMovement OnMovement
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnOnMovement += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnOnMovement -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnMovement(Movement i1)
        {
            if (this.m_OnOnMovement != null)
            {
                this.m_OnOnMovement( i1);
            }
        }

        public event OnQuality OnQuality
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnOnQuality += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnOnQuality -= value; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnQuality(Quality i1)
        {
            if (this.m_OnOnQuality != null)
            {
                this.m_OnOnQuality( i1);
            }
        }

        public event OnComStatus OnComStatus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnOnComStatus += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnOnComStatus -= value; }
        }

        /// <summary>
        /// Like the other raise methods, this runs under the parser's lock, so a slow OnComStatus
        /// handler delays any other thread that subscribes or raises on this parser.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnComStatus(ComStatus i1)
        {
            if (this.m_OnOnComStatus != null)
            {
                this.m_OnOnComStatus( i1);
            }
        }
    }
}
