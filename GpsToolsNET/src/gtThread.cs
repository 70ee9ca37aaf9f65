/*
 * Runs one callback on a new thread. Open stores the callback and a referenced parameter, then
 * starts a Thread whose body calls callback.Callback with this object and the parameter. Close
 * waits for that call to return and then drops both.
 */
using System.Threading;
using System.Runtime;

namespace GpsToolsNET
{
    /// <summary>
    /// gtThread
    /// </summary>
    internal class gtThread : gtObject
    {
        #region Instance Variables

        Thread m_native_thread;
        private gtObject m_callback;
        private gtObject m_param;
        private bool m_running;

        #endregion

        #region Instance Methods

        public void Open(gtObject callback, gtObject param)
        {
            // While a thread object exists, further Open calls are ignored. Close clears it so
            // that Open can start again.
            if (m_native_thread == null)
            {
                m_running = true;
                m_callback = callback;
                if (param != null)
                {
                    // The new parameter is referenced before the old one is released, so passing
                    // the same object again does not free it.
                    param.AddReference();
                }
                if (m_param != null)
                {
                    if (m_param.ReleaseObject() == 0)
                    {
                        m_param.__dtor();
                    }
                    m_param = null;
                }
                m_param = param;
                m_native_thread = new Thread(new ThreadStart(m_thread_stub));
                m_native_thread.Start();
            }
        }

        public void Open(gtObject callback)
        {
            Open(callback, null);
        }

        public override void Close()
        {
            if (m_native_thread != null)
            {
                // Join blocks until the callback returns. The callback must therefore finish on
                // its own, and Close must not run on the callback's own thread.
                m_native_thread.Join();
                m_native_thread = null;
            }
            if (m_param != null)
            {
                if (m_param.ReleaseObject() == 0)
                {
                    m_param.__dtor();
                }
                m_param = null;
            }
            m_callback = null;
            m_running = false;
        }

        /// <summary>
        /// Reports true from Open until Close, even after the callback has returned.
        /// </summary>
        public bool IsOpened()
        {
            return m_running;
        }

        private void m_thread_stub()
        {
            m_callback.Callback(this, m_param);
        }

        #endregion
    }
}
