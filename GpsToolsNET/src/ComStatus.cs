/*
 * Read-only view of serial-port status held in a gtComStatus: each getter reads its value, then
 * calls RaiseErr, and returns the value only if that call does not throw.
 */
namespace GpsToolsNET
{
	public partial class ComStatus
	{
		private gtComStatus m_pComStatus;
		public bool	ValidNmea	{get{bool result = m_pComStatus.GetValidNmea();m_check_err();return result;} }
		public short	ComPort	{get{short result = m_pComStatus.GetComPort();m_check_err();return result;} }
		public int	BaudRate	{get{int result = m_pComStatus.GetBaudRate();m_check_err();return result;} }
		public bool	ValidFix	{get{bool result = m_pComStatus.GetValidFix();m_check_err();return result;} }

		internal  ComStatus( gtComStatus src ) {	m_pComStatus = src;	}
		private void m_check_err() { m_pComStatus.RaiseErr(); }
		
	}
}
