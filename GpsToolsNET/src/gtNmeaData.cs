using System;

namespace GpsToolsNET
{
	/// <summary>
	/// What GGA and GLL sentences share: the position, the time and whether the fix is valid.
	/// </summary>
	internal class gtNmeaFixSentence : gtObject
	{
		protected bool m_valid;
		protected gtPosition m_position;
		protected gtDateTime m_utc;
		protected gtNmeaSentence m_sentence;

		public override void Close()
		{
			if ((m_position != null) && (m_position.ReleaseObject()==0)) m_position.__dtor();
			m_position = null;
			if ((m_utc != null) && (m_utc.ReleaseObject()==0)) m_utc.__dtor();
			m_utc = null;
			if ((m_sentence != null) && (m_sentence.ReleaseObject()==0)) m_sentence.__dtor();
			m_sentence = null;
			m_valid = false;
		}

		public bool GetValid() { return m_valid; }

		public gtDateTime GetUTC()
		{
			if (m_utc != null) m_utc.AddReference();
			return m_utc;
		}

		public gtPosition GetPosition()
		{
			if (m_position != null) return m_position.Copy();
			return null;
		}

		/// <summary>
		/// Takes the sentence and reads the time and position from the given fields (-1: none).
		/// </summary>
		protected void m_set(gtNmeaSentence sentence, int datum_inx, int time_inx, int latitude_inx, int altitude_inx, int separation_inx)
		{
			Close();
			sentence.AddReference();
			m_sentence = sentence;

			gtString time = m_sentence.GetField(time_inx);
			m_utc = new gtDateTime(null, time);
			gtString latitude = m_sentence.GetField(latitude_inx);
			gtString latitude_dir = m_sentence.GetField(latitude_inx + 1);
			gtString longitude = m_sentence.GetField(latitude_inx + 2);
			gtString longitude_dir = m_sentence.GetField(latitude_inx + 3);
			gtString altitude = m_sentence.GetField(altitude_inx);
			gtString separation = m_sentence.GetField(separation_inx);
			m_position = new gtPosition(latitude, latitude_dir, longitude, longitude_dir,
				altitude, separation, (short)datum_inx);
			gtString[] fields = { time, latitude, latitude_dir, longitude, longitude_dir, altitude, separation };
			foreach (gtString field in fields)
				if ((field != null) && (field.ReleaseObject()==0)) field.__dtor();
		}
	}

	/// <summary>
	/// GGA: 1 time, 2 to 5 position, 6 fix quality (valid when not 0), 9 altitude above sea level,
	/// 11 geoid separation.
	/// </summary>
	internal class gtNmeaGGA : gtNmeaFixSentence
	{
		public gtNmeaGGA(gtNmeaSentence sentence, int datum_inx)
		{
			if ((sentence != null) && (sentence.GetCmd() == gtNmeaSentence.CMD_GGA)) {
				m_set(sentence, datum_inx, 1, 2, 9, 11);
				gtString quality = m_sentence.GetField(6);
				m_valid = (quality != null) && (quality.ToInt() != 0);
				if ((quality != null) && (quality.ReleaseObject()==0)) quality.__dtor();
			}
		}
	}

	/// <summary>
	/// GLL: 1 to 4 position, 5 time, 6 status (valid when 'A').
	/// </summary>
	internal class gtNmeaGLL : gtNmeaFixSentence
	{
		public gtNmeaGLL(gtNmeaSentence sentence, int datum_inx)
		{
			if ((sentence != null) && (sentence.GetCmd() == gtNmeaSentence.CMD_GLL)) {
				m_set(sentence, datum_inx, 5, 1, -1, -1);
				gtString valid = m_sentence.GetField(6);
				m_valid = (valid != null) && (valid.GetChar(0) == 'A');
				if ((valid != null) && (valid.ReleaseObject()==0)) valid.__dtor();
			}
		}
	}

	/// <summary>
	/// Speed over ground, held in knots, and heading in degrees.
	/// </summary>
	internal class gtMovement : gtObject
	{
		private double m_speed;
		private double m_heading;

		public gtMovement(double speed_knots, double heading)
		{
			m_speed = speed_knots;
			m_heading = heading;
		}

		public double GetSpeed(int frm)
		{
			this.m_clear_err();
			return Module.ConvertSpeed(m_speed, 0, frm);
		}

		public double GetHeading()
		{
			this.m_clear_err();
			return m_heading;
		}
	}

	/// <summary>
	/// One satellite in view; its handle is the satellite's number.
	/// </summary>
	internal class gtSatellite : gtObject
	{
		private short m_snr;
		private short m_elevation;
		private short m_azimuth;
		private bool m_used_for_fix;

		public gtSatellite(short id, short elevation, short azimuth, short snr, bool used_for_fix)
		{
			SetHandle(id);
			m_elevation = elevation;
			m_azimuth = azimuth;
			m_snr = snr;
			m_used_for_fix = used_for_fix;
		}

		public short GetSNR() { this.m_clear_err(); return m_snr; }
		public short GetElevation() { this.m_clear_err(); return m_elevation; }
		public short GetAzimuth() { this.m_clear_err(); return m_azimuth; }
		public bool GetUsedForFix() { this.m_clear_err(); return m_used_for_fix; }
	}

	/// <summary>
	/// The satellites of one complete GSV cycle; Item is 1-based.
	/// </summary>
	internal class gtSatellites : gtObject
	{
		private gtLinkedList m_list;

		public gtSatellites()
		{
			m_list = new gtLinkedList();
		}

		public override void Close()
		{
			m_list.Close();
		}

		public void Insert(gtSatellite satellite)
		{
			m_list.Insert(satellite);
		}

		public short GetCount()
		{
			this.m_clear_err();
			return (short)m_list.Count();
		}

		/// <summary>
		/// An index outside 1..count sets error 10003 and returns null.
		/// </summary>
		public gtSatellite Item(short index)
		{
			this.m_clear_err();
			if (index < 1 || index > m_list.Count())
			{
				m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
				return null;
			}
			return (gtSatellite)m_list.GetByIndex(index);
		}
	}
}
