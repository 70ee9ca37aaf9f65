using System;

namespace GpsViewNET
{
	/// <summary>
	/// The brush that fills the map's background (Map.Background).
	/// </summary>
	public class Brush
	{
		internal int m_handle;

		internal Brush(int handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// A layer of the map (Map.ActiveLayer).
	/// </summary>
	public class Layer
	{
		internal int m_handle;

		internal Layer(int handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// The layers of the map (Map.Layers).
	/// </summary>
	public class Layers
	{
		internal int m_handle;

		internal Layers(int handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// Map data of the map (Map.ActiveMapData).
	/// </summary>
	public class MapData
	{
		internal int m_handle;

		internal MapData(int handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// The map library (Map.MapLib).
	/// </summary>
	public class MapLib
	{
		internal int m_handle;

		internal MapLib(int handle)
		{
			m_handle = handle;
		}
	}
}
