/*
 * A plain holder for a datum's parameters: the ellipsoid's semi-major axis and e2, three
 * translations, three rotations and a scale factor. Every accessor first clears the object's
 * error, so GetErrNum reads 0 after any of them. Rotations are kept in radians, and the Seconds
 * accessors convert on each call.
 */
namespace GpsToolsNET
{
    using System.Runtime.InteropServices;

    internal class gtCustomDatum : gtObject
    {
        private double m_semi_major_axis;
        private double m_e2;
        private double m_delta_x;
        private double m_delta_y;
        private double m_delta_z;
        private double m_rot_x;
        private double m_rot_y;
        private double m_rot_z;
        private double m_scale;

        public gtCustomDatum()
        {
        }

        /// <summary>
        /// Copies all nine parameters, but the base constructor still gives the copy its own handle
        /// and reference count, so IsSame with src is false.
        /// </summary>
        public gtCustomDatum(gtCustomDatum src)
        {
            this.m_semi_major_axis = src.m_semi_major_axis;
            this.m_e2 = src.m_e2;
            this.m_delta_x = src.m_delta_x;
            this.m_delta_y = src.m_delta_y;
            this.m_delta_z = src.m_delta_z;
            this.m_rot_x = src.m_rot_x;
            this.m_rot_y = src.m_rot_y;
            this.m_rot_z = src.m_rot_z;
            this.m_scale = src.m_scale;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(gtCustomDatum v)
        {
            this.m_clear_err();
            // Exact double equality on all nine fields, so values that differ only by rounding
            // compare unequal; null gives false.
            if ((((v != null) && ((this.m_semi_major_axis == v.m_semi_major_axis) && (this.m_e2 == v.m_e2))) && ((this.m_delta_x == v.m_delta_x) && (this.m_delta_y == v.m_delta_y))) && ((((this.m_delta_z == v.m_delta_z) && (this.m_rot_x == v.m_rot_x)) && ((this.m_rot_y == v.m_rot_y) && (this.m_rot_z == v.m_rot_z))) && (this.m_scale == v.m_scale)))
            {
                return true;
            }
            return false;
        }

        public double GetSemiMajorAxis()
        {
            this.m_clear_err();
            return this.m_semi_major_axis;
        }

        public void SetSemiMajorAxis(double v)
        {
            this.m_clear_err();
            this.m_semi_major_axis = v;
        }

        public double GetE2()
        {
            this.m_clear_err();
            return this.m_e2;
        }

        public void SetE2(double v)
        {
            this.m_clear_err();
            double num = v;
            // The sign is dropped: SetE2(-0.0067) stores 0.0067.
            if (num < 0.0)
            {
                num = -v;
            }
            this.m_e2 = num;
        }

        public double GetDeltaX()
        {
            this.m_clear_err();
            return this.m_delta_x;
        }

        public double GetDeltaY()
        {
            this.m_clear_err();
            return this.m_delta_y;
        }

        public double GetDeltaZ()
        {
            this.m_clear_err();
            return this.m_delta_z;
        }

        public void SetDeltaX(double v)
        {
            this.m_clear_err();
            this.m_delta_x = v;
        }

        public void SetDeltaY(double v)
        {
            this.m_clear_err();
            this.m_delta_y = v;
        }

        public void SetDeltaZ(double v)
        {
            this.m_clear_err();
            this.m_delta_z = v;
        }

        public double GetRotXRads()
        {
            this.m_clear_err();
            return this.m_rot_x;
        }

        public double GetRotYRads()
        {
            this.m_clear_err();
            return this.m_rot_y;
        }

        public double GetRotZRads()
        {
            this.m_clear_err();
            return this.m_rot_z;
        }

        public void SetRotXRads(double v)
        {
            this.m_clear_err();
            this.m_rot_x = v;
        }

        public void SetRotYRads(double v)
        {
            this.m_clear_err();
            this.m_rot_y = v;
        }

        public void SetRotZRads(double v)
        {
            this.m_clear_err();
            this.m_rot_z = v;
        }

        public double GetRotXSeconds()
        {
            this.m_clear_err();
            // Radians times 206264.806 give arc seconds, so a stored 1e-5 rad reads as about 2.06
            // seconds.
            return (this.m_rot_x * 206264.80624709636);
        }

        public double GetRotYSeconds()
        {
            this.m_clear_err();
            return (this.m_rot_y * 206264.80624709636);
        }

        public double GetRotZSeconds()
        {
            this.m_clear_err();
            return (this.m_rot_z * 206264.80624709636);
        }

        public void SetRotXSeconds(double v)
        {
            this.m_clear_err();
            // The inverse factor: SetRotXSeconds(1) stores about 4.848e-6 radians, and
            // GetRotXSeconds then gives 1 back, up to rounding.
            this.m_rot_x = v * 4.84813681109536E-06;
        }

        public void SetRotYSeconds(double v)
        {
            this.m_clear_err();
            this.m_rot_y = v * 4.84813681109536E-06;
        }

        public void SetRotZSeconds(double v)
        {
            this.m_clear_err();
            this.m_rot_z = v * 4.84813681109536E-06;
        }

        public double GetScaleFactor()
        {
            this.m_clear_err();
            return this.m_scale;
        }

        public void SetScaleFactor(double v)
        {
            this.m_clear_err();
            // Stored as given, with no conversion.
            this.m_scale = v;
        }
    }
}
