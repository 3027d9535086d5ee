// Stand-in for the vendor's GpsToolsNET library: reads NMEA 0183 lines from a port and raises
// an event for each kept sentence and each RMC fix. The port for ComPort n is the path in the
// environment variable COM<n>, else /dev/ttyS<n>: a serial device, a pty or a plain file.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using PrireTo.Gps.Common;

namespace GpsToolsNET
{
	public delegate void OnGpsFix(GpsFix gpsFix);
	public delegate void Generic(NmeaSentence sentence);

	public class NmeaSentence
	{
	}

	public class NmeaParser : IDisposable
	{
		const int GpsFixEventType = 5;
		private readonly object fixLock = new object();
		private volatile StreamReader port;
		private GpsFix newestFix;
		private DateTime newestFixReceived;
		private DateTime lastFixEvent = DateTime.MinValue;
		private int fixEventInterval;

		public event OnGpsFix OnGpsFix;
		public event Generic Generic;

		public int ComPort { get; set; }
		public object Parent { get; set; }
		public bool NoEvents { get; set; }
		public bool ChecksumMandatory { get; set; }

		/// <summary>
		/// True opens the port and starts reading it on a background thread; false stops reading
		/// and closes the port.
		/// </summary>
		public bool PortEnabled
		{
			get { return port != null; }
			set
			{
				if (value && port == null)
				{
					string path = Environment.GetEnvironmentVariable("COM" + ComPort) ?? "/dev/ttyS" + ComPort;
					port = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read));
					Thread reader = new Thread(ReadPort);
					reader.IsBackground = true;
					reader.Start(port);
				}
				else if (!value && port != null)
				{
					StreamReader closing = port;
					port = null;
					closing.Dispose();
				}
			}
		}

		/// <summary>
		/// Events of eventType come at most once per interval seconds; 0 means every one.
		/// </summary>
		public void EventInterval(int interval, int eventType)
		{
			if (eventType == GpsFixEventType)
			{
				fixEventInterval = interval;
			}
		}

		/// <summary>
		/// The newest fix no more than maxAge seconds old, waiting up to timeout milliseconds.
		/// </summary>
		public GpsFix GetGpsFix(int timeout, int maxAge)
		{
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
			lock (fixLock)
			{
				while (newestFix == null || (DateTime.UtcNow - newestFixReceived).TotalSeconds > maxAge)
				{
					TimeSpan left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || !Monitor.Wait(fixLock, left))
					{
						throw new TimeoutException("No GPS fix within " + timeout + " ms");
					}
				}
				return newestFix;
			}
		}

		public void Dispose()
		{
			PortEnabled = false;
		}

		private void ReadPort(object state)
		{
			StreamReader reader = (StreamReader)state;
			try
			{
				string line;
				while (port == reader && (line = reader.ReadLine()) != null)
				{
					Parse(line.Trim());
				}
			}
			catch (ObjectDisposedException)
			{
				// closed by PortEnabled = false
			}
			catch (IOException)
			{
			}
		}

		private void Parse(string line)
		{
			if (!line.StartsWith("$"))
			{
				return;
			}
			int star = line.IndexOf('*');
			if (star < 0)
			{
				if (ChecksumMandatory)
				{
					return;
				}
				star = line.Length;
			}
			else
			{
				int checksum = 0;
				for (int i = 1; i < star; i++)
				{
					checksum ^= line[i];
				}
				int given;
				if (!int.TryParse(line.Substring(star + 1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out given) || given != checksum)
				{
					return;
				}
			}
			Generic generic = Generic;
			if (!NoEvents && generic != null)
			{
				generic(new NmeaSentence());
			}

			string[] fields = line.Substring(1, star - 1).Split(',');
			if (!fields[0].EndsWith("RMC") || fields.Length < 10 || fields[2] != "A")
			{
				return;
			}
			GpsFix fix = new GpsFix();
			try
			{
				fix.Position = new Position();
				fix.Position.Latitude = Degrees(fields[3], fields[4] == "S");
				fix.Position.Longitude = Degrees(fields[5], fields[6] == "W");
				fix.Position.Grid = GpsWayPoint.Grid.NO_GRID;
				fix.Position.Datum = GpsWayPoint.Datum.WGS_84;
				fix.UTC = DateTime.ParseExact(fields[9] + fields[1].Substring(0, 6), "ddMMyyHHmmss", CultureInfo.InvariantCulture)
					.AddSeconds(double.Parse("0" + fields[1].Substring(6), CultureInfo.InvariantCulture));
			}
			catch (Exception)
			{
				return; // a malformed fix is dropped
			}
			lock (fixLock)
			{
				newestFix = fix;
				newestFixReceived = DateTime.UtcNow;
				Monitor.PulseAll(fixLock);
			}

			OnGpsFix onGpsFix = OnGpsFix;
			if (!NoEvents && onGpsFix != null && (DateTime.UtcNow - lastFixEvent).TotalSeconds >= fixEventInterval)
			{
				lastFixEvent = DateTime.UtcNow;
				onGpsFix(fix);
			}
		}

		/// <summary>
		/// (d)ddmm.mmmm to signed decimal degrees.
		/// </summary>
		private static double Degrees(string value, bool negative)
		{
			double degreesMinutes = double.Parse(value, CultureInfo.InvariantCulture);
			double degrees = Math.Floor(degreesMinutes / 100);
			degrees += (degreesMinutes - degrees * 100) / 60;
			return negative ? -degrees : degrees;
		}
	}
}
