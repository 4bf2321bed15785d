// Stands in for the geocoding service that the module's geo-location cmdlets call
// (GET <DALVERIO_GEOCODE_URL>?latlng=<lat>,<lng> or ?address=<text>, answered in XML). There is
// no gazetteer: a coordinate pair, given as latlng or as the address text, is answered with one
// result whose formatted address is that position in degrees, minutes and seconds; any other
// address has no results.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace Services
{
    public static class Geocoding
    {
        /// <summary>The route, after the host, of the stand-in's geocoding address.</summary>
        public const string Path = "/geocode/xml";

        public static HttpContent Answer(NameValueCollection query)
        {
            var pair = (query["latlng"] ?? query["address"] ?? "").Split(',');
            double lat = 0, lng = 0;
            bool found = pair.Length == 2
                && double.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) && Math.Abs(lat) <= 90
                && double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng) && Math.Abs(lng) <= 180;
            var response = new XElement("GeocodeResponse", new XElement("status", found ? "OK" : "ZERO_RESULTS"));
            if (found)
                response.Add(new XElement("result",
                    new XElement("formatted_address", Dms(lat, "N", "S") + " " + Dms(lng, "E", "W")),
                    new XElement("geometry", new XElement("location",
                        new XElement("lat", lat.ToString("R", CultureInfo.InvariantCulture)),
                        new XElement("lng", lng.ToString("R", CultureInfo.InvariantCulture))))));
            return new StringContent(response.ToString(), Encoding.UTF8, "application/xml");
        }

        /// <summary>51.5 → 51°30'00.0"N</summary>
        private static string Dms(double value, string positive, string negative)
        {
            var tenths = (long)Math.Round(Math.Abs(value) * 36000);
            return string.Format(CultureInfo.InvariantCulture, "{0}°{1:00}'{2:00.0}\"{3}", tenths / 36000, tenths / 600 % 60, tenths % 600 / 10.0, value < 0 ? negative : positive);
        }
    }
}
