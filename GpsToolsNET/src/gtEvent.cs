/*
 * Wraps a ManualResetEvent together with two integer tags, a source handle and a type, which
 * callers set and read back unchanged. The event is created unsignaled.
 */
using System;
using System.Threading;

namespace GpsToolsNET
{
    /// <summary>
    /// gtEvent
    /// </summary>
    internal class gtEvent : gtObject
    {
        #region Instance Variables

        bool m_state;
        ManualResetEvent m_event;
        Int32 m_source;
        Int32 m_type;

        public gtEvent()
        {
            m_init();
        }

        public void Set()
        {
            // A manual-reset event stays signaled after Set, releasing every waiter, until Reset
            // is called.
            m_event.Set();
        }

        public void Reset()
        {
            m_event.Reset();
        }

        public void Wait()
        {
            m_event.WaitOne();
        }

        public bool WaitTimeout(Int32 timeout)
        {
            // The timeout is in milliseconds. Returns false if the event was not signaled in time.
            return m_event.WaitOne(timeout, false);
        }

        public void SetSourceHandle(Int32 handle)
        {
            m_source = handle;
        }

        public Int32 GetSourceHandle()
        {
            return m_source;
        }

        public void SetType(Int32 type)
        {
            m_type = type;
        }

        public Int32 GetType()
        {
            return m_type;        
        }

        public IntPtr GetNativeHandle()
        {
            // Handle exposes the operating-system wait handle of the same event.
            return m_event.Handle;
        }

        public ManualResetEvent GetNETObject()
        {
            return m_event;
        }
        #endregion

        #region Instance Methods

        private void m_init()
        {
            m_source = 0;
            m_type = 0;
            m_event = new ManualResetEvent(false);
        }
        #endregion
    }

}
