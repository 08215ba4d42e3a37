/*
 * Lists the value kinds a property can hold; Unknown is first, so it is the default zero value.
 */
using System.Xml.Serialization;

public enum PropertyDataType
{
    Unknown,
    BOInt,
    BODouble,
    BOString,
    BODate,
    BOBool
}
