using System;
using System.Runtime.InteropServices;

namespace GpsShapeNET
{
	/// <summary>
	/// A shape file that the map draws (Map.NewMapShapeFile). It lives in the map library as a handle.
	/// </summary>
	public class ShapeFile : IDisposable
	{
		private int m_handle;

		// interop
		[DllImport("GpsLibCE", EntryPoint = "ShapeFile_New")]
		static extern int ShapeFile_New();
		[DllImport("GpsLibCE", EntryPoint = "ShapeFile_Delete")]
		static extern void ShapeFile_Delete(int handle);

		/// <summary>
		/// Default constructor: a new, empty shape file in the map library.
		/// </summary>
		public ShapeFile()
		{
			m_handle = ShapeFile_New();
		}

		~ShapeFile()
		{
			Dispose();
		}

		/// <summary>
		/// Release the shape file. A map shape file made from it keeps only the handle.
		/// </summary>
		public void Dispose()
		{
			ShapeFile_Delete(m_handle);
			m_handle = 0;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The map library's handle of the shape file.
		/// </summary>
		internal int Handle
		{
			get { return m_handle; }
		}
	}
}
