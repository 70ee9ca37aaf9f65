/*
 * Converts between the internal gt drawing objects and their IDrawObject wrappers, in both
 * directions. MakeIDrawObject picks the wrapper from the integer code returned by GetType, and
 * ExtractGtDrawObject unwraps by the wrapper's ObjectType. A null input, or a code or type with no
 * case, yields null.
 */
namespace GpsViewNET
{

    internal class convIDrawObject
    {
        public static IDrawObject MakeIDrawObject( gtDrawObject gt_draw_object )
        {
            if ( gt_draw_object == null )
            {
                return null;
            }

            switch ( gt_draw_object.GetType() )
            {
                // Codes 1 to 6 map in order to Icon, Line, Ellipse, Rectangle, Label and MapShape;
                // the as cast passes null if the object is not of the class its code names.
                case 1:
                    return new Icon(gt_draw_object as gtIcon);
                case 2:
                    return new Line(gt_draw_object as gtLine);
                case 3:
                    return new Ellipse(gt_draw_object as gtEllipse);
                case 4:
                    return new Rectangle(gt_draw_object as gtRectangle);
                case 5:
                    return new Label(gt_draw_object as gtLabel);
                case 6:
                    return new MapShape(gt_draw_object as gtMapShape);
            }

            return null;
        }

        public static gtDrawObject ExtractGtDrawObject( IDrawObject objDrawObject )
        {
            if ( objDrawObject == null )
            {
                return null;
            }

            switch ( objDrawObject.ObjectType )
            {
                // These are direct casts, so a wrapper whose ObjectType disagrees with its real
                // class throws InvalidCastException instead of returning null.
                case GtObjectType.GtIcon:
                    return ( (Icon)objDrawObject ).GetGtIcon();
                case GtObjectType.GtLine:
                    return ( (Line)objDrawObject ).GetGtLine();
                case GtObjectType.GtEllipse:
                    return ( (Ellipse)objDrawObject ).GetGtEllipse();
                case GtObjectType.GtRectangle:
                    return ( (Rectangle)objDrawObject ).GetGtRectangle();
                case GtObjectType.GtLabel:
                    return ( (Label)objDrawObject ).GetGtLabel();
                case GtObjectType.GtMapShape:
                    return ( (MapShape)objDrawObject ).GetGtMapShape();
            }

            return null;
        }

    }

}
