/*
 * Keeps a drawing object as two screen corner points, each optionally tied to a geographic
 * position that the map converts into a point. Whenever a corner changes, m_init_drawobject
 * rebuilds the object's width, height and centre from the two corners. Points and positions are
 * reference-counted: each setter takes a reference on the new object before releasing the old one.
 * MapRescaled and m_check_position_mod re-run the position setters so the corners follow a scale
 * change or an edited position.
 */
namespace GpsViewNET
{

    using System.Runtime.InteropServices;

    internal class gtRectObject : gtDrawObject
    {

	    /// <summary>
	    /// Both corners are read without null checks in the setters and m_init_drawobject, so they
	    /// must be set before any setter runs.
	    /// </summary>
	    protected gtPoint	m_point1;
	    protected gtPoint	m_point2;

	    private gtPosition	m_position1;
	    private gtPosition	m_position2;

        private bool m_check_position_mod_called;
	    /// <summary>
	    /// Last GetModifiedCount value seen for each position, compared in m_check_position_mod to
	    /// detect edits.
	    /// </summary>
	    private int m_last_pos1_mod;
	    private int m_last_pos2_mod;

	    public override void MapRescaled()
	    {
		    // Positions are re-projected only when both are set; otherwise the base class handles
		    // the rescale.
		    if ( m_position1 != null && m_position2 != null )
		    {
			    SetPosition1( m_position1 );
			    SetPosition2( m_position2 );
		    }
		    else
		    {
			    base.MapRescaled();
		    }
	    }

	    public void SetPosition1( gtPosition __unnamed000 )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    // The old corner is saved so that SetDirty is called only when re-projection actually
		    // moves it.
		    int	x = m_point1.GetX();
		    int	y = m_point1.GetY();

		    gtPoint point = m_map.ToPoint( __unnamed000 );
		    // If the map cannot convert the position, the previous corner point is kept.
		    if ( point != null )
		    {
			    if ( m_point1 != null )
			    {
				    if ( 0 == m_point1.ReleaseObject() ) m_point1.__dtor();
                    m_point1 = null;
			    }

			    m_point1 = point;
		    }

		    // The new reference is taken before the old one is released, so passing the current
		    // m_position1 again, as MapRescaled does, cannot drop its count to zero.
		    if ( __unnamed000 != null )
		    {
			    __unnamed000.AddReference();
		    }

		    if ( m_position1 != null )
		    {
			    if ( 0 == m_position1.ReleaseObject() ) m_position1.__dtor();
                m_position1 = null;
		    }

		    m_position1 = __unnamed000;

		    m_init_drawobject();

		    if ( x != m_point1.GetX() || y != m_point1.GetY() )
		    {
			    SetDirty( true );
		    }
	    }
	
	    public void	SetPosition2( gtPosition __unnamed000 )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    int	x = m_point2.GetX();
		    int	y = m_point2.GetY();

		    gtPoint point = m_map.ToPoint( __unnamed000 );
		    if ( point != null )
		    {
			    if ( m_point2 != null )
			    {
				    if ( 0 == m_point2.ReleaseObject() ) m_point2.__dtor();
                    m_point2 = null;
			    }

			    m_point2 = point;
		    }

		    if ( __unnamed000 != null )
		    {
			    __unnamed000.AddReference();
		    }

		    if ( m_position2 != null )
		    {
			    if ( 0 == m_position2.ReleaseObject() ) m_position2.__dtor();
                m_position2 = null;
		    }

		    m_position2 = __unnamed000;

		    m_init_drawobject();

