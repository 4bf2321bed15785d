/*
 * Extension helpers that decide whether a type is treated as a collection and find its element
 * type. A type counts if it is an array, is IEnumerable<> itself, or implements IEnumerable<> for
 * some element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WSGSharp
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// Only implemented interfaces are checked, so IEnumerable&lt;&gt; itself is caught
        /// separately by IsGenericsArray.
        /// </summary>
        static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            return toCheck
                .GetInterfaces()
                .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == generic);
        }

        static bool IsGenericsArray(Type type)
        {
            var enumerable = typeof(IEnumerable<>);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == enumerable)
            {
                return true;
            }
            return IsSubclassOfRawGeneric(enumerable, type);
        }

        public static bool IsArrayOrList(this Type type)
        {
            // String implements IEnumerable<char>, so without this check it would count as a
            // collection.
            if (type == typeof(string))
                return false;
            return type.IsArray || IsGenericsArray(type);
        }

        public static Type GetArrayElementType(this Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (IsGenericsArray(type))
            {
                // Takes the type's own first type argument; for example, List<int> gives int.
                return type.GenericTypeArguments[0];
            }
            throw new ArgumentException("Type is not an array or IEnumerable<>");
        }
    }
}
