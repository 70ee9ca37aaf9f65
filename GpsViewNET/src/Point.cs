using System;
using System.Runtime.InteropServices;

namespace GpsViewNET
{
	/// <summary>
	/// A point on the map in the map library's pixels.
	/// </summary>
	public class Point : IDisposable
	{
		internal int m_handle;

		// interop
		[DllImport("GpsLibCE", EntryPoint = "Point_New")]
		static extern int Point_New(int x, int y);
		[DllImport("GpsLibCE", EntryPoint = "Point_Delete")]
		static extern void Point_Delete(int handle);

		/// <summary>
		/// A new point at x, y.
		/// </summary>
		public Point(int x, int y)
		{
			m_handle = Point_New(x, y);
		}

		internal Point(int handle)
		{
			m_handle = handle;
		}

		~Point()
		{
			Dispose();
		}

		/// <summary>
		/// Release the point.
		/// </summary>
		public void Dispose()
		{
			Point_Delete(m_handle);
			m_handle = 0;
			GC.SuppressFinalize(this);
		}
	}
}
