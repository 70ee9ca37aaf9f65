/*
 * Reference-counted base for the library's internal objects, with error state from gtError. Every
 * instance takes a new integer handle from a global counter and starts with one reference.
 * AddReference and ReleaseObject change that count under one static lock that all instances share,
 * and Close runs when the last reference is released. A caller that sees ReleaseObject return 0
 * then calls __dtor, as the wrapper classes do. gtCriticalSection provides that lock through
 * Monitor, so a thread that already holds it can take it again.
 */
namespace GpsToolsNET
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal class gtObject : gtError
    {
        protected bool m_disposed;
        private int m_refcnt;
        private int m_handle;
        /// <summary>
        /// One lock for every gtObject and for StaticLock and StaticUnlock, created by the first
        /// constructor through InitLock.
        /// </summary>
        private static gtCriticalSection m_cs;

        /// <summary>
        /// A new object takes a new handle and holds one reference, which its creator releases.
        /// </summary>
        public gtObject()
        {
            InitLock();
            this.m_handle = gtHandle.CreateNewHandle();
            this.m_refcnt = 1;
        }

        public virtual void __dtor()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Replaces the last error; the text is copied to native memory that m_clear_err frees.
        /// </summary>
        protected unsafe void m_set_err(int num, string text)
        {
            m_clear_err();
            m_err_num = num;
            if (text != null)
                m_err_desc = new gtString(text).CharString();
        }

        /// <summary>
        /// Takes over the error of src, or clears this one when src has none. Returns the number.
        /// </summary>
        protected unsafe int m_copy_err(gtObject src)
        {
            if (src == null || src.GetErrNum() == 0)
                m_clear_err();
            else
                m_set_err(src.GetErrNum(), (src.GetErrDesc() != null) ? new string(src.GetErrDesc()) : null);
            return m_err_num;
        }

        public virtual void Close()
        {
        }

        public void AddReference()
        {
            m_cs.Lock();
            this.m_refcnt++;
            m_cs.Unlock();
        }

        /// <summary>
        /// At a count of 1 the lock is dropped while Close runs, so other threads are not held up
        /// during Close. The count is then decremented and returned: for a fresh object, one call
        /// runs Close and returns 0.
        /// </summary>
        public int ReleaseObject()
        {
            int num;
            m_cs.Lock();
            if (this.m_refcnt == 1)
            {
                m_cs.Unlock();
                this.Close();
                m_cs.Lock();
            }
            this.m_refcnt--;
            num = this.m_refcnt;
            m_cs.Unlock();
            return num;
        }

        public static void InitLock()
        {
            // Creates the shared lock only on the first call; later calls leave the existing lock
            // in place.
            if (m_cs == null)
            {
                m_cs = new gtCriticalSection();
            }
        }

        public void EnterLock()
        {
            m_cs.Lock();
        }

        public void ExitLock()
        {
            m_cs.Unlock();
        }

        public static void StaticLock()
        {
            m_cs.Lock();
        }

        public static void StaticUnlock()
        {
            m_cs.Unlock();
        }

        public int GetHandle()
        {
            return this.m_handle;
        }

        public void SetHandle(int v)
        {
            this.m_handle = v;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsSame(gtObject obj)
        {
            // Sameness is decided by handle, not by reference, so two objects given the same
            // handle through SetHandle compare equal; null gives false.
            bool flag;
            if (obj != null)
            {
                flag = this.m_handle == obj.m_handle;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        public virtual void Callback(gtObject caller, gtObject param)
        {
        }
    }

    internal class gtHandle
    {
        public static int CreateNewHandle()
        {
            // Handles count upward from Module.last_handle, one per new object.
            Module.last_handle += 1;
            return Module.last_handle;
        }
    }

    internal class gtCriticalSection
    {
        public void Lock()
        {
            // Monitor locks on this object itself, and the thread holding it may enter again.
            Monitor.Enter(this);
        }

        public void Unlock()
        {
            Monitor.Exit(this);
        }
    }
}
