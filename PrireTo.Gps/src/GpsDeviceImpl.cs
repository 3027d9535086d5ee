using System;
using System.Collections.Generic;
using System.Threading;
using GpsToolsNET;
using PrireTo.Gps.Common;

public class CoverageExcludeAttribute : Attribute
{
	public string Message;
	public CoverageExcludeAttribute() { }
	public CoverageExcludeAttribute(string message) { Message = message; }
}

namespace PrireTo.Gps
{
	/// <summary>
	/// This class is a remoting interface to the GpsDevice
	/// </summary>
	[CoverageExcludeAttribute("External device doesn't need covered. Pat 2008-09-19")]
	public class GpsDeviceImpl : MarshalByRefObject, GpsDevice
	{
		const int GpsFixEventType = 5;
		private bool gpsStatus;
		private NmeaParser parser;
		private NewGpsLocationHandler NewGpsLocation;
		private System.Timers.Timer oneShotTimer;

		public bool GpsStatus
		{
			get { return gpsStatus; }
			set { gpsStatus = value; }
		}

		public event NewGpsLocationHandler OnNewGpsLocation
		{
			// The explicit add and remove keep a private delegate that ListenForGpsFix can test
			// for null before invoking.
			add { NewGpsLocation = (NewGpsLocationHandler)Delegate.Combine(NewGpsLocation, value); }
			remove { NewGpsLocation = (NewGpsLocationHandler)Delegate.Remove(NewGpsLocation, value); }
		}

		public GpsDeviceImpl()
		{
			License license = new License();
			license.GateLicense("licensee@vendor.example", "<LICENSE_PASSWORD>");
			license.LicenseKey = "<LICENSE_KEY>";
		}

		private void parser_Generic(NmeaSentence sentence)
		{
		}

		/// <summary>
		/// Dispose any resources held by parser object.
		/// </summary>
		public void DisposeParser()
		{
			if (parser != null)
			{
				// The handler is removed before the port is closed and the parser disposed, so no
				// fix event reaches this object after teardown.
				parser.OnGpsFix -= new OnGpsFix(this.ListenForGpsFix);
				parser.PortEnabled = false;
				parser.Dispose();
				// The timer goes with the parser, so it no longer fires or holds this object.
				oneShotTimer.Dispose();
				GpsStatus = false;
				// Clearing the field lets a second call, or the finalizer after an explicit call,
				// do nothing.
				parser = null;
			}
		}

		/// <summary>
		/// GpsDeviceImpl is being finalized, so attempt to stop gps feed
		/// </summary>
		~GpsDeviceImpl()
		{
			if (parser != null)
			{
				DisposeParser();
			}
		}

		/// <summary>
		/// Handle any new gps fix data and fire events through NewGpsLocation handler. 
		/// </summary>
		/// <param name="gpsFix">New Gps Fix information</param>
		private void ListenForGpsFix(GpsFix gpsFix)
		{
			GpsWayPoint waypoint = new GpsWayPoint(gpsFix.Position.Latitude, gpsFix.Position.Longitude, gpsFix.UTC);
			// A fix with no subscribers still refreshes the timer and sets GpsStatus.
			if (NewGpsLocation != null)
			{
				NewGpsLocation(waypoint);
			}
			// Setting Interval on a running System.Timers.Timer restarts its countdown, so each
			// fix pushes BadGpsStream back by about twenty seconds; the extra millisecond over the
			// initial 20000 has no effect on that.
			oneShotTimer.Interval = 20001;
			GpsStatus = true;
		}

		/// <summary>
		/// Handle Hung Gps Feed events nicely by setting GpsStatus flag.
		/// </summary>
		/// <param name="obj">Not used - required for timer cb</param>
		/// <param name="ea">Not used - required for timer cb</param>
		public void BadGpsStream(Object obj, EventArgs ea)
		{
			GpsStatus = false;
		}

		/// <summary>
		/// Return most current waypoint. 
		/// </summary>
		/// <returns>Current Way Point</returns>
		public GpsWayPoint GetCurrentFix()
		{
			GpsWayPoint wayPoint = new GpsWayPoint();
			try
			{
				// Any failure here, including a null parser when StartGps has not run, falls
				// through to the catch and returns a waypoint marked with NullPosition instead of
				// throwing.
				GpsFix gpsFix = parser.GetGpsFix(3000, 2);
				Position gpsPosition = gpsFix.Position;

				// Populate waypoint
				wayPoint.Latitude = gpsPosition.Latitude;
				wayPoint.Longitude = gpsPosition.Longitude;
				wayPoint.GridType = gpsPosition.Grid;
				wayPoint.DatumType = gpsPosition.Datum;


			}
			catch
			{
				// Callers detect "no fix" by comparing against NullPosition; degree grid and WGS84
				// are filled in so the returned waypoint is still complete.
				wayPoint.Longitude = GpsWayPoint.NullPosition;
				wayPoint.Latitude = GpsWayPoint.NullPosition;
				wayPoint.GridType = GpsWayPoint.Grid.NO_GRID;
				wayPoint.DatumType = GpsWayPoint.Datum.WGS_84;

			}
			return wayPoint;
		}

