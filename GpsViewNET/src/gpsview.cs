/*
 * Draws and hit-tests simple map shapes, keeps reference-counted objects in a doubly linked list,
 * and keeps a map shape's cached layout in step with its underlying shape. Every getter here that
 * returns a shared object first calls AddReference, so the caller owns one reference and must call
 * ReleaseObject, running __dtor when the count reaches 0. The line and rectangle convert their
 * coordinates to screen offsets through m_map on each Draw. The list keeps one cursor, m_current,
 * which navigation, lookups and inserts all move. gtMapShape compares the shape's modified count
 * and its own offsets with cached values, recomputing dimensions only when they differ.
 */
using System;
using System.Runtime.InteropServices;


namespace GpsViewNET {
	class gtLine : gtRectObject {
		public gtLine() : base(2) {}

		public void __dtor() {
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Converts both endpoints to map offsets, draws between them with the pen, releases the
		/// temporary offset points, clears the dirty flag and copies the draw handle's error state
		/// onto this object.
		/// </summary>
		public override void Draw(gtDrawHandle draw_handle) {
			// A stale error from an earlier call is cleared first, so the error copied at the end
			// reflects only this draw.
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			gtPoint end;
			gtPoint start = m_map.MakeOffset(m_point1.GetX(), m_point1.GetY());
			end = m_map.MakeOffset(m_point2.GetX(), m_point2.GetY());
			draw_handle.DrawLine(start, end, m_pen);
			if (start != null && start.ReleaseObject() == 0) {
				start.__dtor();
			}
			if (end != null && end.ReleaseObject() == 0) {
				end.__dtor();
			}
			SetDirty(false);
			this.m_copy_err(draw_handle);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInside(gtPoint point) {
			if (!HasPosition()) {
				return false;
			}
			if (!base.IsInside(point)) {
				return false;
			}
			// Half the pen width is the tolerance on either side of the ideal line.
			float halfWidth = m_pen.GetWidth() * 0.5f;
			// Endpoints and the test point are all made relative to the box's left and top, so the
			// line formulas below start from the box origin.
			float left = GetLeft();
			float top = GetTop();
			float x1 = m_point1.GetX() - left;
			float x2 = m_point2.GetX() - left;
			float y1 = m_point1.GetY() - top;
			float y2 = m_point2.GetY() - top;
			float dy = y2 - y1;
			float dx = x2 - x1;
			float px = point.GetX() - left;
			float py = point.GetY() - top;
			bool inside = false;
			// A zero-length segment never matches, which also keeps both slope divisions away from
			// a zero divisor.
			if (dy == 0f && dx == 0f) {
				return false;
			}
			float absDx = dx < 0f ? -dx : dx;
			float absDy = dy < 0f ? -dy : dy;
			// The dominant axis is chosen so the slope used stays within -1..1; a steep line is
			// then tested as x as a function of y.
			if (absDx > absDy) {
				// Only points whose x lies between the endpoints, in either order, are tested
				// further.
				if ((px <= x2 && px >= x1) || (px >= x2 && px <= x1)) {
					float slope = dy / dx;
					float lineY;
					// A positive slope puts the line through the origin; a negative one starts at
					// (0, GetHeight()). Example: height 5, slope -0.5, px 4 gives lineY 3, so with
					// pen width 1 a point at py 3.4 is inside.
					if (slope > 0f) {
						lineY = slope * px;
					} else {
						lineY = GetHeight() + slope * px;
					}
					inside = lineY + halfWidth >= py && lineY - halfWidth <= py;
				}
			} else if ((py <= y2 && py >= y1) || (py >= y2 && py <= y1)) {
				// Mirror of the shallow case, with the roles of x and y swapped and GetWidth() as
				// the start for a negative slope.
				float slope = dx / dy;
				float lineX;
				if (slope > 0f) {
					lineX = slope * py;
				} else {
					lineX = GetWidth() + slope * py;
				}
				inside = lineX + halfWidth >= px && lineX - halfWidth <= px;
			}
			return inside;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Overlaps(gtDrawObject draw_object) {
			// An object with no position never overlaps anything, so the base test is skipped.
			if (!HasPosition()) {
				return false;
			}
			return base.Overlaps(draw_object);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool OverlapsSegWin(gtWindow seg_win) {
			if (!HasPosition()) {
				return false;
			}
			return base.OverlapsSegWin(seg_win);
		}
	}

	class gtRectangle : gtRectObject {
		public gtRectangle() : base(4) {}

		public void __dtor() {
			System.GC.SuppressFinalize(this);
		}

		public override void Draw(gtDrawHandle draw_handle) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			gtPoint bottomRight;
			// The two opposite corners are converted to map offsets; the rectangle is drawn with
			// both pen and brush, and the temporary points are then released.
			gtPoint topLeft = m_map.MakeOffset(GetLeft(), GetTop());
			bottomRight = m_map.MakeOffset(GetRight(), GetBottom());
			draw_handle.DrawRectangle(topLeft, bottomRight, m_pen, m_brush);
			if (topLeft != null && topLeft.ReleaseObject() == 0) {
				topLeft.__dtor();
			}
			if (bottomRight != null && bottomRight.ReleaseObject() == 0) {
				bottomRight.__dtor();
			}
			SetDirty(false);
			this.m_copy_err(draw_handle);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInside(gtPoint point) {
			if (!HasPosition()) {
				return false;
			}
			return base.IsInside(point);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Overlaps(gtDrawObject draw_object) {
			if (!HasPosition()) {
				return false;
			}
			return base.Overlaps(draw_object);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool OverlapsSegWin(gtWindow seg_win) {
			if (!HasPosition()) {
				return false;
			}
			return base.OverlapsSegWin(seg_win);
		}
	}

	/// <summary>
	/// Comparison callback for list sorting and searching; this default reports every pair as
	/// equal, so sorting never swaps and FindObject matches the first item.
	/// </summary>
	class gtICompare {
		public gtICompare() {}

		public virtual int Compare(gtObject obj1, gtObject obj2) {
			return 0;
		}
	}

	/// <summary>
	/// Doubly linked list of reference-counted objects with 1-based positions, lookup by object
	/// handle and a single shared cursor.
	/// </summary>
	class gtLinkedList : gtObject {
		private gt_node m_first;
		private gt_node m_last;
		/// <summary>
		/// Cursor read by Current; lookups by handle or index leave it on the found node or null.
		/// </summary>
		private gt_node m_current;
		private int m_count;

		public void __dtor() {
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the list's reference on each object, destroys every node and resets the list to
		/// empty; Clear does the same.
		/// </summary>
		public override void Close() {
			gt_node node = m_first;
			while (node != null) {
				gt_node next = node.next;
				if (node.@object != null) {
					if (node.@object.ReleaseObject() == 0) {
						node.@object.__dtor();
					}
					node.@object = null;
				}
				node.__dtor();
				node = next;
			}
			m_first = null;
			m_last = null;
			m_current = null;
			m_count = 0;
		}

		public void Clear() {
			gt_node node = m_first;
			while (node != null) {
				if (node.@object != null) {
					if (node.@object.ReleaseObject() == 0) {
						node.@object.__dtor();
					}
					node.@object = null;
				}
				gt_node done = node;
				node = node.next;
				done.__dtor();
			}
			m_first = null;
			m_last = null;
			m_current = null;
			m_count = 0;
		}

		/// <summary>
		/// Calls Close on every object but keeps the nodes and the list's references to them.
		/// </summary>
		public void CloseItems() {
			gt_node node = m_first;
			while (node != null) {
				node.@object.Close();
				node = node.next;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Remove(gtObject obj) {
			if (obj != null) {
				return Remove(obj.GetHandle());
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Remove(int handle) {
			gt_node node = m_get_node_by_handle(handle);
			if (node == null) {
				return false;
			}
			gt_node next = node.next;
			gt_node prev = node.prev;
			// A node with neither neighbour is the only node, so the list becomes empty.
			if (next == null && prev == null) {
				m_first = null;
				m_last = null;
			} else {
				// Without a next node the removed node was the tail, so its predecessor becomes
				// the tail.
				if (next == null) {
					m_last = prev;
					prev.next = null;
				} else {
					next.prev = prev;
				}
				if (prev == null) {
					m_first = next;
					next.prev = null;
				} else {
					prev.next = next;
				}
			}
			if (node.@object != null) {
				if (node.@object.ReleaseObject() == 0) {
					node.@object.__dtor();
				}
				node.@object = null;
			}
			node.__dtor();
			m_count = m_count - 1;
			m_current = m_first;
			return true;
		}

		public void Insert(gtObject obj) {
			Insert(obj, -1, false);
		}

		public void Insert(gtObject obj, int index) {
			Insert(obj, index, false);
		}

		/// <summary>
		/// When use_priority is false, priority is used as a 1-based position instead; the list
		/// takes its own reference on the object.
		/// </summary>
		public void Insert(gtObject obj, int priority, [MarshalAs(UnmanagedType.U1)] bool use_priority) {
			if (obj == null) {
				return;
			}
			gt_node node = new gt_node();
			obj.AddReference();
			node.@object = obj;
			node.next = null;
			node.priority = use_priority ? priority : 0;
			int index;
			if (use_priority) {
				// Stops at the first node with a strictly greater priority, so equal priorities
				// keep insertion order. Example: priorities 1,5,5 and a new 3 stops at 2; a new 5
				// runs to 4 and is appended.
				index = 1;
				while (index <= m_count) {
					gt_node existing = m_get_node_by_index(index);
					if (priority < existing.priority) {
						break;
					}
					index = index + 1;
				}
			} else {
				// Insert(obj) passes -1, which falls through to appending.
				index = priority;
			}
			if (m_first == null) {
				m_first = node;
				m_last = node;
				node.prev = null;
			} else if (index >= 0 && index <= m_count) {
				if (index <= 1) {
					m_first.prev = node;
					node.next = m_first;
					node.prev = null;
					m_first = node;
				} else {
					gt_node at = m_get_node_by_index(index);
					node.prev = at.prev;
					at.prev.next = node;
					node.next = at;
					at.prev = node;
				}
			} else {
				m_last.next = node;
				node.prev = m_last;
				m_last = node;
			}
			m_count = m_count + 1;
			// The cursor is left on the newly inserted node.
			m_current = node;
		}

		/// <summary>
		/// Returns the object with an added reference, or null; the lookup also moves the cursor.
		/// </summary>
		public gtObject GetByHandle(int handle) {
			gt_node node = m_get_node_by_handle(handle);
			if (node == null) {
				return null;
			}
			gtObject obj = node.@object;
			if (obj != null) {
				obj.AddReference();
			}
			return obj;
		}

		public gtObject GetByIndex(int index) {
			gt_node node = m_get_node_by_index(index);
			if (node == null) {
				return null;
			}
			gtObject obj = node.@object;
			if (obj != null) {
				obj.AddReference();
			}
			return obj;
		}

		/// <summary>
		/// Walks the list without touching the cursor and returns 0 when the position is out of
		/// range.
		/// </summary>
		public int GetHandleByIndex(int index) {
			gt_node node = m_first;
			int position = 1;
			while (node != null) {
				if (position == index) {
					return node.@object.GetHandle();
				}
				position = position + 1;
				node = node.next;
			}
			return 0;
		}

		public int GetIndexByHandle(int handle) {
			int position = 1;
			gt_node node = m_first;
			while (node != null) {
				if (node.@object.GetHandle() == handle) {
					return position;
				}
				node = node.next;
				position = position + 1;
			}
			return 0;
		}

		public gtObject First() {
			m_current = m_first;
			return Current();
		}

		/// <summary>
		/// Past either end the cursor becomes null, and further Next or Prev calls keep returning
		/// null until First or Last.
		/// </summary>
		public gtObject Next() {
			if (m_current != null) {
				m_current = m_current.next;
			}
			return Current();
		}

		public gtObject Prev() {
			if (m_current != null) {
				m_current = m_current.prev;
			}
			return Current();
		}

		public gtObject Last() {
			m_current = m_last;
			return Current();
		}

		public gtObject Current() {
			if (m_current == null) {
				return null;
			}
			gtObject obj = m_current.@object;
			if (obj != null) {
				obj.AddReference();
			}
			return obj;
		}

		public int Count() {
			return m_count;
		}

		public int GetLength() {
			return m_count;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Exists(int handle) {
			return m_get_node_by_handle(handle) != null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Exists(gtObject obj) {
			if (obj == null) {
				return false;
			}
			return m_get_node_by_handle(obj.GetHandle()) != null;
		}

		public void InsertionSort(gtICompare func) {
			InsertionSort(func, false);
		}

		/// <summary>
		/// Sorts by swapping the objects held in nodes, leaving links and each node's stored
		/// priority in place. Each item is carried leftward through every earlier pair. Example:
		/// 3,1,2 ascending becomes 1,3,2, then 1,2,3.
		/// </summary>
		public void InsertionSort(gtICompare func, [MarshalAs(UnmanagedType.U1)] bool desc) {
			if (m_count <= 1) {
				return;
			}
			for (gt_node current = m_first.next; current != null; current = current.next) {
				gt_node right = current;
				gt_node left = current.prev;
				while (left != null) {
					int result = func.Compare(left.@object, right.@object);
					// Ascending swaps when the left item compares greater; descending swaps when
					// it compares less.
					bool swap = desc ? result < 0 : result > 0;
					if (swap) {
						gtObject temp = right.@object;
						right.@object = left.@object;
						left.@object = temp;
					}
					right = left;
					left = left.prev;
				}
			}
		}

		/// <summary>
		/// Returns the first object that compares equal to target, with an added reference, and
		/// leaves the cursor on it or null; null arguments return null without moving the cursor.
		/// </summary>
		public gtObject FindObject(gtICompare compare, gtObject target) {
			gtObject found = null;
			if (compare != null && target != null) {
				gt_node node = m_first;
				while (node != null) {
					found = node.@object;
					if (compare.Compare(found, target) == 0) {
						break;
					}
					node = node.next;
					found = null;
				}
				m_current = node;
				if (found != null) {
					found.AddReference();
				}
			}
			return found;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool EqualObject(gtICompare compare, gtObject target) {
			// The reference that FindObject added is released here, but the cursor stays where the
			// search left it.
			gtObject found = FindObject(compare, target);
			bool result = found != null;
			if (found != null && found.ReleaseObject() == 0) {
				found.__dtor();
			}
			return result;
		}

		private gt_node m_get_node_by_handle(int handle) {
			gt_node node = m_first;
			while (node != null && node.@object.GetHandle() != handle) {
				node = node.next;
			}
			m_current = node;
			return node;
		}

		/// <summary>
		/// Positions start at 1, so index 0, a negative index or one above the count yields null.
		/// </summary>
		private gt_node m_get_node_by_index(int index) {
			gt_node node = m_first;
			int position = 1;
			while (node != null && index != position) {
				position = position + 1;
				node = node.next;
			}
			m_current = node;
			return node;
		}
	}

	partial class gtMapShape : gtDrawObject {
		/// <summary>
		/// Entries are messages looked up by a handle equal to a node ID; each message's parameter
		/// is the draw object used for that node.
		/// </summary>
		private gtLinkedList m_pNodeObjectList;
		private gtShape m_pGtShape;
		private gtDrawObject m_pNodeTemplate;
		/// <summary>
		/// m_iModifiedCount, m_iOffsetX and m_iOffsetY cache the values last seen by m_is_modified.
		/// </summary>
		private int m_iModifiedCount;
		private int m_iOriginalPartIndex;
		/// <summary>
		/// Set to -1 by m_save_shape_state when the shape had no nodes, so restoring skips the node
		/// index.
		/// </summary>
		private int m_iOriginalNodeIndex;
		private bool m_bIsWinCE;
		private bool m_bNodeObjectUsed;
		private bool m_bSameProjection;
		private bool m_bInit;
		private int m_iOffsetX;
		private int m_iOffsetY;

		public void __dtor() {
			System.GC.SuppressFinalize(this);
		}

		public gtShape GetShape() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			if (m_pGtShape != null) {
				m_pGtShape.AddReference();
			}
			return m_pGtShape;
		}

		public gtDrawObject GetNodeTemplate() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			if (m_pNodeTemplate != null) {
				m_pNodeTemplate.AddReference();
			}
			return m_pNodeTemplate;
		}

		public gtPen GetBorder() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			return GetPen();
		}

		public void SetBorder(gtPen v) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			SetPen(v);
			SetDirty(true);
		}

		public gtBrush GetBackground() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			return GetBrush();
		}

		public void SetBackground(gtBrush v) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			SetBrush(v);
			SetDirty(true);
		}

		/// <summary>
		/// Returns the draw object stored for a node handle, or null; the message reference from
		/// the lookup is released, and no reference is added to the returned object here.
		/// </summary>
		public gtDrawObject GetNodeObject(int Index) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			if (m_pNodeObjectList.Count() == 0) {
				return null;
			}
			gtMessage message = (gtMessage)m_pNodeObjectList.GetByHandle(Index);
			if (message == null) {
				return null;
			}
			gtDrawObject nodeObject = (gtDrawObject)message.GetParam();
			if (message.ReleaseObject() == 0) {
				message.__dtor();
			}
			return nodeObject;
		}

		public override void MapRescaled() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			// Dimensions are recomputed unconditionally while the shape is locked.
			m_pGtShape.LockObject();
			m_calc_mapshape_dimension();
			m_pGtShape.UnlockObject();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Overlaps(gtDrawObject draw_object) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			m_pGtShape.LockObject();
			// Dimensions are recomputed under the shape lock only when the shape or offsets
			// changed; the base test runs only if that recomputation left no error.
			if (m_is_modified()) {
				m_calc_mapshape_dimension();
			}
			m_pGtShape.UnlockObject();
			bool overlaps = false;
			if (GetErrNum() == 0) {
				overlaps = base.Overlaps(draw_object);
			}
			return overlaps;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool OverlapsSegWin(gtWindow seg_win) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			m_pGtShape.LockObject();
			if (m_is_modified()) {
				m_calc_mapshape_dimension();
			}
			m_pGtShape.UnlockObject();
			bool overlaps = false;
			if (GetErrNum() == 0) {
				overlaps = base.OverlapsSegWin(seg_win);
			}
			return overlaps;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetDirty() {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			m_pGtShape.LockObject();
			// m_is_modified sets the dirty flag itself on change, so the base value read
			// afterwards includes that change.
			if (m_is_modified()) {
				m_calc_mapshape_dimension();
			}
			m_pGtShape.UnlockObject();
			return base.GetDirty();
		}

		public override void SetPosition(gtPosition position) {
			if (this.m_err_num != 0) {
				this.m_clear_err0();
			}
			if (m_map == null) {
				return;
			}
			m_pGtShape.LockObject();
			gtPosition shapeTemplate = m_pGtShape.GetDatumGridTemplate();
			bool pixelShape = m_pGtShape.GetPixelShape();
			// The shape's template reference and the shape lock are released on both paths.
			if (!m_check_state(shapeTemplate, position, pixelShape)) {
				if (shapeTemplate != null && shapeTemplate.ReleaseObject() == 0) {
					shapeTemplate.__dtor();
				}
				m_pGtShape.UnlockObject();
			} else {
				if (shapeTemplate != null && shapeTemplate.ReleaseObject() == 0) {
					shapeTemplate.__dtor();
				}
				m_pGtShape.UnlockObject();
				if (position == null) {
					base.SetPosition(null);
				} else {
					gtPosition mapTemplate = m_map.GetDatumGridTemplate();
					if (mapTemplate.GetGrid() != 0) {
						position.MakeSameGrid(mapTemplate);
					} else {
						position.MakeSameDatum(mapTemplate);
					}
					base.SetPosition(position);
					if (mapTemplate != null && mapTemplate.ReleaseObject() == 0) {
						mapTemplate.__dtor();
					}
				}
			}
		}

		/// <summary>
		/// Records the shape's part and node indexes so m_restore_shape_state can put them back
		/// after iterating.
		/// </summary>
		private void m_save_shape_state() {
			m_iOriginalPartIndex = m_pGtShape.GetPartIndex();
			if (m_pGtShape.GetNodeCount() == 0) {
				m_iOriginalNodeIndex = -1;
			} else {
				m_iOriginalNodeIndex = m_pGtShape.GetNodeIndex();
			}
		}

		private void m_restore_shape_state() {
			m_pGtShape.SetPartIndex(m_iOriginalPartIndex);
			if (m_iOriginalNodeIndex != -1) {
				m_pGtShape.SetNodeIndex(m_iOriginalNodeIndex);
			}
		}

		private void m_draw_object(gtDrawHandle draw_handle, int x, int y) {
			gtDrawObject nodeObject = null;
			// A per-node object found by the current node ID takes precedence over the template.
			if (m_bNodeObjectUsed) {
				int nodeId = m_pGtShape.GetNodeID();
				gtMessage message = (gtMessage)m_pNodeObjectList.GetByHandle(nodeId);
				if (message != null) {
					nodeObject = (gtDrawObject)message.GetParam();
					if (message.ReleaseObject() == 0) {
						message.__dtor();
					}
				}
			}
			if (nodeObject == null) {
				if (m_pNodeTemplate == null) {
					return;
				}
				// The template gets an extra reference so the single release after drawing
				// balances in either case.
				m_pNodeTemplate.AddReference();
				nodeObject = m_pNodeTemplate;
			}
			// The shared object is placed at the node's point, drawn, then has its position
			// cleared so the next node starts fresh.
			nodeObject.SetPoint(x, y);
			nodeObject.Draw(draw_handle);
			nodeObject.SetPosition(null);
			if (nodeObject.ReleaseObject() == 0) {
				nodeObject.__dtor();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool m_is_modified() {
			// Returns true and updates the cache when the modified count or either offset differs
			// from the cached values, also marking the object dirty.
			int modifiedCount = m_pGtShape.GetModifiedCount();
			int offsetX = GetOffsetX();
			int offsetY = GetOffsetY();
			if (m_iModifiedCount == modifiedCount && m_iOffsetX == offsetX && m_iOffsetY == offsetY) {
				return false;
			}
			m_iModifiedCount = modifiedCount;
			m_iOffsetX = offsetX;
			m_iOffsetY = offsetY;
			SetDirty(true);
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool m_is_shape_state_changed() {
			// Checks only the modified count and updates it, without comparing offsets or setting
			// the dirty flag.
			int modifiedCount = m_pGtShape.GetModifiedCount();
			if (m_iModifiedCount == modifiedCount) {
				return false;
			}
			m_iModifiedCount = modifiedCount;
			return true;
		}
	}
}
