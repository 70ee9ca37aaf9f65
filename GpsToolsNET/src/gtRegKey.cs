using System.Runtime.InteropServices;

namespace GpsToolsNET
{
	///<t>Registry key.<p>
	///An interface to native registry key access functions.
	///<p>All methods store error codes.
	/// <seealso cref="gtObject.GetErrNum" />
	internal partial class gtRegKey : gtObject {
		private Microsoft.Win32.RegistryKey m_hkey;

		///<t>Releases key.
		public override void Close ()
		{
			m_clear_err ();
			// m_hkey is not cleared here, so a later Close on the same object closes it again;
			// Detach is the way to give up the key without closing it.
			if (m_hkey != null) m_hkey.Close ();
		} // Close
	  ///<t>Release native object.
		public Microsoft.Win32.RegistryKey Detach ()
		{
			Microsoft.Win32.RegistryKey hkey;

			hkey = m_hkey;
			m_hkey = null;
			// The caller now owns the returned key and must close it; this object no longer closes
			// it.
			return hkey;
		} // Detach
	  ///<t>Connect with native object.
	  ///<p>hkey is a native object.
		public void Attach (Microsoft.Win32.RegistryKey hkey)
		{
			// Closing first releases any key already held, so attaching over a live key does not
			// leak it.
			Close ();
			m_hkey = hkey;
		} // Attach
	  ///<t>Create a child key.
	  ///<p>Return pointer to new object which represents sub key.
	  ///<p>key_name is sub key name.
		public unsafe gtRegKey CreateSubKey (sbyte* key_name)
		{
			gtString tmp_key_name = new gtString (key_name);
			gtRegKey ret_key = CreateSubKey (tmp_key_name);
			// Temporary strings are reference counted: the destructor runs only when this release
			// drops the count to zero. The same pattern follows every temporary below.
			if (tmp_key_name !=null && (tmp_key_name.ReleaseObject () == 0)) tmp_key_name.__dtor ();
			return ret_key;
		} // CreateSubKey
	  ///<t>Delete a child key.
	  ///<p>key_name is sub key name.
		public unsafe void DeleteSubKey (sbyte* key_name)
		{
			gtString tmp_key_name = new gtString (key_name);
			DeleteSubKey (tmp_key_name);
			if (tmp_key_name !=null && (tmp_key_name.ReleaseObject () == 0)) tmp_key_name.__dtor ();
		} // DeleteSubKey
	  ///<t>Delete a child key, and child keys of a child key.
	  ///<p>key_name is sub key name.
		public unsafe void DeleteSubKeyTree(sbyte* key_name)
		{
			gtString tmp_key_name = new gtString (key_name);
			// This calls DeleteSubKey, not a tree delete, so the result depends on what
			// DeleteSubKey does with a key that has children.
			DeleteSubKey (tmp_key_name);
			if (tmp_key_name !=null && (tmp_key_name.ReleaseObject () == 0)) tmp_key_name.__dtor ();
		} // DeleteSubKeyTree
	  ///<t>Delete a value
	  ///<p>value_name is a value name.
		public unsafe void DeleteValue(sbyte* value_name)
		{
			gtString tmp_value_name = new gtString (value_name);
			DeleteValue (tmp_value_name);
			if (tmp_value_name !=null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
		} // DeleteValue
	  ///<t>Get data from key.
	  ///<p>value_name is a value name.
	  ///<p>If a method succeeds, the return value is a value from registry
	  ///<p>Otherwise, the return value is null
		public unsafe gtVariant GetValue(sbyte* value_name)
		{
			gtString tmp_value_name = new gtString (value_name);
			gtVariant ret_value = GetValue (tmp_value_name);
			if (tmp_value_name != null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
			return ret_value;
		} // GetValue
	  ///<t>Open a sub key.
	  ///<p>read_only is true if do not want to write into the key.
	  ///<p>key_name is a sub key name.
	  ///<p>If a method succeeds, then return pointer new object.
	  ///<p>Otherwise, the return value is null .
	  ///<p>Default value of read_only is false.
		public gtRegKey OpenSubKey (gtString key_name)
		{
			return OpenSubKey (key_name, false);
		} // OpenSubKey
		/// <summary>
		/// The attribute marshals read_only as a one-byte boolean for native callers.
		/// </summary>
		public unsafe gtRegKey OpenSubKey (sbyte* key_name,[MarshalAs (UnmanagedType.U1)] bool read_only)
		{
			gtString tmp_key_name = new gtString (key_name);
			gtRegKey ret_key = OpenSubKey (tmp_key_name, read_only);
			if (tmp_key_name != null && (tmp_key_name.ReleaseObject () == 0)) tmp_key_name.__dtor ();
			return ret_key;
		} // OpenSubKey
		public unsafe gtRegKey OpenSubKey (sbyte* key_name)
		{
			return OpenSubKey (key_name, false);
		} // OpenSubKey
	  ///<t>SetValue
	  ///<p>Add new value, where value is a gtObject .
		public unsafe  void SetValue(sbyte* value_name, gtDataObject value)
		{
			m_clear_err ();
			// Both the name and the value must be non-null; either one missing sets error 10003
			// and writes nothing.
			if (value_name == null || value == null) 
			{
				m_set_err (10003, Module.ERRMSG_INVALID_ARGUMENT);
				return;
			} // if
			gtString tmp_value_name = new gtString (value_name); 
			gtVariant tmp_value= new gtVariant (value);
			SetValue (tmp_value_name, tmp_value);
			if (tmp_value_name != null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
			if (tmp_value != null && (tmp_value.ReleaseObject () == 0)) tmp_value.__dtor ();
		}	// SetValue
	  ///<t>SetValue
	  ///<p>Add new value, where value is a string.
		public  unsafe void SetValue(sbyte* value_name, sbyte* value)
		{
			m_clear_err ();
			if (value_name == null || value == null) 
			{
				m_set_err (10003, Module.ERRMSG_INVALID_ARGUMENT);
				return;
			} // if
			gtString tmp_value_name = new gtString (value_name); 
			gtVariant tmp_value= new gtVariant (value);
			SetValue (tmp_value_name, tmp_value);
			if (tmp_value_name != null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
			if (tmp_value != null && (tmp_value.ReleaseObject () == 0)) tmp_value.__dtor ();
		}	// SetValue
	  ///<t>SetValue
	  ///<p>Add new value, where value is a gtString .
		public  unsafe void SetValue(sbyte* value_name, gtString value)
		{
			m_clear_err ();
			if (value_name == null || value == null) 
			{
				m_set_err (10003, Module.ERRMSG_INVALID_ARGUMENT);
				return;
			} // if
			gtString tmp_value_name = new gtString (value_name); 
			gtVariant tmp_value= new gtVariant (value);
			SetValue (tmp_value_name, tmp_value);
			if (tmp_value_name != null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
			if (tmp_value != null && (tmp_value.ReleaseObject () == 0)) tmp_value.__dtor ();
		}	// SetValue
	  ///<t>SetValue
	  ///<p>Add new value, where value is a integer.
		public unsafe  void SetValue(sbyte* value_name, int value)
		{
			m_clear_err ();
			// An int value cannot be null, so only the name is checked.
			if (value_name == null) 
			{
				m_set_err (10003, Module.ERRMSG_INVALID_ARGUMENT);
				return;
			} // if
			gtString tmp_value_name = new gtString (value_name); 
			gtVariant tmp_value= new gtVariant (value);
			SetValue (tmp_value_name, tmp_value);
			if (tmp_value_name != null && (tmp_value_name.ReleaseObject () == 0)) tmp_value_name.__dtor ();
			if (tmp_value != null && (tmp_value.ReleaseObject () == 0)) tmp_value.__dtor ();
		}	// SetValue

		public unsafe  void CopyKey(gtRegKey src_key,[MarshalAs (UnmanagedType.U1)] bool recursive)
		{
			m_clear_err ();
			if (src_key == null) {
				m_set_err (10003, Module.ERRMSG_INVALID_ARGUMENT);
				return;
			} // if 
			// A null list means the source read failed; its error is copied here so that the
			// recursive step below is skipped.
			gtLinkedList value_names = src_key.GetValueNames ();
			if (value_names != null) {
				gtString value_name;
				value_name = value_names.First ();
				if (value_name != null) {
					do {
						gtVariant tmp_value = src_key.GetValue (value_name);
						SetValue (value_name, tmp_value);
						if (tmp_value != null && (tmp_value.ReleaseObject () == 0)) tmp_value.__dtor ();
						// Each name taken from the list is released after use, so the list must
						// hand out a counted reference per call to First or Next.
						if (value_name != null && (value_name.ReleaseObject () == 0)) value_name.__dtor ();
						value_name = value_names.Next ();
					} while (value_name != null);
				} // if
				if (value_names.ReleaseObject () == 0) value_names.__dtor ();
			} // if 
			else {
				m_copy_err (src_key);
			} // else
			// Subkeys are copied only when every value copied without error and recursion was
			// asked for.
			if (m_err_num == 0 && recursive)
			{
				gtLinkedList SubKeys = src_key.GetSubKeyNames ();
				if (SubKeys != null)
				{
					gtString SubKey;
					SubKey = SubKeys.First ();
					if (SubKey != null)
					{
						do
						{
							gtRegKey src_SubKey;
							gtRegKey dst_SubKey;
							src_SubKey = src_key.OpenSubKey (SubKey);
							// A missing source subkey still creates an empty destination subkey;
							// CopyKey then records an argument error on that child only.
							dst_SubKey = CreateSubKey (SubKey);
							if (dst_SubKey != null)
							{
								// The child's error stays in dst_SubKey and is not copied to this
								// object, so a failed child does not stop its siblings.
								dst_SubKey.CopyKey (src_SubKey, recursive);
							} // if
							if (src_SubKey != null && (src_SubKey.ReleaseObject () == 0)) src_SubKey.__dtor ();
							if (dst_SubKey != null && (dst_SubKey.ReleaseObject () == 0)) dst_SubKey.__dtor ();
							if (SubKey != null && (SubKey.ReleaseObject () == 0)) SubKey.__dtor ();
							SubKey = SubKeys.Next ();
						} while (SubKey != null);
					} // if
				}// if 
				else
				{
					m_copy_err (src_key);
				}// else
				if (SubKeys != null && (SubKeys.ReleaseObject () == 0)) SubKeys.__dtor ();
			}//if
		} // CopyKey
		/// <summary>
		/// Copies values only; subkeys are left alone.
		/// </summary>
		public  void CopyKey(gtRegKey src_key)
		{
			CopyKey (src_key, false);
		} // CopyKey
	} // gtRegKey

}
