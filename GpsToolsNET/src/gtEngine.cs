using System;

namespace GpsToolsNET
{
	/// <summary>
	/// The engine behind NmeaParser. Text from Parse (and from the serial port) is queued to the
	/// engine's own thread, which cuts it into whole sentences with gtNmeaParser, keeps the latest
	/// fix, satellites, movement, quality and port status, and raises the events: on its own thread
	/// when multithreading, else on the sync control's thread through gtFormSync.
	/// </summary>
	internal class gtEngine : gtObject
	{
		/// <summary>
		/// Event types for EventInterval, in the order of NmeaParser's events.
		/// </summary>
		public const int EV_GENERIC = 1;
		public const int EV_GGA = 2;
		public const int EV_GLL = 3;
		public const int EV_RMC = 4;
		public const int EV_GPS_FIX = 5;
		public const int EV_SATELLITES = 6;
		public const int EV_MOVEMENT = 7;
		public const int EV_QUALITY = 8;
		public const int EV_COM_STATUS = 9;

		/// <summary>
		/// ValidNmea and ValidFix turn false when no whole sentence arrived for this many ms.
		/// </summary>
		private const uint STATUS_TIMEOUT = 3000;

		public fpGeneric CallbackGeneric;
		public fpGGA CallbackGGA;
		public fpGLL CallbackGLL;
		public fpRMC CallbackRMC;
		public fpGpsFix CallbackGpsFix;
		public fpSatellites CallbackSatellites;
		public fpMovement CallbackMovement;
		public fpQuality CallbackQuality;
		public fpComStatus CallbackComStatus;

		private gtNmeaParser m_parser;
		private gtThread m_thread;
		private gtEvent m_stop_ev;
		private gtEvent m_data_ev;
		private gtFifoList m_data_fifo;
		private gtFormSync m_form_sync;
		private bool m_multithreading;
		private bool m_all_events_generic;
		private bool m_no_events;
		private short m_gps_datum;
		private int[] m_event_interval;
		private uint[] m_event_next;

		// The latest of each, and an event that is set once the first has arrived. Fixes are kept
		// by the command code of their sentence, 0 for any.
		private gtGpsFix[] m_gps_fix;
		private gtEvent[] m_gps_fix_ev;
		private gtSatellites m_satellites;
		private gtEvent m_satellites_ev;
		private gtMovement m_movement;
		private gtEvent m_movement_ev;
		private gtQuality m_quality;
		private gtEvent m_quality_ev;

		private gtSatellites m_gsv_cycle;		// the satellites of the GSV cycle being read
		private int[] m_used_prns;				// the satellites the last GSA used for the fix
		private gtComStatus m_com_status;
		private uint m_last_nmea_tick;

		private gtSerialEx m_serial;
		private gtEvent m_read_ev;				// the serial port's: data arrived
		private gtEvent m_error_ev;				// the serial port's: reading or writing failed

		public gtEngine()
		{
			m_parser = new gtNmeaParser();
			m_thread = new gtThread();
			m_stop_ev = new gtEvent();
			m_data_ev = new gtEvent();
			m_data_fifo = new gtFifoList();
			m_form_sync = new gtFormSync();
			m_multithreading = true;
			m_gps_datum = 1;
			m_event_interval = new int[EV_COM_STATUS + 1];
			m_event_next = new uint[EV_COM_STATUS + 1];
			m_gps_fix = new gtGpsFix[gtNmeaSentence.CMD_GLL + 1];
			m_gps_fix_ev = new gtEvent[gtNmeaSentence.CMD_GLL + 1];
			for (int i = 0; i < m_gps_fix_ev.Length; i++)
				m_gps_fix_ev[i] = new gtEvent();
			m_satellites_ev = new gtEvent();
			m_movement_ev = new gtEvent();
			m_quality_ev = new gtEvent();
			m_used_prns = new int[0];
			m_com_status = new gtComStatus();
			m_serial = new gtSerialEx();
			m_read_ev = m_serial.GetReadEvent();
			m_error_ev = m_serial.GetErrorEvent();
			m_com_status.SetComPort((short)m_serial.GetPort());
			m_com_status.SetBaudRate(m_serial.GetBaudRate());
			m_thread.Open(this);
		}