		/// <summary>
		/// Return distance in miles between two waypoints
		/// </summary>
		/// <param name="fromPoint">Note: only latitude and longitude are used to compute distance</param>
		/// <param name="toPoint">Note: only latitude and longitude are used to compute distance</param>
		/// <returns>miles to target</returns>
		public double GetDistance(GpsWayPoint fromPoint, GpsWayPoint toPoint)
		{

			Position fromPosition = new Position();
			fromPosition.Latitude = fromPoint.Latitude;
			fromPosition.Longitude = fromPoint.Longitude;
			fromPosition.Datum = fromPoint.DatumType;

			Position toPosition = new Position();
			toPosition.Latitude = toPoint.Latitude;
			toPosition.Longitude = toPoint.Longitude;
			toPosition.Datum = toPoint.DatumType;

			double meters = fromPosition.Distance(toPosition, DistanceMethod.Percise);
			// One metre is 0.000621371192237334 miles, so 1609.344 m gives 1.0 mile.
			return meters * 0.000621371192237334; // convert meters to miles

		}

		/// <summary>
		/// Return bearing in decimal degrees between two waypoints
		/// </summary>
		/// <param name="fromPoint">Note: only latitude and longitude are used to compute bearing</param>
		/// <param name="toPoint">Note: only latitude and longitude are used to compute bearing</param>
		/// <returns>bearing in decimal degrees</returns>
		public double GetBearing(GpsWayPoint fromPoint, GpsWayPoint toPoint)
		{

			Position fromPosition = new Position();
			fromPosition.Latitude = fromPoint.Latitude;
			fromPosition.Longitude = fromPoint.Longitude;
			fromPosition.Datum = fromPoint.DatumType;

			Position toPosition = new Position();
			toPosition.Latitude = toPoint.Latitude;
			toPosition.Longitude = toPoint.Longitude;
			toPosition.Datum = toPoint.DatumType;

			return fromPosition.Bearing(toPosition, DistanceMethod.Percise);

		}

		/// <summary>
		/// Read config values and start recieving/sending gps information.
		/// </summary>
		public void StartGps()
		{
			// A parser and timer from an earlier start are released first.
			DisposeParser();

			// create object to parse gps feed
			parser = new NmeaParser();

			// register for new data events
			parser.OnGpsFix += new OnGpsFix(ListenForGpsFix);

			// this isn't really necessary, but perhaps useful for debugging
			parser.Generic += new Generic(parser_Generic);

			// Control parent of gps parser allows parser to use thread marshalling. 
			// Since we are using a separate console thread a null parent was specified
			// NOTE: a windows app should set this to the main form
			parser.Parent = null;

			// Listen for 5 or GpsFix event types.
			parser.EventInterval(0, GpsFixEventType);

			// Allow events to be raised.
			parser.NoEvents = false;

			// Require good checksum.
			parser.ChecksumMandatory = true;

			// Set the one shot timer to check for gps fix inter arrival time.
			oneShotTimer = new System.Timers.Timer();
			// Interval is set before Elapsed is wired and the timer enabled, so the first check
			// runs a full twenty seconds after start.
			oneShotTimer.Interval = 20000;
			oneShotTimer.Elapsed += new System.Timers.ElapsedEventHandler(BadGpsStream);
			oneShotTimer.Enabled = true;
			// AutoReset keeps the timer firing every twenty seconds, so GpsStatus is cleared again
			// on each interval with no fix, not just once.
			oneShotTimer.AutoReset = true;

			// Required Com Port setting.
			parser.ComPort = 0;

			try
			{
				// start receiveing/sending.
				parser.PortEnabled = true;

			}
			catch(Exception ex)
			{
				// A port that fails to open is only logged; the timer is already running and will
				// clear GpsStatus.
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Stop recieving/sending gps information.
		/// </summary>
		public void StopGps()
		{
			try
			{
				// If StartGps never ran, parser is null and the exception is only written to the
				// console, leaving the timer and GpsStatus unchanged.
				parser.PortEnabled = false;
				oneShotTimer.Enabled = false;
				GpsStatus = false;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		public override object InitializeLifetimeService()
		{
			// A null lease keeps the remoted object alive for the lifetime of the host process.
			return null; // Lease never expires
		}
	}
}
