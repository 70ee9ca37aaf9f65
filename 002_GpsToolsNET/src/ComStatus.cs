namespace GpsToolsNET
{
	public partial class ComStatus
	{
		private gtComStatus m_pComStatus;
		/// <summary>
		/// Each getter reads the value first and then runs the error check, so a reported error
		/// raises before the value is returned.
		/// </summary>
		public bool	ValidNmea	{get{bool __gpstools_tmp__rval = m_pComStatus.GetValidNmea();m_check_err();return __gpstools_tmp__rval;} }
		public short	ComPort	{get{short __gpstools_tmp__rval = m_pComStatus.GetComPort();m_check_err();return __gpstools_tmp__rval;} }
		public int	BaudRate	{get{int __gpstools_tmp__rval = m_pComStatus.GetBaudRate();m_check_err();return __gpstools_tmp__rval;} }
		public bool	ValidFix	{get{bool __gpstools_tmp__rval = m_pComStatus.GetValidFix();m_check_err();return __gpstools_tmp__rval;} }

		internal  ComStatus( gtComStatus src ) {	m_pComStatus = src;	}
		private void m_check_err() { m_pComStatus.RaiseErr(); }
		
	}
}
