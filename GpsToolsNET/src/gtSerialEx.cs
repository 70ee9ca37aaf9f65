using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	internal partial class gtSerial {
		///<t>Return name of port: COMn, or \\.\COMn, the form CreateFile opens, when create_file_form.
		public static gtString PortName(int number, bool create_file_form)
		{
			return new gtString ((create_file_form ? "\\\\.\\" : "") + "COM" + number);
		} // PortName

		///<t>Return list of the names of the ports that open (check_open), or of the ports that
		///exist: those that open or are in use.
		public static gtLinkedList GetPorts(bool check_open)
		{
			gtLinkedList ports = new gtLinkedList ();
			for (short port = 1; ValidPort (port); port++)
			{
				gtSerial serial = new gtSerial ();
				if (serial.Open (port) || (!check_open && serial.GetErrNum () == 5))
				{
					gtString name = PortName (port);
					ports.Insert (name);
					if (name.ReleaseObject () == 0) name.__dtor ();
				} // if
				if (serial.ReleaseObject () == 0) serial.__dtor ();
			} // for
			return ports;
		} // GetPorts
	} // gtSerial

	internal partial class gtSerialEx {
		private const int READ_SIZE = 256;	// Bytes asked for by one read
		private const int READ_WAIT = 100;	// ms a read waits for a first byte

		public gtSerialEx ()
		{
			m_port_handle = 0;
			m_baud_rate = 4800;
			m_port = 1;
			m_parity = 0;		// NOPARITY
			m_stop_bits = 0;	// ONESTOPBIT
			m_byte_size = 8;
			m_handshake = 0;	// none; 1 XON/XOFF, 2 RTS/CTS
			m_thread = new gtThread ();
			m_stop_ev = new gtEvent ();
			m_owner_read_ev = new gtEvent ();
			m_written_ev = new gtEvent ();
			m_error_ev = new gtEvent ();
			m_owner_write_ev = new gtEvent ();
			m_status_ev = new gtEvent ();
			m_read_fifo = new gtFifoList ();
			m_write_fifo = new gtFifoList ();
			m_written_fifo = new gtFifoList ();
			m_status_fifo = new gtFifoList ();
			m_read_enabled = true;
		} // gtSerialEx

		///<t>Return true if the port is closed, else store an error.
		private bool m_check_port_closed ()
		{
			if (m_port_handle == 0) return true;
			m_set_err (10003, Module.ERRMSG_COM_PORT_IS_OPEN);
			return false;
		} // m_check_port_closed

		///<t>Apply baud rate, parity, stop bits, byte size, handshake and DTR to the open port.
		private unsafe void m_init_dcb ()
		{
			DCB dcb;
			dcb.DCBlength = (uint)sizeof (DCB);
			if (!Module.GetCommState (m_port_handle, &dcb))
			{
				m_set_err (Module.GetLastError (), Module.ERRMSG_COULD_NOT_OPEN_COM_PORT);
				return;
			} // if
			dcb.BaudRate = (uint)m_baud_rate;
			dcb.ByteSize = (byte)m_byte_size;
			dcb.Parity = (byte)m_parity;
			dcb.StopBits = (byte)m_stop_bits;
			dcb.Flags = 0x1u;								// fBinary
			if (m_parity != 0) dcb.Flags |= 0x2u;			// fParity
			dcb.Flags |= (m_dtr ? 1u : 0u) << 4;			// fDtrControl: enable or disable
			switch (m_handshake)
			{
			case 1:
				dcb.Flags |= 0x300u;						// fOutX | fInX
				break;
			case 2:
				dcb.Flags |= 0x4u | (2u << 12);				// fOutxCtsFlow, fRtsControl handshake
				break;
			default:
				dcb.Flags |= (m_rts ? 1u : 0u) << 12;		// fRtsControl: enable or disable
				break;
			} // switch
			if (!Module.SetCommState (m_port_handle, &dcb))
				m_set_err (Module.GetLastError (), Module.ERRMSG_COULD_NOT_OPEN_COM_PORT);
		} // m_init_dcb

		///<t>Reads return what has arrived, waiting up to READ_WAIT ms for a first byte; writes
		///wait up to the write timeout (0: no limit).
		private unsafe void m_init_timeouts ()
		{
			if (m_port_handle == 0) return;
			COMMTIMEOUTS timeouts;
			timeouts.ReadIntervalTimeout = 0xFFFFFFFFu;
			timeouts.ReadTotalTimeoutMultiplier = 0xFFFFFFFFu;
			timeouts.ReadTotalTimeoutConstant = READ_WAIT;
			timeouts.WriteTotalTimeoutMultiplier = 0;
			timeouts.WriteTotalTimeoutConstant = (uint)m_write_timeout;
			if (!Module.SetCommTimeouts (m_port_handle, &timeouts))
				m_set_err (Module.GetLastError (), Module.ERRMSG_COULD_NOT_OPEN_COM_PORT);
		} // m_init_timeouts

		///<t>Set Data Terminal Ready (DTR).
		public void SetDTR ([MarshalAs (UnmanagedType.U1)] bool v)
		{
			m_clear_err ();
			m_dtr = v;
			if (m_port_handle != 0)
				Module.EscapeCommFunction (m_port_handle, v ? 5 : 6);	// SETDTR, CLRDTR
		} // SetDTR

		///<t>Worker thread: writes what Write queued, reads into the read fifo and sets the read
		///event, until the stop event; a failed read or write sets the error event and waits for
		///the stop. Then closes the port.
		private unsafe void m_worker_thread ()
		{
			OVERLAPPED ovr;
			ovr.hEvent = 0;
			sbyte* buf = stackalloc sbyte[READ_SIZE];
			uint bytes = 0;
			bool failed = false;

			while (!m_stop_ev.WaitTimeout (0))
			{
				EnterLock ();
				gtDataObject data = (gtDataObject)m_write_fifo.Get ();
				ExitLock ();
				if (data != null)
				{
					m_init_overlapped (&ovr);
					bytes = 0;
					failed = (Module.WriteFile (m_port_handle, data.GetData (), (uint)data.GetLen (), &bytes, &ovr) == 0)
						&& (Module.GetLastError () != 997 || !Module.GetOverlappedResult (m_port_handle, &ovr, &bytes, 1));
					if (data.ReleaseObject () == 0) data.__dtor ();
					if (!failed && m_written_enabled)
					{
						gtVariant written = new gtVariant ((int)bytes);
						EnterLock ();
						m_written_fifo.Insert (written);
						ExitLock ();
						m_written_ev.Set ();
						if (written.ReleaseObject () == 0) written.__dtor ();
					} // if
				} // if
				if (!failed)
				{
					m_init_overlapped (&ovr);
					bytes = 0;
					failed = (Module.ReadFile (m_port_handle, buf, READ_SIZE, &bytes, &ovr) == 0)
						&& (Module.GetLastError () != 997 || !Module.GetOverlappedResult (m_port_handle, &ovr, &bytes, 1));
				} // if
				if (failed)
				{
					m_error_ev.Set ();		// report about error
					m_stop_ev.Wait ();		// Wait for thread stopping
					break;
				} // if
				if (bytes > 0 && m_read_enabled)
				{
					gtDataObject read = new gtDataObject (buf, (int)bytes);
					EnterLock ();
					m_read_fifo.Insert (read);
					ExitLock ();
					m_owner_read_ev.Set ();	// Signal that data arrived
					if (read.ReleaseObject () == 0) read.__dtor ();
				} // if
			} // while
			Module.CloseHandle (m_port_handle);
			m_port_handle = 0;
			// Resetting the stop event lets the port be opened again without an immediate stop.
			m_stop_ev.Reset ();
		} // m_worker_thread
	} // gtSerialEx

	///<t>Win32 device control block of a serial port (DCB), with its flags in one bit field.
	[StructLayout(LayoutKind.Sequential)]
	internal struct DCB
	{
		public uint DCBlength;
		public uint BaudRate;
		public uint Flags;				// fBinary, fParity, fOutxCtsFlow, fOutxDsrFlow, fDtrControl (2 bits), ...
		public ushort wReserved;
		public ushort XonLim;
		public ushort XoffLim;
		public byte ByteSize;
		public byte Parity;
		public byte StopBits;
		public sbyte XonChar;
		public sbyte XoffChar;
		public sbyte ErrorChar;
		public sbyte EofChar;
		public sbyte EvtChar;
		public ushort wReserved1;
	} // DCB

	///<t>Win32 time-outs of a serial port, in milliseconds.
	[StructLayout(LayoutKind.Sequential)]
	internal struct COMMTIMEOUTS
	{
		public uint ReadIntervalTimeout;
		public uint ReadTotalTimeoutMultiplier;
		public uint ReadTotalTimeoutConstant;
		public uint WriteTotalTimeoutMultiplier;
		public uint WriteTotalTimeoutConstant;
	} // COMMTIMEOUTS

	///<t>Win32 OVERLAPPED as the XP imports pass it: 32-bit fields and an int event handle.
	[StructLayout(LayoutKind.Sequential)]
	internal struct OVERLAPPED
	{
		public int Internal;
		public int InternalHigh;
		public int Offset;
		public int OffsetHigh;
		public int hEvent;
	} // OVERLAPPED
}