		/// <summary>
		/// Stops the engine's thread and drops the events still waiting for the sync control.
		/// </summary>
		public override void Close()
		{
			m_stop_ev.Set();
			m_thread.Close();
			m_serial.Close();
			m_form_sync.Close();
		}

		public override void Callback(gtObject caller, gtObject param)
		{
			if (m_thread.IsSame(caller))
				m_worker_thread();
			else
				m_dispatch(((gtMessage)caller).GetMessageID(), param);
		}

		public void Parse(gtString data)
		{
			m_clear_err();
			if (data == null) return;
			gtDataObject obj = m_to_data(data);
			EnterLock();
			m_data_fifo.Insert(obj);
			ExitLock();
			m_data_ev.Set();
			if (obj.ReleaseObject() == 0) obj.__dtor();
		}

		/// <summary>
		/// The latest fix from a sentence of command code fix_type (RMC 1, GGA 2, GLL 3; 0 any),
		/// waiting up to timeout ms for a first one; null when none came.
		/// </summary>
		public gtGpsFix GetGpsFix(int timeout, short fix_type)
		{
			m_clear_err();
			if (fix_type < 0 || fix_type >= m_gps_fix.Length)
			{
				m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
				return null;
			}
			m_gps_fix_ev[fix_type].WaitTimeout(timeout);
			return m_get_latest(ref m_gps_fix[fix_type]);
		}

		public gtSatellites GetSatellites(int timeout)
		{
			m_clear_err();
			m_satellites_ev.WaitTimeout(timeout);
			return m_get_latest(ref m_satellites);
		}

		public gtMovement GetMovement(int timeout)
		{
			m_clear_err();
			m_movement_ev.WaitTimeout(timeout);
			return m_get_latest(ref m_movement);
		}

		public gtQuality GetQuality(int timeout)
		{
			m_clear_err();
			m_quality_ev.WaitTimeout(timeout);
			return m_get_latest(ref m_quality);
		}

		public gtComStatus GetComStatus()
		{
			m_clear_err();
			EnterLock();
			gtComStatus status = m_copy_status();
			ExitLock();
			return status;
		}

		public gtFormSync GetFormSync()
		{
			m_form_sync.AddReference();
			return m_form_sync;
		}

		public void SetMultiThreading(bool v) { m_clear_err(); m_multithreading = v; }
		public void SetAllEventsGeneric(bool v) { m_clear_err(); m_all_events_generic = v; }
		public void SetNoEvents(bool v) { m_clear_err(); m_no_events = v; }
		public void SetChecksumMandatory(bool v) { m_clear_err(); m_parser.SetChecksumMandatory(v); }
		public short GetGpsDatum() { return m_gps_datum; }

		public void SetGpsDatum(short v)
		{
			m_clear_err();
			if (v < 1 || v > 28)
				m_set_err(10003, Module.ERRMSG_UNKNOWN_DATUM);
			else
				m_gps_datum = v;
		}

		/// <summary>
		/// Lets event_type (EV_GENERIC ... EV_COM_STATUS) fire at most once per interval ms; 0 lifts
		/// the limit.
		/// </summary>
		public void EventInterval(int interval, int event_type)
		{
			m_clear_err();
			if (event_type < EV_GENERIC || event_type > EV_COM_STATUS || interval < 0)
				m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
			else
			{
				m_event_interval[event_type] = interval;
				m_event_next[event_type] = 0;
			}
		}

		/// <summary>
		/// Opens the serial port, whose data then goes the way of Parse's, or closes it.
		/// </summary>
		public void SetPortEnabled(bool v)
		{
			m_clear_err();
			if (v && !m_serial.IsOpened())
			{
				m_serial.Open();
				m_copy_err(m_serial);
			}
			else if (!v && m_serial.IsOpened())
			{
				m_serial.Close();
				m_set_status(false, false);
			}
		}

		public void SetComPort(short v)
		{
			m_clear_err();
			if (!gtSerial.ValidPort(v))
				m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
			else
			{
				m_serial.SetPort(v);
				if (m_copy_err(m_serial) == 0)
					m_set_status(m_com_status.GetValidNmea(), m_com_status.GetValidFix());
			}
		}

		public void SetBaudRate(int v)
		{
			m_clear_err();
			if (!gtSerial.ValidBaudRate(v))
				m_set_err(10003, Module.ERRMSG_INVALID_ARGUMENT);
			else
			{
				m_serial.SetBaudRate(v);
				if (m_copy_err(m_serial) == 0)
					m_set_status(m_com_status.GetValidNmea(), m_com_status.GetValidFix());
			}
		}

