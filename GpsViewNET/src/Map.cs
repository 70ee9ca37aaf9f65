using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace GpsViewNET
{
	/// <summary>
	/// Map control that draws map data and graphic objects.
	/// </summary>
	public class Map : System.Windows.Forms.Control
	{
		// the current number of maps
		private static int iMapCount = 0;
		// One generator for all maps, so two maps made in the same clock tick get different names.
		private static System.Random rndObj = new System.Random();

		private bool m_disposed;
		private String m_text;
		private int m_handle;
		private Error m_error;
		
		//
		// events

		private OnObjectDown m_OnObjectDown;
		public event OnObjectDown OnObjectDown
		{
			// Synchronized locks on this instance, so handlers can be added or removed from any
			// thread while the worker reads the delegate fields.
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnObjectDown += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnObjectDown -= value; }
		}

		private OnObjectUp m_OnObjectUp;
		public event OnObjectUp OnObjectUp
		{
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnObjectUp += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnObjectUp -= value; }
		}

		private OnMouseDown m_OnMouseDown;
		public event OnMouseDown OnMouseDown
		{
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnMouseDown += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnMouseDown -= value; }
		}

		private OnMouseUp m_OnMouseUp;
		public event OnMouseUp OnMouseUp
		{
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnMouseUp += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnMouseUp -= value; }
		}

		private OnMouseMove m_OnMouseMove;
		public event OnMouseMove OnMouseMove
		{
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnMouseMove += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnMouseMove -= value; }
		}

		private OnDrawComplete m_OnDrawComplete;
		public event OnDrawComplete OnDrawComplete
		{
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			add { m_OnDrawComplete += value; }
			[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_OnDrawComplete -= value; }
		}

		// interop
		[DllImport("GpsLibCE", EntryPoint = "Viewer_New")]
		static extern int Viewer_New();
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Delete")]
		static extern void Viewer_Delete(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetErrHandle")]
		static extern int Viewer_GetErrHandle(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetPosition")]
		static extern int Viewer_GetPosition(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetPosition")]
		static extern void Viewer_SetPosition(int handle, int v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetOffsetX")]
		static extern int Viewer_GetOffsetX(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetOffsetX")]
		static extern void Viewer_SetOffsetX(int handle, int v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetOffsetY")]
		static extern int Viewer_GetOffsetY(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetOffsetY")]
		static extern void Viewer_SetOffsetY(int handle, int v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetLeft")]
		static extern int Viewer_GetLeft(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetTop")]
		static extern int Viewer_GetTop(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Open", CharSet=CharSet.Unicode)]
		static extern void Viewer_Open(int handle, String file_path, String encryption_key);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Merge", CharSet=CharSet.Unicode)]
		static extern void Viewer_Merge(int handle, String file_path, String encryption_key);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Close")]
		static extern void Viewer_Close(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewIcon", CharSet=CharSet.Unicode)]
		static extern int Viewer_NewIcon(int handle, String name);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewLine")]
		static extern int Viewer_NewLine(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewEllipse")]
		static extern int Viewer_NewEllipse(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewRectangle")]
		static extern int Viewer_NewRectangle(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewLabel")]
		static extern int Viewer_NewLabel(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewMapShape")]
		static extern int Viewer_NewMapShape(int handle, int shape);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_NewMapShapeFile")]
		static extern int Viewer_NewMapShapeFile(int handle, int shapefile, String layer);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_DeleteObject")]
		static extern void Viewer_DeleteObject(int handle, int object_handle, int object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Point2Position")]
		static extern int Viewer_Point2Position(int handle, int point);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Position2Point")]
		static extern int Viewer_Position2Point(int handle, int position);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_OnDraw")]
		static extern void Viewer_OnDraw(int handle, int left, int top, int width, int height, int hdc);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetByPoint")]
		static extern int Viewer_GetByPoint(int handle, int point_handle, ref int object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetByID")]
		static extern int Viewer_GetByID(int handle, int id, ref int object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetByIndex")]
		static extern int Viewer_GetByIndex(int handle, int id, ref int object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetByPosition")]
		static extern int Viewer_GetByPosition(int handle, int position, int draw_object, int in_object_type, ref int return_object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetIndex")]
		static extern int Viewer_GetIndex(int handle, int draw_object, int object_type);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetIndex")]
		static extern void Viewer_SetIndex(int handle, int in_draw_object, int object_type, int index);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_ActiveLayer", CharSet=CharSet.Unicode)]
		static extern int Viewer_ActiveLayer(int handle, String name);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetLayers")]
		static extern int Viewer_GetLayers(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_ActiveMapData", CharSet=CharSet.Unicode)]
		static extern int Viewer_ActiveMapData(int handle, String name);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetMapLib")]
		static extern int Viewer_GetMapLib(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetZoom")]
		static extern void Viewer_GetZoom(int handle, ref double v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetZoom")]
		static extern void Viewer_SetZoom(int handle, ref double v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetRotation")]
		static extern void Viewer_GetRotation(int handle, ref double v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetRotation")]
		static extern void Viewer_SetRotation(int handle, ref double v);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetControlName", CharSet=CharSet.Unicode)]
		static extern int Viewer_SetControlName(int handle, String name);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetBackground")]
		static extern int Viewer_GetBackground(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetBackground")]
		static extern int Viewer_SetBackground(int handle, int brush);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetRefreshObject")]
		static extern int Viewer_GetRefreshObject(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetSize")]
		static extern int Viewer_SetSize(int handle, int width, int height);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Update")]
		static extern int Viewer_Update(int handle, int width, int height);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_UpdateAsync")]
		static extern int Viewer_UpdateAsync(int handle, int width, int height);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_SetUpdateInterval")]
		static extern void Viewer_SetUpdateInterval(int handle, int value);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_GetUpdateInterval")]
		static extern int Viewer_GetUpdateInterval(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_ZoomByBoundingBoxPoint")]
		static extern int Viewer_ZoomByBoundingBoxPoint(int handle, int upperLeft, int lowerRight);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_ZoomByBoundingBoxPosition")]
		static extern int Viewer_ZoomByBoundingBoxPosition(int handle, int upperLeft, int lowerRight);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_ZoomByBoundingBoxDouble")]
		static extern int Viewer_ZoomByBoundingBoxDouble(int handle, ref double minX, ref double maxX, ref double minY, ref double maxY, int DatumGridTemplate);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_CancelUpdate")]
		static extern void Viewer_CancelUpdate(int handle);
		[DllImport("GpsLibCE", EntryPoint = "Viewer_Shutdown")]
		static extern int Viewer_Shutdown();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Map()
		{
			m_disposed = false;
			m_text = null;

			m_bTerminated = false;
			// The lock object must exist before the worker starts, because Terminated is read on
			// the pool thread.
			m_syncObject = new object();

			// The count is raised before Viewer_New and lowered again if the call throws. This
			// keeps the shutdown check in Dispose correct when the native library cannot be
			// loaded.
			iMapCount++;
			try
			{
				m_handle = Viewer_New();
			}
			catch (Exception)
			{
				// Any exception from the first native call is reported as a missing library. The
				// original exception is not kept.
				iMapCount--;

				// the dll doesn't exist
				throw new Exception("GpsLibCE.dll is missing! Visit gpstools.example for instructions on how to install it.");
			}

			// check that the handle is ok
			if (m_handle != 0)
			{
				// random control name
				// The control name given to the library is made unique per map with a random
				// number. It is stored through the overridden Text, which keeps it only in m_text.
				this.Text = "GpsView.Map " + rndObj.Next().ToString();
				Viewer_SetControlName(m_handle, Text);

				// The error object must exist before any m_check_err call, so it is created right
				// after the handle is checked.
				m_error = new Error(Viewer_GetErrHandle(m_handle));

				// The library starts with the control's size at construction time. Update and
				// UpdateAsync pass the current Width and Height again on each call.
				Viewer_SetSize(m_handle, Width, Height);

				this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Map_MouseDown);
				this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Map_MouseMove);
				this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Map_MouseUp);

				// start worker thread
				int iRefreshObject = Viewer_GetRefreshObject(m_handle);
				// The refresh object handle is passed as the work item's state. It becomes the
				// Refresh that the worker waits on.
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.m_runInvoke), iRefreshObject);
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
        ~Map()
		{
			// Finalizer path: only the native viewer is released here.
			Dispose(false);
		}

		/// <summary>
		/// Release the map and shut down the library after the last map.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(!m_disposed)
			{
				// Decremented exactly once per map, matching the increment in the constructor.
				iMapCount--;

				// Managed references are dropped only on an explicit Dispose. The native release
				// below also runs from the finalizer.
				if(disposing)
				{
					// release
					m_error = null;
				}

				// stop the worker thread and destroy
				Terminated = true;
				this.Close();
				// Close runs before Viewer_Delete, so the worker is told to stop and the library
				// map is closed before the handle is freed. Close itself passes m_check_disposed
				// because m_disposed is still false at this point.
				Viewer_Delete(m_handle);
				// A zero handle marks the native viewer as released.
				m_handle = 0;

				// shutdown if last map
				if ( iMapCount <= 0 )
				{
					Viewer_Shutdown();
				}
			}
			// Set after the release, so a second Dispose call, including one from the finalizer,
			// does nothing.
			m_disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Throw if the map has been disposed.
		/// </summary>
		private void m_check_disposed()
		{
			// called to check that the object isn't used when it's disposed
			if ( m_disposed )
			{
				throw new ObjectDisposedException("Map");
			}
		}

		// Set when the map is disposed so that the worker thread
		// stops its loop.
		private bool m_bTerminated;
		private object m_syncObject;
		/// <summary>
		/// m_bTerminated is written by Dispose on the caller's thread and read by the worker. The
		/// lock makes the new value visible across threads.
		/// </summary>
		private bool Terminated
		{
			get 
			{
				bool value;

				// Copying inside the lock and returning afterwards keeps the lock held only for
				// the read.
				lock (m_syncObject)
				{
					// get
					value = m_bTerminated;
				}

				return value;
			}
			set 
			{
				lock (m_syncObject)
				{
					// set
					m_bTerminated = value;
				}
			}
		}

		/// <summary>
		///  Get/set update interval. This sets how often the drawing 
		///  should be updated. The time is given in milliseconds.
		/// </summary>
		public int UpdateInterval
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				int ret = Viewer_GetUpdateInterval(m_handle);

				m_check_err();
				
				return ret;
			}
			set
			{
				m_check_disposed();

				Viewer_SetUpdateInterval(m_handle, value);

				m_check_err();		
			}
		}

		/// <summary>
		/// The current position.
		/// </summary>
		public GpsToolsNET.Position Position
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				int iHandle = Viewer_GetPosition(m_handle);

				m_check_err();

				// Every wrapper built from a native handle follows the same rule: a zero handle
				// gives null instead of an object.
				return iHandle == 0 ? null : new GpsToolsNET.Position(iHandle);
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				Viewer_SetPosition(m_handle, value.Handle);

				m_check_err();
			}
		}

		/// <summary>
		/// X position offset.
		/// </summary>
		public int OffsetX
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				int ret = Viewer_GetOffsetX(m_handle);

				m_check_err();

				return ret;
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				Viewer_SetOffsetX(m_handle, value);

				m_check_err();				
			}
		}

		/// <summary>
		/// Y position offset.
		/// </summary>
		public int OffsetY
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				int ret = Viewer_GetOffsetY(m_handle);

				m_check_err();

				return ret;
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				Viewer_SetOffsetY(m_handle, value);

				m_check_err();				
			}
		}

		/// <summary>
		/// Layers (read-only).
		/// </summary>
		public Layers Layers
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				int iLayersHandle = Viewer_GetLayers(m_handle);

				m_check_err();

				return iLayersHandle == 0 ? null : new Layers(iLayersHandle);
			}
		}

		/// <summary>
		/// The map library (read-only).
		/// </summary>
		public MapLib MapLib
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				// get the map library
				int ret = Viewer_GetMapLib(m_handle);

				m_check_err();

				return ret == 0 ? null : new MapLib(ret);
			}
		}

		/// <summary>
		/// Zoom.
		/// </summary>
		public double Zoom
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				// get the zoom
				double v = 0;
				// Zoom and rotation cross the native boundary as doubles by reference. The getters
				// start from 0 and take the value the library writes.
				Viewer_GetZoom(m_handle, ref v);

				m_check_err();
		
				return v;
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				// set the zoom
				Viewer_SetZoom(m_handle, ref value);

				m_check_err();	
			}
		}

		/// <summary>
		/// Rotation.
		/// </summary>
        public double Rotation
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				// get the rotation
				double v = 0;
				Viewer_GetRotation(m_handle, ref v);

				m_check_err();

				return v;
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				// set the rotation
				Viewer_SetRotation(m_handle, ref value);

				m_check_err();	
			}
		}

		/// <summary>
		/// The background brush.
		/// </summary>
		public Brush Background
		{
			get
			{
				// check the handle before using it
				m_check_disposed();

				// get the brush handle
				int ret = Viewer_GetBackground(m_handle);

				m_check_err();

				// if the handle is NOT null
				return ret == 0 ? null : new Brush(ret);
			}
			set
			{
				// check the handle before using it
				m_check_disposed();

				// set the background
				Viewer_SetBackground(m_handle, value.m_handle);

				m_check_err();
			}
		}

		/// <summary>
		/// The name of the control.
		/// </summary>
		override public String Text
		{
			// Text is kept only in this field and is not forwarded to the base Control. It holds
			// the random name that was sent to the library.
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}

		/// <summary>
		/// Load the specified file.
		/// </summary>
		public void Open(String FilePath)
		{
			// check the handle before using it
			m_check_disposed();

			// open
			Viewer_Open(m_handle, FilePath, null);

			m_check_err();
		}

		/// <summary>
		/// Load the specified file with the given encryption key.
		/// </summary>
		public void Open(String FilePath, String EncryptionKey)
		{
			// check the handle before using it
			m_check_disposed();

			// open
			Viewer_Open(m_handle, FilePath, EncryptionKey);

			m_check_err();
		}

		/// <summary>
		/// Merge the specified file.
		/// </summary>
		public void Merge(String FilePath)
		{
			// check the handle before using it
			m_check_disposed();

			// merge
			Viewer_Merge(m_handle, FilePath, null);

			m_check_err();
		}

		/// <summary>
		/// Merge the specified file with the given encryption key.
		/// </summary>
		public void Merge(String FilePath, String EncryptionKey)
		{
			// check the handle before using it
			m_check_disposed();

			// merge
			Viewer_Merge(m_handle, FilePath, EncryptionKey);

			m_check_err();
		}

		/// <summary>
		/// Close the current map.
		/// </summary>
		public void Close()
		{
			// check the handle before using it
			m_check_disposed();

			// close; the worker thread goes on for the next map until Dispose
			Viewer_Close(m_handle);
		}

		/// <summary>
		/// Create a new Icon object and return the handle to it.
		/// </summary>
		public Icon NewIcon(String Name)
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewIcon(m_handle, Name);
			m_check_err();

			return iHandle == 0 ? null : new Icon(iHandle);
		}

		/// <summary>
		/// Create a new Line object and return the handle to it.
		/// </summary>
		public Line NewLine()
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewLine(m_handle);
			m_check_err();

			return iHandle == 0 ? null : new Line(iHandle);
		}

		/// <summary>
		/// Create a new Ellipse object and return the handle to it.
		/// </summary>
		public Ellipse NewEllipse()
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewEllipse(m_handle);
			m_check_err();

			return iHandle == 0 ? null : new Ellipse(iHandle);
		}

		/// <summary>
		/// Create a new Rectangle object and return the handle to it.
		/// </summary>
		public Rectangle NewRectangle()
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewRectangle(m_handle);
			m_check_err();

			return iHandle == 0 ? null : new Rectangle(iHandle);
		}

		/// <summary>
		/// Create a new Label object and return the handle to it.
		/// </summary>
		public Label NewLabel()
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewLabel(m_handle);
			m_check_err();

			return iHandle == 0 ? null : new Label(iHandle);
		}

		/// <summary>
		/// Create a new MapShape object and return the handle to it.
		/// </summary>
		public MapShape NewMapShape(GpsShapeNET.Shape Shape)
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewMapShape(m_handle, Shape != null ? Shape.Handle : 0);
			m_check_err();

			return iHandle == 0 ? null : new MapShape(iHandle);
		}

		/// <summary>
		/// Create a new MapShapeFile object.
		/// </summary>
		public MapShapeFile NewMapShapeFile(GpsShapeNET.ShapeFile ShapeFile)
		{
			// call the other "overload"
			return NewMapShapeFile(ShapeFile, null);
		}

		/// <summary>
		/// Create a new MapShapeFile object.
		/// </summary>
		public MapShapeFile NewMapShapeFile(GpsShapeNET.ShapeFile ShapeFile, String LayerName)
		{
			// check the handle before using it
			m_check_disposed();

			// create
			int iHandle = Viewer_NewMapShapeFile(m_handle, ShapeFile != null ? ShapeFile.Handle : 0, LayerName);
			m_check_err();

			return iHandle == 0 ? null : new MapShapeFile(iHandle);
		}

		/// <summary>
		/// Cancel the update.
		/// </summary>
		public void CancelUpdate()
		{
			// check the handle before using it
			m_check_disposed();

			// cancel
			Viewer_CancelUpdate(m_handle);

			m_check_err();
		}

		/// <summary>
		/// Update the drawing.
		/// </summary>
		public void Update()
		{
			// check the handle before using it
			m_check_disposed();

			// update
			Viewer_Update(m_handle, Width, Height);
		}

		/// <summary>
		/// Update the drawing asynchronously.
		/// </summary>
		public void UpdateAsync()
		{
			// check the handle before using it
			m_check_disposed();

			// update
			Viewer_UpdateAsync(m_handle, Width, Height);
		}

		/// <summary>
		/// Convert a point to a position.
		/// </summary>
		public GpsToolsNET.Position Point2Position(Point objPoint)
		{
			// check the handle before using it
			m_check_disposed();

			// convert
			int iHandle = Viewer_Point2Position(m_handle, objPoint.m_handle);

			m_check_err();

			return iHandle == 0 ? null : new GpsToolsNET.Position(iHandle);
		}

		/// <summary>
		/// Convert a position to a point.
		/// </summary>
        public Point Position2Point(GpsToolsNET.Position objPosition)
		{
			// check the handle before using it
			m_check_disposed();

			// convert
			int iHandle = Viewer_Position2Point(m_handle, objPosition.Handle);

			m_check_err();

			return iHandle == 0 ? null : new Point(iHandle);
		}

		/// <summary>
		/// Delete the specified object.
		/// </summary>
		public void Delete(IDrawObject objDrawObject)
		{
			// check the handle before using it
			m_check_disposed();

			// delete
            int iObjectHandle = m_get_draw_object_handle(objDrawObject);
			// A null object is sent as handle 0 and type 0.
			Viewer_DeleteObject(m_handle, iObjectHandle, objDrawObject != null ? (int)objDrawObject.ObjectType : 0);

			m_check_err();
		}

		/// <summary>
		/// Get the object with the specified ID.
		/// </summary>
		public IDrawObject GetByID(int ID)
		{
			// check the handle before using it
			m_check_disposed();

			// get the object
            int object_type = 0;
			int iObjectHandle = Viewer_GetByID(m_handle, ID, ref object_type);

			m_check_err();

			return m_make_object(iObjectHandle, (ObjectType)object_type);
		}

		/// <summary>
		/// Get the object at the specified index.
		/// </summary>
        public IDrawObject GetByIndex(int Index)
		{
			// check the handle before using it
			m_check_disposed();

			// get the object
			int object_type = 0;
			int iObjectHandle = Viewer_GetByIndex(m_handle, Index, ref object_type);

			m_check_err();

			return m_make_object(iObjectHandle, (ObjectType)object_type);
		}

		/// <summary>
		/// Get the object at the specified position.
		/// </summary>
        public IDrawObject GetByPosition(GpsToolsNET.Position objPosition, IDrawObject objDrawObject)
		{
			m_check_disposed();

			// get the object
			int object_type = 0;
			// A null filter object is sent as handle 0 and type 0.
			int in_object_type = objDrawObject != null ? (int)objDrawObject.ObjectType : 0 ;
			int iObjectHandle = Viewer_GetByPosition(m_handle, 
				objPosition.Handle, 
				m_get_draw_object_handle(objDrawObject), 
				in_object_type, 
				ref object_type);

			return m_make_object(iObjectHandle, (ObjectType)object_type);
		}

		/// <summary>
		/// Get the index of the specified objects.
		/// </summary>
		public int GetIndex(IDrawObject objDrawObject)
		{
			// check
			m_check_disposed();

			// get
			return Viewer_GetIndex(m_handle, m_get_draw_object_handle(objDrawObject), (int)objDrawObject.ObjectType);
		}

		/// <summary>
		/// Set the index of the specified objects.
		/// </summary>
		public void SetIndex(IDrawObject objDrawObject, int Index)
		{
			// check
			m_check_disposed();

			// set
			Viewer_SetIndex(m_handle, m_get_draw_object_handle(objDrawObject), (int)objDrawObject.ObjectType, Index);
		}

		/// <summary>
		/// Get the active layer with the specified name.
		/// </summary>
		public Layer ActiveLayer(String Name)
		{
			// check
			m_check_disposed();

			// get active layer
			int iLayerHandle = Viewer_ActiveLayer(m_handle, Name);
			m_check_err();

			// success
			return iLayerHandle == 0 ? null : new Layer(iLayerHandle);
		}

		/// <summary>
		/// Get the active map data with the specified name.
		/// </summary>
		public MapData ActiveMapData(String Name)
		{
			// check
			m_check_disposed();

			// get active map data
			int iMapDataHandle = Viewer_ActiveMapData(m_handle, Name);
			m_check_err();

			// success
			return iMapDataHandle == 0 ? null : new MapData(iMapDataHandle);
		}

		/// <summary>
		/// Fit the box in the specified points.
		/// </summary>
		public void ZoomByBoundingBox(Point UpperLeft, Point LowerRight)
		{
			// check
			m_check_disposed();

			// zoom
			Viewer_ZoomByBoundingBoxPoint(m_handle, UpperLeft.m_handle, LowerRight.m_handle);
			m_check_err();
		}

		/// <summary>
		/// Fit the box in the specified positions.
		/// </summary>
		public void ZoomByBoundingBox(GpsToolsNET.Position UpperLeft, GpsToolsNET.Position LowerRight)
		{
			// check
			m_check_disposed();

			// zoom
			Viewer_ZoomByBoundingBoxPosition(m_handle, UpperLeft.Handle, LowerRight.Handle);
			m_check_err();
		}

		/// <summary>
		/// Fit the box with the specified boundries
		/// </summary>
        public void ZoomByBoundingBox(
            double minX,
            double maxX,
            double minY,
            double maxY,
            GpsToolsNET.Position DatumGridTemplate)
		{
			// check
			m_check_disposed();

			// zoom
			Viewer_ZoomByBoundingBoxDouble(m_handle, ref minX, ref maxX, ref minY, ref maxY, DatumGridTemplate.Handle);
			m_check_err();
		}

		//
		// private stuff below

		/// <summary>
		/// Raise the object or map down event.
		/// </summary>
		private void Map_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point objPoint = m_make_point(e);

			GpsToolsNET.Position objPosition = null;
			bool bObjectHandled = false;
			bool bMapHandled = false;

			// The object event is tried first. The plain map event fires only if no graphic object
			// is under the point or no object handler is attached. So a click on an object with an
			// object handler never reaches OnMouseDown.
			if ( m_OnObjectDown != null )
			{
				// check if graphic object is clicked
				IDrawObject objObject = m_check_click(objPoint);
				if ( objObject != null )
				{

					// get point position
					int position = Viewer_Point2Position(m_handle, objPoint.m_handle);
					objPosition = position == 0 ? null : new GpsToolsNET.Position(position);

					// on graphic object down
					m_OnObjectDown(e.Button, 0, objPosition, objPoint, objObject);
					bObjectHandled = true;
				}
			}
			
			// check if event wasn't captured by graphic object
			if ( !bObjectHandled && m_OnMouseDown != null )
			{
				// get point position
				int position = Viewer_Point2Position(m_handle, objPoint.m_handle);
				objPosition = position == 0 ? null :  new GpsToolsNET.Position(position);
				
				// on map down
                m_OnMouseDown(e.Button, 0, objPosition, objPoint);
				bMapHandled = true;
			}
			
			// delete point handle
			if ( !bObjectHandled && !bMapHandled )
			{
				objPoint.Dispose();
			}
		}

		/// <summary>
		/// Raise the map move event.
		/// </summary>
		private void Map_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A Point and a Position are built only when someone listens, so moves with no handler
			// cost no native calls.
			if ( m_OnMouseMove != null )
			{
				Point objPoint = m_make_point(e);

				// get point position
				int position = Viewer_Point2Position(m_handle, objPoint.m_handle);
				GpsToolsNET.Position objPosition = position == 0 ? null :  new GpsToolsNET.Position(position);

				// on map move
				m_OnMouseMove(e.Button, 0, objPosition, objPoint);
			}
		}

		/// <summary>
		/// Raise the object or map up event.
		/// </summary>
		private void Map_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Point objPoint = m_make_point(e);
			GpsToolsNET.Position objPosition;
			bool bObjectHandled = false;
			bool bMapHandled = false;

			// Same order as in Map_MouseDown: the object event first, then the map event only when
			// no object event was raised.
			if ( m_OnObjectUp != null )
			{
				// check if graphic object is clicked
				IDrawObject objObject = m_check_click(objPoint);
				if ( objObject != null )
				{
					// get point position
					int position = Viewer_Point2Position(m_handle, objPoint.m_handle);
					objPosition = position == 0 ? null : new GpsToolsNET.Position(position);

					// on graphic object up
					m_OnObjectUp(e.Button, 0, objPosition, objPoint, objObject);
					bObjectHandled = true;
				}
			}
			
			// check if event wasn't captured by graphic object
			if ( !bObjectHandled && m_OnMouseUp != null )
			{
				// get point position
				int position = Viewer_Point2Position(m_handle, objPoint.m_handle);
				objPosition = position == 0 ? null :  new GpsToolsNET.Position(position);
				
				// on map up
                m_OnMouseUp(e.Button, 0, objPosition, objPoint);
				bMapHandled = true;
			}
			
			// delete point handle
			if ( !bObjectHandled && !bMapHandled )
			{
				objPoint.Dispose();
			}
		}

		/// <summary>
		/// Get the graphic object at the specified point.
		/// </summary>
		private IDrawObject m_check_click(Point objPoint)
		{
			// check for graphic object
			int object_type = 0;
			// object_type is filled in by the library together with the handle. A zero handle
			// means nothing was hit.
			int iObjectHandle = Viewer_GetByPoint(m_handle, objPoint.m_handle, ref object_type);

			return m_make_object(iObjectHandle, (ObjectType)object_type);
		}


		/// <summary>
		/// Make a point.
		/// </summary>
		private Point m_make_point(System.Windows.Forms.MouseEventArgs e)
		{
			// Mouse coordinates are relative to the control. Adding the viewer's Left and Top
			// gives library coordinates. Example: Left 100, Top 50 and a click at (10, 20) give
			// the point (110, 70).
			int iLeft = Viewer_GetLeft(m_handle);
			int iTop = Viewer_GetTop(m_handle);
			
			return new Point(iLeft + e.X, iTop + e.Y);
		}

		/// <summary>
		/// Draw the map.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// After Dispose the handle is zero, so the control is only cleared to white instead of
			// calling the library.
			if ( m_disposed )
			{
				e.Graphics.Clear(System.Drawing.Color.White);
			}
			else
			{
				// on paint
				Viewer_OnDraw(
					m_handle,
					0,
					0,
					this.Width,
					this.Height,
					0); // always NULL
			}
		}

		/// <summary>
		/// The background is not painted.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// no action
		}

		/// <summary>
		/// Return the appropriate handle.
		/// </summary>
		internal static int m_get_draw_object_handle(IDrawObject objDrawObject)
		{
			// Each ObjectType value has to match the concrete wrapper class, or the cast throws
			// InvalidCastException. A null object or an unlisted type gives handle 0.
			if ( objDrawObject != null )
			{
				// A new ObjectType value needs a case here and in m_make_object, or it maps to 0
				// or null.
				switch( objDrawObject.ObjectType )
				{
					case ObjectType.DOBJECT_ICON:
						return ((GpsViewNET.Icon)objDrawObject).m_handle;
					case ObjectType.DOBJECT_LINE:
						return  ((GpsViewNET.Line)objDrawObject).m_handle;
					case ObjectType.DOBJECT_ELLIPSE:
						return ((GpsViewNET.Ellipse)objDrawObject).m_handle;
					case ObjectType.DOBJECT_RECTANGLE:
						return ((GpsViewNET.Rectangle)objDrawObject).m_handle;
					case ObjectType.DOBJECT_LABEL:
						return ((GpsViewNET.Label)objDrawObject).m_handle;
					case ObjectType.DOBJECT_MAP_SHAPE:
						return ((GpsViewNET.MapShape)objDrawObject).m_handle;
					case ObjectType.DOBJECT_MAP_SHAPE_FILE:
						return ((GpsViewNET.MapShapeFile)objDrawObject).m_handle;
				}
			}
			return 0;
		}

		/// <summary>
		/// Return an appropriate object.
		/// </summary>
		internal static IDrawObject m_make_object(int object_handle, ObjectType object_type)
		{
			IDrawObject objObject = null;
			// Handle 0 or an ObjectType not listed here gives null. Callers therefore get null
			// both for "nothing found" and for an unknown kind.
			if ( object_handle != 0 )
			{
				switch( object_type )
				{
					case ObjectType.DOBJECT_ICON:
						objObject = new GpsViewNET.Icon(object_handle);
						break;
					case ObjectType.DOBJECT_LINE:
						objObject = new GpsViewNET.Line(object_handle);
						break;
					case ObjectType.DOBJECT_ELLIPSE:
						objObject = new GpsViewNET.Ellipse(object_handle);
						break;
					case ObjectType.DOBJECT_RECTANGLE:
						objObject = new GpsViewNET.Rectangle(object_handle);
						break;
					case ObjectType.DOBJECT_LABEL:
						objObject = new GpsViewNET.Label(object_handle);
						break;
					case ObjectType.DOBJECT_MAP_SHAPE:
						objObject = new GpsViewNET.MapShape(object_handle);
						break;
					case ObjectType.DOBJECT_MAP_SHAPE_FILE:
						objObject = new GpsViewNET.MapShapeFile(object_handle);
						break;
				}
			}

			return objObject;
		}

		/// <summary>
		/// Worker thread that redraws the map when the library signals an update.
		/// </summary>
		private void m_runInvoke(object obj)
		{
			// The worker is queued only after construction succeeded. If the map is disposed
			// before the pool runs it, the worker ends at once.
			if ( m_disposed ) return;

			System.EventHandler invokeHandler = new EventHandler(this.Map_OnInvoke);
			System.EventHandler drawCompleteHandler = new EventHandler(this.Map_OnDrawComplete);
			// The integer state is the refresh-object handle that the constructor got from
			// Viewer_GetRefreshObject.
			Refresh refresh = new Refresh((int)obj);

			// The loop runs on a thread-pool thread until Dispose sets Terminated. Each pass blocks
			// in Wait until the library signals that a redraw is due. Terminated is checked again
			// after Wait because Dispose may have set it while this thread was blocked, and a
			// disposed map must not be redrawn.
			while(!Terminated)
			{
				// wait for update
				refresh.Wait();
				
				if ( !Terminated )
				{
					// redraw the map
					try
					{
						// Invoke runs the repaint on the thread that owns the control, because a
						// control may only be painted from that thread. If the control is gone or
						// its handle is destroyed, Invoke throws. The catch ends the worker
						// instead of letting the exception escape on a pool thread.
						this.Invoke(invokeHandler);
						Thread.Sleep(0);

						// trigger event after drawing has complete
						if ( !Terminated && refresh.IsComplete && m_OnDrawComplete != null )
						{
							this.Invoke(drawCompleteHandler);
							Thread.Sleep(0);
						}
					}
					catch
					{
						break;
					}

					// wait after update or cancel
					refresh.Release();				
				}
			}
		}

		/// <summary>
		/// Throw if the library reports an error.
		/// </summary>
		private void m_check_err()
		{
			// This reads the library's error state for this viewer and throws if it reports one.
			// It relies on m_error, which is set only when a viewer handle was obtained.
			m_error.m_check_err();
		}

		private void Map_OnInvoke(object sender, System.EventArgs e)
		{
			// Refresh invalidates the control and paints it at once, which runs OnPaint on the UI
			// thread.
			this.Refresh();
		}

		private void Map_OnDrawComplete(object sender, System.EventArgs e)
		{
			// The delegate is checked again here because a handler may have been removed between
			// the worker's check and this Invoke.
			if ( m_OnDrawComplete != null )
			{
				m_OnDrawComplete(this, e);
			}
		}
    }
}
