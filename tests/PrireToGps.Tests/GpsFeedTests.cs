/*
 * Runs GpsDeviceImpl against a temporary file that the COM0 environment variable names, so the
 * parser reads NMEA lines from disk instead of a serial port. xUnit makes a new instance per test,
 * so each test has its own file, device and fix list. Each test writes its lines, starts GPS and
 * waits until enough fixes have come through OnNewGpsLocation and GpsStatus is true. Dispose stops
 * the parser before the file is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrireTo.Gps.Common;
using Xunit;

namespace PrireTo.Gps.Tests
{
	/// <summary>
	/// Every test that points COM0 at a feed is here, so none run in parallel.
	/// </summary>
	public class GpsFeedTests : IDisposable
	{
		const string Munich = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";
		/// <summary>
		/// This is the same sentence one second later with a different checksum, so it is dropped
		/// and three lines yield two fixes.
		/// </summary>
		const string BadChecksum = "$GPRMC,123520,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6B";
		const string Santiago = "$GNRMC,225446.50,A,3357.123,S,07040.456,W,000.5,054.7,191194,020.3,E*4E";
		/// <summary>
		/// GetTempFileName creates the file empty, so it exists before any test writes to it.
		/// </summary>
		private readonly string feed = Path.GetTempFileName();
		private readonly GpsDeviceImpl device = GpsDeviceImplTests.BehindLicenceGate();
		private readonly List<GpsWayPoint> fixes = new List<GpsWayPoint>();

		public GpsFeedTests()
		{
			// Environment variables are process-wide, which is why all COM0 tests share this
			// class.
			Environment.SetEnvironmentVariable("COM0", feed);
			// Fixes are raised on the parser's background thread, so the list is locked on both
			// sides.
			device.OnNewGpsLocation += delegate(GpsWayPoint location) { lock (fixes) fixes.Add(location); };
		}

		public void Dispose()
		{
			// The reader is stopped first so it no longer holds the file when it is deleted.
			device.DisposeParser();
			File.Delete(feed);
		}

		private void Start(int expectedFixes, params string[] lines)
		{
			// The lines are written before StartGps, so the reader sees all of them and then
			// reaches end of file.
			File.WriteAllLines(feed, lines);
			device.StartGps();
			// The wait needs both the fix count and GpsStatus, and it fails the test after 5
			// seconds.
			Assert.True(SpinWait.SpinUntil(delegate { lock (fixes) return fixes.Count >= expectedFixes && device.GpsStatus; }, 5000));
		}

		[Fact]
		public void StartGpsRaisesEachGoodFixAndSetsGpsStatus()
		{
			Start(2, Munich, BadChecksum, Santiago);
			Assert.Equal(2, fixes.Count);
			// 4807.038 is 48 degrees plus 7.038/60 minutes, which gives 48.1173, and 01131.000
			// gives 11 + 31/60 = 11.5166667.
			Assert.Equal(48.1173, fixes[0].Latitude, 0.0000001);
			Assert.Equal(11.5166667, fixes[0].Longitude, 0.0000001);
			Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19), fixes[0].Timestamp);
			// S and W make the values negative: 3357.123 gives -(33 + 57.123/60) = -33.95205.
			Assert.Equal(-33.95205, fixes[1].Latitude, 0.0000001);
			Assert.Equal(-70.6742667, fixes[1].Longitude, 0.0000001);
			// The fractional time 225446.50 adds 0.50 s, which gives 500 ms.
			Assert.Equal(new DateTime(1994, 11, 19, 22, 54, 46, 500), fixes[1].Timestamp);
			Assert.True(device.GpsStatus);
		}

		[Fact]
		public void GetCurrentFixGivesNewestFixOrNullPositionBeforeStart()
		{
			// Before any start there is no fix, so the result carries the NullPosition sentinel
			// with the default grid and datum.
			GpsWayPoint none = device.GetCurrentFix();
			Assert.Equal(GpsWayPoint.NullPosition, none.Latitude);
			Assert.Equal(GpsWayPoint.NullPosition, none.Longitude);
			Assert.Equal(GpsWayPoint.Grid.NO_GRID, none.GridType);
			Assert.Equal(GpsWayPoint.Datum.WGS_84, none.DatumType);

			Start(2, Munich, Santiago);
			GpsWayPoint newest = device.GetCurrentFix();
			Assert.Equal(-33.95205, newest.Latitude, 0.0000001);
			Assert.Equal(-70.6742667, newest.Longitude, 0.0000001);
		}

		[Fact]
		public void StopGpsClearsGpsStatusAndBeforeStartOnlyWritesToConsole()
		{
			TextWriter console = Console.Out;
			StringWriter written = new StringWriter();
			Console.SetOut(written);
			try
			{
				// Stopping before starting must not throw. The test only checks that something was
				// written to the console.
				device.StopGps();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.NotEqual("", written.ToString());

			Start(1, Munich);
			device.StopGps();
			Assert.False(device.GpsStatus);
		}

		[Fact]
		public void NoFixArrivesAfterDisposeParserAndASecondCallIsHarmless()
		{
			// This handler disposes the parser inside the first fix event, so the reader loop
			// exits before it reaches Santiago.
			device.OnNewGpsLocation += delegate { device.DisposeParser(); };
			Start(1, Munich, Santiago);
			// The pause gives a second fix time to show up if one were still coming.
			Thread.Sleep(200);
			device.DisposeParser();
			Assert.Single(fixes);
		}

		[Fact]
		public void GpsStatusGoesFalseTwentySecondsAfterTheLastFix()
		{
			Start(1, Munich);
			Stopwatch sinceFix = Stopwatch.StartNew();
			Assert.True(SpinWait.SpinUntil(() => !device.GpsStatus, 25000));
			// The stopwatch starts only after Start has seen the fix, so the measured time runs
			// slightly short of the time since the fix.
			Assert.InRange(sinceFix.Elapsed.TotalSeconds, 19, 21);
		}
	}
}
