using System;

namespace GpsToolsNET
{
	/// <summary>
	/// Doubly linked node. The priority field is meaningful only for nodes inserted with
	/// use_priority set.
	/// </summary>
	class gt_node{
	public gt_node next;
	public gt_node prev;
	public gtObject obj;
	public int priority;

	public virtual void __dtor()
	{
		GC.SuppressFinalize(this);
	}
	};

	
	/// <summary>
	/// Owns one reference to each stored object. Removing a node releases that reference and
	/// destroys the object only when the count reaches zero. Indexes are 1-based.
	/// </summary>
	internal class gtLinkedList : gtObject
	{
	  
		private gt_node m_first;
		private gt_node m_last;
		private gt_node m_current;
		private int m_count;

		/// <summary>
		/// Saves next before destroying the node, so the walk never reads a node that has already
		/// been destroyed.
		/// </summary>
		public override void Close()
		{
			gt_node node = m_first;
			if( node != null ){
				while(node != null)
				{
					gt_node tmp = node.next;
					if(node.obj != null)
					{
						if(node.obj.ReleaseObject()==0)
							node.obj.__dtor();
						node.obj = null;
					}
					node.__dtor();
						node = tmp;
				}
			}
			 m_first = null;
			 m_last = null;
			 m_current = null;
			 m_count = 0;
		}


		/// <summary>
		/// Calls Close on each item without releasing the items or removing the nodes, so the list
		/// keeps its count and its references. A node with a null object throws.
		/// </summary>
		public void CloseItems()
		{
			gt_node node = m_first;
			if( node != null)
			{
				while(node != null)
				{
					node.obj.Close();
					node = node.next;
				}
			}
		}

		/*
		o Remove == Deletes and Removes and object from a linked list.
			gtObject obj;   - The object to remove....
		*/
		public bool Remove(gtObject obj)
		{
			if(obj!=null)
				return this.Remove(obj.GetHandle());
			else
				return false;
		}

		/// <summary>
		/// Unlinks the node in one of four ways: middle, head, tail or sole node. Afterward the
		/// cursor is reset to the first node, so iteration in progress restarts.
		/// </summary>
		public bool Remove(int handle)
		{
			gt_node node = m_get_node_by_handle(handle);
			if(node!=null)
			{
				gt_node next = node.next;
				gt_node prev = node.prev;
				if( next != null )
				{
					if( prev != null)
					{
						prev.next = next;
						next.prev = prev;
					}
					else
					{
						m_first = next;
						next.prev = null;
					}
				}
				else
				{
					if( prev != null)
					{
						m_last = prev;
						prev.next = null;
					}
					else
					{
						m_first = null;
						m_last = null;
					}
				}
				if(node.obj != null)
				{
					if(node.obj.ReleaseObject()==0)
						node.obj.__dtor();
					node.obj = null;
				}
				node.__dtor();
				m_count--;
				m_current = m_first;
				return true;
			}

			return false;
		}
		/*
		o Insert == Inserts a the object at the end of the list.
		    gtObject obj;   - The object to insert....
		*/
		public void Insert(gtObject obj)
		{
			Insert(obj, -1, false);
		}
		/*
		o Insert == Inserts an object in the specified position.
		    gtObject obj;   - The object to insert.
		    int index;      - the position to place the object.
		*/
		public void Insert(gtObject obj, int index)
		{
			Insert(obj, index, false);
		}

