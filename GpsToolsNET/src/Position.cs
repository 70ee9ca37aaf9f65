using System;

namespace GpsToolsNET
{
    ////////////////////////////////////////////////////////////////////////////
    //! Provides access and conversion for a single GPS position
    /*!    
      An instance of the Position class is created using the New operator            
    */
    ////////////////////////////////////////////////////////////////////////////
    public partial class Position
    {
        #region PUBLIC MEMBERS
        #region "DMS Methods" /////////////////////////////////////////////
        //! Retreives the latitude of the position using DMS representation
        /*!
          \param Degrees the value that the Degree portion of DMS will be placed in
          \param Minutes the value that the Minutes portion of DMS will be placed in
          \param Seconds The value that the Seconds portion of DMS will be placed in          
        */
        ////////////////////////////////////////////////////////////////////////////        
        public void LatitudeDMS(out Int16 Degrees, out Int16 Minutes, out double Seconds, out String Hemisphere)
        {
            // Reads through the internal position and converts the returned hemisphere string. The
            // error check runs after the conversion.
            gtString hemisphere = null;
            m_gtPosition.GetLatitudeDMS(out Degrees, out Minutes, out Seconds, out hemisphere);
            Hemisphere = hemisphere.NETGetString();
            m_check_error();
        }

        //! Retreives the latitude of the position using DMS representation
        /*!
          \param Degrees the value that the Degrees portion of DMS will be placed in
          \param Minutes the value that the Minutes portion of DMS will be placed in
          \param Seconds The value that the Seconds poriton of the DMS will be placed in          
        */
        ////////////////////////////////////////////////////////////////////////////
        public void LongitudeDMS(out Int16 Degrees, out Int16 Minutes, out double Seconds, out String Hemisphere)
        {
            gtString hemisphere = null;
            m_gtPosition.GetLongitudeDMS(out Degrees, out Minutes, out Seconds, out hemisphere);
            Hemisphere = hemisphere.NETGetString();
            m_check_error();
        }
        #endregion
        #region "Setter/Getter Methods" ///////////////////////////////////
        //! Converts the horizontal axis into a string of the specified representation
        /*!
          \param Form specifies Lat/Lon (0) or Northing/Easting (1).
          \return a string representing the latitude member.
        */
        //////////////////////////////////////////////////////////////////////////// 
        public String LatitudeString(Int16 frm)
        {
            // frm selects Lat/Lon (0) or Northing/Easting (1). Errors from the internal call
            // surface only through m_check_error after it returns.
            gtString str = m_gtPosition.GetLatitudeString(frm);
            this.m_check_error();
            return str.NETGetString();
        }

        //! Converts the vertical axis into a string of the specified representation
        /*!
          \param Form specifies Lat/Lon (0) or Northing/Easting (1).
          \return a string representing the longitude member.
        */
        //////////////////////////////////////////////////////////////////////////// 
        public String LongitudeString(Int16 frm)
        {
            gtString str = m_gtPosition.GetLongitudeString(frm);
            this.m_check_error();
            return str.NETGetString();
        }

        //! Retrieves the altitude in the specified representation
        /*!
          \param Form specifies Lat/Lon (0) or Northing/Easting (1).
          \return the altitude member.
        */
        //////////////////////////////////////////////////////////////////////////// 
        public double Altitude(Int16 frm)
        {
            // The same frm selector as the string getters applies.
            double result = m_gtPosition.GetAltitude(frm);
            this.m_check_error();
            return result;
        }

        //! Sets the latitude's DMS representation
        /*!
          \param Degrees the new Degrees value
          \param Minutes the new Minutues value 
          \param Seconds the new Seconds value 
          \param Hemisphere the new hemisphere letter (N or S)
        */
        //////////////////////////////////////////////////////////////////////////// 
        public void SetLatitudeDMS(double Degrees, double Minutes, double Seconds, String Hemisphere)
        {
            // A new internal string is built from Hemisphere on each call.
            m_gtPosition.SetLatitudeDMS(Degrees, Minutes, Seconds, new gtString(Hemisphere));
            m_check_error();
        }

        //! Sets the longitude's DMS representation
        /*!
          \param Degrees the new Degrees value
          \param Minutes the new Minutues value 
          \param Seconds the new Seconds value 
          \param Hemisphere the new hemisphere letter (E or W)
        */
        //////////////////////////////////////////////////////////////////////////// 
        public void SetLongitudeDMS(double Degrees, double Minutes, double Seconds, String Hemisphere)
        {
            m_gtPosition.SetLongitudeDMS(Degrees, Minutes, Seconds, new gtString(Hemisphere));
            m_check_error();
        }

