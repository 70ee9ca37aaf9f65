using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	/// <summary>
	/// ActiveX components report errors differently, we turn them into.NET exceptions
	/// </summary>
	internal class Error
	{
		private int m_error_handle;

		[DllImport("GpsLibCE")]
		private static extern short Error_ErrNum(int handle);

		[DllImport("GpsLibCE")]
		private static extern short Error_ErrDesc(int handle, ref IntPtr msg);

		[DllImport("oleaut32.dll")]
		private static extern int SysFreeString(IntPtr bstr);

		internal Error(int handle)
		{
			m_error_handle = handle;
		}
		// do this after every call into a COM object 
		internal void m_check_err()
		{
			// Zero means no error, so nothing is read or thrown.
			short num = Error_ErrNum(m_error_handle);
			if (num != 0)
			{
				IntPtr bstr = new IntPtr(0);
				Error_ErrDesc(m_error_handle, ref bstr);
				// Read the text before freeing, since the string is copied out of the BSTR.
				string text = Marshal.PtrToStringUni(bstr);
				if (bstr != IntPtr.Zero)
				{
					SysFreeString(bstr);
				}
				// The message puts the number in brackets before the text, e.g. "[5] text".
				throw new Exception("["+num.ToString()+"] "+text);
			}
		}
	}
}