		/// <summary>
		/// With use_priority, the node goes before the first node whose priority is strictly
		/// greater, so equal priorities keep insertion order. Otherwise, priority is used as a
		/// 1-based position, where 0 or 1 means the head and -1 or any other out-of-range value
		/// means the end.
		/// </summary>
		public void Insert(gtObject obj, int priority, bool use_priority)
		{
			if(obj != null)
			{
				gt_node node = new gt_node();
				// The list takes its own reference, so the caller keeps and must release its own
				// reference.
				obj.AddReference();
				node.obj = obj;
				node.next = null;
				node.priority = use_priority ? priority : 0;

				int index;

				if(use_priority){
					index = 1;
					if(index<= m_count )
					{
						do{
							// Each check walks the list from the head, so a priority insert costs
							// O(n^2).
							if( priority < m_get_node_by_index(index).priority)
								break;
							index++;
						}while( index <= m_count );
					}
				}
				else
					index = priority;
				
				// An empty list ignores the index; the node simply becomes the only node.
				if( m_first == null )
				{
				   m_first = node;
				   m_last = node;
				   node.prev = null;
				}
				else if( index >= 0 && index <= m_count )
				{
					switch(index)
					{
							case 0:
							case 1:
								  m_first.prev = node;
								  node.next = m_first;
								  node.prev = null;
								  m_first = node;
							break;
							default:
								 // For index 2..count, the node goes before the current node at
								 // that position, so tmp.prev is never null here.
								 gt_node tmp = m_get_node_by_index( index );
								 node.prev = tmp.prev;
								 tmp.prev.next = node;
								 node.next = tmp;
								 tmp.prev = node;
							break;
						}
				}
				else
				{
					// Reached for a negative index, an index greater than count, or a priority
					// insert past every existing node.
					m_last.next = node;
					node.prev = m_last;
					m_last = node;
				}
				m_count++;
				m_current = m_first;
			}
		}
		/*
		o Clear == Clears the entire link list of all objects using the
					Release method.....
		*/
		public void  Clear()
		{
			gt_node node;
			node = m_first;

			if(node != null)
			{
				gt_node tmp;
				while(node != null)
				{
					if(node.obj != null)
					{
						if(node.obj.ReleaseObject()==0)
							node.obj.__dtor();
						node.obj = null;
					}
					tmp = node;
 					node = node.next;
					tmp.__dtor();
				}
			}
			m_first = null;
			m_last = null;
			m_current = null;
			m_count = 0;
		}
		/*
		o GetByHandle == Retrieves an object from the list by passing it's handle.....
			int Handle;   - The objects handle.....
		returns:
			gtObject
		note - The object reference count is incremented and returned so the object must be closed.....
		*/
		public gtObject GetByHandle(int handle)
		{   
			 gtObject obj;
			 gt_node node;
		       
			node = m_get_node_by_handle( handle );
			if( node != null)
				 obj = node.obj;
			else
				 return null;

			if( obj != null)
			obj.AddReference();
			return obj;
		}
		/*
		o GetByIndex == Retrieves an object from the list by passing it's index.....
			int index;   - The index of the object desired.....
		returns:
			gtObject
		note - The object reference count is incremented and returned so the object must be closed.....
		*/
		public  gtObject GetByIndex( int index )
		{   
			gtObject obj;
			gt_node node;

			node = m_get_node_by_index(index);
			if( node != null)
				obj = node.obj;
			else
				return null;
			if( obj != null)
			obj.AddReference();
			return obj;
		}
		/*
		o GetHandleByIndex - Returns a handle by the passing of it's index.....
			int index;   - The index of the object handle desired.....
		returns:
			int - The objects handle....
		*/
		public int GetHandleByIndex( int index )
		{   
			gt_node node;
			int cnt = 1;
			node = m_first;
				if( node != null)
				{
					do{
						if(cnt == index)
						   return node.obj.GetHandle();
							cnt++;
							node = node.next;
					}while(node != null);
				}
      
			return 0;
		}
		/*
		o GetIndexByHandle - Returns an index by the passing of a handle.....
			int handle;   - The handle of the desired object.
		returns:
			int - The index of the object.....
		*/
		public  int GetIndexByHandle( int handle )
		{
			
			 gt_node node;
			 int index = 1;
		       
			node = m_first;
				if( node != null)
				{
					do{
						if(node.obj.GetHandle() == handle)
							return index;
							index++;
							node = node.next;
					}while(node != null);
				}

			return 0;
		}
		/*
		o First == Internally sets the current pointer to the first item in
					the list and returns it as an object.....
		returns:
			gtObject
		*/
		public gtObject First()
		{
			m_current =  m_first;
			return this.Current();
		}
		/*
		o Next == Internally increments the current pointer to the next item
					item in the list and returns it as an object.....
			If the current object is already the last item in the list then
				null is returned.
		returns:
			gtObject
		*/
		public  gtObject Next()
		{
			// Once the cursor passes the end it stays null, so only First or Last can restart
			// iteration.
			if( m_current != null)
				m_current = m_current.next;
			return this.Current() ;
		}
		/*
		o Prev == Internally sets the current pointer to the prev item
					item in the list and returns it as an object.....
			If the current object is already the first item in the list then
				null is returned.
			
		returns:
			gtObject
		*/
		public  gtObject Prev()
		{
			if( m_current != null)
				m_current = m_current.prev;
			return this.Current();
		}
		/*
		o Last == Internally sets the current pointer to the last item in
					the list and returns it as an object.....
		returns:
			gtObject
		*/
		public  gtObject Last()
		{
			m_current =  m_last;
			return this.Current();
		}
		/*
		o Current == Returns the object that is currently being pointed to.....
		returns:
			gtObject
		*/
		public  gtObject Current()
		{
			gtObject obj;

			if(m_current != null)
				obj = m_current.obj;
			else
				return null;
			if(obj != null )
				obj.AddReference();
			return obj;
		}
		/*
		o Count == Returns the number of items in the list.....
		returns:
			int

		*/
		public int Count()
		{
			return m_count;
		}
		/*
		o Exists - Just a quick check to see if an object exists in a list
			by passing the handle.
			int handle;   - The handle of the object you are looking for.....
		returns:
			bool (TRUE, FALSE - GpsToolsNET version)
		*/
		public bool Exists( int handle)
		{
			return ( m_get_node_by_handle(handle) != null ) ? true : false;
		}
		/*
		o Exists - Returns true or false by the passing an object.
			gtObject obj;   - The object you want to find....
		returns:
			bool (TRUE, FALSE - GpsToolsNET version)
		*/
		public bool Exists(gtObject obj)
		{
			if( obj == null) return false;
			return ( m_get_node_by_handle(obj.GetHandle()) != null ) ? true : false;
		}
		/*
		o InsertionSort == Performs an insertion sort on the list....
		*/
		public void InsertionSort(gtICompare func)
		{
			InsertionSort( func, false );
		}
		/// <summary>
		/// Swaps only the stored objects, so the nodes and their priority values stay in place and
		/// no longer match the objects after the sort. The inner pass bubbles node2's object
		/// backward all the way to the head without stopping early, so the sort is always O(n^2).
		/// It is stable, because objects that compare equal are never swapped.
		/// </summary>
		public void InsertionSort(gtICompare func, bool desc)
		{
			if(m_count > 1)
			{
			gt_node node1;
			gt_node node2 = m_first.next;
				if(node2 != null)
				{
					do
					{
						node1 = node2.prev;
			gt_node node3 = node2;
						if( node1 != null)
						{
							do
							{
								if(desc){
									// For descending order, swaps when the earlier object is less
									// than the later one.
									if(func.Compare(node1.obj,node3.obj) < 0)
									{
								gtObject tmp = node3.obj;
							node3.obj = node1.obj;
									node1.obj = tmp;
								}
							}
							else
							{
								if(func.Compare(node1.obj, node3.obj)>0){
								gtObject tmp = node3.obj;
							node3.obj = node1.obj;
									node1.obj = tmp;
								}
							}
							node3  = node1;
								node1  = node1.prev;
							}while(node1 != null);
						}
						node2 = node2.next;
					}while(node2 != null);
				}
			}
		   
		}
		/*
		o FindObject == Passes in a gtICompare instance and compares it to the
		list objects using the Compare instance. When it returns a 0 it has found
		it's mach and returns the objects...
		*/
		public gtObject FindObject( gtICompare func, gtObject target )
		{
			gtObject obj;
			gt_node nd = m_first;
			obj = null;
			if( nd != null)
			{
				 do{
					obj = nd.obj;
					if( func.Compare(obj, target ) == 0 )
						break;
					nd = nd.next;
					obj = null;
				}while( nd != null );
				if( obj != null)
					obj.AddReference();
			}
			return obj;
		}

		

	/// <summary>
	/// Returns null when the handle is not found or the list is empty. It assumes every node holds
	/// a non-null object.
	/// </summary>
	private	gt_node m_get_node_by_handle(int handle )
		{
			gt_node node = m_first;
			if( node != null)
			{
				while( node.obj.GetHandle() != handle ){
				  node = node.next;
				  if ( node == null )
					 break;
				}
			}
			return node;
		}

	/// <summary>
	/// Returns the node at a 1-based index. An index of 0 or below, or one past the end, walks off
	/// the list and returns null.
	/// </summary>
	private	gt_node m_get_node_by_index( int index )
		{
			gt_node node;
			int cnt = 1;
			node = m_first;
			if( node !=null)
			{
				while( index != cnt ){
					cnt++;
				  node = node.next;
				  if ( node == null )
					 break;
				}
			}
			return node;
		}
	
	}
}
