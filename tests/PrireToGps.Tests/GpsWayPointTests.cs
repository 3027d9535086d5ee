/*
 * Checks GpsWayPoint's value rules one at a time: when a point counts as set, what a copy keeps,
 * that a name cannot be changed once set, how the text form of a coordinate is formatted and
 * parsed under the current culture, and how whole-degree keys are built.
 */
using System;
using System.Globalization;
using System.Threading;
using PrireTo.Gps.Common;
using Xunit;

namespace PrireTo.Gps.Tests
{
	public class GpsWayPointTests
	{
		[Fact]
		public void IsGoodPointOnlyWithBothAxesSet()
		{
			Assert.False(new GpsWayPoint().IsGoodPoint);
			Assert.True(new GpsWayPoint(41.9, -87.6).IsGoodPoint);
			// A zero on either axis counts as unset, even when the other axis is valid.
			Assert.False(new GpsWayPoint(0, -87.6).IsGoodPoint);
			Assert.False(new GpsWayPoint(41.9, 0).IsGoodPoint);
		}

		[Fact]
		public void CopyKeepsLocationNameGridAndDatumButNotTimestamp()
		{
			GpsWayPoint original = new GpsWayPoint(41.9, -87.6, new DateTime(2008, 9, 19));
			original.LocationName = "Depot";
			original.GridType = GpsWayPoint.Grid.UTM_NORTH;
			original.DatumType = GpsWayPoint.Datum.WGS_84;

			GpsWayPoint copy = new GpsWayPoint(original);

			Assert.Equal(41.9, copy.Latitude);
			Assert.Equal(-87.6, copy.Longitude);
			Assert.Equal("Depot", copy.LocationName);
			Assert.Equal(GpsWayPoint.Grid.UTM_NORTH, copy.GridType);
			Assert.Equal(GpsWayPoint.Datum.WGS_84, copy.DatumType);
			// The copy gets the default timestamp rather than the original's date.
			Assert.Equal(default(DateTime), copy.Timestamp);
		}

		[Fact]
		public void LocationNameSticksOnceSet()
		{
			// The name given to the constructor counts as already set, so the later assignment is
			// ignored.
			GpsWayPoint point = new GpsWayPoint(41.9, -87.6, "Depot");
			point.LocationName = "Yard";
			Assert.Equal("Depot", point.LocationName);
		}

		[Theory]
		[InlineData("en-US", ".")]
		[InlineData("de-DE", ",")]
		public void AsStringCutsToFiveDecimalsParsesAndKeepsValueOnBadText(string culture, string separator)
		{
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			// The text form follows the thread culture, so German uses a comma separator.
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			try
			{
				GpsWayPoint point = new GpsWayPoint(41.8781136, -87.6297982);
				Assert.Equal("41" + separator + "87811", point.LatitudeAsString);
				// Digits are cut, not rounded: -87.6297982 becomes -87.62979, whereas rounding
				// would give -87.62980.
				Assert.Equal("-87" + separator + "62979", point.LongitudeAsString);

				point.LatitudeAsString = "42" + separator + "5";
				point.LongitudeAsString = "-88" + separator + "25";
				Assert.Equal(42.5, point.Latitude);
				Assert.Equal(-88.25, point.Longitude);

				// Text that does not parse leaves the previous value in place.
				point.LatitudeAsString = "north";
				point.LongitudeAsString = "west";
				Assert.Equal(42.5, point.Latitude);
				Assert.Equal(-88.25, point.Longitude);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = before;
			}
		}

		[Fact]
		public void KeysAgreeForTheSameWholeDegreesTruncatingTowardZero()
		{
			GpsWayPoint point = new GpsWayPoint(41.9, -87.6);
			Assert.Equal("[41][-87]", point.LatLongKey);
			Assert.Equal(GpsWayPoint.GenerateKey(41, -87), point.LatLongKey);
			// Both -0.5 and 0.5 truncate toward zero to 0, so the key matches GenerateKey(0, 0).
			Assert.Equal(GpsWayPoint.GenerateKey(0, 0), GpsWayPoint.GenerateKeyFromLatLon(-0.5, 0.5));
		}
	}
}
