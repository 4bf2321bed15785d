/*
 * Holds per-project storage settings that round-trip as JSON, namely path fields and subfolder
 * patterns. GetString serializes an instance. GetObject parses a string and falls back to a fresh
 * default instance on empty input or any parse failure. The four folder properties are marked
 * JsonIgnore and are computed from the stored paths each time they are read.
 */
using System;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
namespace LantaRo
{
	public class PWDataStorage
	{
		public string projectForResponsesPath;
		public SubfoldersPattern subfoldersTr;
		public string projectForDocumentsPath;
		public string submittalsResponsesStatusCol;
		public string projectForRFIDocumentsPath;
		public SubfoldersPattern subfoldersIncRFI;
		public string projectForRFIResponsesPath;
		public SubfoldersPattern subfoldersOutRFI;

		[JsonIgnore]public const string ATTRIBUTE_NAME = "PW_PROJ_STORAGE";       
        [JsonIgnore]public string TrFolder
        {
            get
            {
                // With no path set this returns the default folder, which ends in a backslash;
                // with "Resp" it returns "\Resp" with no trailing backslash. The other folder
                // properties below follow the same pattern.
                if (String.IsNullOrEmpty(projectForResponsesPath))
                    return @"\Transmittal responses\"; 
                return String.Format(@"\{0}", projectForResponsesPath);
            }
        }

        [JsonIgnore] public string SbFolder
        {
            get
            {
                if (String.IsNullOrEmpty(projectForDocumentsPath))
                    return @"\Submittal documents\";
                return String.Format(@"\{0}", projectForDocumentsPath);
            }
        }

        [JsonIgnore]public string OutRFIFolder {
            get
            {
                if (String.IsNullOrEmpty(projectForRFIResponsesPath))
                    return @"\Outgoing RFI responses\";
                return String.Format(@"\{0}", projectForRFIResponsesPath);
            }
        }
        [JsonIgnore]public string IncRFIFolder {
            get
            {
                if (String.IsNullOrEmpty(projectForRFIDocumentsPath))
                    return @"\Incoming RFI documents\";
                return String.Format(@"\{0}", projectForRFIDocumentsPath);
            }
        }
        /// <summary>
        /// Defaults to CompanyName, and that value stays when the JSON has no subfoldersSb entry.
        /// The other pattern fields default to the enum's zero value.
        /// </summary>
        public SubfoldersPattern subfoldersSb = SubfoldersPattern.CompanyName;
  
        /// <summary>
        /// Public fields are written; the JsonIgnore folder properties are not.
        /// </summary>
        public static string GetString(PWDataStorage obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static PWDataStorage GetObject(string info)
        {
            if (String.IsNullOrEmpty(info))
                return new PWDataStorage();

            // The JSON text "null" deserializes to null, so this path can return null rather than
            // a default object.
            try
            {
                return JsonConvert.DeserializeObject<PWDataStorage>(info);
            }
            catch (Exception)
            {
                return new PWDataStorage();
            }
        }
    }

}
