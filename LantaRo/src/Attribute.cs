using System;
using System.Globalization;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    /// <summary>
    /// A named value stored as text together with its type, so it can be read back only as the type
    /// it was stored with.
    /// </summary>
    public class Attribute : BtsEntity
    {
        public virtual string Name { get; set; }

        public virtual AttributeDataType DataType { get; set; }

        public virtual string Value { get; set; }

        public Attribute() { }

        #region Implicit constructors

        /// <summary>
        /// Invariant culture keeps the stored text independent of the machine's locale, and
        /// GetValue parses it the same way.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value.ToString(CultureInfo.InvariantCulture);
            DataType = AttributeDataType.Integer;
        }
        /// <summary>
        /// Create new Attribute with the integer value
        /// </summary>
        /// <param name="value">The Integer value</param>
        public Attribute(int value)
        {
            SetValue(value);
        }

        /// <summary>
        /// A null string is stored as is and still marks the type as String.
        /// </summary>
        public void SetValue(string value)
        {
            Value = value;
            DataType = AttributeDataType.String;
        }
        /// <summary>
        /// Create an Attribute with the specified value
        /// </summary>
        /// <param name="value">The value</param>
        public Attribute(string value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Round trip example: 1.5 is stored as "1.5", never "1,5", and GetValue of double returns
        /// 1.5.
        /// </summary>
        public void SetValue(double value)
        {
            Value = value.ToString(CultureInfo.InvariantCulture);
            DataType = AttributeDataType.Double;
        }
        /// <summary>
        /// Create an attribute with the specified double value
        /// </summary>
        /// <param name="value">The Double value</param>
        public Attribute(double value)
        {
            SetValue(value);
        }

        public void SetValue(bool value)
        {
            Value = value.ToString(CultureInfo.InvariantCulture);
            DataType = AttributeDataType.Boolean;
        }
        /// <summary>
        /// Create an attribute with the specified bool value
        /// </summary>
        /// <param name="value">The bool value</param>
        public Attribute(bool value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Stored in the invariant general format, which has no offset or kind; the DateTimeKind is
        /// not kept through the round trip.
        /// </summary>
        public void SetValue(DateTime value)
        {
            Value = value.ToString(CultureInfo.InvariantCulture);
            DataType = AttributeDataType.DateTime;
        }
        /// <summary>
        /// Create an attribute with a specified DateTime value
        /// </summary>
        /// <param name="value">The DateTime value</param>
        public Attribute(DateTime value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Dispatches on the exact static type T, so T must be one of the five supported types; any
        /// other type, including nullable ones or object, throws ArgumentException.
        /// </summary>
        public void SetValue<T>(T value)
        {
            Type t = typeof(T);
            if (t == typeof(string))
                SetValue((string)(object)value);
            else if (t == typeof(int))
                SetValue((int)(object)value);
            else if (t == typeof(double))
                SetValue((double)(object)value);
            else if (t == typeof(bool))
                SetValue((bool)(object)value);
            else if (t == typeof(DateTime))
                SetValue((DateTime)(object)value);
            else
                throw new ArgumentException();
        }
        #endregion

        /// <summary>
        /// Gets the value of this attribute in the specified type
        /// </summary>
        /// <typeparam name="T">The type of the data returned</typeparam>
        /// <returns>The resulting value</returns>
        /// <exception cref="System.InvalidCastException">Thrown if the value in the attribute cannot be represented in the specified type</exception>
        public T GetValue<T>()
        {
            // No conversion across types: an Integer attribute read as double throws
            // InvalidCastException rather than widening.
            Type t = typeof(T);
            switch (DataType)
            {
                case AttributeDataType.String:
                    if (t != typeof(string))
                        throw new InvalidCastException();
                    return (T)(object)Value;
                case AttributeDataType.Integer:
                    if (t != typeof(int))
                        throw new InvalidCastException();
                    return (T)(object)Convert.ToInt32(Value, CultureInfo.InvariantCulture);
                case AttributeDataType.Double:
                    if (t != typeof(double))
                        throw new InvalidCastException();
                    return (T)(object)Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                case AttributeDataType.Boolean:
                    if (t != typeof(bool))
                        throw new InvalidCastException();
                    return (T)(object)Convert.ToBoolean(Value, CultureInfo.InvariantCulture);
                case AttributeDataType.DateTime:
                    if (t != typeof(DateTime))
                        throw new InvalidCastException();
                    return (T)(object)Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
                // Also reached for a DataType left at a value not handled here, such as one set
                // directly by a caller.
                default:
                    throw new InvalidCastException();
            }
        }
    }
}
