/*
 * Serves a GpsDevice on a loopback TCP remoting channel and then calls it through a proxy, as a
 * remote client would. The channel and the singleton service type must be registered before
 * GetObject, so that the same port and object URI reach this process.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using PrireTo.Gps.Common;

namespace PrireTo.Gps.Examples
{
	/// <summary>
	/// Does the host's part: serves the GpsDevice over .NET Remoting on 127.0.0.1, then calls it
	/// as a remote caller would.
	/// </summary>
	public class RemotingHost
	{
		public static void Main(string[] args)
		{
			// With no argument the port is 8086; a non-numeric argument makes int.Parse throw
			// before anything is registered.
			int port = (args.Length > 0) ? int.Parse(args[0]) : 8086;
			Hashtable properties = new Hashtable();
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
			// Singleton means one GpsDeviceImpl is created on the first remote call and shared by
			// every later call.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(GpsDeviceImpl), "GpsDevice", WellKnownObjectMode.Singleton);
			try
			{
				// GetObject only builds a proxy, so construction failures such as a refused
				// licence surface at StartGps.
				GpsDevice device = (GpsDevice)Activator.GetObject(typeof(GpsDevice), "tcp://127.0.0.1:" + port + "/GpsDevice");
				device.StartGps();
				GpsWayPoint fix = device.GetCurrentFix();
				Console.WriteLine(fix.IsGoodPoint ? fix.LatitudeAsString + ", " + fix.LongitudeAsString : GpsWayPoint.NoFix);
				device.StopGps();
			}
			catch (Exception ex)
			{
				// Remoting and construction failures can arrive wrapped, so the innermost
				// exception's message is printed.
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
				}
				Console.WriteLine(ex.Message);
			}
		}
	}
}
