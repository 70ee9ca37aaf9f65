using System;
using System.Runtime.InteropServices;

namespace GpsViewNET
{
	/// <summary>
	/// The map library's refresh object, which the map's worker waits on for redraws.
	/// </summary>
	internal class Refresh
	{
		private int m_handle;

		// interop
		[DllImport("GpsLibCE", EntryPoint = "Refresh_Wait")]
		static extern void Refresh_Wait(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Refresh_IsComplete")]
		static extern int Refresh_IsComplete(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Refresh_Release")]
		static extern void Refresh_Release(int handle);

		internal Refresh(int handle)
		{
			m_handle = handle;
		}

		/// <summary>
		/// Block until an update is signalled or the map is closed.
		/// </summary>
		internal void Wait()
		{
			Refresh_Wait(m_handle);
		}

		/// <summary>
		/// True if the signalled update was not cancelled.
		/// </summary>
		internal bool IsComplete
		{
			get { return Refresh_IsComplete(m_handle) != 0; }
		}

		/// <summary>
		/// Clear the signal, so the next Wait blocks until the next update.
		/// </summary>
		internal void Release()
		{
			Refresh_Release(m_handle);
		}
	}
}
