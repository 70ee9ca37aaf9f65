/*
 * Holds reference-counted gtObject types for GPS data and cross-thread work. The first decodes an
 * RMC sentence into speed, heading, magnetic variation, UTC and position. The second keeps DOP
 * values and writes them into a GSA sentence. The third queues callbacks and runs them on the
 * thread of a Windows Forms control. The last two are a message holding a source, parameter and
 * id, and a list of events that waits on their .NET handles. Shared objects are kept alive with
 * AddReference and let go with ReleaseObject, so a getter that adds a reference leaves its caller
 * one release to make.
 */
using System;

namespace GpsToolsNET
{
	/// <summary>
	/// Decodes an RMC sentence into fields, and sets m_sentence_dirty whenever Close, m_init or a
	/// setter changes them.
	/// </summary>
	internal class gtNmeaRMC : gtObject
	{
		/// <summary>
		/// Kept in speed unit 0 of Module.ConvertSpeed; GetGroundSpeed and SetGroundSpeed convert
		/// to and from the caller's unit frm.
		/// </summary>
		private double m_ground_speed;
		private bool m_valid;
		private double m_heading;
		private double m_magnetic_variation;
		private gtPosition m_position;
		private gtDateTime m_utc;
		private gtNmeaSentence m_sentence;
		private bool m_sentence_dirty;

		/// <summary>
		/// m_init runs first so the object has defaults even when SetSentence ignores a null or
		/// non-RMC sentence.
		/// </summary>
		public gtNmeaRMC(gtNmeaSentence sentence, int datum_inx)
		{
			m_init();
			SetSentence(sentence, datum_inx);
		}

		/// <summary>
		/// Each held object is released and its field set to null whatever count ReleaseObject
		/// returns, so only this object's reference is dropped.
		/// </summary>
		public override void Close()
		{
			if (m_position != null) {
    			if (m_position.ReleaseObject()==0) {
        			m_position = null;
				}
				m_position=null;
			}

			if (m_utc != null) {
    			if (m_utc.ReleaseObject()==0) {
        			m_utc = null;
				}
				m_utc=null;
			}		

			if (m_sentence != null) {
    			if (m_sentence.ReleaseObject()==0) {
        			m_sentence = null;
				}
				m_sentence=null;
			}		

			m_valid = false;

			m_ground_speed = 0;
			m_heading = 0;
			m_magnetic_variation = 0;

			m_sentence_dirty = true;
		}

		public double GetGroundSpeed(int frm) 
		{
			return Module.ConvertSpeed(m_ground_speed, 0, frm);
		}

		public void SetGroundSpeed(double speed, int frm)
		{
			this.m_clear_err();
			m_ground_speed = Module.ConvertSpeed(speed, frm, 0);
			m_sentence_dirty = true;
		}

		/// <summary>
		/// The components are given in speed unit 1, and SetGroundSpeed converts them to unit 0.
		/// For example, east 3 and north 4 give a speed of 5 and Atan2(4, 3) ≈ 0.927 rad.
		/// </summary>
		public void SetVelocity(double east, double north)
		{
			this.m_clear_err();

			/* Convert the easting and northing to a speed and heading. */
			SetGroundSpeed(Math.Sqrt((east * east) + (north * north)),
				1);
			/* Get the heading */
			if ((north == 0) && (east == 0))
				SetHeading(0);
			else {
				// Atan2 measures counterclockwise from east. m_trig_to_bearing turns that into a
				// clockwise angle from north.
				double head = Math.Atan2(north, east);
				SetHeading(m_trig_to_bearing(head));
			}
		}

		public gtDateTime GetUTC()
		{ 
			// The caller shares the stored object and must release the reference added here.
			if (m_utc != null) m_utc.AddReference();
			return m_utc;
		}

