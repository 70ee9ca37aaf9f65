using System;

namespace GpsViewNET
{
	/// <summary>
	/// The kinds of graphic object on a map; the map library uses the same numbers.
	/// </summary>
	public enum ObjectType
	{
		DOBJECT_ICON = 1,
		DOBJECT_LINE = 2,
		DOBJECT_ELLIPSE = 3,
		DOBJECT_RECTANGLE = 4,
		DOBJECT_LABEL = 5,
		DOBJECT_MAP_SHAPE = 6,
		DOBJECT_MAP_SHAPE_FILE = 7,
	}

	/// <summary>
	/// A graphic object drawn on a map. Its ID in the map (Map.GetByID) is its handle.
	/// </summary>
	public interface IDrawObject
	{
		ObjectType ObjectType { get; }
	}

	/// <summary>
	/// An icon drawn on a map, made by Map.NewIcon.
	/// </summary>
	public class Icon : IDrawObject
	{
		internal int m_handle;

		internal Icon(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_ICON; }
		}
	}

	/// <summary>
	/// A line drawn on a map, made by Map.NewLine.
	/// </summary>
	public class Line : IDrawObject
	{
		internal int m_handle;

		internal Line(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_LINE; }
		}
	}

	/// <summary>
	/// An ellipse drawn on a map, made by Map.NewEllipse.
	/// </summary>
	public class Ellipse : IDrawObject
	{
		internal int m_handle;

		internal Ellipse(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_ELLIPSE; }
		}
	}

	/// <summary>
	/// A rectangle drawn on a map, made by Map.NewRectangle.
	/// </summary>
	public class Rectangle : IDrawObject
	{
		internal int m_handle;

		internal Rectangle(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_RECTANGLE; }
		}
	}

	/// <summary>
	/// A label drawn on a map, made by Map.NewLabel.
	/// </summary>
	public class Label : IDrawObject
	{
		internal int m_handle;

		internal Label(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_LABEL; }
		}
	}

	/// <summary>
	/// A shape (GpsShapeNET.Shape) drawn on a map, made by Map.NewMapShape.
	/// </summary>
	public class MapShape : IDrawObject
	{
		internal int m_handle;

		internal MapShape(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_MAP_SHAPE; }
		}
	}

	/// <summary>
	/// A shape file (GpsShapeNET.ShapeFile) drawn on a map, made by Map.NewMapShapeFile.
	/// </summary>
	public class MapShapeFile : IDrawObject
	{
		internal int m_handle;

		internal MapShapeFile(int handle)
		{
			m_handle = handle;
		}

		public ObjectType ObjectType
		{
			get { return ObjectType.DOBJECT_MAP_SHAPE_FILE; }
		}
	}
}
