/*
 * Public wrapper for grid projection settings held by a gtCustomGrid, built like CustomDatum: one
 * call on the inner object per access, then RaiseErr. Enum properties are cast to and from the
 * integer codes the inner object stores. The CustomDatum property converts between wrapper and
 * inner datum objects in both directions.
 */
using System;

namespace GpsToolsNET
{
	public partial class CustomGrid
	{
		private gtCustomGrid m_pCustomGrid;
		/// <summary>
		/// Datum is stored as an Int16 index; the enum cast does not check that a stored index
		/// names a defined Datum member.
		/// </summary>
		public Datum Datum {get{  Datum result = (Datum)m_pCustomGrid.GetDatumInx();m_check_error();
	return result;} set{m_pCustomGrid.SetDatumInx((Int16)value);m_check_error();}}
		public CustomDatum CustomDatum { 
	// Each read builds a new CustomDatum around whatever GetCustomDatum returns, so two reads give
	// two different wrappers; a null inner datum stays null.
	get{  gtCustomDatum pCustomDatum = m_pCustomGrid.GetCustomDatum();m_check_error();
	CustomDatum cd;
	if( pCustomDatum != null) cd = new CustomDatum( pCustomDatum ); else cd = null;
	   return cd;} 
	set{
		gtCustomDatum cd;
		// Only the inner gtCustomDatum of the given wrapper is passed on, and a null wrapper is
		// passed through as null.
		if( value != null)  cd = value.GetGtCustomDatum(); else cd = null;
		m_pCustomGrid.SetCustomDatum(cd);
		m_check_error();}
		}
		public Algorithm Algorithm {get{  Algorithm result = (Algorithm)m_pCustomGrid.GetAlgorithm();m_check_error();
	return result;} set{m_pCustomGrid.SetAlgorithm((int)value);m_check_error();}} 
		public double FalseEasting {get{double result = m_pCustomGrid.GetFalseEasting();m_check_error();return result;} set{m_pCustomGrid.SetFalseEasting(value);m_check_error();}}
		public double FalseNorthing {get{double result = m_pCustomGrid.GetFalseNorthing();m_check_error();return result;} set{m_pCustomGrid.SetFalseNorthing(value);m_check_error();}}
		/// <summary>
		/// Origin and standard-parallel values go to the DecDeg accessors unchanged, with no
		/// conversion here.
		/// </summary>
		public double LongitudeOfOrigin {get{double result = m_pCustomGrid.GetLongitudeOfOriginDecDeg();m_check_error();return result;} set{m_pCustomGrid.SetLongitudeOfOriginDecDeg(value);m_check_error();}}
		public double LatitudeOfOrigin {get{double result = m_pCustomGrid.GetLatitudeOfOriginDecDeg();m_check_error();return result;} set{m_pCustomGrid.SetLatitudeOfOriginDecDeg(value);m_check_error();}}
		public double ScaleFactor {get{double result = m_pCustomGrid.GetScaleFactor();m_check_error();return result;} set{m_pCustomGrid.SetScaleFactor(value);m_check_error();}}
		public double LatitudeSP1 {get{double result = m_pCustomGrid.GetLatitudeSP1DecDeg();m_check_error();return result;} set{m_pCustomGrid.SetLatitudeSP1DecDeg(value);m_check_error();}}
		public double LatitudeSP2 {get{double result = m_pCustomGrid.GetLatitudeSP2DecDeg();m_check_error();return result;} set{m_pCustomGrid.SetLatitudeSP2DecDeg(value);m_check_error();}}		

		internal CustomGrid( gtCustomGrid src ) { m_pCustomGrid = src; }
		public CustomGrid( ){
			m_pCustomGrid = new gtCustomGrid() ;
		}
		internal gtCustomGrid GetGtCustomGrid() { return m_pCustomGrid;}
		private void m_check_error() { m_pCustomGrid.RaiseErr(); }

}
}