        //! Sets the altitude to the value of Alt in the representation specified
        /*!
          \param Alt the value to set the altitude to
          \param Form specifies which representation (Lat/Lon or Northing/Easting)
        */
        //////////////////////////////////////////////////////////////////////////// 
        public void SetAltitude(double Alt, Int16 frm)
        {
            // Each setter forwards to the internal position and then raises any recorded error.
            this.m_gtPosition.SetAltitude(Alt, frm);
            this.m_check_error();
        }
    #endregion

        #region Explicit grid access
        //-- Explicit grid access --//
        //! The latitude coordinate of the position represented in the WGS84 datum (Radians)
        /*! Indicates the North/South portion of the location in the WGS84 datum.*/
        public double LatitudeRads
        {
            get
            {
                // Radian accessors read and write the stored value directly in WGS84, independent
                // of the Datum property.
                double result = this.m_gtPosition.GetLatitudeRads();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetLatitudeRads(value);
                this.m_check_error();
            }
        }

        //! The longitude coordinate of the position represented in the WGS84 datum (Radians)
        /*! Indicates the East/West portion of the location in the WGS84 datum.*/
        public double LongitudeRads
        {
            get
            {
                double result = this.m_gtPosition.GetLongitudeRads();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetLongitudeRads(value);
                this.m_check_error();
            }
        }

        //! The northing pertaining to the UTM grid
        public double Northing
        {
            get
            {
                // Northing, Easting and Zone belong to the UTM grid, so their values depend on the
                // current Grid and Datum.
                double result = this.m_gtPosition.GetNorthing();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetNorthing(value);
                this.m_check_error();
            }
        }

        //! The easting pertaining to the UTM grid
        public double Easting
        {
            get
            {
                double result = this.m_gtPosition.GetEasting();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetEasting(value);
                this.m_check_error();
            }
        }

        //! The string representation of the zone
        /*! The UTM grid divides the world into equal-longitude zones, with each zone in two hemispheres.*/
        public String Zone
        {
            get
            {
                // Zone round-trips as text through the internal zone string.
                gtString result = this.m_gtPosition.GetZoneStr();
                this.m_check_error();
                return result.NETGetString();
            }
            set
            {
                this.m_gtPosition.SetZoneStr(new gtString(value));
                this.m_check_error();
            }
        }
        #endregion

        #region Global grid access
        //-- Global grid access --//        
        //! Indicated which datum the coordinates are refering to
        /*! \sa datums */
        public Datum Datum
        {
            get
            {
                // The internal value is an Int16 code cast straight to the enum. Codes outside the
                // enum pass through unchecked.
                Int16 result = this.m_gtPosition.GetDatum();
                this.m_check_error();
                return (Datum)result;
            }
            set
            {
                this.m_gtPosition.SetDatum((Int16)value);
                this.m_check_error();
            }
        }

        //! Indicates which grid is being refered to
        // sa grids 
        public Grid Grid
        {
            get
            {
                // Cast the same way as Datum, so unknown codes are kept as raw enum values.
                Int16 result = this.m_gtPosition.GetGrid();
                this.m_check_error();
                return (Grid)result;
            }
            set
            {
                this.m_gtPosition.SetGrid((Int16)value);
                this.m_check_error();
            }
        }

        //! The latitude coordinate
        // Indicates the North/South portion of the location
        public double Latitude
        {
            get
            {
                // Decimal degrees, as opposed to LatitudeRads.
                double result = this.m_gtPosition.GetLatitudeDecDeg();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetLatitudeDecDeg(value);
                this.m_check_error();
            }
        }

        //! The longitude coordinate
        // Indicates the East/West portion of the location
        public double Longitude
        {
            get
            {
                double result = this.m_gtPosition.GetLongitudeDecDeg();
                this.m_check_error();
                return result;
            }
            set
            {
                this.m_gtPosition.SetLongitudeDecDeg(value);
                this.m_check_error();
            }
        }
        #endregion

        #region Utility functions
        //-- Utility functions --//
        //! Create a copy of the position
        /*!
          \return a new instance of a position 
        */
        public Position Copy()
        {
            // Returns null if the internal copy failed, after any error has been raised.
            gtPosition result = this.m_gtPosition.Copy();
            this.m_check_error();

            return (result != null) ? new Position(result) : null;
        }

