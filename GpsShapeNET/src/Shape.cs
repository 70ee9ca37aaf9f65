using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
	/// <summary>
	/// A shape that the map draws (Map.NewMapShape). It lives in the map library as a handle.
	/// </summary>
	public class Shape : IDisposable
	{
		private int m_handle;

		// interop
		[DllImport("GpsLibCE", EntryPoint = "Shape_New")]
		static extern int Shape_New();
		[DllImport("GpsLibCE", EntryPoint = "Shape_Delete")]
		static extern void Shape_Delete(int handle);

		/// <summary>
		/// Default constructor: a new, empty shape in the map library.
		/// </summary>
		public Shape()
		{
			m_handle = Shape_New();
		}

		~Shape()
		{
			Dispose();
		}

		/// <summary>
		/// Release the shape. A map shape made from it keeps only the handle.
		/// </summary>
		public void Dispose()
		{
			Shape_Delete(m_handle);
			m_handle = 0;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The map library's handle of the shape.
		/// </summary>
		internal int Handle
		{
			get { return m_handle; }
		}
	}
}
