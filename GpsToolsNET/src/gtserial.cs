using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	///<t> Serial port interface.<p>
	///Synchronous interface for serial port.</i>
	///<p>All methods store error codes.
	/// <seealso cref="gtObject.GetErrNum" />
	internal partial class gtSerial : gtObject {
	private int m_port_handle;
	///<t>Open  serial port.<p>
	///'port' is a serial port number.
	///<p>Return true if system open the port. 
		[return: MarshalAs (UnmanagedType.U1)]
		public unsafe bool Open (short com_port)
		{
			m_clear_err ();
			if (IsOpened ()) return true; // if

			int err_num;
			// The true flag asks PortName for the form CreateFile needs to open the device.
			gtString port_name = PortName (com_port, true);

			// Share mode 0 opens the port exclusively, so a second open of the same port fails
			// with access denied.
			m_port_handle = Module.CreateFile (port_name.TString (),
					0xC0000000u,	// GENERIC_READ | GENERIC_WRITE
					0,
					null,
					3u,				// OPEN_EXISTING
					0x80u,			// FILE_ATTRIBUTE_NORMAL
					0);
			if(port_name != null && (port_name.ReleaseObject() == 0)) port_name.__dtor();
			// CreateFile reports failure with INVALID_HANDLE_VALUE, which is -1 here; the handle
			// is reset to 0 because 0 is what IsOpened treats as closed.
			if (m_port_handle == -1)
			{
				// If GetLastError gives 0, error 10007 stands in so that failure is never reported
				// as success.
				err_num = (Module.GetLastError () != 0 ? Module.GetLastError () : 10007);
				m_port_handle = 0;
				switch (err_num)
				{
				// Error 2 is ERROR_FILE_NOT_FOUND, meaning no such port; 5 is ERROR_ACCESS_DENIED,
				// usually another program holding the port.
				case 2:
					m_set_err (2, Module.ERRMSG_COM_PORT_DOES_NOT_EXIST);
					break;
				case 5:
					m_set_err (5, Module.ERRMSG_COM_PORT_IN_USE);
					break;
				default:
					// The cast to short keeps only the low 16 bits of larger system error codes.
					m_set_err ((short)err_num, Module.ERRMSG_COULD_NOT_OPEN_COM_PORT);
					break;
				} // switch
				return false;
			} // if
			return true;
		}// Open
		///<t>Close open serial port.
		public  override void Close()
		{
			m_clear_err ();
			if (m_port_handle != 0)
			{
				Module.CloseHandle (m_port_handle);
				m_port_handle = 0;
			} // if
		}// Close

		///<t>Return true if port number (m_port_handle) is not 0.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool IsOpened()
		{
			return (m_port_handle != 0 ?true:false);
		} //IsOpened

		///<t>Return name of port.
		///<p>number is a port number.
	
		public static gtString PortName(int number)
		{
			return PortName (number, false);
		} // PortName

		///<t>Return true if port (port) is between 1 and 256.
		[return: MarshalAs (UnmanagedType.U1)]
		public static bool ValidPort(int port) 
		{
			// Both ends are inclusive: 1 and 256 are valid, 0 and 257 are not.
			return (port <= 256 && port >= 1);
		} // ValidPort

		///<t>Return true if baudrate is valid.
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool ValidBaudRate(int baudrate)
		{
			switch (baudrate)
			{
				case 14400:
				// 0 is accepted as a valid rate alongside the standard ones.
				case 0:
				case 110:
				case 300:
				case 600:
				case 1200:
				case 2400:
				case 4800:
				case 9600:
				case 19200:
				case 38400:
				case 56000:
				case 57600:
				case 115200:
				case 128000:
				case 256000:
					return true;
			} // switch
			return false;
		} // ValidBaudRate

		///<t>Return list of avilable ports.
		public static gtLinkedList GetPorts()
		{
			return GetPorts (true);
		} // GetPorts()


	} // gtSerial 
	/*
	 * Serial port interface.<p>
	 * Supports asynchronous communications.Port is opened in overlapping mode,
	 * so it is possible to say when the write or the read operation is finished.
	 * Follow using this class:
	 * When you want the port to be open call Open method.After the port has been
	 * open, you can start using all methods. As soon as you don't need the port
	 * to be open any more call the Close method.
	 * Methods:
	 * Read: read data from serial port
	 * Write: write data to serial port
	 */
	/// <summary>
	///Asynchronous serial port interface.<br/>
	///Supports asynchronous communications. Port is open in overlapping mode,
	///so it is possible to say when write or read operation is finished.<br/>
	///All methods store error codes.
	/// <seealso cref="gtObject.GetErrNum" />
	/// </summary>
	internal partial class gtSerialEx : gtObject {
	  ///<t>Open serial port.
		public unsafe void Open ()
		{
			m_clear_err ();
			if (IsOpened ()) return;		// if
			int err_num;
			gtString port_name = gtSerial.PortName (m_port, true);
			m_port_handle = Module.CreateFile (port_name.TString (),
					0xC0000000u,	// GENERIC_READ | GENERIC_WRITE
					0,
					null,
					3u,				// OPEN_EXISTING
					0x40000080u,	// FILE_FLAG_OVERLAPPED | FILE_ATTRIBUTE_NORMAL
					0);
			if (port_name != null && (port_name.ReleaseObject() == 0)) port_name.__dtor();
			// On failure every later step is skipped because the error is already set, and the
			// handle is closed again only if set up failed after opening.
			if (m_port_handle == -1)
			{
				err_num = (Module.GetLastError () != 0 ? Module.GetLastError () : 10007);
				m_port_handle = 0;
				switch(err_num)
				{
				case 2:
					m_set_err (2, Module.ERRMSG_COM_PORT_DOES_NOT_EXIST);
					break; 
				case 5:
					m_set_err (5, Module.ERRMSG_COM_PORT_IN_USE);
					break;
				default:
					m_set_err ((short)err_num, Module.ERRMSG_COULD_NOT_OPEN_COM_PORT);
					break;
				}//switch
			}// if
			// Line settings, timeouts, purge, DTR, buffer sizes and event mask are applied in
			// order; the first error stops the rest and closes the handle.
			if (m_err_num == 0) m_init_dcb ();
			if (m_err_num == 0) m_init_timeouts ();
			if (m_err_num == 0) Purge (true, true);
			if (m_err_num == 0) SetDTR (m_dtr);
			if (m_err_num == 0) 
			{
				// Asks the driver for 2048-byte input and output queues.
				Module.SetupComm (m_port_handle, 2048, 2048);
			} // if
			if (m_err_num == 0) 
			{
				// A mask of 0 turns off comm events until the worker sets its own mask.
				Module.SetCommMask (m_port_handle, 0);
			} // if
			if (m_err_num != 0)
			{
				Module.CloseHandle (m_port_handle);
				m_port_handle = 0;
			}// if
			else // No errors
			{
				// The worker thread starts only after the port is fully configured.
				m_thread.Open (this, null);
			} // else
		} // Open
	  ///<t>Close opened serial port.
		public override void Close ()
		{
			m_clear_err ();
			if (m_thread.IsOpened ())
			{
				// The stop event must be set before closing the thread, or the worker would not
				// leave its wait and Close would block.
				m_stop_ev.Set ();
				m_thread.Close ();
			} // if
			// Events are reset so waiters do not see stale signals after a reopen; the handle
			// itself is not closed here.
			m_owner_read_ev.Reset ();
			m_written_ev.Reset ();
			m_error_ev.Reset ();
			m_owner_write_ev.Reset ();
			EnterLock ();
			m_read_fifo.Close ();
			m_write_fifo.Close ();
			m_written_fifo.Close ();
			m_status_fifo.Close ();
			ExitLock ();
		}// Close

	  ///<t>Return true if port is opened.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool IsOpened()
	  {
			return (m_port_handle != 0 ?true:false);
		}// IsOpened

	  ///<t>Set baud rate.
		public void SetBaudRate (int baud_rate)
		{
			m_clear_err ();
			m_baud_rate = baud_rate;
			// While closed the setting is only stored; Open applies it through m_init_dcb.
			if (m_port_handle != 0) m_init_dcb ();
		} // SetBaudRate

	  ///<t>Return baud rate.
		public int GetBaudRate ()
		{
			m_clear_err ();
			return m_baud_rate;
		} // GetBaudRate

	  ///<t>Set port number.
	  ///<p>Port number (port) must be between 1 and 256.
		public void SetPort(int port)
		{
			m_clear_err ();
			// The port number can change only while the port is closed; m_check_port_closed
			// records the error otherwise.
			if (m_check_port_closed ()) m_port =  port;
		} // SetPort

	  ///<t>Get currently port.
		public int GetPort ()
		{
			m_clear_err ();
			return m_port;
		} // GetPort

	  ///<t>Set  parity scheme.
	  ///<p>Default value is 0.
		public void SetParity (int v)
		{
			m_clear_err ();
			m_parity = v;
			if (m_port_handle != 0) m_init_dcb ();
		} // SetParity
	  ///<t>Return currently used parity scheme.
		public int GetParity ()
		{
			m_clear_err ();
			return m_parity;
		} // GetParity

	  ///<t>Return currently used number of stop bits.
		public int GetStopBits ()
		{
			m_clear_err ();
			return m_stop_bits;
		} // GetStopBits

	  ///<t>Set number of stop bits.
	  ///<p>Default value is 0.
		public void SetStopBits(int v)
		{
			m_clear_err ();
			m_stop_bits = v;
			if (m_port_handle != 0) m_init_dcb ();
		} // SetStopBits

	  ///<t>Return number of bits per byte.
		public int GetByteSize ()
		{
			m_clear_err ();
			return m_byte_size;
		} // GetByteSize

	  ///<t>Set number of bits per byte.
	  ///<p>Number of bits per byte (v) must be between 4 and 8.
	  ///<p>Default value is 8.
		public void SetByteSize (int v)
		{
			m_clear_err ();
			m_byte_size = v;
			if (m_port_handle != 0) m_init_dcb ();
		} // SetByteSize
	  ///<t>Return currently used handshake protocol.
		public int GetHandshake ()
		{
			m_clear_err ();
			return m_handshake;
		} // GetHandshake

	  ///<t>Set  hanshake protocol.
	  ///<p>Default value is 0.
		public void SetHandshake(int v)
		{
			m_clear_err ();
			m_handshake  = v;
			if (m_port_handle != 0) m_init_dcb ();
		} // SetHandshake

	  ///<t>Return true if  Request To Send (RTS)  is enabled.
	  ///<p>Default value is false.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool GetRTS ()
		{
			m_clear_err ();
			return m_rts;
		} // GetRTS

	  ///<t>Return true if Data Terminal Ready (DTR) is enabled.
	  ///<p>Default value is false.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool GetDTR ()
		{
			m_clear_err ();
			return m_dtr;
		} // GetDTR
	  ///<t>Accepted for compatibility; the IRDA infrared mode is not changed.
		public void SetInfraRed([MarshalAs (UnmanagedType.U1)]bool v)
		{
			m_clear_err ();
		}// SetInfraRed

	  ///<t>Set timeout to write to serial port.
	  ///<p>Default value is 0. If 0, then timeout not used.
		public void SetWriteTimeout(int v)
		{
			m_clear_err ();
			m_write_timeout = v;
			// Applied at once, even when the port is not open.
			m_init_timeouts ();
		} // SetWriteTimeout

	  ///<t>Return currently read data from serial port.
		public gtDataObject Read()
		{
			EnterLock ();
			gtDataObject res = (gtDataObject)m_read_fifo.Get ();
			ExitLock ();
			return res;
		} // Read
	  ///<t>Write data to serial port.
		public void Write(gtDataObject data)
		{
			EnterLock ();
			m_write_fifo.Insert (data);
			ExitLock ();
			// Signals the worker after the lock is released, so the worker can take the lock to
			// fetch the data.
			m_owner_write_ev.Set ();//set write event;
		} // Write
	  ///<t>Return written results from a serial port.
		public gtVariant WrittenResults()
		{
			EnterLock ();
			gtVariant res = (gtVariant)m_written_fifo.Get ();
			ExitLock ();
			return res;
		} // WrittenResults

		///<t>Return status code of serial port.
		public gtVariant StatusCode ()
		{
			EnterLock ();
			gtVariant res = (gtVariant)m_status_fifo.Get ();
			ExitLock ();
			return res;
		} // StatusCode

		///<t>Return event for reading from serial port thread.
		public gtEvent GetReadEvent()
		{
			if (m_owner_read_ev != null) m_owner_read_ev.AddReference ();
			return m_owner_read_ev;
		} // GetReadEvent
	  ///<t>Return event for writing to serial port thread.
		public gtEvent GetWrittenEvent()
		{
			if (m_written_ev != null) m_written_ev.AddReference ();
			return m_written_ev;
		} // GetWrittenEvent
	  ///<t>Return event for serial port error thread.
		public gtEvent GetErrorEvent()
		{
			if (m_error_ev != null) m_error_ev.AddReference ();
			return m_error_ev;
		} // GetErrorEvent
	  ///<t>Return event for serial port status.
		public gtEvent GetStatusEvent()
		{
			if (m_status_ev != null) m_status_ev.AddReference ();
			return m_status_ev;
		} // GetStatusEvent

	  ///<t>Enable write operations result to queue.
		public void SetWrittenEnabled([MarshalAs (UnmanagedType.U1)] bool v)
		{
			EnterLock ();
			m_written_enabled = v;
			// Turning results off also discards any already queued.
			if (m_written_enabled == false) m_written_fifo.Close ();
			ExitLock ();
		} // SetWrittenEnabled

	  ///<t>Enable monitoring modem line status.
		public void SetStatusEnabled([MarshalAs (UnmanagedType.U1)] bool v)
		{
			EnterLock ();
			m_status_enabled = v;
			if (m_status_enabled == false) m_status_fifo.Close ();
			ExitLock ();
		} // SetStatusEnabled

		public void SetReadEnabled([MarshalAs (UnmanagedType.U1)] bool v)
		{
			EnterLock ();
			m_read_enabled = v;
			if (m_read_enabled == false) m_read_fifo.Close ();
			ExitLock ();
		} // SetReadEnabled

		public void Purge([MarshalAs (UnmanagedType.U1)] bool purge_read, 
					[MarshalAs (UnmanagedType.U1)] bool purge_write)
		{
			m_clear_err ();
			if (m_port_handle != 0)
			{
				EnterLock ();
				// The local queues are emptied under the lock before the driver buffers are
				// purged.
				if (purge_read) m_read_fifo.Close ();

				if (purge_write) m_write_fifo.Close ();

				ExitLock ();
				Module.PurgeComm (m_port_handle, 
						(purge_read ? 8 : 0) |			// PURGE_RXCLEAR
							(purge_write ? 4 : 0));		// PURGE_TXCLEAR
			} // if
		}  // Purge
	  ///<t>Set one of  the Ticks_Count, Event_Count formula
		public void SetTimingMode (int mode)
		{
			m_timing_mode = mode;
		} // SetTimingMode
	  ///<t>Called from thread object when thread starts.
		public override void Callback (gtObject caller, gtObject param)
		{
			// Only the callback from this object's own thread runs the worker, so other callers
			// cannot start a second worker.
			if (m_thread.IsSame (caller)) m_worker_thread ();
		} // Callback

		private unsafe void m_init_overlapped (OVERLAPPED* ovr)
		{
			// Only the first four int fields are cleared; the event handle that follows them in
			// OVERLAPPED is left as it was.
			int* fields = (int*)ovr;
			fields[0] = 0;	// Internal
			fields[1] = 0;	// InternalHigh
			fields[2] = 0;	// Offset
			fields[3] = 0;	// OffsetHigh
		} // m_init_overlapped

		private int		 m_port_handle;		
		// Communications device handle
		private int		 m_baud_rate;		
		// Communications baud rate
		private int		 m_port;			
		// Communications device number
		private int m_parity;				// Parity setting
		private int m_stop_bits;			// StopBits setting
		private int m_byte_size;			// ByteSize setting
		private int m_handshake;			// Handshake setting
		private bool  m_dsr;				// DSR status setting [TRUE|FALSE]
		private bool  m_cts;				// CTS status setting [TRUE|FALSE]
		private bool  m_ri;				// RI status setting [TRUE|FALSE]
		private bool  m_dcd;				// DCD status setting [TRUE|FALSE]
		private bool  m_rts;				// RTS status setting [TRUE|FALSE]
		private bool  m_dtr;				// DTR status setting [TRUE|FALSE]

		private gtThread m_thread;			// The thread object of this gtSerialEx

		private gtEvent m_stop_ev;			// Event for indication for stop thread function
		private gtEvent m_owner_read_ev;		// Event for indication for read operation
		private gtEvent m_written_ev;			// Event for indication for write operation
		private gtEvent m_error_ev;			// Event for indication for error thread function
		private gtEvent m_owner_write_ev;		// Event for indication for write operation
		private gtEvent m_status_ev;			// Event for indication for LineStatus

		private gtFifoList m_read_fifo;		// Read buffer
		private gtFifoList m_write_fifo;		// Write buffer
		private gtFifoList m_written_fifo;		// Write results fifo
		private gtFifoList m_status_fifo;		// LineStatus results fifo

		private bool m_read_enabled;			// Read is enabled
		private bool m_written_enabled;		// Write results are returned into WrittenResults
		private bool m_status_enabled;		// LineStatus changes (for example CTS) are returned into StatusCode

		private int m_timing_mode;			// Selects one of  the ticks_count, event_count formula
		private int m_write_timeout;			// Writing timeout

	} // gtSerialEx
}
