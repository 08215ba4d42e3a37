/*
 * Maps a CLR type to a PropertyDataType member by exact type equality and falls back to Unknown.
 */
using System;
using System.Xml.Serialization;

    public class PropertyDataTypeConverter
    {
        /// <summary>
        /// Matching is exact, so int?, long, float or decimal all yield Unknown, and a null type
        /// also yields Unknown.
        /// </summary>
        public static PropertyDataType ConvertFromDataType(Type type)
        {
            if (type == typeof(int))
                return PropertyDataType.BOInt;
            else if (type == typeof(double))
                return PropertyDataType.BODouble;
            else if (type == typeof(string))
                return PropertyDataType.BOString;
            else if (type == typeof(DateTime))
                return PropertyDataType.BODate;
            else if (type == typeof(bool))
                return PropertyDataType.BOBool;
            else
                return PropertyDataType.Unknown;
        }
    }
