/*
 * Turns an external recipient's name, surname, email, company and package id into a JSON string
 * and back again. GetObject returns an empty recipient for null or empty text.
 */
using System;
using Newtonsoft.Json;

namespace Bentley.Bts.ServiceProvider._1v0.OperationsModel
{
    public class ExternalRecipientInfo
    {
        public string Name;
        public string Surname;
        public string Email;
        public string Company;
        public string PackageId;
        [JsonIgnore]
        public string FullName
        {
            // Null parts format as empty text, so a null Surname leaves a trailing space, for
            // example Name "Ann" gives "Ann ".
            get { return string.Format("{0} {1}", Name, Surname); }
        }
        public static string GetString(string name, string surname, string email, string company = null, string packageId = null)
        {
            return JsonConvert.SerializeObject(new ExternalRecipientInfo { Name = name, Surname = surname, Email = email, Company = company, PackageId = packageId });
        }

        public static ExternalRecipientInfo GetObject(string info)
        {
            if (string.IsNullOrEmpty(info))
                return new ExternalRecipientInfo();

            try
            {
                return JsonConvert.DeserializeObject<ExternalRecipientInfo>(info);
            }
            catch (Exception)
            {
                // Text that fails to deserialize, such as a bare address, is kept whole as the
                // email, so the caller still gets a recipient.
                return new ExternalRecipientInfo {Email = info};
            }
        }
    }
}
