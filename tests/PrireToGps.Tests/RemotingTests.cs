/*
 * Publishes an existing GpsDeviceImpl over loopback TCP remoting and calls it through a
 * transparent proxy. It checks that results match local calls, that waypoints come back as copies
 * and that the served object has no lease. The channel is unregistered afterwards even if an
 * assertion fails.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using PrireTo.Gps.Common;
using Xunit;

namespace PrireTo.Gps.Tests
{
	public class RemotingTests
	{
		[Fact]
		public void DeviceIsServedOverTcpWithWayPointsByValueAndNoLease()
		{
			Hashtable properties = new Hashtable();
			// Port 0 lets the system pick a free port, and the real port is read back from the
			// channel data.
			properties["port"] = 0;
			properties["bindTo"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel(properties, null, null);
			ChannelServices.RegisterChannel(channel, false);
			try
			{
				GpsDeviceImpl served = GpsDeviceImplTests.BehindLicenceGate();
				// Marshal publishes an instance that was never constructed, which bypasses the
				// licence check in the constructor.
				RemotingServices.Marshal(served, "GpsDevice");
				Uri bound = new Uri(((ChannelDataStore)channel.ChannelData).ChannelUris[0]);
				GpsDevice device = (GpsDevice)Activator.GetObject(typeof(GpsDevice), "tcp://127.0.0.1:" + bound.Port + "/GpsDevice");

				Assert.True(RemotingServices.IsTransparentProxy(device));
				Assert.Equal(served.GetDistance(GpsDeviceImplTests.FlindersPeak, GpsDeviceImplTests.Buninyong),
					device.GetDistance(GpsDeviceImplTests.FlindersPeak, GpsDeviceImplTests.Buninyong));
				GpsWayPoint fix = device.GetCurrentFix();
				// A waypoint arrives as a local copy, not as a proxy.
				Assert.False(RemotingServices.IsTransparentProxy(fix));
				Assert.Equal(GpsWayPoint.NullPosition, fix.Latitude);
				// A null lifetime service means no lease can expire and disconnect the served
				// object.
				Assert.Null(RemotingServices.GetLifetimeService(served));
			}
			finally
			{
				// Unregistering frees the port and the channel name for other tests.
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}
}
