using System.Runtime.InteropServices;

namespace GpsToolsNET
{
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
