using System;
using System.Runtime.Serialization;
using PrireTo.Gps.Common;
using Xunit;

namespace PrireTo.Gps.Tests
{
	public class GpsDeviceImplTests
	{
		/// <summary>
		/// The constructor does nothing but the licence gate, which the stand-in always refuses.
		/// </summary>
		internal static GpsDeviceImpl BehindLicenceGate()
		{
			return (GpsDeviceImpl)FormatterServices.GetUninitializedObject(typeof(GpsDeviceImpl));
		}

		internal static readonly GpsWayPoint FlindersPeak = new GpsWayPoint(-(37 + 57 / 60.0 + 3.72030 / 3600), 144 + 25 / 60.0 + 29.52440 / 3600);
		internal static readonly GpsWayPoint Buninyong = new GpsWayPoint(-(37 + 39 / 60.0 + 10.15610 / 3600), 143 + 55 / 60.0 + 35.38390 / 3600);

		[Fact]
		public void ConstructorIsRefusedByTheLicenceGate()
		{
			Assert.Throws<UnauthorizedAccessException>(() => new GpsDeviceImpl());
		}

		[Fact]
		public void DistanceInMilesAndBearingInDegreesOnTheEllipsoid()
		{
			// Vincenty's published example: 54972.271 m at 306 degrees 52'05.37", to 2 mm and 0.04".
			GpsDeviceImpl device = BehindLicenceGate();
			Assert.Equal(54972.271 / 1609.344, device.GetDistance(FlindersPeak, Buninyong), 0.000001);
			Assert.Equal(306 + 52 / 60.0 + 5.37 / 3600, device.GetBearing(FlindersPeak, Buninyong), 0.00001);
		}
	}
}
