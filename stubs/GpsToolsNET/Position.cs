// Stand-in for the vendor's GpsToolsNET library: a fix and its position. Distance and Bearing
// use Vincenty's inverse formula on the WGS-84 ellipsoid, whatever Datum says.
using System;
using PrireTo.Gps.Common;

namespace GpsToolsNET
{
	public enum DistanceMethod
	{
		Percise
	}

	public class GpsFix
	{
		public Position Position { get; set; }
		public DateTime UTC { get; set; }
	}

	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public GpsWayPoint.Grid Grid { get; set; }
		public GpsWayPoint.Datum Datum { get; set; }

		/// <summary>
		/// Metres to the other position.
		/// </summary>
		public double Distance(Position to, DistanceMethod method)
		{
			return Inverse(to)[0];
		}

		/// <summary>
		/// Initial bearing to the other position in degrees, from 0 to 360.
		/// </summary>
		public double Bearing(Position to, DistanceMethod method)
		{
			return Inverse(to)[1];
		}

		private double[] Inverse(Position to)
		{
			const double a = 6378137.0, f = 1 / 298.257223563, b = a * (1 - f);
			double L = (to.Longitude - Longitude) * Math.PI / 180;
			double U1 = Math.Atan((1 - f) * Math.Tan(Latitude * Math.PI / 180));
			double U2 = Math.Atan((1 - f) * Math.Tan(to.Latitude * Math.PI / 180));
			double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1), sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);
			double lambda = L, previous, sinLambda, cosLambda, sinSigma, cosSigma, sigma, cosSqAlpha, cos2SigmaM;
			int iterations = 0;
			do
			{
				sinLambda = Math.Sin(lambda);
				cosLambda = Math.Cos(lambda);
				sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinLambda, 2) + Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, 2));
				if (sinSigma == 0)
				{
					return new double[] { 0, 0 };
				}
				cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
				sigma = Math.Atan2(sinSigma, cosSigma);
				double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
				cosSqAlpha = 1 - sinAlpha * sinAlpha;
				cos2SigmaM = (cosSqAlpha == 0) ? 0 : cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha;
				double C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
				previous = lambda;
				lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
			}
			while (Math.Abs(lambda - previous) > 1e-12 && ++iterations < 200);

			double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
			double A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
			double B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
			double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
				- B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
			double bearing = Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda) * 180 / Math.PI;
			return new double[] { b * A * (sigma - deltaSigma), (bearing + 360) % 360 };
		}
	}
}
