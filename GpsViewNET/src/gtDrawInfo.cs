/*
 * Holds a snapshot of a drawing target: an integer device-context handle plus a
 * left/top/width/height rectangle. The values are copied once from a gtWindow, or zeroed by the
 * parameterless constructor, and then read or overwritten through plain accessors. Later changes
 * to the window show up here only if the setters are called.
 */
namespace GpsViewNET {
    using System;
    using System.Reflection;

    internal class gtDrawInfo : gtObject {
        // Fields

        private int m_hdc;
        private int m_left;
        private int m_top;
        private int m_width;
        private int m_height;

        // Constructors

        public gtDrawInfo(int hdc, gtWindow win) {
            // The flag becomes true only after every assignment succeeds, so if a window getter
            // throws, the finally block calls kn() before the exception propagates.
            bool disposed = false;
            try {
                m_hdc = hdc;
                m_left = win.GetLeft();
                m_top = win.GetTop();
                m_width = win.GetWidth();
                m_height = win.GetHeight();
                disposed = true;
            } finally {
                if (!disposed) {
                    kn();
                }
            }
        }

        /// <summary>
        /// Starts with a zero handle and an empty rectangle at the origin.
        /// </summary>
        public gtDrawInfo() {
            bool disposed = false;
            try {
                this.m_hdc = 0;
                this.m_height = 0;
                this.m_width = 0;
                this.m_top = 0;
                this.m_left = 0;
                disposed = true;
            }
            finally {
                if (!disposed)

                    kn();
            }
        }

        // Methods

        public int GetHDC() {
            return this.m_hdc;
        }

        public void SetHDC(int v) {
            this.m_hdc = v;
        }

        public int GetLeft() {
            return this.m_left;
        }

        public int GetTop() {
            return this.m_top;
        }

        public int GetWidth() {
            return this.m_width;
        }

        public int GetHeight() {
            return this.m_height;
        }

        public void SetLeft(int v) {
            this.m_left = v;
        }

        public void SetTop(int v) {
            this.m_top = v;
        }

        public void SetWidth(int v) {
            this.m_width = v;
        }

        public void SetHeight(int v) {
            this.m_height = v;
        }

        public void Destroy() {
            // Suppressing first keeps the garbage collector from running the finalizer again after
            // the explicit reflective call below.
            System.GC.SuppressFinalize(this);
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}
