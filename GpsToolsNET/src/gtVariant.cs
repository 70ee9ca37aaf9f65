/*
 * Holds one value of a small set of kinds, with m_type as the tag: 0 empty, 1 string, 2 int, 3
 * double, 4 data object, 5 bool. Every setter first calls Close, which zeroes all slots and
 * releases held objects, so only the latest value is kept. Getters read their slot without
 * checking the tag, so the wrong getter returns 0, false or null.
 */
using System;

namespace GpsToolsNET
{
    /// <summary>
    /// gtVariant
    /// </summary>
    internal class gtVariant : gtObject
    {
        #region Instance Variables

        Int32 m_type;
        gtString m_string;
        double m_double;
        Int32 m_int;
        gtDataObject m_data;
        bool m_bool;
        #endregion

        public gtVariant()
        {
            m_init();
        }

        public gtVariant(Int32 v)
        {
            m_init();
            SetInt(v);
        }

        public gtVariant(gtString v)
        {
            m_init();
            SetString(v);
        }

        #region Instance Methods

        /// <summary>
        /// Resets the tag to 0 and releases the string and the data object, calling __dtor when
        /// ReleaseObject returns 0.
        /// </summary>
        public override void Close()
        {
            m_double = 0;
            m_int = 0;
            if (m_string != null)
            {
                if (m_string.ReleaseObject() == 0)
                {
                    m_string.__dtor();
                }
                m_string = null;
            }
            if (m_data != null)
            {
                if (m_data.ReleaseObject() == 0)
                {
                    m_data.__dtor();
                }
                m_data = null;
            }
            m_bool = false;
            m_type = 0;
        }

        public Int32 GetType()
        {
            return m_type;
        }

        public gtString GetString()
        {
            if (m_string != null)
            {
                // The caller gets an added reference and must release it; GetDataObject works the
                // same way.
                m_string.AddReference();
            }
            return m_string;
        }

        public Int32 GetInt()
        {
            return m_int;
        }

        public double GetDouble()
        {
            return m_double;
        }

        public gtDataObject GetDataObject()
        {
            if (m_data != null)
            {
                m_data.AddReference();
            }
            return m_data;
        }

        public bool GetBool()
        {
            return m_bool;
        }

        public unsafe void SetString(sbyte* v)
        {
            this.Close();
            m_type = 1;
            if (m_string != null)
            {
                if (m_string.ReleaseObject() == 0)
                {
                    m_string.__dtor();
                }
                m_string = null;
            }
            // Builds a new string from the native characters, held only by this variant.
            m_string = new gtString(v);
        }

        public void SetString(gtString v)
        {
            this.Close();
            m_type = 1;
            if (v != null)
            {
                // The caller's string is shared, not copied. The reference keeps it alive after
                // the caller releases its own.
                v.AddReference();
            }
            if (m_string != null)
            {
                if (m_string.ReleaseObject() == 0)
                {
                    m_string.__dtor();
                }
                m_string = null;
            }
            m_string = v;
        }

        public void SetInt(Int32 v)
        {
            this.Close();
            m_type = 2;
            m_int = v;
        }

        public void SetDouble(double v)
        {
            this.Close();
            m_type = 3;
            m_double = v;
        }

        public void SetDataObject(gtDataObject v)
        {
            this.Close();
            m_type = 4;
            if (v != null)
            {
                v.AddReference();
            }
            if (m_data != null)
            {
                if (m_data.ReleaseObject() == 0)
                {
                    m_data.__dtor();
                }
                m_data = null;
            }
            // As with SetString, the data object is shared and referenced, not copied.
            m_data = v;
        }

        public void SetBool(bool v)
        {
            this.Close();
            m_type = 5;
            m_bool = v;
        }

        /// <summary>
        /// Each Is method only compares the tag set by the last setter.
        /// </summary>
        public bool IsString()
        {
            return m_type == 1;
        }

        public bool IsInt()
        {
            return m_type == 2;
        }

        public bool IsDouble()
        {
            return m_type == 3;
        }

        public bool IsData()
        {
            return m_type == 4;
        }        

        public bool IsBool()
        {
            return m_type == 5;
        }

        private void m_init()
        {
            m_string = null;
            m_data = null;
            m_double = 0;
            m_int = 0;
            m_bool = false;
            m_type = 0;
        }
        #endregion
    }
}
