/*
 * Queue of gtObject entries built on gtLinkedList. Insert adds at position -1, Peek and Get both
 * read the list's First entry, and Get also removes it.
 */
using System;
using System.Collections.Generic;

namespace GpsToolsNET
{
    /// <summary>
    /// gtFifoList
    /// </summary>
    internal class gtFifoList : gtObject
    {
        #region Instance Variables
        private gtLinkedList m_linked_list;

        #endregion

        #region Class Methods

        #endregion

        public gtFifoList()
        {
            m_linked_list = new gtLinkedList();
        }

        #region Instance Methods

        public override void Close()
        {
            m_linked_list.Close();
        }

        public void Insert(gtObject obj)
        {
            m_linked_list.Insert(obj, -1);
        }

        public gtObject Peek()
        {
            return m_linked_list.First();
        }

        public gtObject Get()
        {
            gtObject obj = m_linked_list.First();
            // On an empty list First gives null and nothing is removed. Otherwise the entry is
            // removed by its own handle.
            if (obj != null)
            {
                m_linked_list.Remove(obj.GetHandle());
            }
            return obj;
        }

        public Int32 Count()
        {
            return m_linked_list.Count();
        }
        #endregion
    }
}