		public void SetUTC(gtDateTime date_time)
		{

			// The new object gets its reference before the old one is released, so passing in the
			// object already held does not drop it to zero mid-swap.
			if (date_time != null) date_time.AddReference();

			if (m_utc != null) {
    			if (m_utc.ReleaseObject()==0) {
        			m_utc = null;
				}
				m_utc=null;
			}		

			m_utc = date_time;
			m_sentence_dirty = true;
		}

		public bool GetValid() { return m_valid; }

		public void SetValid(bool valid)
		{
			// Dirty is set only on a real change, unlike SetGroundSpeed, which sets it on every
			// call.
			if (m_valid != valid) {
				m_valid = valid;
				m_sentence_dirty = true;
			}
		}

		public double GetHeading() { return m_heading; }

		public void SetHeading(double heading)
		{
			this.m_clear_err();

			if (m_heading != heading) {
				m_heading = heading;
				m_sentence_dirty = true;
			}
		}

		public double GetMagneticVariation() { return m_magnetic_variation; }

		public void SetMagneticVariation(double variation)
		{
			this.m_clear_err();

			if (m_magnetic_variation != variation) {
				m_magnetic_variation = variation;
				m_sentence_dirty = true;
			}
		}

		public gtPosition GetPosition() 
		{
			// Returns what Copy gives rather than the held object, and adds no reference to
			// m_position.
			if (m_position != null)  return m_position.Copy();
			return null;
		}

		public gtPosition GetPositionNoCopy()
		{
			// Unlike GetPosition, this hands out the held object itself with one added reference.
			if (m_position != null) m_position.AddReference();
			return m_position;
		}

		public void SetPosition(gtPosition position)
		{
			this.m_clear_err();

			if (m_position != null) {
    			if (m_position.ReleaseObject()==0) {
        			m_position = null;
				}
				m_position=null;
			}		

			// Stores the result of position.Copy() and adds no reference to position itself.
			if (position != null) m_position = position.Copy();

			m_sentence_dirty = true;
		}

		public void SetSentence(gtNmeaSentence sentence,int datum_inx)
		{
			// Fields are read by index: 1 time, 2 status, 3 to 6 latitude and longitude with their
			// direction letters, 7 speed, 8 bearing, 9 date, 10 and 11 variation and its
			// direction.
			if ((sentence != null) && (sentence.GetCmd() == gtNmeaSentence.CMD_RMC)) {
				// Close resets everything first, so a field that is missing from the new sentence
				// ends up zero, false or null rather than keeping its old value.
				Close();

				// The sentence is kept with a reference of its own, so the caller still holds and
				// releases theirs.
				sentence.AddReference();
				if (m_sentence != null) {
    				if (m_sentence.ReleaseObject()==0) {
        				m_sentence = null;
					}
					m_sentence=null;
				}
				m_sentence = sentence;

				/* Now extract all the data. */
				/* The valid flag */
				gtString valid = m_sentence.GetField(2);
				if (valid != null) {
					// Only 'A' marks the fix valid; any other first character leaves it false.
					m_valid = valid.GetChar(0) == 'A';
					if (valid.ReleaseObject()==0) {
        				valid = null;
					}
				}

				/* Ground Speed */
				gtString speed = m_sentence.GetField(7);
				if (speed != null) {
					// The speed is stored as read, so the sentence value is taken to be in unit 0.
					m_ground_speed = speed.ToDouble();
					if (speed.ReleaseObject()==0) {
        				speed = null;
					}
				}

				/* Bearing */
				gtString bearing = m_sentence.GetField(8);
				if (bearing != null) {
					m_heading = bearing.ToDouble();
					if (bearing.ReleaseObject()==0) {
        				bearing = null;
					}
				}

				/* Magnetic Variation */
				gtString variation = m_sentence.GetField(10);
				if (variation != null) {
					m_magnetic_variation = variation.ToDouble();
					if (variation.ReleaseObject()==0) {
        				variation = null;
					}
				}

				gtString variation_dir = m_sentence.GetField(11);
				if (variation_dir != null) {
					// 'W' negates the value, so "3.1" with "W" becomes -3.1 and easterly variation
					// stays positive.
					if (variation_dir.GetChar(0) == 'W') {
						m_magnetic_variation = -m_magnetic_variation;
					}
					if (variation_dir.ReleaseObject()==0) {
        				variation_dir = null;
					}
				}

				/* Date and Time */
				gtString date = m_sentence.GetField(9);
				gtString time = m_sentence.GetField(1);
				// gtDateTime is built even when the date or time field is null.
				m_utc = new gtDateTime(date, time);
				if ((date != null) && (date.ReleaseObject()==0)) {
        			date = null;
				}
				if ((time != null) && (time.ReleaseObject()==0)) {
        			time = null;
				}

				/* Position */
				gtString latitude = m_sentence.GetField(3);
				gtString latitude_dir = m_sentence.GetField(4);
				gtString longitude = m_sentence.GetField(5);
				gtString longitude_dir = m_sentence.GetField(6);
				// datum_inx is narrowed to short; the two null arguments leave the remaining
				// position inputs unset.
				m_position = new gtPosition(latitude,latitude_dir,
					longitude,longitude_dir,null,null,(short) datum_inx);
				if ((latitude != null) && (latitude.ReleaseObject()==0)) {
        			latitude = null;
				}
				if ((latitude_dir != null) && (latitude_dir.ReleaseObject()==0)) {
        			latitude_dir = null;
				}
				if ((longitude != null) && (longitude.ReleaseObject()==0)) {
        			longitude = null;
				}
				if ((longitude_dir != null) && (longitude_dir.ReleaseObject()==0)) {
        			longitude_dir = null;
				}
			}
		}

