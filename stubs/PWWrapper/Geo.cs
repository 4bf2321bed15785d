// Stand-in for the spatial client library (PWSpatialWrapper.dll; its exports are in Exports.cs):
// the location of a folder or a document is a row of dms_geoloc holding its shape as well-known
// text (POINT, LINESTRING or POLYGON, x = longitude, y = latitude). A box is the square of the
// given size in degrees centred on the latitude and longitude. The location is read back as WKT,
// KML or GeoJSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        private static string Coordinate(double value)
        {
            return Math.Round(value, 9).ToString("R", CultureInfo.InvariantCulture);
        }

        public static string PointWkt(double latitude, double longitude)
        {
            return string.Format("POINT ({0} {1})", Coordinate(longitude), Coordinate(latitude));
        }

        public static string BoxWkt(double latitude, double longitude, double size)
        {
            string w = Coordinate(longitude - size / 2), e = Coordinate(longitude + size / 2), s = Coordinate(latitude - size / 2), n = Coordinate(latitude + size / 2);
            return string.Format("POLYGON (({0} {2}, {1} {2}, {1} {3}, {0} {3}, {0} {2}))", w, e, s, n);
        }

        /// <summary>The kind and the rings (lists of x y) of a shape; null when the text is not a point, line or polygon.</summary>
        private static Tuple<string, List<double[][]>> ParseWkt(string wkt)
        {
            Match shape = Regex.Match(wkt ?? "", @"^\s*(POINT|LINESTRING|POLYGON)\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!shape.Success)
                return null;
            try
            {
                List<double[][]> rings = Regex.Matches("(" + shape.Groups[2].Value + ")", @"\(([^()]*)\)").Select(ring => ring.Groups[1].Value.Split(',')
                    .Select(point => point.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray()).ToArray()).ToList();
                string kind = shape.Groups[1].Value.ToUpperInvariant();
                bool valid = rings.Count > 0 && rings.All(r => r.All(p => p.Length == 2)) && (kind == "POLYGON" || rings.Count == 1) && (kind != "POINT" || rings[0].Length == 1);
                return valid ? Tuple.Create(kind, rings) : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Keeps the shape as the location of a folder (documentId 0) or of a document.</summary>
        public static bool AssignLocation(int projectId, int documentId, string wkt)
        {
            Tuple<string, List<double[][]>> shape = ParseWkt(wkt);
            if (Db == null)
                return false;
            if (shape == null)
                return SetError(ERR_INVALID, "Not a point, line or polygon: " + wkt);
            if (documentId == 0 ? !ProjectExists(projectId) : DocumentRow(projectId, documentId) == null)
                return false;
            Execute(Db, "delete from dms_geoloc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId);
            Execute(Db, "insert into dms_geoloc (o_projectno, o_itemno, o_wkt) values (@p0, @p1, @p2)", projectId, documentId, wkt.Trim());
            return Ok();
        }

        public static string DocumentLocation(Guid documentGuid, string format)
        {
            System.Data.DataRow document = Db == null ? null : DocumentRow(documentGuid);
            return document == null ? null : Location(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_itemno"]), format);
        }

        /// <summary>The location of a folder (documentId 0) or a document as WKT, KML or GeoJSON; null when it has none.</summary>
        public static string Location(int projectId, int documentId, string format)
        {
            string wkt = Convert.ToString(Scalar("select o_wkt from dms_geoloc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId));
            if (string.IsNullOrEmpty(wkt))
            {
                SetError(ERR_NOT_FOUND, "No location.");
                return null;
            }
            Tuple<string, List<double[][]>> shape = ParseWkt(wkt);
            Func<double[], string> kml = p => Coordinate(p[0]) + "," + Coordinate(p[1]);
            Func<double[], string> json = p => "[" + Coordinate(p[0]) + "," + Coordinate(p[1]) + "]";
            Func<double[][], string> jsonList = r => "[" + string.Join(",", r.Select(json)) + "]";
            switch (format + " " + shape.Item1)
            {
                case "KML POINT":
                    return "<Point><coordinates>" + kml(shape.Item2[0][0]) + "</coordinates></Point>";
                case "KML LINESTRING":
                    return "<LineString><coordinates>" + string.Join(" ", shape.Item2[0].Select(kml)) + "</coordinates></LineString>";
                case "KML POLYGON":
                    return "<Polygon>" + string.Join("", shape.Item2.Select((r, i) => string.Format("<{0}><LinearRing><coordinates>{1}</coordinates></LinearRing></{0}>",
                        i == 0 ? "outerBoundaryIs" : "innerBoundaryIs", string.Join(" ", r.Select(kml))))) + "</Polygon>";
                case "GeoJSON POINT":
                    return "{\"type\":\"Point\",\"coordinates\":" + json(shape.Item2[0][0]) + "}";
                case "GeoJSON LINESTRING":
                    return "{\"type\":\"LineString\",\"coordinates\":" + jsonList(shape.Item2[0]) + "}";
                case "GeoJSON POLYGON":
                    return "{\"type\":\"Polygon\",\"coordinates\":[" + string.Join(",", shape.Item2.Select(jsonList)) + "]}";
                default:
                    return wkt;
            }
        }
    }
}
