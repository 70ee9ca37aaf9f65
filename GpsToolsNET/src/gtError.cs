namespace GpsToolsNET
{
	/// <summary>
	/// Holds the last error number and a native-allocated description; the description must be
	/// freed through Module.delete, never by the GC.
	/// </summary>
	internal unsafe class gtError
	{
		protected int m_err_num;
		protected sbyte* m_err_desc;

		public gtError()
		{
			m_err_desc = null;
			m_err_num = 0;
		}

		public int GetErrNum()
		{
			return m_err_num;
		}

		public sbyte* GetErrDesc()
		{
			return m_err_desc;
		}

		/// <summary>
		/// Raises the last error the way every public call reports one: "[number] text".
		/// </summary>
		public void RaiseErr()
		{
			if(m_err_num != 0)
				throw new System.Exception("[" + m_err_num + "] " + (m_err_desc != null ? new string(m_err_desc) : ""));
		}

		protected void m_clear_err()
		{
			m_err_num = 0;
			// Nulling the pointer after delete prevents a double free on a later clear.
			if(m_err_desc != null)
			{
				Module.delete(m_err_desc);
				m_err_desc = null;
			}
		}
	}
}