		private void m_init()
		{
			m_valid = false;
			m_ground_speed = 0;
			m_heading = 0;
			m_magnetic_variation = 0;
			m_utc = null;
			m_position = null;
			m_sentence = null;
			m_sentence_dirty = true;
		}

		/// <summary>
		/// Turns a counterclockwise angle from east into a clockwise one from north. 0 (east) gives
		/// HalfPi, HalfPi (north) gives 0, and Pi (west) gives -HalfPi, which wraps to 1.5 Pi
		/// before scaling by gtBearingAngle_To_Degrees.
		/// </summary>
		private double m_trig_to_bearing(double v) 
		{ 
			v = Module.gtTrigAngle_HalfPi - v;
			if (v < 0) v += Module.gtTrigAngle_2Pi;
			return v * Module.gtBearingAngle_To_Degrees;
		}
	}

	/// <summary>
	/// Holds DOP values and writes them into a GSA sentence.
	/// </summary>
	internal class gtQuality : gtObject
	{
		private double m_HDOP;
		private double m_VDOP;
		private double m_PDOP;
		public double GetHDOP() {
			this.m_clear_err(); 
			return m_HDOP; }
		public double GetVDOP() {
			this.m_clear_err();
			return m_VDOP; }
		public double GetPDOP() {
			this.m_clear_err();
			return m_PDOP; }

		public void SetHDOP(double v) { 
			this.m_clear_err(); 
			m_HDOP = v; }
		public void SetVDOP(double v) { 
			this.m_clear_err(); 
			m_VDOP = v; }
		public void SetPDOP(double v) { 
			this.m_clear_err(); 
			m_PDOP = v; }

		public void GetSentence(gtNmeaSentence to_build)
		{
			this.m_clear_err();
			// Nothing is written unless the target is a GSA sentence. PDOP goes to field 15, HDOP
			// to 16 and VDOP to 17.
			if ((to_build != null) && (to_build.GetCmd() == gtNmeaSentence.CMD_GSA)) {

				/* The HDOP value */
				gtString HDOP_value = new gtString(m_HDOP,1);
				to_build.SetField(16,HDOP_value);
				// The temporary string is released once SetField has been given it.
				if ((HDOP_value != null) && (HDOP_value.ReleaseObject()==0)) {
        			HDOP_value = null;
				}
				/* The VDOP value */
				gtString VDOP_value = new gtString(m_VDOP,1);
				to_build.SetField(17,VDOP_value);
				if ((VDOP_value != null) && (VDOP_value.ReleaseObject()==0)) {
        			VDOP_value = null;
				}
				/* The PDOP value */
				gtString PDOP_value = new gtString(m_PDOP,1);
				to_build.SetField(15,PDOP_value);
				if ((PDOP_value != null) && (PDOP_value.ReleaseObject()==0)) {
        			PDOP_value = null;
				}
			}
		}
	}