		/// <summary>
		/// Writes the text to the open port.
		/// </summary>
		public void WriteData(gtString data)
		{
			m_clear_err();
			if (data == null) return;
			gtDataObject obj = m_to_data(data);
			m_serial.Write(obj);
			if (obj.ReleaseObject() == 0) obj.__dtor();
		}

		/// <summary>
		/// The text's characters as bytes, the way the serial port carries them.
		/// </summary>
		private static unsafe gtDataObject m_to_data(gtString text)
		{
			sbyte[] bytes = new sbyte[text.Len() + 1];
			fixed (sbyte* p = bytes)
			{
				text.CopyToArray(p, bytes.Length);
				return new gtDataObject(p, text.Len());
			}
		}

		private T m_get_latest<T>(ref T latest) where T : gtObject
		{
			EnterLock();
			T obj = latest;
			if (obj != null) obj.AddReference();
			ExitLock();
			return obj;
		}

		/// <summary>
		/// Makes obj the latest, signals that one has arrived and drops the one before.
		/// </summary>
		private void m_set_latest<T>(ref T latest, T obj, gtEvent ev) where T : gtObject
		{
			EnterLock();
			T old = latest;
			latest = obj;
			ExitLock();
			ev.Set();
			if ((old != null) && (old.ReleaseObject() == 0)) old.__dtor();
		}

		private gtComStatus m_copy_status()
		{
			gtComStatus status = new gtComStatus();
			status.SetComPort(m_com_status.GetComPort());
			status.SetBaudRate(m_com_status.GetBaudRate());
			status.SetValidNmea(m_com_status.GetValidNmea());
			status.SetValidFix(m_com_status.GetValidFix());
			return status;
		}

		private unsafe void m_worker_thread()
		{
			gtEventList events = new gtEventList();
			events.AddEvent(m_stop_ev);
			events.AddEvent(m_data_ev);
			events.AddEvent(m_read_ev);
			events.AddEvent(m_error_ev);
			while (true)
			{
				gtEvent ev = events.WaitTimeout(1000);
				bool stop = m_stop_ev.IsSame(ev);
				if ((ev != null) && (ev.ReleaseObject() == 0)) ev.__dtor();
				if (stop) break;

				m_data_ev.Reset();
				while (true)
				{
					EnterLock();
					gtDataObject data = (gtDataObject)m_data_fifo.Get();
					ExitLock();
					if (data == null) break;
					m_feed((sbyte*)data.GetData(), data.GetLen());
					if (data.ReleaseObject() == 0) data.__dtor();
				}
				m_read_ev.Reset();
				while (true)
				{
					gtDataObject data = m_serial.Read();
					if (data == null) break;
					m_feed((sbyte*)data.GetData(), data.GetLen());
					if (data.ReleaseObject() == 0) data.__dtor();
				}
				if (m_error_ev.WaitTimeout(0))
				{
					m_error_ev.Reset();
					m_set_status(false, false);
				}
				if (m_com_status.GetValidNmea() && gtDateTime.Ticks() - m_last_nmea_tick > STATUS_TIMEOUT)
					m_set_status(false, false);
			}
			if (events.ReleaseObject() == 0) events.__dtor();
		}

		/// <summary>
		/// Writes the data to the parser in pieces it can hold, and handles each whole sentence.
		/// </summary>
		private unsafe void m_feed(sbyte* data, int len)
		{
			for (int i = 0; i < len; i += 128)
			{
				m_parser.Write(data + i, Math.Min(128, len - i));
				while (m_parser.Parse())
				{
					gtString text = m_parser.GetSentence();
					gtNmeaSentence sentence = new gtNmeaSentence();
					sentence.SetSentence(text);
					m_handle_sentence(sentence);
					if (sentence.ReleaseObject() == 0) sentence.__dtor();
					if (text.ReleaseObject() == 0) text.__dtor();
				}
			}
		}

