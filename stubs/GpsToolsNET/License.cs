// Stand-in for the vendor's GpsToolsNET library: its licence server, which always refuses.
using System;

namespace GpsToolsNET
{
	public class License
	{
		public string LicenseKey { get; set; }

		public void GateLicense(string licensee, string password)
		{
			throw new UnauthorizedAccessException("licence refused");
		}
	}
}
