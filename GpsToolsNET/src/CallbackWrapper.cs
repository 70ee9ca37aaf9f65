/*
 * Holds one event's type and data, then hands itself to the owning parser's DoEvent.
 */
using System;

namespace GpsToolsNET
{
	internal class CallbackWrapper
	{
		internal int EventData = 0;
		internal int EventType = 0;
		private NmeaParser m_parent = null;

		internal CallbackWrapper(NmeaParser parent)
		{
			m_parent = parent;
		}

		/// <summary>
		/// Has the EventHandler signature, but both arguments are ignored.
		/// </summary>
		internal void ChangeToMainThread(object o, EventArgs ea)
		{
			m_parent.DoEvent(this);
		}
	}
}
