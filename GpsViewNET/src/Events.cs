/*
 * Delegate types for the map's mouse and drawing events; the object events also carry the
 * IDrawObject involved.
 */
using System;
using System.Windows.Forms;

namespace GpsViewNET
{
	// The map's events. Shift is always 0; Position is where Point lies on the map.

	public delegate void OnObjectDown(MouseButtons Button, int Shift, GpsToolsNET.Position Position, Point Point, IDrawObject DrawObject);

	/// <summary>
	/// Up events mirror the down events, with the same arguments.
	/// </summary>
	public delegate void OnObjectUp(MouseButtons Button, int Shift, GpsToolsNET.Position Position, Point Point, IDrawObject DrawObject);

	public delegate void OnMouseDown(MouseButtons Button, int Shift, GpsToolsNET.Position Position, Point Point);

	public delegate void OnMouseUp(MouseButtons Button, int Shift, GpsToolsNET.Position Position, Point Point);

	public delegate void OnMouseMove(MouseButtons Button, int Shift, GpsToolsNET.Position Position, Point Point);

	/// <summary>
	/// OnDrawComplete keeps the sender/EventArgs form, so a plain lambda (s, e) =&gt; … fits it.
	/// </summary>
	public delegate void OnDrawComplete(object sender, EventArgs e);
}
