using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET 
{
	///<t> Thread stream interface using separated reader thread.
	internal class gtSimple:gtObject {

		///<t>Open simple thread with specified FIFO name.<p>
		///Name is a file for FIFO implementation (first in, first out example:/tmp/gps.fifo).<p>
		///Open this object (start reader thread). Before any input/output operations you must
		///call this method.
		public void Open(gtString Name)
		{
			m_clear_err ();
			// Opening needs both a name and a native handle; otherwise nothing happens and no
			// error is set.
			if (Name != null && m_simple_handle != 0)
			{
				Module.Simple_Open(m_simple_handle, Name.TString ());
				if (!m_check_err ())
				{
					// Events are reset before the thread starts so it does not see a stop or error
					// left from an earlier session.
					m_error_ev.Reset ();	// For sync with threads
					m_stop_ev.Reset ();	// For sync with threads
					m_thread.Open (this);
					m_is_opened = true;
				} // if
			} // if
		} //Open
		public unsafe void Open(sbyte* name)
		{
			gtString str_name = new gtString (name);
			Open (str_name);
			if (str_name != null && (str_name.ReleaseObject () == 0)) str_name.__dtor();
		} //Open
		///<t>Close output FIFO and wait until reader thread finishes then clean
		///all objects and resources. Suggested to call before destroying this object.
		public override void Close()
		{
			m_clear_err ();
			m_is_opened = false;

			if (m_thread.IsOpened ())
			{
				// Close the stream before stop operation for the thread
				Module.Simple_Close (m_simple_handle);	// Close stream before reader threads
				m_stop_ev.Set ();	//	set stop event
				m_thread.Close ();	// close thread
				m_check_err ();	// check for errors
			} // if
		} // Close
	  ///<t>Return TRUE if multithreading is enabled.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool GetMultiThreading()
		{
			m_clear_err ();
			return m_multithreading;
		} // GetMultiThreading
	  ///<t>Sets multithreading flag. If is true, then it is suggested to report on 
	  ///m_ErrorEvent to clean the object and close COM port: event must be reseted by the user.
		public void SetMultiThreading([MarshalAs (UnmanagedType.U1)] bool v)
		{
			m_clear_err ();
			m_multithreading = v;
		} // SetMultiThreading

	  ///<t>Start GpsGate through the native stream.
		public  void StartGpsGate()
		{
			m_clear_err ();
			if (m_simple_handle != 0)
			{
				Module.Simple_StartGpsGate (m_simple_handle);
				m_check_err ();
			} // if
		} // StartGpsGate
	  ///<t>Non blocking write request. Error report is asynchronous.
		public unsafe void Write(gtDataObject data)
		{
			m_clear_err ();
			if (data != null && m_simple_handle != 0)
			{
				// Builds the string from the data's length, not from a terminator.
				gtString tmp_data = new gtString ((sbyte*)data.GetData (), data.GetLen ());
				Module.Simple_Write (m_simple_handle, tmp_data.TString ());
				if (tmp_data != null && (tmp_data.ReleaseObject () == 0)) tmp_data.__dtor ();
				m_check_err ();
			} // if
		} // Write
	  ///<t>Return the next object from the input queue.
		public gtDataObject Read()
		{
			m_clear_err ();
			EnterLock ();
			gtDataObject tmp_obj = (gtDataObject)m_read_list.Get ();
			ExitLock ();
			return tmp_obj;
		} // Read
	  ///<t>Returns the handler for event about data arrived. Event is in signaled state 
	  ///if some object has arrived and we suggest to call Read().
		public gtEvent  GetReadEvent()
		{
			if (m_owner_read_ev != null) m_owner_read_ev.AddReference ();
			return m_owner_read_ev;
		} // GetReadEvent
	  ///<t>Returns the handler for event about error occured.
		public gtEvent  GetErrorEvent()
		{
			if (m_error_ev != null) m_error_ev.AddReference ();
			return m_error_ev;
		} // GetErrorEvent

	  ///<t>Returns if this object is opened for writing output.
		[return: MarshalAs (UnmanagedType.U1)]
		public bool IsOpened()
		{
			return m_is_opened;
		} // IsOpened
	  ///<t>Called from thread object when thread starts.
		public override void Callback(gtObject caller, gtObject param)
		{
			if (m_thread.IsSame (caller)) m_worker_func ();
		} // Callback

	  ///<t>Reader thread function.
		private void m_worker_func()
		{
			gtDataObject tmp_obj;
			gtString tmp_str;
			int tmp_res;
			IntPtr result;
			bool stopping = false;

			// Always read for the first time
			result = new IntPtr (0);
			// The first read always happens, even if a stop was already asked for.
			tmp_res = (Module.Simple_Read(m_simple_handle, -1, ref result) ? 1 : 0);

			// A zero timeout polls the stop event without waiting.
			if(!m_stop_ev.WaitTimeout (0)) //if return 0 then thread is not stopping
			{
				while(tmp_res != 0)		// At least one string is read
				{
					tmp_str = new gtString(Marshal.PtrToStringUni (result));
					tmp_obj = new gtDataObject (tmp_str);

					EnterLock ();
					m_read_list.Insert(tmp_obj);// inserting string into list
					ExitLock ();
					// The event is set after the insert and after the lock is released, so a woken
					// reader always finds the item.
					m_owner_read_ev.Set();	// Signal that data arrived
					if (tmp_obj != null && (tmp_obj.ReleaseObject () == 0)) tmp_obj.__dtor ();
					if (tmp_str != null && (tmp_str.ReleaseObject () == 0)) tmp_str.__dtor ();

					tmp_res = (Module.Simple_Read(m_simple_handle, -1, ref result) ? 1 : 0);

					if (m_stop_ev.WaitTimeout (0))	// if 1 then thread is stopping
					{
						stopping = true;
						break;
					} // if

				} // while
				// Leaving the loop without a stop means the read failed: the error event is raised
				// and the thread waits for Close to set the stop event.
				if (!stopping)
				{
					m_error_ev.Set();		// report about error
					m_stop_ev.Wait();		// Wait for thread stopping
				} // if
			} // if
			// Resetting the stop event lets the object be opened again without an immediate stop.
			m_stop_ev.Reset();
		} // worker_func

		[return: MarshalAs (UnmanagedType.U1)]
		private unsafe bool m_check_err()//returns true if error occurs
		{
			short result;
			IntPtr result_str;
			gtString err_text;

			result = Module.Error_ErrNum (m_error_handle);
			if (result != 0)
			{
				result_str = new IntPtr (0);
				Module.Error_ErrDesc(m_error_handle,ref result_str);
				err_text = new gtString(Marshal.PtrToStringUni (result_str));
				// Copies the native error number and text into this object's error state; no error
				// clears it instead.
				m_set_err (result, err_text.CharString ());
				if (err_text != null && (err_text.ReleaseObject () == 0)) err_text.__dtor ();
			} // if
			else
			{
				m_clear_err ();
			} // else
			return (result != 0 ?true:false);
		} // m_check_err



		private gtFifoList m_read_list;		// Fifo list
		private gtEvent m_owner_read_ev;		// Read event, have to be report to Read function
		private gtEvent m_error_ev;			// Error event
		private gtThread m_thread;			// Pointer  to a thread object
		private gtEvent m_stop_ev;			// Event fo stopping of thread function
		private bool m_is_opened;			// Flag to show when is opened this object
		private int m_simple_handle;
		private int m_error_handle;			// Pointer to a gterror handle
		private bool m_multithreading;		// Multithreading support
	} // gtSimple
}