	/// <summary>
	/// Queues callbacks from any thread and runs them on the thread of the control given to
	/// SetSyncControl.
	/// </summary>
	class gtFormSync : gtObject
	{
		private gtLinkedList m_sync_list;
		private gtObject m_dummy_caller;
		/// <summary>
		/// Stands in for a null param, so every queued message has three entries; m_main_thread
		/// maps it back to null.
		/// </summary>
		private gtObject m_dummy_param;
		private bool m_is_opened;
		private System.Windows.Forms.Control m_sync_control;

		public gtFormSync()
		{
			m_sync_list = new gtLinkedList();
			m_dummy_caller = new gtObject();
			m_dummy_param = new gtObject();
		}

		/// <summary>
		/// Messages already sent with BeginInvoke later find the queue empty and just leave the
		/// lock.
		/// </summary>
		public override void Close()
		{
			this.m_clear_err();
			EnterLock();
			m_sync_list.Close();
			ExitLock();
			m_is_opened = false;
		}

		public void Open() { m_is_opened = true; }

		public bool IsOpened() { return m_is_opened; }

		public void Post(gtObject callback, gtObject caller, gtObject param)
		{
			// Post does nothing until SetSyncControl has been called, or when caller is null.
			if ((caller != null) && (m_sync_control!=null))
			{
				EnterLock();

				/* Construct the message */
				gtLinkedList list = new gtLinkedList();
				// The insertion order matters, because m_main_thread reads the entries back as
				// indexes 1, 2 and 3.
				list.Insert(callback);
				list.Insert(caller);
				if (param != null)
					list.Insert(param);
				else
					list.Insert(m_dummy_param);

				/* Insert the list into the sync list */
				m_sync_list.Insert(list);

				/* Send off the message */
				m_sync_control.BeginInvoke(new EventHandler(m_main_thread));

				// The local reference is dropped because m_sync_list now holds the list.
				if ((list != null) && (list.ReleaseObject()==0)) {
        			list = null;
				}

				ExitLock();
			}
		}

		public void SetSyncControl(System.Windows.Forms.Control sync_control)
		{
			m_sync_control = sync_control;
		}

		private void m_main_thread(object ignore, System.EventArgs ea)
		{
			/* 
				Pull messages off the queue.  Note that only one message will
				normally be in the queue at any time, however, if this function
				gets delayed, then several messages may be queued.
			*/
			EnterLock();
			gtLinkedList message = (gtLinkedList)m_sync_list.First();
			if (message != null) {
				gtObject callback = message.GetByIndex(1);
				gtObject caller = message.GetByIndex(2);
				gtObject param = message.GetByIndex(3);
				m_sync_list.Remove(message);
				if ((message != null) && (message.ReleaseObject()==0)) {
        			message = null;
				}
				// The lock is released before the callback runs, so other threads can Post while
				// it executes.
				ExitLock();
				if (m_dummy_caller.IsSame(caller) && (caller != null)) { 
    				if ((caller != null) && (caller.ReleaseObject()==0)) {
        				caller = null;
					}
					caller = null; 
				}
				// The placeholder is released and replaced by null, so the callback sees null as
				// Post's caller passed it.
				if (m_dummy_param.IsSame(param) && (param != null)) {
    				if ((param != null) && (param.ReleaseObject()==0)) {
        				param = null;
					}
					param = null; 
				}
				if (callback != null) {
    				// After the callback returns, the callback, caller and param references taken
    				// from the message are released.
    				callback.Callback(caller,param);
				    if ((callback != null) && (callback.ReleaseObject()==0)) {
        				callback = null;
					}
				}
				if ((caller != null) && (caller.ReleaseObject()==0)) {
        			caller = null;
				}
				if ((param != null) && (param.ReleaseObject()==0)) {
        			param = null;
				}
			} else {
				ExitLock();
			}
		}
	}