        public double Distance(Position Position2, DistanceMethod Method)
        {
            return Distance(Position2, (Int32)Method);
        }

        /// <summary>
        /// Method is the raw code: 1 GCD, 2 Rhumb, 3 Projection. A null Position2 is passed on as
        /// null, and the internal call decides the outcome.
        /// </summary>
        public double Distance(Position Position2, Int32 Method)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            double result = this.m_gtPosition.Distance(p1, Method);
            this.m_check_error();
            return result;
        }

        //-- Utility functions --//
        //! Measure the bearing between two positions using the specified calculation method
        /*!
          \param Position2 the other position that the bearing is being calculated between
          \param Method method of calculation (1, GCD. 2, Rhumb or 3, Projection
          \return the measured bearing, in degrees
        */
        public double Bearing(Position Position2, Int32 Method)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            double result = this.m_gtPosition.BearingDeg(p1, Method);
            this.m_check_error();
            return result;
        }

        //! Measure the bearing between two positions using the specified calculation method
        /*!
          \param Position2 the other position that the bearing is being calculated between
          \param Method method of calculation (1, GCD. 2, Rhumb or 3, Projection
          \return the measured bearing, in degrees
        */
        public double Bearing(Position Position2, DistanceMethod Method)
        {
            return Bearing(Position2, (Int32)Method);
        }

        //! Move the position using the specified method
        /*!
          \param Distance the distance to move the location
          \param Bearing the bearing of the move
          \param Method method of calculation (1, GCD. 2, Rhumb or 3, Projection
        */
        public void Move(double Distance, double Bearing, DistanceMethod Method)
        {
            Move(Distance, Bearing, (Int32)Method);
        }

        /// <summary>
        /// Changes this position in place. The bearing is in degrees.
        /// </summary>
        public void Move(double Distance, double Bearing, Int32 Method)
        {
            this.m_gtPosition.MoveDeg(Distance, Bearing, Method);
            this.m_check_error();
        }
        #endregion

        #region PUBLIC PROPERTIES
        //-- Conversion Functions --//

        public Int32 ModifiedCount
        {
            // Returned without an error check, unlike the other accessors.
            get
            {
                return this.m_gtPosition.GetModifiedCount();
            }
        }

        public Boolean IsSameGrid(Position Position2)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            Boolean result =this.m_gtPosition.IsSameGrid(p1);
            this.m_check_error();
            return result;
        }

        public Boolean IsSameDatum(Position Position2)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            Boolean result = this.m_gtPosition.IsSameDatum(p1);
            this.m_check_error();
            return result;
        }

        /// <summary>
        /// Converts this position to the other one's grid. A null argument is forwarded as null.
        /// </summary>
        public void MakeSameGrid(Position Position2)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            this.m_gtPosition.MakeSameGrid(p1);
            this.m_check_error();
        }

        public void MakeSameDatum(Position Position2)
        {
            gtPosition p1 = (Position2 != null) ? Position2.GetGtPosition() : null;
            this.m_gtPosition.MakeSameDatum(p1);
            this.m_check_error();
        }

        /// <summary>
        /// Write-only. Null is forwarded to clear or reject the custom datum as the internal call
        /// decides.
        /// </summary>
        public CustomDatum CustomDatum
        {
            set
            {
                gtCustomDatum datum = (value != null) ? value.GetGtCustomDatum() : null;
                this.m_gtPosition.SetCustomDatum(datum);
                this.m_check_error();
            }
        }

        public CustomGrid CustomGrid
        {
            set
            {
                gtCustomGrid grid = (value != null) ? value.GetGtCustomGrid() : null;
                this.m_gtPosition.SetCustomGrid(grid);
                this.m_check_error();
            }
        }

        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Wraps p without copying or adding a reference, so both objects share one internal
        /// position.
        /// </summary>
        internal Position(gtPosition p)
        {
            m_gtPosition = p;
        }

        /// <summary>
        /// Deep-copies, so later changes to objPosition do not affect this one. A null argument
        /// throws.
        /// </summary>
        public Position(Position objPosition)
        {
            m_gtPosition = objPosition.GetGtPosition().Copy();
        }

        public Position()
        {
            this.m_gtPosition = new gtPosition(false);
        }
        #endregion

        #endregion

        #region hidden

        gtPosition m_gtPosition;

        internal gtPosition GetGtPosition()
        {
            return m_gtPosition;
        }

        private void m_check_error()
        {
            m_gtPosition.RaiseErr();
        }
        #endregion
    }
}
