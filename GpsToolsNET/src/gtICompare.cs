using System;

namespace GpsToolsNET{

//--- Compare ---

// NOT FOR PUBLIC USE....  Used internally for creating sorted lists....

/*
	o Comparison == Use this to compare objects used within a gtLinkedList
		returns -1 if obj1 < than object 2
		returns 0  if obj1 == to object 2
		returns 1  if obj1 > than object 2
*/
 abstract internal class gtICompare{
	/// <summary>
	/// Must return a negative value, zero or a positive value; InsertionSort tests only the sign,
	/// and FindObject tests only for zero.
	/// </summary>
	abstract public int Compare(gtObject obj1, gtObject obj2 );
}
}