    /// <summary>
    /// Holds a source and a parameter, each with its own reference, plus an integer id.
    /// </summary>
    class gtMessage : gtObject
    {
        private gtObject m_source;
        private gtObject m_param;
        private int m_message_id;

		public override void Close()
		{
			if (m_source != null) {
    			if (m_source.ReleaseObject()==0) {
        			m_source = null;
				}
				m_source=null;
			}		

			if (m_param != null) {
    			if (m_param.ReleaseObject()==0) {
        			m_param = null;
				}
				m_param=null;
			}		
		}

        public gtObject GetSource()
        {
		    if (m_source != null) m_source.AddReference();
		    return m_source;
        }
        public void SetSource(gtObject v)
        {
		    // The new value gets its reference before the old one is released, as in SetParam.
		    if (v != null) v.AddReference();
		    if (m_source != null) {
    			if (m_source.ReleaseObject()==0) {
        			m_source = null;
				}
				m_source=null;
			}		
		    m_source = v;
        }
        public gtObject GetParam()
        {
		    if (m_param != null) m_param.AddReference();
		    return m_param;
        }
        public void SetParam(gtObject v)
        {
		    if (v != null) v.AddReference();
		    if (m_param != null) {
    			if (m_param.ReleaseObject()==0) {
        			m_param = null;
				}
				m_param=null;
			}		
		    m_param = v;
        }
        public int GetMessageID() { return m_message_id; }
        public void SetMessageID(int v) { m_message_id = v; }
    }

	/// <summary>
	/// Collects gtEvent objects and waits until any one of them is signalled.
	/// </summary>
	class gtEventList : gtObject
	{
		private gtLinkedList m_events;

		public gtEventList()
		{
			m_events = new gtLinkedList();
		}

		public override void Close()
		{
			m_events.Close();
		}

		public void AddEvent(gtEvent ev)
		{
			m_events.Insert(ev, -1); 
		}

		public void RemoveEvent(gtEvent ev)
		{ 
			if (ev != null) {
				int h = ev.GetHandle();
				// Removal goes by the event's handle, not by the object.
				m_events.Remove(h); 
			}
		}

		public gtEvent Wait()
		{
			return WaitTimeout(-1);
		}

		/// <summary>
		/// A timeout of -1 waits without limit. An empty list, or a timeout that expires, returns
		/// null.
		/// </summary>
		public gtEvent WaitTimeout(int timeout)
		{
			gtEvent e;
			/* Get the count of events */
			int count = m_events.Count();
			if (count == 0) return null;

			/* Construct the queue */
			System.Threading.WaitHandle[] handles = new System.Threading.WaitHandle[count];
			// The list is indexed from 1 and the handle array from 0, hence i-1.
			for (int i=1; i<=count; i++) {
				e = (gtEvent)m_events.GetByIndex(i);
				handles[i-1] = e.GetNETObject();
				if ((e != null) && (e.ReleaseObject()==0)) {
        			e = null;
				}
			}

			/* Dispatch the wait */
			int ret;
			if (timeout == -1)
			{
				// WaitAny accepts at most 64 handles.
				ret = System.Threading.WaitHandle.WaitAny(handles);
			} else ret = System.Threading.WaitHandle.WaitAny(handles,timeout,false);
			if (ret == System.Threading.WaitHandle.WaitTimeout)
				return null;

			// WaitAny returns a 0-based index, so ret + 1 maps it back to the list. For example,
			// if the second of three events is signalled, ret is 1 and GetByIndex(2) returns it.
			return (gtEvent)m_events.GetByIndex(ret + 1);
		}
	}
}
