/*
 * Owns a private copy of a block of bytes. The memory comes from Module.@new and is released by
 * Module.delete in Close.
 */
using System;

namespace GpsToolsNET
{
    /// <summary>
    /// gtDataObject
    /// </summary>
    internal class gtDataObject : gtObject
    {
        #region Instance Variables
        private unsafe void* m_data;
        private Int32 m_len;
        #endregion

        public gtDataObject()
        {
            m_init();
        }

        /// <summary>
        /// Holds a copy of len bytes of data in native memory, which Close frees.
        /// </summary>
        public unsafe gtDataObject(void* data, Int32 len)
        {
            m_init();
            // Bytes are copied one at a time. For a len of zero or less the loop copies nothing.
            m_data = (void*)Module.@new((uint)len);
            m_len = len;
            for (int i = 0; i < len; i++)
            {
                ((byte*)m_data)[i] = ((byte*)data)[i];
            }
        }

        public override unsafe void Close()
        {
            if (m_data != null)
            {
                Module.delete(m_data);
            }
            // Resetting after the delete leaves m_data null, so a second Close skips the delete.
            m_init();
        }

        #region Instance Methods
        /// <summary>
        /// The pointer stays owned by this object and must not be used after Close.
        /// </summary>
        public unsafe void* GetData()
        {
            return m_data;
        }

        public Int32 GetLen()
        {
            return m_len;
        }

        private unsafe void m_init()
        {
            m_data = null;
            m_len = 0;
        }
        #endregion
    }
}
