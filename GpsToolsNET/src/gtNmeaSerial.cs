namespace GpsToolsNET
{
	///<t>Registration with the gate program that serves NMEA data.
	internal class gtNmeaSerial
	{
		///<t>Registers the key through gtL; a refusal is raised as the public calls raise errors.
		public static void GateLicense(gtString email, gtString key)
		{
			gtL license = new gtL();
			license.SetLicense(email, key, 0);
			try
			{
				license.RaiseErr();
			}
			finally
			{
				if (license.ReleaseObject() == 0) license.__dtor();
			}
		} // GateLicense
	} // gtNmeaSerial
}
