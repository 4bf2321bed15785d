/*
 * Provides PowerShell cmdlets that resolve folder paths and project properties and that read or
 * write geospatial locations for folders and documents, plus a static GeoSpatial helper used by
 * all of them. The helper declares native entry points in PWSpatialWrapper.dll and two geocoding
 * lookups that send an HTTP GET and read an XML response. The Set cmdlets turn an address (via
 * GetLatLong), explicit coordinates, or WKT text into one native call per folder or document. The
 * Get cmdlets have a native call fill a StringBuilder with KML, GeoJSON or WKT. Results go to the
 * pipeline, and failures go to BPSUtilities.WriteLog rather than PowerShell error records.
 */
using System;
using System.Linq;
using System.Management.Automation;
using PWWrapper;
namespace DALVERIO
{
    /// <summary>
    /// Fills path, GUID, URN and, for rich projects, property values into each piped folder object
    /// in place, then emits those same objects.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWFolderPathAndProperties", DefaultParameterSetName = "InputFolder")]
    public class GetPWFolderPathAndProperties : PSCmdlet
    {
        /// <summary>
        /// Backing store for InputFolder; because the parameter is mandatory, the binder replaces
        /// this initial one-slot array before ProcessRecord runs.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];


        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolder
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        /// <summary>
        /// Runs once per pipeline input, so each call handles only the folders bound for that
        /// record and writes them out before the next record arrives.
        /// </summary>
        protected override void ProcessRecord()
        {

            switch (ParameterSetName)
            {
                case "InputFolder":
                    System.Collections.Generic.List<CommonTypes.ProjectWiseFolder> lst = new System.Collections.Generic.List<CommonTypes.ProjectWiseFolder>();

                    foreach (CommonTypes.ProjectWiseFolder folder in inputFolders)
                    {
                        // Every lookup below is keyed on folder.ProjectID alone; the other fields
                        // on the incoming object are overwritten, not read.
                        folder.FullPath = PWWrapper.GetProjectNamePath2(folder.ProjectID);
                        // OldFullPath is set to the path just read, so both fields hold the same
                        // value when the object leaves this cmdlet.
                        folder.OldFullPath = folder.FullPath;
                        folder.ProjectGUIDString = PWWrapper.GetProjectGuidStringFromId(folder.ProjectID);
                        // The Guid constructor throws on an empty string, so ProjectGUID is only
                        // set when a GUID string came back; a malformed non-empty string would
                        // throw FormatException out of ProcessRecord.
                        if (!string.IsNullOrEmpty(folder.ProjectGUIDString))
                            folder.ProjectGUID = new Guid(folder.ProjectGUIDString);
                        folder.ProjectURN = PWWrapper.GetProjectURL(folder.ProjectID);
                        // Project property values are fetched only for rich projects; other
                        // folders keep whatever ProjectProperties they arrived with.
                        if (folder.IsRichProject)
                        {
                            System.Collections.Generic.SortedList<string, string> pdefs = PWWrapper.GetProjectPropertyValuesInList(folder.ProjectID);
                            foreach (var kva in pdefs)
                            {
                                // The dictionary is created inside the loop, so an empty property
                                // list leaves ProjectProperties untouched, possibly null.
                                if (folder.ProjectProperties == null)
                                    folder.ProjectProperties = new System.Collections.Generic.Dictionary<string, string>();
                                // Existing keys are kept: if the piped object already carried a
                                // value for a key, the freshly read value for that key is dropped
                                // rather than replacing it.
                                if (!folder.ProjectProperties.ContainsKey(kva.Key))
                                    folder.ProjectProperties.Add(kva.Key, kva.Value);
                            }
                        }
                        lst.Add(folder);
                    }
                    // Passing true enumerates the array, so downstream commands receive each
                    // folder as a separate object rather than one array.
                    WriteObject(lst.ToArray(), true);

                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Static helpers shared by the cmdlets: native spatial calls that take numeric folder/document
    /// ids or a document GUID, and address-to-coordinate lookups over HTTP.
    /// </summary>
    public class GeoSpatial
    {
        /// <summary>
        /// Appended as the key query parameter on every request built by GetLatLong and GetAddress.
        /// </summary>
        private const string MAPS_KEY = "YOUR_GOOGLE_MAPS_API_KEY";
        // The geocoding service: the setting DALVERIO_GEOCODE_URL, else the Google Maps Geocoding API.
        private static string GeocodeUrl => System.Environment.GetEnvironmentVariable("DALVERIO_GEOCODE_URL") ?? "https://maps.googleapis.com/maps/api/geocode/xml";

        /// <summary>
        /// All imports use CharSet.Unicode, so strings and StringBuilder buffers cross as UTF-16,
        /// and a bool return is marshalled by default as a 4-byte Win32 BOOL where any nonzero
        /// value reads as true.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool AssignLocationToFolder(int iFolderId, double dLatitude, double dLongitude, double dSize);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool AssignPointToFolder(int iFolderId, double dLatitude, double dLongitude);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool AssignLocationToDocument(int iFolderId, int iDocumentId, double dLatitude, double dLongitude, double dSize);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool AssignPointToDocument(int iFolderId, int iDocumentId, double dLatitude, double dLongitude);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool CreateGeoLocationShapeFromWKT(string sWellKnownText, int iNumPoints, int iProjectId, int iDocumentId);

        /// <summary>
        /// The Get*WKT/KML/GeoJSON functions write into a caller-supplied StringBuilder; the
        /// cmdlets pass its Capacity as iSizeOfBuffer, so the size is counted in characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetProjectWKT(int lProjNo, System.Text.StringBuilder sbWKT, int iSizeOfBuffer);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetProjectKML(int lProjNo, System.Text.StringBuilder sbKML, int iSizeOfBuffer);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetProjectGeoJSON(int lProjNo, System.Text.StringBuilder sbGeoJSON, int iSizeOfBuffer);

        /// <summary>
        /// The document variants take the GUID by ref, which marshals a pointer to the 16-byte GUID
        /// struct instead of a numeric id.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetDocumentWKT(ref Guid pDocGuid, System.Text.StringBuilder sbWKT, int iSizeOfBuffer);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetDocumentKML(ref Guid pDocGuid, System.Text.StringBuilder sbKML, int iSizeOfBuffer);

        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetDocumentGeoJSON(ref Guid pDocGuid, System.Text.StringBuilder sbGeoJSON, int iSizeOfBuffer);


        [System.Runtime.InteropServices.DllImport("PWSpatialWrapper.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr AssignLocationToFolderReturnStatus(int iFolderId, double dLatitude, double dLongitude, double dSize);



        /// <summary>
        /// Forward geocoding: returns true only when the first result has both a lat and a lng node
        /// that parse as numbers, and otherwise returns false with any exception logged.
        /// </summary>
        public static bool GetLatLong(string sAddress, ref double dLat, ref double dLon)
        {
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    wc.Headers[System.Net.HttpRequestHeader.Accept] = "application/json";
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                    // The address is percent-encoded, so "10 Main St" travels as
                    // address=10%20Main%20St and characters such as & cannot break the query
                    // string.
                    var uri = string.Format("{2}?address={0}&key={1}", Uri.EscapeDataString(sAddress), MAPS_KEY, GeocodeUrl);

                    // DownloadString is blocking, so the cmdlet waits for the network round trip
                    // inside ProcessRecord.
                    string jsonResult = wc.DownloadString(uri);
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    // The body is loaded as XML; a body that is not well-formed XML throws
                    // XmlException, which the catch below turns into a false return.
                    xDoc.LoadXml(jsonResult);
                    
                    // SelectSingleNode returns the first match, so when the service returns
                    // several results only the first result's coordinates are used.
                    var xLat = xDoc.SelectSingleNode("GeocodeResponse/result/geometry/location/lat");
                    var xLon = xDoc.SelectSingleNode("GeocodeResponse/result/geometry/location/lng");
                    if (xLat != null)
                    {
                        double lat = -91;
                        // Invariant culture with NumberStyles.Float reads "51.5" or "-0.12" with a
                        // dot separator regardless of the session culture, and also accepts
                        // exponent notation.
                        if (double.TryParse(xLat.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lat))
                        {
                            // dLat is written before the longitude is checked, so a false return
                            // can still leave the caller's dLat changed while dLon keeps its old
                            // value.
                            dLat = lat;
                            if (xLon != null)
                            {
                                double lon = -181;
                                if (double.TryParse(xLon.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lon))
                                {
                                    dLon = lon;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the web request, XML load or XPath are logged and swallowed, so
                // callers only ever see a true/false result.
                BPSUtilities.WriteLog("Error: " + ex.Message);
                BPSUtilities.WriteLog(ex.StackTrace);
            }
            // Reached when a node is missing, a value fails to parse, or an exception was caught.
            return false;
        }

        /// <summary>
        /// Reverse geocoding: on success sets sAddress to the first result's formatted_address; on
        /// any failure returns false and leaves sAddress as passed in.
        /// </summary>
        public static bool GetAddress(double dLat, double dLon, ref string sAddress)
        {
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    wc.Headers[System.Net.HttpRequestHeader.Accept] = "application/json";
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                    // Invariant formatting keeps the dot separator, so 51.5 and -0.12 become
                    // latlng=51.5,-0.12 even where the culture uses commas, which would otherwise
                    // inject extra commas into the pair.
                    var uri = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{3}?latlng={0},{1}&key={2}", dLat, dLon, MAPS_KEY, GeocodeUrl);

                    string jsonResult = wc.DownloadString(uri);
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    xDoc.LoadXml(jsonResult);

                    // Only the first result's formatted text is taken; no other address parts are
                    // read.
                    var xAddress = xDoc.SelectSingleNode("GeocodeResponse/result/formatted_address");
                    if (xAddress != null)
                    {
                        sAddress = xAddress.InnerText;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error: " + ex.Message);
                BPSUtilities.WriteLog(ex.StackTrace);
            }
            return false;
        }
    }


    /// <summary>
    /// Looks up a street address for one coordinate pair and writes it to the pipeline as a string.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "AddressForLatitudeLongitude")]
    public class GetAddressForLatitudeLongitude : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public double Latitude { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public double Longitude { get; set; }

        protected override void ProcessRecord()
        {
            // Bounds are inclusive, so 90 and -180 pass while 90.1 is rejected; a rejected value
            // is only logged, with no error record and no output.
            if (Latitude > 90 || Latitude < -90)
            {
                BPSUtilities.WriteLog("Invalid Latitude. Must be in range of -90 to +90.");
                return;
            }
            if (Longitude > 180 || Longitude < -180)
            {
                BPSUtilities.WriteLog("Invalid Longitude. Must be in range of -180 to +180.");
                return;
            }

            string sAddress = string.Empty;

            if (GeoSpatial.GetAddress(Latitude, Longitude, ref sAddress))
            {
                WriteObject(sAddress);
            }
            else
            {
                // The failure message goes to the host console, not the pipeline, so a caller
                // capturing output sees nothing for an unresolved pair.
                Console.Write("Could not resolve address for given Latitude, Longitude pair.");
            }
        }

    }

    /// <summary>
    /// Attaches a location to folders, as a point, a square box around a coordinate, or a WKT
    /// shape, chosen per call from the parameters.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "PWFolderGeoSpatialLocation", DefaultParameterSetName = "InputFolders")]
    public class SetPWFolderGeoSpatialLocation : PSCmdlet
    {
        private CommonTypes.ProjectWiseFolder[] inputFolders;
        /// <summary>
        /// Default box size is 1/36000 of a degree, which is 0.1 arc-second since a degree holds
        /// 3600 arc-seconds; ProcessRecord raises any smaller value to this floor, so 0 or a
        /// negative becomes 1/36000 while 0.5 is kept.
        /// </summary>
        private double dSizeOfBoxInDegrees = 1.0 / 36000.0;

        /// <summary>
        /// Not mandatory, so the cmdlet can also run from FolderPath alone; piped folders take
        /// precedence over FolderPath when both are given.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolders", Position = 0,
                Mandatory = false, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        /// <summary>
        /// Resolved to a numeric folder id only when no piped folders are bound.
        /// </summary>
        [Parameter(Position = 1)]
        public string FolderPath { get; set; }

        /// <summary>
        /// Latitude and Longitude are ignored for WKT input and overwritten when Address geocodes
        /// successfully.
        /// </summary>
        [Parameter(Position = 2)]
        public double Latitude { get; set; }

        [Parameter(Position = 3)]
        public double Longitude { get; set; }

        [Parameter(Position = 4)]
        public double SizeOfBoxInDegrees
        {
            get
            {
                return dSizeOfBoxInDegrees;
            }
            set
            {
                dSizeOfBoxInDegrees = value;
            }
        }

        /// <summary>
        /// When set, a single point is stored and SizeOfBoxInDegrees is not used.
        /// </summary>
        [Parameter(Position = 5)]
        public SwitchParameter Point { get; set; }

        [Parameter(Position = 6)]
        public string Address { get; set; }

        /// <summary>
        /// Passed unchanged to the native WKT call; it only takes effect when Address is empty.
        /// </summary>
        [Parameter(Position = 7)]
        public string WKT { get; set; }

        /// <summary>
        /// Chooses the input source in a fixed order: Address first, then WKT, then plain
        /// coordinates; only plain coordinates are range-checked.
        /// </summary>
        protected override void ProcessRecord()
        {
            bool bIsWKT = false;
            // When both Address and WKT are supplied, the Address branch runs and bIsWKT stays
            // false, so the WKT text is ignored.
            if (string.IsNullOrEmpty(Address) && string.IsNullOrEmpty(WKT))
            {
                if (Latitude > 90 || Latitude < -90)
                {
                    BPSUtilities.WriteLog("Invalid Latitude. Must be in range of -90 to +90.");
                    return;
                }
                if (Longitude > 180 || Longitude < -180)
                {
                    BPSUtilities.WriteLog("Invalid Longitude. Must be in range of -180 to +180.");
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(Address))
            {
                double dLat = 0;
                double dLon = 0;
                // A failed lookup ends this record before any folder is touched.
                if (GeoSpatial.GetLatLong(Address, ref dLat, ref dLon))
                {
                    Latitude = dLat;
                    Longitude = dLon;
                    BPSUtilities.WriteLog("Address '{0}' evaluated to Latitude: {1}, Longitude: {2}", Address, dLat, dLon);
                }
                else
                {
                    BPSUtilities.WriteLog("Could not evaluate address: '{0}'", Address);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(WKT))
            {
                bIsWKT = true;
            }
            // constrain the size now
            dSizeOfBoxInDegrees = Math.Max(dSizeOfBoxInDegrees, 1.0 / 36000.0);


            // DefaultParameterSetName means the set name is "InputFolders" even when only
            // FolderPath was given, so the null check is what routes that case to the path branch;
            // with neither input, nothing is done and nothing is logged.
            if (ParameterSetName == "InputFolders" && inputFolders != null)
            {
                foreach (CommonTypes.ProjectWiseFolder folder in inputFolders)
                {
                    if (bIsWKT)
                    {
                        // For folders the WKT call gets 0 for the point count and 0 for the
                        // document id, with the folder's ProjectID as the project argument.
                        if (GeoSpatial.CreateGeoLocationShapeFromWKT(WKT, 0, folder.ProjectID, 0))
                        {
                            BPSUtilities.WriteLog("Added point location to folder '{0}'", PWWrapper.GetProjectNamePath2(folder.ProjectID));
                        }
                        else
                        {
                            BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", PWWrapper.GetProjectNamePath2(folder.ProjectID), PWWrapper.aaApi_GetLastErrorId());
                        }
                    }
                    else
                    {
                        // Point stores just the coordinate; otherwise a box of SizeOfBoxInDegrees
                        // is stored around it.
                        if (Point)
                        {
                            if (GeoSpatial.AssignPointToFolder(folder.ProjectID, Latitude, Longitude))
                            {
                                BPSUtilities.WriteLog("Added location to folder '{0}'", PWWrapper.GetProjectNamePath2(folder.ProjectID));
                            }
                            else
                            {
                                BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", PWWrapper.GetProjectNamePath2(folder.ProjectID), PWWrapper.aaApi_GetLastErrorId());
                            }
                        }
                        else
                        {
                            if (GeoSpatial.AssignLocationToFolder(folder.ProjectID, Latitude, Longitude, SizeOfBoxInDegrees))
                            {
                                BPSUtilities.WriteLog("Added location to folder '{0}'", PWWrapper.GetProjectNamePath2(folder.ProjectID));
                            }
                            else
                            {
                                BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", PWWrapper.GetProjectNamePath2(folder.ProjectID), PWWrapper.aaApi_GetLastErrorId());
                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(FolderPath))
            {

                // A result of zero or below is treated as a missing folder and only logged.
                int iFldNo = PWWrapper.GetProjectNoFromPath(this.FolderPath);
                if (iFldNo > 0)
                {
                    if (bIsWKT)
                    {
                        if (GeoSpatial.CreateGeoLocationShapeFromWKT(WKT, 0, iFldNo, 0))
                        {
                            BPSUtilities.WriteLog("Added point location to folder '{0}'", PWWrapper.GetProjectNamePath2(iFldNo));
                        }
                        else
                        {
                            BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", PWWrapper.GetProjectNamePath2(iFldNo), PWWrapper.aaApi_GetLastErrorId());
                        }
                    }
                    else
                    {
                        // Success and failure messages here echo FolderPath as typed rather than
                        // re-reading the folder's path.
                        if (Point)
                        {
                            if (GeoSpatial.AssignPointToFolder(iFldNo, Latitude, Longitude))
                            {
                                BPSUtilities.WriteLog("Added location to folder '{0}'", FolderPath);
                            }
                            else
                            {
                                BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", FolderPath, PWWrapper.aaApi_GetLastErrorId());
                            }
                        }
                        else
                        {
                            if (GeoSpatial.AssignLocationToFolder(iFldNo, Latitude, Longitude, SizeOfBoxInDegrees))
                            {
                                BPSUtilities.WriteLog("Added location to folder '{0}'", FolderPath);
                            }
                            else
                            {
                                BPSUtilities.WriteLog("Error adding location to folder '{0}'. Error: {1}", FolderPath, PWWrapper.aaApi_GetLastErrorId());
                            }
                        }
                    }
                }
                else
                {
                    BPSUtilities.WriteLog("Folder Path '{0}' not found", FolderPath);
                }
            }


        }

    }


    /// <summary>
    /// Attaches a location to each piped document, using the same Address/WKT/coordinate rules as
    /// the folder cmdlet, then passes the documents on down the pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "PWDocumentGeoSpatialLocation", DefaultParameterSetName = "InputDocuments")]
    public class SetPWDocumentGeoSpatialLocation : PSCmdlet
    {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        /// <summary>
        /// Same 0.1 arc-second floor as the folder cmdlet; ProcessRecord raises smaller values to
        /// it.
        /// </summary>
        private double dSizeOfBoxInDegrees = 1.0 / 36000.0;

        /// <summary>
        /// Mandatory pipeline input; each document is addressed by its ProjectID and DocumentID
        /// pair.
        /// </summary>
        [Parameter(ParameterSetName = "InputDocuments", Position = 0,
                Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocuments
        {
            get
            {
                return inputDocuments;
            }
            set
            {
                inputDocuments = value;
            }
        }

        [Parameter(Position = 1)]
        public double Latitude { get; set; }

        [Parameter(Position = 2)]
        public double Longitude { get; set; }

        [Parameter(Position = 3)]
        public double SizeOfBoxInDegrees
        {
            get
            {
                return dSizeOfBoxInDegrees;
            }
            set
            {
                dSizeOfBoxInDegrees = value;
            }
        }

        [Parameter(Position = 4)]
        public SwitchParameter Point { get; set; }

        [Parameter(Position = 5)]
        public string Address { get; set; }

        [Parameter(Position = 6)]
        public string WKT { get; set; }

        /// <summary>
        /// Input precedence and validation match the folder version: Address over WKT, coordinates
        /// range-checked only when neither is given, and a failed geocode aborts the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            bool bIsWKT = false;
            if (string.IsNullOrEmpty(Address) && string.IsNullOrEmpty(WKT))
            {
                if (Latitude > 90 || Latitude < -90)
                {
                    BPSUtilities.WriteLog("Invalid Latitude. Must be in range of -90 to +90.");
                    return;
                }
                if (Longitude > 180 || Longitude < -180)
                {
                    BPSUtilities.WriteLog("Invalid Longitude. Must be in range of -180 to +180.");
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(Address))
            {
                double dLat = 0;
                double dLon = 0;
                if (GeoSpatial.GetLatLong(Address, ref dLat, ref dLon))
                {
                    Latitude = dLat;
                    Longitude = dLon;
                    BPSUtilities.WriteLog("Address '{0}' evaluated to Latitude: {1}, Longitude: {2}", Address, dLat, dLon);
                }
                else
                {
                    BPSUtilities.WriteLog("Could not evaluate address: '{0}'", Address);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(WKT))
            {
                bIsWKT = true;
            }
            // constrain the size now
            dSizeOfBoxInDegrees = Math.Max(dSizeOfBoxInDegrees, 1.0 / 36000.0);


            // Only the InputDocuments set exists on this cmdlet, so the switch always takes the
            // first case.
            switch (ParameterSetName)
            {
                case "InputDocuments":
                    if (inputDocuments != null)
                    {
                        foreach (CommonTypes.ProjectWiseDocument document in inputDocuments)
                        {
                            if (bIsWKT)
                            {
                                // Unlike the folder case, the document's own DocumentID is passed
                                // so the WKT shape attaches to the document rather than its
                                // folder.
                                if (GeoSpatial.CreateGeoLocationShapeFromWKT(WKT, 0, document.ProjectID, document.DocumentID))
                                {
                                    BPSUtilities.WriteLog("Added point location to document '{0}'", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID));
                                }
                                else
                                {
                                    BPSUtilities.WriteLog("Error adding point location to document '{0}'. Error: {1}", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID), PWWrapper.aaApi_GetLastErrorId());
                                }
                            }
                            else
                            {

                                if (Point)
                                {
                                    // Point mode stores only the coordinate; SizeOfBoxInDegrees is
                                    // read only in the box branch below.
                                    if (GeoSpatial.AssignPointToDocument(document.ProjectID, document.DocumentID, Latitude, Longitude))
                                    {
                                        BPSUtilities.WriteLog("Added point location to document '{0}'", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID));
                                    }
                                    else
                                    {
                                        BPSUtilities.WriteLog("Error adding point location to document '{0}'. Error: {1}", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID), PWWrapper.aaApi_GetLastErrorId());
                                    }
                                }
                                else
                                {
                                    if (GeoSpatial.AssignLocationToDocument(document.ProjectID, document.DocumentID, Latitude, Longitude, SizeOfBoxInDegrees))
                                    {
                                        BPSUtilities.WriteLog("Added location to document '{0}'", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID));
                                    }
                                    else
                                    {
                                        BPSUtilities.WriteLog("Error adding location to document '{0}'. Error: {1}", PWWrapper.GetDocumentNamePath(document.ProjectID, document.DocumentID), PWWrapper.aaApi_GetLastErrorId());
                                    }
                                }
                                
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // All input documents are emitted, one by one, whether or not their update succeeded;
            // this method does not modify the objects.
            WriteObject(inputDocuments.ToArray(), true);

        }

    }


    /// <summary>
    /// Reads a folder's stored location as text and writes one string per folder to the pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWFolderGeoSpatialLocation", DefaultParameterSetName = "InputFolders")]
    public class GetPWFolderGeoSpatialLocation : PSCmdlet
    {
        private CommonTypes.ProjectWiseFolder[] inputFolders;

        [Parameter(ParameterSetName = "InputFolders", Position = 0,
                Mandatory = false, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        /// <summary>
        /// Used only when no folders are piped; resolved to a numeric id as in the Set cmdlet.
        /// </summary>
        [Parameter(Position = 1)]
        public string FolderPath { get; set; }

        /// <summary>
        /// GetKML is tried before GetGeoJSON, so with both switches set the output is KML whenever
        /// that call succeeds.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter GetKML { get; set; }

        [Parameter(Position = 3)]
        public SwitchParameter GetGeoJSON { get; set; }

        protected override void ProcessRecord()
        {

            // Same routing as the Set cmdlet: piped folders win, otherwise FolderPath; with
            // neither, nothing is emitted.
            if (ParameterSetName == "InputFolders" && inputFolders != null)
            {
                foreach (CommonTypes.ProjectWiseFolder folder in inputFolders)
                {
                    // A fresh 1024-character buffer per folder; its Capacity is passed as the size
                    // the native call may fill.
                    System.Text.StringBuilder resultSB = new System.Text.StringBuilder(1024);
                    // The checks fall through: if the KML call fails, GeoJSON is tried only when
                    // requested, and then WKT is always tried, so a failed KML request can still
                    // emit WKT text.
                    if (GetKML && GeoSpatial.GetProjectKML(folder.ProjectID, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else if (GetGeoJSON && GeoSpatial.GetProjectGeoJSON(folder.ProjectID, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else if (GeoSpatial.GetProjectWKT(folder.ProjectID, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else
                    {
                        // Logged only when every attempted format failed; no object is written for
                        // that folder.
                        BPSUtilities.WriteLog("Error reading location of folder '{0}'. Error: {1}", PWWrapper.GetProjectNamePath2(folder.ProjectID), PWWrapper.aaApi_GetLastErrorId());
                    }
                }
            }
            else if (!string.IsNullOrEmpty(FolderPath))
            {
                
                // A result of zero or below means the path did not resolve and is reported as not
                // found.
                int iFldNo = PWWrapper.GetProjectNoFromPath(this.FolderPath);
                if (iFldNo > 0)
                {
                    System.Text.StringBuilder resultSB = new System.Text.StringBuilder(1024);
                    if (GetKML && GeoSpatial.GetProjectKML(iFldNo, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else if (GetGeoJSON && GeoSpatial.GetProjectGeoJSON(iFldNo, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else if (GeoSpatial.GetProjectWKT(iFldNo, resultSB, resultSB.Capacity))
                    {
                        WriteObject(resultSB.ToString());
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Error reading location of folder '{0}'. Error: {1}", FolderPath, PWWrapper.aaApi_GetLastErrorId());
                    }
                }
                else
                {
                    BPSUtilities.WriteLog("Folder Path '{0}' not found", FolderPath);
                }
            }


        }

    }

    /// <summary>
    /// Reads each piped document's stored location by its GUID and writes one string per document.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWDocumentGeoSpatialLocation", DefaultParameterSetName = "InputDocuments")]
    public class GetPWDocumentGeoSpatialLocation : PSCmdlet
    {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocuments", Position = 0,
            Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocuments
        {
            get
            {
                return inputDocuments;
            }
            set
            {
                inputDocuments = value;
            }
        }

        /// <summary>
        /// With both switches set, KML is tried first and wins when that call succeeds.
        /// </summary>
        [Parameter(Position = 1)]
        public SwitchParameter GetKML { get; set; }

        [Parameter(Position = 2)]
        public SwitchParameter GetGeoJSON { get; set; }

        protected override void ProcessRecord()
        {
            // Collects the bound documents so an empty input can be reported once before any
            // native call is made.
            System.Collections.Generic.List<CommonTypes.ProjectWiseDocument> docs = new System.Collections.Generic.List<CommonTypes.ProjectWiseDocument>();

            switch (ParameterSetName)
            {
                case "InputDocuments":
                    docs.AddRange(InputDocuments);
                    
                    break;
                default:
                    // Any other set name stops the command with a terminating error instead of
                    // returning silently.
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                    break;
            }

            // An empty bound array lands here; the message goes to the log and nothing is written
            // to the pipeline.
            if (docs.Count == 0)
            {
                BPSUtilities.WriteLog("No documents passed.");
                return;
            }

            foreach (CommonTypes.ProjectWiseDocument doc in docs)
            {
                // Copied to a local because a property cannot be passed by ref to the native call.
                Guid docGuid = doc.DocumentGUID;
                // Document buffers are 2048 characters, twice the folder buffer size, and the
                // Capacity again bounds what the native call may write.
                System.Text.StringBuilder resultSB = new System.Text.StringBuilder(2048);
                // Same fallback chain as for folders: KML, then GeoJSON when requested, then WKT
                // as the default.
                if (GetKML && GeoSpatial.GetDocumentKML(ref docGuid, resultSB, resultSB.Capacity))
                {
                    WriteObject(resultSB.ToString());
                }
                else if (GetGeoJSON && GeoSpatial.GetDocumentGeoJSON(ref docGuid, resultSB, resultSB.Capacity))
                {
                    WriteObject(resultSB.ToString());
                }
                else if (GeoSpatial.GetDocumentWKT(ref docGuid, resultSB, resultSB.Capacity))
                {
                    WriteObject(resultSB.ToString());
                }
                else
                {
                    // The document name is looked up from the GUID here, since the numeric ids are
                    // not used on this path.
                    BPSUtilities.WriteLog("Error reading location of document '{0}'. Error: {1}", PWWrapper.GetDocumentNamePath(docGuid), PWWrapper.aaApi_GetLastErrorId());
                }
                
            }

        }

    }
}
