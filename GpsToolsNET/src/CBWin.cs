/*
 * Windows CE message window that hands every message it receives to the owning parser's OnMessage.
 */
using Microsoft.WindowsCE.Forms;

namespace GpsToolsNET
{
	internal class CBWin : MessageWindow
	{
		internal const int WM_USER = 0x0400;
		/// <summary>
		/// Custom message id placed above WM_USER.
		/// </summary>
		internal const int WM_GPSTOOLS_EV = WM_USER + 101;
		internal	NmeaParser Parent;

		internal CBWin(NmeaParser parent)
		{
			Parent = parent;
		}

		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
		{
			Parent.OnMessage(msg);
		}
	}
}
