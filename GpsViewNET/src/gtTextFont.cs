/*
 * Holds the description of a text font: point size, face name, colour (as a pen), italic and bold
 * flags. Face and colour are reference-counted objects. Each setter takes a reference on the new
 * value before releasing the old one, and runs the old one's teardown when its count reaches zero.
 * Each getter hands out an added reference that the caller must release.
 */
using System;
using System.Runtime.InteropServices;


namespace GpsViewNET
{
    internal class gtTextFont : gtObject
    {
        private double m_size;
        private gtString m_face;
        private gtPen m_color;
        private bool m_italic;
        private bool m_bold;

        public double GetSize()
        {
            return m_size;
        }

        public void SetSize(double v)
        {
            m_size = v;
        }

        public gtString GetFace()
        {
            if (m_face != null)
            {
                m_face.AddReference();
            }

            return m_face;
        }

        /// <summary>
        /// Adding before releasing keeps the face alive when the same string is set again; null
        /// clears the face.
        /// </summary>
        public void SetFace(gtString face)
        {
            if (face != null)
            {
                face.AddReference();
            }

            if (m_face != null)
            {
                if (m_face.ReleaseObject() == 0)
                {
                    m_face.__dtor();
                }

                m_face = null;
            }

            m_face = face;
        }

        public gtPen GetColor()
        {
            if (m_color != null)
            {
                m_color.AddReference();
            }

            return m_color;
        }

        /// <summary>
        /// Same order as SetFace, so setting the current pen again does not destroy it.
        /// </summary>
        public void SetColor(gtPen color)
        {
            if (color != null)
            {
                color.AddReference();
            }

            if (m_color != null)
            {
                if (m_color.ReleaseObject() == 0)
                {
                    m_color.__dtor();
                }

                m_color = null;
            }

            m_color = color;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetItalic()
        {
            return m_italic;
        }

        public void SetItalic([MarshalAs(UnmanagedType.U1)] bool v)
        {
            m_italic = v;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetBold()
        {
            return m_bold;
        }

        public void SetBold([MarshalAs(UnmanagedType.U1)] bool v)
        {
            m_bold = v;
        }

        public void __dtor()
        {
            // Suppresses finalization, then runs the finalizer immediately through reflection.
            GC.SuppressFinalize(this);
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}
