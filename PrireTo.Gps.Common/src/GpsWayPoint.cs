using System;

namespace PrireTo.Gps.Common
{
	[Serializable]
	public class GpsWayPoint
	{
		public const string NoFix = "No Good GPS Fix";

		public GpsWayPoint()
		{
			// Both coordinates start at NullPosition, so a point built without coordinates stays
			// not good until both are set to nonzero values.
			Latitude = NullPosition;
			Longitude = NullPosition;
			LocationName = "";
			LocationDescription = "";
			GridType = Grid.NO_GRID;
			DatumType = Datum.NAD_83;
		}

		/// <summary>
		/// Copies only the name, description, coordinates, grid and datum; Timestamp and the truck
		/// and driver fields keep their defaults.
		/// </summary>
		public GpsWayPoint(GpsWayPoint copyFrom)
		{
			LocationDescription = copyFrom.LocationDescription;
			// locationName is still null here because this() is not chained, so the write-once
			// setter accepts the copied name.
			LocationName = copyFrom.LocationName;
			Latitude = copyFrom.Latitude;
			Longitude = copyFrom.Longitude;
			GridType = copyFrom.GridType;
			DatumType = copyFrom.DatumType;
		}

		public GpsWayPoint(string locationName) : this()
		{
			// this() has already set LocationName to "", which the setter still treats as empty,
			// so the given name is stored.
			LocationName = locationName;
		}

		public GpsWayPoint(double latitude, double longitude) : this()
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public GpsWayPoint(double latitude, double longitude, string locationName) : this(latitude, longitude)
		{
			// LocationName is "" after the chained constructors, so this assignment takes effect.
			LocationName = locationName;
		}

		public GpsWayPoint(double latitude, double longitude, DateTime timestamp) : this(latitude, longitude)
		{
			Timestamp = timestamp;
		}

		#region Concordance with Grid and Datum

		public enum Grid
		{
			NO_GRID = 0,
			UTM_NORTH = 1,
			UTM_SOUTH = 2,
			BRITISH_GRID = 3,
			IRISH_GRID = 4,
			IRISH_GRID_ITM = 5,
			SWEDISH_GRID = 6,
			SWISS_GRID = 7,
			SWISS_GRID_LV95 = 8,
			FINNISH_GRID_ZONE_1 = 9,
			FINNISH_GRID_ZONE_2 = 10,
			FINNISH_GRID_ZONE_3 = 11,
			FINNISH_GRID_ZONE_4 = 12,
			UTM_ETRS_89 = 13,
			LUXEMBOURG_GRID = 14,
			UTM_AMG_84 = 15,
			UTM_MGA_94 = 16,
			AUSTRIAN_GRID_M28 = 17,
			AUSTRIAN_GRID_M31 = 18,
			AUSTRIAN_GRID_M34 = 19,
			NZTM = 20,
			NZMG = 21,
			BELGIUM_GRID = 22,
			FRENCH_GRID_ZONE_1 = 23,
			FRENCH_GRID_ZONE_2 = 24,
			FRENCH_GRID_ZONE_3 = 25,
			FRENCH_GRID_ZONE_4 = 26,
			FRENCH_GRID_RGF_93 = 27,
			UTM_ED_50 = 28,
			DHDN = 29,
			SPCS_27 = 30,
			SPCS_83 = 31,
			UTM_NAD_27 = 32,
			UTM_NAD_83 = 33,
			DUTCH_GRID = 34,
			ITALIAN_GRID_ZONE_1 = 35,
			ITALIAN_GRID_ZONE_2 = 36,
			NORWEGIAN_GRID_ZONE_1 = 37,
			NORWEGIAN_GRID_ZONE_2 = 38,
			NORWEGIAN_GRID_ZONE_3 = 39,
			NORWEGIAN_GRID_ZONE_4 = 40,
			NORWEGIAN_GRID_ZONE_5 = 41,
			NORWEGIAN_GRID_ZONE_6 = 42,
			NORWEGIAN_GRID_ZONE_7 = 43,
			NORWEGIAN_GRID_ZONE_8 = 44,
			FRENCH_GRID_ZONE_2_ETENDU = 45,
			FRENCH_GRID_GRAND_CHAMP = 46,
			UTM_ED_50_DENMARK = 47,
			SYSTEM_34 = 48,
			SYSTEM_45 = 49,
			SWEDEN_LINKOPING = 50,
			SWEDISH_GRID_5gonV = 51,
			CUSTOM_GRID = 52
		}

