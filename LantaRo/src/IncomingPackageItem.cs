/*
 * Models an item in an incoming package, linked to its folder, file, package and recipients'
 * responses, plus item attribute values read from JSON with short keys. GetValue turns an
 * attribute's stored string into a typed value. It chooses the conversion from DataType and
 * rejects any requested type that does not match.
 */
using System;
using System.Globalization;
using WSGSharp;
using Newtonsoft.Json;

namespace LantaRo
{
    public class IncomingPackageItem : PackageItem
    {
        [RelatedClass("IPFld_IPItems", "IPFld", Direction.Backward, false)]
        public IncomingPackageFolder Folder { get; set; }

        [RelatedClass("File_IPItem", "File", Direction.Backward, false)]
        public File File { get; set; }

        [RelatedClass("IPItem_IPItemResps", "IPItemResp", Direction.Forward, false)]
        public IncomingPackageItemResponse[] Responses { get; set; }

        [RelatedClass("IP_IPItems", "IP", Direction.Backward, false)]
        public IncomingPackage Package { get; set; }

        /// <summary>
        /// Carries no RelatedClass attribute, unlike the item's other navigation properties.
        /// </summary>
        public IncomingPackageItemAttribute[] ItemAttributes { get; set; }
    }

    public class IncomingPackageItemClass : GetClass<IncomingPackageItem>
    {
        public IncomingPackageItemClass(Client client, string className) : base(client, className) { }
    }

    public class IncomingPackageItemAttribute
    {
        [JsonProperty("s")]
        public int SequenceNumber { get; set; }

        [JsonProperty("d")]
        public BRIRIBEX.Model.Enum.AttributeDataType DataType { get; set; }

        [JsonProperty("v")]
        public string Value { get; set; }

        /// <summary>
        /// T must match DataType exactly: string for String, int for Integer, double for Double,
        /// bool for Boolean, DateTime for DateTime. Any other T throws InvalidCastException, so it
        /// cannot be widened, for example long for Integer.
        /// </summary>
        public T GetValue<T>()
        {
            var type = typeof(T);
            // 0 is the enum's default, which DataType keeps when no d value was set. This case
            // throws a plain Exception rather than InvalidCastException.
            if (DataType == 0)
                throw new Exception("Cant read attribute data type");
            if (DataType == BRIRIBEX.Model.Enum.AttributeDataType.String)
            {
                if (type != typeof(string))
                    throw new InvalidCastException();
                else
                    return (T)(object)this.Value;
            }
            else if (DataType == BRIRIBEX.Model.Enum.AttributeDataType.Integer)
            {
                if (type != typeof(int))
                    throw new InvalidCastException();
                else
                    return (T)(object)Convert.ToInt32(this.Value, CultureInfo.InvariantCulture);
            }
            else if (DataType == BRIRIBEX.Model.Enum.AttributeDataType.Double)
            {
                if (type != typeof(double))
                    throw new InvalidCastException();
                else
                    return (T)(object)Convert.ToDouble(this.Value, CultureInfo.InvariantCulture);
            }
            else if (DataType == BRIRIBEX.Model.Enum.AttributeDataType.Boolean)
            {
                if (type != typeof(bool))
                    throw new InvalidCastException();
                else
                    return (T)(object)Convert.ToBoolean(this.Value, CultureInfo.InvariantCulture);
            }
            else if (DataType == BRIRIBEX.Model.Enum.AttributeDataType.DateTime)
            {
                if (type != typeof(DateTime))
                    throw new InvalidCastException();
                else
                    return (T)(object)Convert.ToDateTime(this.Value, CultureInfo.InvariantCulture);
            }
            // Reached for any DataType not handled above.
            throw new InvalidCastException();
        }
    }
}
