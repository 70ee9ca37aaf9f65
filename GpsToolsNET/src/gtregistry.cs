namespace GpsToolsNET 
{
	///<t>Registry.<p>
	///An interface to native registry access functions.
	///<p>All methods store error codes.
	/// <seealso cref="gtObject.GetErrNum" />
	internal class gtRegistry {
	  ///<t>Return new pointer to a key class, which represents current user's parent key.
		public static gtRegKey GetCurrentUser ()
		{
			// Each call wraps the same root key in a new gtRegKey; closing that wrapper closes the
			// shared root key object.
			return new gtRegKey (Microsoft.Win32.Registry.CurrentUser);
		} // GetCurrentUser
		
  	///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetLocalMachine ()
		{
			return new gtRegKey (Microsoft.Win32.Registry.LocalMachine);
		} // GetLocalMachine()

	  ///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetClassesRoot ()
		{
			return new gtRegKey (Microsoft.Win32.Registry.ClassesRoot);
		} // GetClassesRoot 

		///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetUsers ()
		{
			return new gtRegKey (Microsoft.Win32.Registry.Users);
		} // GetUsers 

		///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetPerformanceData ()
		{
			return new gtRegKey (Microsoft.Win32.Registry.PerformanceData);
		} // GetPerformanceData

		///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetCurrentConfig ()
		{
			return new gtRegKey (Microsoft.Win32.Registry.CurrentConfig);
		} // GetCurrentConfig

		///<t>Return new pointer to a key class, which represents parent key.
		public static gtRegKey GetDynData ()
		{
			// DynData exists only on older Windows; on other systems opening it fails.
			return new gtRegKey (Microsoft.Win32.Registry.DynData);
		} // GetDynData

	} // gtRegistry


}
