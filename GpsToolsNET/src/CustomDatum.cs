/*
 * Public wrapper for datum parameters held by a gtCustomDatum. Every getter and setter makes one
 * read or write on the wrapped object and then calls RaiseErr, so an error recorded there surfaces
 * from the same property access. The inner object is either made fresh by the public constructor
 * or shared with the caller through the internal one, which stores the reference it is given.
 */
namespace GpsToolsNET
{
	public partial class CustomDatum
	{
		private gtCustomDatum	m_pCustomDatum;
		public double	SemiMajorAxis	{get{double result = m_pCustomDatum.GetSemiMajorAxis();m_check_error();return result;} set{m_pCustomDatum.SetSemiMajorAxis(value);m_check_error();}}
		public double	E2	{get{double result = m_pCustomDatum.GetE2();m_check_error();return result;} set{m_pCustomDatum.SetE2(value);m_check_error();}}
		public double	DeltaX	{get{double result = m_pCustomDatum.GetDeltaX();m_check_error();return result;} set{m_pCustomDatum.SetDeltaX(value);m_check_error();}}
		public double	DeltaY	{get{double result = m_pCustomDatum.GetDeltaY();m_check_error();return result;} set{m_pCustomDatum.SetDeltaY(value);m_check_error();}}
		public double	DeltaZ	{get{double result = m_pCustomDatum.GetDeltaZ();m_check_error();return result;} set{m_pCustomDatum.SetDeltaZ(value);m_check_error();}}
		/// <summary>
		/// RotX, RotY and RotZ pass values straight to and from the Seconds accessors with no unit
		/// conversion.
		/// </summary>
		public double	RotX	{get{double result = m_pCustomDatum.GetRotXSeconds();m_check_error();return result;} set{m_pCustomDatum.SetRotXSeconds(value);m_check_error();}}
		public double	RotY	{get{double result = m_pCustomDatum.GetRotYSeconds();m_check_error();return result;} set{m_pCustomDatum.SetRotYSeconds(value);m_check_error();}}
		public double	RotZ	{get{double result = m_pCustomDatum.GetRotZSeconds();m_check_error();return result;} set{m_pCustomDatum.SetRotZSeconds(value);m_check_error();}}
		public double	ScaleFactor	{get{double result = m_pCustomDatum.GetScaleFactor();m_check_error();return result;} set{m_pCustomDatum.SetScaleFactor(value);m_check_error();}}

		internal CustomDatum( gtCustomDatum src ) {	m_pCustomDatum = src;	}
		public CustomDatum(){
			m_pCustomDatum = new gtCustomDatum() ;
		}
		/// <summary>
		/// Hands out the same inner object, not a copy; CustomGrid's CustomDatum setter passes it
		/// on.
		/// </summary>
		internal gtCustomDatum GetGtCustomDatum() { return m_pCustomDatum;}
		private void m_check_error() { m_pCustomDatum.RaiseErr(); }
	
}
}