		    if ( x != m_point2.GetX() || y != m_point2.GetY() )
		    {
			    SetDirty( true );
		    }
	    }

	    /// <summary>
	    /// Adds a reference before returning, so the caller receives a reference of its own.
	    /// </summary>
	    public gtPosition GetPosition1()
	    {
		    if ( m_position1 != null )
		    {
			    m_position1.AddReference();
		    }

		    return m_position1;
	    }

	    public gtPosition GetPosition2()
	    {
		    if ( m_position2 != null )
		    {
			    m_position2.AddReference();
		    }

		    return m_position2;
	    }
	
	    public void SetPoint1( int x, int y )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    // Changes the existing point object in place; unlike SetPosition1, this does not call
		    // SetDirty.
		    m_point1.SetX( x );
		    m_point1.SetY( y );

		    m_init_drawobject();
	    }

	    public void SetPoint1( gtPoint point )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    if ( point != null )
		    {
			    point.AddReference();
		    }
		
		    if ( m_point1 != null )
		    {
			    if ( 0 == m_point1.ReleaseObject() ) m_point1.__dtor();
                m_point1 = null;
		    }

		    m_point1 = point;

		    m_init_drawobject();
	    }
	
	    public void SetPoint2( int x, int y )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    m_point2.SetX( x );
		    m_point2.SetY( y );
	
		    m_init_drawobject();
	    }

	    public void	SetPoint2( gtPoint point )
	    {
		    if ( 0 != m_err_num )
		    {
			    m_clear_err0();
		    }

		    if ( point != null )
		    {
			    point.AddReference();
		    }
		
		    if ( m_point2 != null )
		    {
			    if ( 0 == m_point2.ReleaseObject() ) m_point2.__dtor();
                m_point2 = null;
		    }
		
		    m_point2 = point;
		
		    m_init_drawobject();
	    }
	
	    [return: MarshalAs(UnmanagedType.U1)]
	    public bool HasPosition()
	    {
		    return ( m_position1 != null || m_position2 != null || base.HasPosition() );
	    }

	    protected override void m_check_position_mod()
	    {
		    // The flag blocks a nested call from running the check again while SetPosition1 or
		    // SetPosition2 are running.
		    if ( !m_check_position_mod_called )
		    {
			    m_check_position_mod_called = true;

			    if ( m_position1 != null )
			    {
				    int	mod = m_position1.GetModifiedCount();
				    if ( mod != m_last_pos1_mod )
				    {
					    // Re-setting the same position re-projects it with its new values, then
					    // the count is recorded so the same edit is not applied twice.
					    SetPosition1( m_position1 );
					    m_last_pos1_mod = mod;
				    }
			    }

			    if ( m_position2 != null )
			    {
				    int	mod = m_position2.GetModifiedCount();
				    if ( mod != m_last_pos2_mod )
				    {
					    SetPosition2( m_position2 );
					    m_last_pos2_mod = mod;
				    }
			    }
			
			    m_check_position_mod_called = false;
		    }
	    }

	    public void __dtor()
	    {
		    // Suppresses any later finalizer run and calls Object.Finalize immediately through
		    // reflection.
		    System.GC.SuppressFinalize(this);
		    typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
	    }

	    private void m_init_drawobject()
	    {
		    // The corners may be given in any order; the minimum and maximum of each axis give the
		    // box. Example: (10,40) and (30,20) give x 10 to 30 and y 20 to 40.
		    int	point1_x;
		    if ( m_point1.GetX() < m_point2.GetX() )
		    {
			    point1_x = m_point1.GetX();
		    }
		    else
		    {
			    point1_x = m_point2.GetX();
		    }

		    int	point1_y;
		    if ( m_point1.GetY() < m_point2.GetY() )
		    {
			    point1_y = m_point1.GetY();
		    }
		    else
		    {
			    point1_y = m_point2.GetY();
		    }

		    int	point2_x;
		    if ( m_point1.GetX() > m_point2.GetX() )
		    {
			    point2_x = m_point1.GetX();
		    }
		    else
		    {
			    point2_x = m_point2.GetX();
		    }

		    int	point2_y;
		    if ( m_point1.GetY() > m_point2.GetY() )
		    {
			    point2_y = m_point1.GetY();
		    }
		    else
		    {
			    point2_y = m_point2.GetY();
		    }

		    // Continuing the example, the width and height are both 20.
		    int	width = point2_x - point1_x;
		    SetWidth( width );

		    int	height = point2_y - point1_y;
		    SetHeight( height );

		    // The centre is set to (20,30) for the example; integer division rounds down, so a
		    // width of 5 puts the centre 2 right of the left edge.
		    SetPoint( width / 2 + point1_x, height / 2 + point1_y );
	    }

    }

}