		public enum Datum
		{
			WGS_84 = 1,
			ETRS_89 = 2,
			OSGB_36 = 3,
			CH_1903_PLUS = 4,
			RT_90 = 5,
			IRELAND_65 = 6,
			FINLAND_HAYFORD = 7,
			LUREF = 8,
			WGS_72 = 9,
			AGD_84 = 10,
			GDA_94 = 11,
			MGI = 12,
			NZGD_49 = 13,
			NZGD_2000 = 14,
			NTF = 15,
			BD_72 = 16,
			ED_50 = 17,
			DHDN_RAUENBERG = 18,
			NAD_83 = 19,
			NAD_27_US_ALASKA = 20,
			NAD_27_US_EAST = 21,
			NAD_27_US_CONUS = 22,
			NAD_27_US_WEST = 23,
			AMERSFOORT = 24,
			ROME_40 = 25,
			NGO_48 = 26,
			ED_50_DENMARK = 27,
			CUSTOM_DATUM = 28
		}
		#endregion

		public Grid GridType { get; set; }
		public Datum DatumType { get; set; }
		public string LocationDescription { get; set; }
		public static string NullPositionAsString = "00.00000";
		/// <summary>
		/// Handles the special case where GPS hasn't received a valid reading
		/// </summary>
		public static double NullPosition = 0;

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public DateTime Timestamp { get; set; }

		public string CompanyDotNumber { get; set; }
		public string TruckNumber { get; set; }
		public int Odometer { get; set; }

		public bool EldMoving { get; set; }
		public int EldDriverGlobalId { get; set; }

		public string LatLongKey
		{
			get { return GenerateKeyFromLatLon(Latitude, Longitude); }
		}

		private string locationName;
		/// <summary>
		/// Write-once: a set only takes effect while the name is null or empty, and later
		/// assignments are silently dropped.
		/// </summary>
		public string LocationName
		{
			get
			{
				return this.locationName;
			}
			set
			{
				if(this.locationName == null || this.locationName == "")
				{
					this.locationName = value;
				}
			}
		}

		public string LatitudeAsString
		{
			// The decimal separator is the current culture's, and TrimEnd looks for that one.
			get { return TrimEnd(Latitude.ToString()); }
			set
			{
				try
				{
					this.Latitude = Convert.ToDouble(value);
				}
				catch (Exception)
				{
					//ignore, invalid format, leave it unchanged
				}
				
			}
		}
		public string LongitudeAsString
		{
			get { return TrimEnd(Longitude.ToString()); }
			set
			{
				try
				{
					this.Longitude = Convert.ToDouble(value);
				}
				catch (Exception)
				{
					//ignore, invalid format, leave it unchanged
				}
			}
		}

		private string TrimEnd(string toTrim)
		{
			// Searches for the current culture's separator, the same one that double.ToString used
			// to produce the text.
			int decimalIndex = toTrim.IndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, StringComparison.Ordinal);
			// Keeps at most five digits after the decimal point, e.g. "41.8781136" becomes
			// "41.87811". If there's no separator, IndexOf gives -1 and the cut falls at five
			// characters.
			int endIndex = (decimalIndex + 6 > toTrim.Length) ? toTrim.Length : decimalIndex + 6;
			return toTrim.Substring(0, endIndex);
		}

		public bool IsGoodPoint
		{
			get
			{
				// Only exact zero is tested, so a real fix on the equator or the prime meridian is
				// also reported as not good.
				return (Latitude != NullPosition && !(Longitude == NullPosition));
			}
		}

		public static string GenerateKeyFromLatLon(double latitude, double longitude)
		{
			// The int cast truncates toward zero, e.g. (41.9, -87.6) gives "[41][-87]", and both
			// -0.5 and 0.5 land in "[0]".
			return "[" + ((int) latitude).ToString() + "][" + ((int) longitude).ToString() + "]";
		}

		public static string GenerateKey(int latitude, int longitude)
		{
			// Same format as GenerateKeyFromLatLon, for callers that already hold whole-degree
			// values.
			return "[" + latitude.ToString() + "][" + longitude.ToString() + "]";
		}
	}
}