		private void m_handle_sentence(gtNmeaSentence sentence)
		{
			m_last_nmea_tick = gtDateTime.Ticks();
			m_set_status(true, m_com_status.GetValidFix());
			m_fire(EV_GENERIC, sentence);
			switch (sentence.GetCmd())
			{
			case gtNmeaSentence.CMD_GGA:
				m_fire(EV_GGA, sentence);
				gtNmeaGGA gga = new gtNmeaGGA(sentence, m_gps_datum);
				m_new_fix(gtNmeaSentence.CMD_GGA, gga.GetValid(), gga.GetPosition(), gga.GetUTC());
				if (gga.ReleaseObject() == 0) gga.__dtor();
				break;
			case gtNmeaSentence.CMD_GLL:
				m_fire(EV_GLL, sentence);
				gtNmeaGLL gll = new gtNmeaGLL(sentence, m_gps_datum);
				m_new_fix(gtNmeaSentence.CMD_GLL, gll.GetValid(), gll.GetPosition(), gll.GetUTC());
				if (gll.ReleaseObject() == 0) gll.__dtor();
				break;
			case gtNmeaSentence.CMD_RMC:
				m_fire(EV_RMC, sentence);
				gtNmeaRMC rmc = new gtNmeaRMC(sentence, m_gps_datum);
				m_new_fix(gtNmeaSentence.CMD_RMC, rmc.GetValid(), rmc.GetPosition(), rmc.GetUTC());
				if (rmc.GetValid())
					m_new_movement(rmc.GetGroundSpeed(0), rmc.GetHeading());
				if (rmc.ReleaseObject() == 0) rmc.__dtor();
				break;
			case gtNmeaSentence.CMD_VTG:
				// 1 true track, 5 speed in knots
				m_new_movement(m_field_double(sentence, 5), m_field_double(sentence, 1));
				break;
			case gtNmeaSentence.CMD_GSA:
				m_handle_gsa(sentence);
				break;
			case gtNmeaSentence.CMD_GSV:
				m_handle_gsv(sentence);
				break;
			}
		}

		private void m_new_fix(int fix_type, bool valid, gtPosition position, gtDateTime utc)
		{
			if (valid)
			{
				gtGpsFix fix = new gtGpsFix(fix_type, position, utc);
				fix.AddReference();
				m_set_latest(ref m_gps_fix[fix_type], fix, m_gps_fix_ev[fix_type]);
				m_set_latest(ref m_gps_fix[0], fix, m_gps_fix_ev[0]);
				m_fire(EV_GPS_FIX, fix);
			}
			else
			{
				if ((position != null) && (position.ReleaseObject() == 0)) position.__dtor();
				if ((utc != null) && (utc.ReleaseObject() == 0)) utc.__dtor();
			}
			m_set_status(true, valid);
		}

		private void m_new_movement(double speed_knots, double heading)
		{
			gtMovement movement = new gtMovement(speed_knots, heading);
			m_set_latest(ref m_movement, movement, m_movement_ev);
			m_fire(EV_MOVEMENT, movement);
		}

		/// <summary>
		/// GSA: 3 to 14 the satellites used for the fix, 15 PDOP, 16 HDOP, 17 VDOP.
		/// </summary>
		private void m_handle_gsa(gtNmeaSentence sentence)
		{
			int[] used = new int[12];
			for (int i = 0; i < 12; i++)
				used[i] = (int)m_field_double(sentence, 3 + i);
			m_used_prns = used;

			gtQuality quality = new gtQuality();
			quality.SetPDOP(m_field_double(sentence, 15));
			quality.SetHDOP(m_field_double(sentence, 16));
			quality.SetVDOP(m_field_double(sentence, 17));
			m_set_latest(ref m_quality, quality, m_quality_ev);
			m_fire(EV_QUALITY, quality);
		}

