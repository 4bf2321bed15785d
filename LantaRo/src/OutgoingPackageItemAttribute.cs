/*
 * Stores a package item attribute as a single invariant-culture string and turns it back into a
 * typed value using the data type of its template. Typed constructors and SetValue overloads
 * format int, double, bool and DateTime, or pass a string through. The generic SetValue routes by
 * type to those overloads. GetValue needs PackageItemAttributeTemplate loaded and reads Value back
 * only as the exact CLR type that matches the template's DataType.
 */
using WSGSharp;
using System;
using System.Globalization;

namespace LantaRo
{
    public class OutgoingPackageItemAttribute : BtsEntity
    {
        #region Relationship

        [RelatedClass("OPItem_PckgItemAttrs", "OPItem", Direction.Backward, false)]
        public OutgoingPackageItem OutgoingPackageItem { get; set; }

        [RelatedClass("PckgItemAttrTmpl_PckgItemAttrs", "PckgItemAttrTmpl", Direction.Backward, false)]
        public OutgoingPackageItemAttributeTemplate PackageItemAttributeTemplate { get; set; }

        #endregion

        /// <summary>
        /// Holds every kind of value as text, formatted by the SetValue overloads below.
        /// </summary>
        public virtual string Value { get; set; }

        #region Constructors

        public OutgoingPackageItemAttribute() { }

        public void SetValue(int value)
        {
            // Formatting here and parsing in GetValue both use the invariant culture, so text
            // written on one machine parses back the same on any other.
            Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public OutgoingPackageItemAttribute(int value)
        {
            SetValue(value);
        }

        public void SetValue(string value)
        {
            Value = value;
        }

        public OutgoingPackageItemAttribute(string value)
        {
            SetValue(value);
        }

        public void SetValue(double value)
        {
            // For example 1.5 is stored as "1.5" even where the current culture writes a comma.
            Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public OutgoingPackageItemAttribute(double value)
        {
            SetValue(value);
        }

        public void SetValue(bool value)
        {
            // Stored as "True" or "False", which Convert.ToBoolean accepts.
            Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public OutgoingPackageItemAttribute(bool value)
        {
            SetValue(value);
        }


        public void SetValue(DateTime value)
        {
            // Uses the invariant general date format, which GetValue parses with the same culture;
            // no time zone or offset is written.
            Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public OutgoingPackageItemAttribute(DateTime value)
        {
            SetValue(value);
        }


        public void SetValue<T>(T value)
        {
            // When T is object the runtime type decides, so SetValue<object>(5) stores "5". Any
            // other T is used as declared, so a nullable int or a long falls through to the
            // ArgumentException. With T object and a null value, GetType throws
            // NullReferenceException.
            var type = typeof(T);

            SetValue(type == typeof(object) ? value.GetType() : type, value);
        }

        void SetValue(Type type, object value)
        {
            if (type == typeof(string))
            {
                SetValue((string)value);
                return;
            }

            if (type == typeof(int))
            {
                SetValue((int)value);
                return;
            }

            if (type == typeof(double))
            {
                SetValue((double)value);
                return;
            }

            if (type == typeof(bool))
            {
                SetValue((bool)value);
                return;
            }

            if (type == typeof(DateTime))
            {
                SetValue((DateTime)value);
                return;
            }

            // Only string, int, double, bool and DateTime are handled.
            throw new ArgumentException();
        }


        /// <summary>
        /// Requested T must match the template's data type exactly, e.g. an Integer attribute read
        /// as double throws InvalidCastException.
        /// </summary>
        public virtual T GetValue<T>()
        {
            var type = typeof(T);
            
            // Check that we know the actual data type
            if (PackageItemAttributeTemplate == null || PackageItemAttributeTemplate.DataType == 0)
            {
                throw new Exception("Cant read attribute data type");
            }

            // Each case returns only when T matches the data type exactly. For example, an Integer
            // attribute with Value "42" read as int gives 42 through Convert.ToInt32. The cast
            // through object is needed because T is generic.
            switch (PackageItemAttributeTemplate.DataType)
            {
                case global::BRIRIBEX.Model.Enum.AttributeDataType.String:
                    return type == typeof(string)
                               ? (T)(object)Value
                               : throw new InvalidCastException();

                case global::BRIRIBEX.Model.Enum.AttributeDataType.Integer:
                    return type == typeof(int)
                               ? (T)(object)Convert.ToInt32(Value, CultureInfo.InvariantCulture)
                               : throw new InvalidCastException();

                case global::BRIRIBEX.Model.Enum.AttributeDataType.Double:
                    // Read as double, so it is subject to binary rounding.
                    return type == typeof(double)
                               ? (T)(object)Convert.ToDouble(Value, CultureInfo.InvariantCulture)
                               : throw new InvalidCastException();

                case global::BRIRIBEX.Model.Enum.AttributeDataType.Boolean:
                    return type == typeof(bool)
                               ? (T)(object)Convert.ToBoolean(Value, CultureInfo.InvariantCulture)
                               : throw new InvalidCastException();

                case global::BRIRIBEX.Model.Enum.AttributeDataType.DateTime:

                    return type == typeof(DateTime)
                               ? (T)(object)Convert.ToDateTime(Value, CultureInfo.InvariantCulture)
                               : throw new InvalidCastException();

                // A data type outside the five handled ones cannot be read at all.
                default:
                    throw new InvalidCastException();
            }
        }

        #endregion
    }
}
