/*
 * Contract for a GPS source: callers start and stop it, read its status or current fix, subscribe
 * to new locations, and measure distance and bearing between waypoints.
 */
namespace PrireTo.Gps.Common
{
	public delegate void NewGpsLocationHandler(GpsWayPoint location);

	public interface GpsDevice
	{
		#region Records if we have gps connection
		bool GpsStatus { get; }
		#endregion
		void DisposeParser();
		GpsWayPoint GetCurrentFix();

		double GetDistance(GpsWayPoint fromPoint, GpsWayPoint toPoint);
		double GetBearing(GpsWayPoint fromPoint, GpsWayPoint toPoint);

		event NewGpsLocationHandler OnNewGpsLocation;

		void StopGps();
		void StartGps();
	}
}