		/// <summary>
		/// GSV: 1 number of messages, 2 this message's number, then per satellite four fields:
		/// number, elevation, azimuth, SNR. The last message of a cycle renews the satellites.
		/// </summary>
		private void m_handle_gsv(gtNmeaSentence sentence)
		{
			int count = (int)m_field_double(sentence, 1);
			int number = (int)m_field_double(sentence, 2);
			if (number == 1)
			{
				if ((m_gsv_cycle != null) && (m_gsv_cycle.ReleaseObject() == 0)) m_gsv_cycle.__dtor();
				m_gsv_cycle = new gtSatellites();
			}
			if (m_gsv_cycle == null) return;
			for (int inx = 4; inx + 3 <= sentence.GetCount(); inx += 4)
			{
				short id = (short)m_field_double(sentence, inx);
				if (id == 0) continue;
				gtSatellite satellite = new gtSatellite(id, (short)m_field_double(sentence, inx + 1),
					(short)m_field_double(sentence, inx + 2), (short)m_field_double(sentence, inx + 3),
					Array.IndexOf(m_used_prns, (int)id) >= 0);
				m_gsv_cycle.Insert(satellite);
				if (satellite.ReleaseObject() == 0) satellite.__dtor();
			}
			if (number == count)
			{
				gtSatellites satellites = m_gsv_cycle;
				m_gsv_cycle = null;
				m_set_latest(ref m_satellites, satellites, m_satellites_ev);
				m_fire(EV_SATELLITES, satellites);
			}
		}

		private double m_field_double(gtNmeaSentence sentence, int inx)
		{
			gtString field = sentence.GetField(inx);
			if (field == null) return 0.0;
			double v = field.ToDouble();
			if (field.ReleaseObject() == 0) field.__dtor();
			return v;
		}

		/// <summary>
		/// Renews ValidNmea, ValidFix, port and baud rate and raises OnComStatus when one changed.
		/// </summary>
		private void m_set_status(bool valid_nmea, bool valid_fix)
		{
			EnterLock();
			short port = (short)m_serial.GetPort();
			int baud_rate = m_serial.GetBaudRate();
			bool changed = (m_com_status.GetValidNmea() != valid_nmea) || (m_com_status.GetValidFix() != valid_fix)
				|| (m_com_status.GetComPort() != port) || (m_com_status.GetBaudRate() != baud_rate);
			m_com_status.SetComPort(port);
			m_com_status.SetBaudRate(baud_rate);
			m_com_status.SetValidNmea(valid_nmea);
			m_com_status.SetValidFix(valid_fix);
			gtComStatus status = changed ? m_copy_status() : null;
			ExitLock();
			if (status != null)
			{
				m_fire(EV_COM_STATUS, status);
				if (status.ReleaseObject() == 0) status.__dtor();
			}
		}

		/// <summary>
		/// Raises event_type for obj, unless events are off, only Generic is wanted or the event's
		/// interval has not passed.
		/// </summary>
		private void m_fire(int event_type, gtObject obj)
		{
			if (m_no_events || (m_all_events_generic && event_type != EV_GENERIC)) return;
			uint now = gtDateTime.Ticks();
			if (m_event_interval[event_type] > 0)
			{
				if (now < m_event_next[event_type]) return;
				m_event_next[event_type] = now + (uint)m_event_interval[event_type];
			}
			if (m_multithreading)
				m_dispatch(event_type, obj);
			else
			{
				gtMessage message = new gtMessage();
				message.SetMessageID(event_type);
				m_form_sync.Post(this, message, obj);
				if (message.ReleaseObject() == 0) message.__dtor();
			}
		}

		/// <summary>
		/// Hands obj to its callback; the wrapper that the callback builds keeps a reference.
		/// </summary>
		private unsafe void m_dispatch(int event_type, gtObject obj)
		{
			obj.AddReference();
			switch (event_type)
			{
			case EV_GENERIC: if (CallbackGeneric != null) CallbackGeneric(null, (gtNmeaSentence)obj); break;
			case EV_GGA: if (CallbackGGA != null) CallbackGGA(null, (gtNmeaSentence)obj); break;
			case EV_GLL: if (CallbackGLL != null) CallbackGLL(null, (gtNmeaSentence)obj); break;
			case EV_RMC: if (CallbackRMC != null) CallbackRMC(null, (gtNmeaSentence)obj); break;
			case EV_GPS_FIX: if (CallbackGpsFix != null) CallbackGpsFix(null, (gtGpsFix)obj); break;
			case EV_SATELLITES: if (CallbackSatellites != null) CallbackSatellites(null, (gtSatellites)obj); break;
			case EV_MOVEMENT: if (CallbackMovement != null) CallbackMovement(null, (gtMovement)obj); break;
			case EV_QUALITY: if (CallbackQuality != null) CallbackQuality(null, (gtQuality)obj); break;
			case EV_COM_STATUS: if (CallbackComStatus != null) CallbackComStatus(null, (gtComStatus)obj); break;
			}
		}
	}
}
