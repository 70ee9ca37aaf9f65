/*
 * Plain holder for serial-port status values: each field has a getter and a setter that copy it
 * without checks. Close resets every field to zero or false.
 */
namespace GpsToolsNET
{
	internal class gtComStatus : gtObject
	{
		private int m_baud_rate;
		private short m_com_port;
		private bool m_rtcm;
		private bool m_valid_fix;
		private bool m_valid_nmea;

		/// <summary>
		/// Only resets values and releases nothing, so the same object can be filled again
		/// afterwards.
		/// </summary>
		public override void Close()
		{
			m_baud_rate = 0;
			m_com_port = 0;
			m_rtcm = false;
			m_valid_fix = false;
			m_valid_nmea = false;
		}

		public int GetBaudRate() { return m_baud_rate; }
		public void SetBaudRate(int v) { m_baud_rate = v; }
		public short GetComPort() { return m_com_port; }
		public void SetComPort(short v) { m_com_port = v; }
		public bool GetValidRtcm() { return m_rtcm; }
		public void SetValidRtcm(bool v) { m_rtcm = v; }
		public bool GetValidNmea() { return m_valid_nmea; }
		public void SetValidNmea(bool v) { m_valid_nmea = v; }
		public bool GetValidFix() { return m_valid_fix; }
		public void SetValidFix(bool v) { m_valid_fix = v; }
	}
}
