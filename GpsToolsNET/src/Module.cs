/*
 * Gathers the native entry points and small helpers the library calls through one static class:
 * int-handle imports from GateApiXP, Win32 serial-port and file imports from kernel32, and
 * malloc/free from libc. Each kernel32 import is reached through a same-named public wrapper that
 * forwards its arguments unchanged. Math functions are thin aliases over System.Math. ConvertSpeed
 * routes every conversion through knots, and the two variant converters move ints and strings
 * between managed objects and gtVariant, releasing the temporary gtString reference they take.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using GpsToolsNET;

internal class Module
{
	/// <summary>
	/// Unit codes ConvertSpeed accepts for both its input and output argument.
	/// </summary>
	private const int SpeedKnots = 0;
	private const int SpeedMps = 1;
	private const int SpeedKph = 2;
	private const int SpeedMph = 3;

	/// <summary>
	/// GateApiXP objects are addressed by int handles: the New calls return one, the Delete calls
	/// take one, and the GetErrHandle calls return another int handle, the kind of argument
	/// Error_ErrNum and Error_ErrDesc take.
	/// </summary>
	[DllImport("GateApiXP", EntryPoint = "Error_ErrNum")]
	public static extern short Error_ErrNum(int handle);
	[DllImport("GateApiXP", EntryPoint = "L_Reg", CharSet = CharSet.Unicode)]
	public static extern void L_Reg(int handle, string E, string K, int D);
	[DllImport("GateApiXP", EntryPoint = "L_Delete")]
	public static extern void L_Delete(int handle);
	[DllImport("GateApiXP", EntryPoint = "L_GetErrHandle")]
	public static extern int L_GetErrHandle(int handle);
	[DllImport("GateApiXP", EntryPoint = "L_New")]
	public static extern int L_New();
	/// <summary>
	/// Text comes back as a native pointer written into the ref IntPtr rather than as a managed
	/// string, so the caller must marshal it itself.
	/// </summary>
	[DllImport("GateApiXP", EntryPoint = "Simple_Read")]
	public static extern bool Simple_Read(int handle, int Timeout, ref IntPtr str);
	[DllImport("GateApiXP", EntryPoint = "Error_ErrDesc")]
	public static extern void Error_ErrDesc(int handle, ref IntPtr msg);
	/// <summary>
	/// CharSet.Unicode marshals the string arguments of these imports as UTF-16.
	/// </summary>
	[DllImport("GateApiXP", EntryPoint = "Simple_Write", CharSet = CharSet.Unicode)]
	public static extern void Simple_Write(int handle, string Data0);
	[DllImport("GateApiXP", EntryPoint = "Simple_StartGpsGate")]
	public static extern void Simple_StartGpsGate(int handle);
	[DllImport("GateApiXP", EntryPoint = "Simple_Open", CharSet = CharSet.Unicode)]
	public static extern void Simple_Open(int handle, string Name);
	[DllImport("GateApiXP", EntryPoint = "Simple_Close")]
	public static extern void Simple_Close(int handle);
	[DllImport("GateApiXP", EntryPoint = "Simple_Delete")]
	public static extern void Simple_Delete(int handle);
	[DllImport("GateApiXP", EntryPoint = "Simple_GetErrHandle")]
	public static extern int Simple_GetErrHandle(int handle);
	[DllImport("GateApiXP", EntryPoint = "Simple_New")]
	public static extern int Simple_New();

	/// <summary>
	/// Win32 handles are carried as int and struct arguments as raw pointers, so any OVERLAPPED,
	/// DCB or COMMTIMEOUTS passed must be pinned or on the stack. SetLastError = true keeps the
	/// failure code for GetLastError below.
	/// </summary>
	[DllImport("kernel32", EntryPoint = "GetOverlappedResult", SetLastError = true)]
	public static extern unsafe bool GetOverlappedResultXP(int hFile, OVERLAPPED* lpOverlapped, uint* lpNumberOfBytesTransferred, uint bWait);
	[DllImport("kernel32", EntryPoint = "WaitCommEvent", SetLastError = true)]
	public static extern unsafe bool WaitCommEventXP(int hFile, uint* lpEvtMask, OVERLAPPED* lpOverlapped);
	[DllImport("kernel32", EntryPoint = "GetCommModemStatus", SetLastError = true)]
	public static extern unsafe bool GetCommModemStatusXP(int hFile, uint* lpModemStat);
	[DllImport("kernel32", EntryPoint = "SetCommMask", SetLastError = true)]
	public static extern bool SetCommMaskXP(int hFile, uint dwEvtMask);
	[DllImport("kernel32", EntryPoint = "SetupComm", SetLastError = true)]
	public static extern bool SetupCommXP(int hFile, uint dwInQueue, uint dwOutQueue);
	/// <summary>
	/// CharSet.Auto makes the marshaller pick the wide CreateFileW on Windows, matching the Unicode
	/// path string.
	/// </summary>
	[DllImport("kernel32", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern unsafe int CreateFileXP(string lpFileName, uint dwDesiredAccess, uint dwShareMode, void* securityAttrs, uint dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile);
	[DllImport("kernel32", EntryPoint = "PurgeComm", SetLastError = true)]
	public static extern bool PurgeCommXP(int handle, int flags);
	[DllImport("kernel32", EntryPoint = "EscapeCommFunction", SetLastError = true)]
	public static extern bool EscapeCommFunctionXP(int handle, int function);
	[DllImport("kernel32", EntryPoint = "SetCommTimeouts", SetLastError = true)]
	public static extern unsafe bool SetCommTimeoutsXP(int handle, COMMTIMEOUTS* timeouts);
	[DllImport("kernel32", EntryPoint = "GetCommTimeouts", SetLastError = true)]
	public static extern unsafe bool GetCommTimeoutsXP(int handle, COMMTIMEOUTS* timeouts);
	[DllImport("kernel32", EntryPoint = "SetCommState", SetLastError = true)]
	public static extern unsafe bool SetCommStateXP(int handle, DCB* dcb);
	[DllImport("kernel32", EntryPoint = "GetCommState", SetLastError = true)]
	public static extern unsafe bool GetCommStateXP(int handle, DCB* dcb);
	[DllImport("kernel32", EntryPoint = "WriteFile", SetLastError = true)]
	public static extern unsafe int WriteFileXP(int handle, void* bytes, uint numBytesToWrite, uint* numBytesWritten, OVERLAPPED* overlapped);
	[DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
	public static extern unsafe int ReadFileXP(int handle, void* bytes, uint numBytesToRead, uint* numBytesRead, OVERLAPPED* overlapped);
	[DllImport("kernel32", EntryPoint = "CloseHandle", SetLastError = true)]
	public static extern bool CloseHandleXP(int handle);

	/// <summary>
	/// The C library's free: it frees memory allocated on the native side, such as an error
	/// description.
	/// </summary>
	[DllImport("libc", EntryPoint = "free")]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p0);

	[DllImport("libc", EntryPoint = "malloc")]
	private static extern IntPtr malloc(UIntPtr size);

	/// <summary>
	/// Allocates native memory that delete frees; the address is handed out as a whole number.
	/// </summary>
	public static long @new(uint size)
	{
		// The pointer is widened to long so the address also fits in 64-bit processes; it must be
		// cast back to a pointer for delete to free it.
		return (long)malloc((UIntPtr)size);
	}

	/// <summary>
	/// The last handle given out by gtHandle.CreateNewHandle.
	/// </summary>
	public static int last_handle;

	/// <summary>
	/// Angle constants pi/2, 2*pi and 180/pi; multiplying radians by the last gives degrees.
	/// </summary>
	public const double gtTrigAngle_HalfPi = 1.5707963267948966;
	public const double gtTrigAngle_2Pi = 6.283185307179586;
	public const double gtBearingAngle_To_Degrees = 57.29577951308232;

	public const string ERRMSG_INVALID_ARGUMENT = "Invalid argument.";
	public const string ERRMSG_INVALID_LATITUDE = "Invalid latitude.";
	public const string ERRMSG_DEGREES_BETWEEN_0_AND_90 = "Degrees must be between 0 and 90.";
	public const string ERRMSG_INVALID_ZONE = "Invalid zone.";
	public const string ERRMSG_UNKNOWN_DATUM = "Unknown datum.";
	public const string ERRMSG_COM_PORT_DOES_NOT_EXIST = "The COM port does not exist.";
	public const string ERRMSG_COM_PORT_IN_USE = "The COM port is in use.";
	public const string ERRMSG_COULD_NOT_OPEN_COM_PORT = "Could not open the COM port.";
	public const string ERRMSG_COM_PORT_IS_OPEN = "The COM port is open.";
	public const string ERRMSG_LICENSE_NOT_VALID = "No valid licence key.";

	/// <summary>
	/// Aliases with no range checks of their own, so gt_asin(2) or gt_sqrt(-1) return NaN just as
	/// Math does.
	/// </summary>
	public static double gt_atan2(double a, double b) { return Math.Atan2(a, b); }
	public static double gt_cos(double a) { return Math.Cos(a); }
	public static double gt_sin(double a) { return Math.Sin(a); }
	public static double gt_sqrt(double a) { return Math.Sqrt(a); }
	public static double gt_pow(double a, double b) { return Math.Pow(a, b); }
	public static double gt_exp(double a) { return Math.Exp(a); }
	public static double gt_atan(double a) { return Math.Atan(a); }
	public static double gt_tan(double a) { return Math.Tan(a); }
	public static double gt_asin(double a) { return Math.Asin(a); }
	public static double gt_log(double a) { return Math.Log(a); }
	public static double gt_acos(double a) { return Math.Acos(a); }

	public static bool m_compact()
	{
		return false;
	}

	/// <summary>
	/// Meaningful only straight after a kernel32 import that failed, since SetLastError = true
	/// saves that code and a later interop call can overwrite it.
	/// </summary>
	public static int GetLastError()
	{
		return Marshal.GetLastWin32Error();
	}

	/// <summary>
	/// These wrappers pass every argument to the matching XP import unchanged and return its
	/// result, adding no checks.
	/// </summary>
	public static bool CloseHandle(int handle)
	{
		return CloseHandleXP(handle);
	}

	/// <summary>
	/// ReadFile and WriteFile return the raw Win32 BOOL as int: zero means failure, which
	/// GetLastError then explains.
	/// </summary>
	public static unsafe int ReadFile(int handle, void* bytes, uint numBytesToRead, uint* numBytesRead, OVERLAPPED* overlapped)
	{
		return ReadFileXP(handle, bytes, numBytesToRead, numBytesRead, overlapped);
	}

	public static unsafe int WriteFile(int handle, void* bytes, uint numBytesToWrite, uint* numBytesWritten, OVERLAPPED* overlapped)
	{
		return WriteFileXP(handle, bytes, numBytesToWrite, numBytesWritten, overlapped);
	}

	public static unsafe bool GetCommState(int handle, DCB* dcb)
	{
		return GetCommStateXP(handle, dcb);
	}

	public static unsafe bool SetCommState(int handle, DCB* dcb)
	{
		return SetCommStateXP(handle, dcb);
	}

	public static unsafe bool GetCommTimeouts(int handle, COMMTIMEOUTS* timeouts)
	{
		return GetCommTimeoutsXP(handle, timeouts);
	}

	public static unsafe bool SetCommTimeouts(int handle, COMMTIMEOUTS* timeouts)
	{
		return SetCommTimeoutsXP(handle, timeouts);
	}

	public static bool EscapeCommFunction(int handle, int i)
	{
		return EscapeCommFunctionXP(handle, i);
	}

	public static bool PurgeComm(int handle, int i)
	{
		return PurgeCommXP(handle, i);
	}

	public static unsafe int CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, void* securityAttrs, uint dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile)
	{
		return CreateFileXP(lpFileName, dwDesiredAccess, dwShareMode, securityAttrs, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFile);
	}

	public static bool SetupComm(int hFile, uint dwInQueue, uint dwOutQueue)
	{
		return SetupCommXP(hFile, dwInQueue, dwOutQueue);
	}

	public static bool SetCommMask(int hFile, uint dwEvtMask)
	{
		return SetCommMaskXP(hFile, dwEvtMask);
	}

	public static unsafe bool GetCommModemStatus(int hFile, uint* lpModemStat)
	{
		return GetCommModemStatusXP(hFile, lpModemStat);
	}

	public static unsafe bool WaitCommEvent(int hFile, uint* lpEvtMask, OVERLAPPED* lpOverlapped)
	{
		return WaitCommEventXP(hFile, lpEvtMask, lpOverlapped);
	}

	public static unsafe bool GetOverlappedResult(int hFile, OVERLAPPED* lpOverlapped, uint* lpNumberOfBytesTransferred, uint bWait)
	{
		return GetOverlappedResultXP(hFile, lpOverlapped, lpNumberOfBytesTransferred, bWait);
	}

	/// <summary>
	/// Turns the input into knots, then scales knots into the output unit. Example: 10 with
	/// SpeedMps in and SpeedKph out becomes 19.438 knots, then about 36.0.
	/// </summary>
	public static double ConvertSpeed(double speed, int input_frm, int output_frm)
	{
		// Stays 0 when input_frm matches no case, so an unknown input code yields 0 whatever the
		// speed.
		double knots = 0.0;

		switch(input_frm)
		{
		case SpeedKnots:
			knots = speed;
			break;
		case SpeedMps:
			knots = speed * 1.9438483648751945;
			break;
		case SpeedKph:
			knots = speed * 0.539957879131999;
			break;
		case SpeedMph:
			knots = speed * 0.868977973033807;
			break;
		}

		// SpeedKnots has no case here, so knots output, and any unknown output code, return the
		// knots value unchanged.
		switch(output_frm)
		{
		case SpeedMps:
			knots *= 0.51444341959472;
			break;
		case SpeedKph:
			knots *= 1.85199631054099;
			break;
		case SpeedMph:
			knots *= 1.1507771555;
			break;
		}
		return knots;
	}

	/// <summary>
	/// A value type is unboxed as int, so only a boxed int works; any other value type, such as a
	/// double, throws InvalidCastException. A reference type that is not a string reaches gtString
	/// as null. Null input returns null.
	/// </summary>
	public static gtVariant ConvertObjectToVariant(object obj)
	{
		gtVariant var = null;

		if(obj != null)
		{
			if(obj.GetType().IsValueType)
				var = new gtVariant((int)obj);
			else
			{
				gtString gs = new gtString(obj as string);
				var = new gtVariant(gs);
				// Drops this method's reference to the temporary gtString after handing it to the
				// variant, destroying it only if that leaves the count at zero.
				if(gs != null && gs.ReleaseObject() == 0)
					gs.__dtor();
			}
		}
		return var;
	}

	/// <summary>
	/// Returns a boxed int, a managed string, or null when the variant is null or holds neither an
	/// int nor a string.
	/// </summary>
	public static object ConvertVariantToObject(gtVariant variant)
	{
		object obj = null;

		if(variant != null)
		{
			if(variant.IsInt())
				obj = variant.GetInt();
			else if(variant.IsString())
			{
				gtString gs = variant.GetString();
				obj = gs.TString();
				// The gtString from GetString is released here after TString has produced obj,
				// following the same rule as in ConvertObjectToVariant.
				if(gs != null && gs.ReleaseObject() == 0)
					gs.__dtor();
			}
		}
		return obj;
	}
}
