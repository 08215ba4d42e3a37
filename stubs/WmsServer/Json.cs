// Stand-in for the WMS web API server: helpers that build and read the JSON shapes the client's model
// classes take (business items with their Header property lists, list rows, paging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    /// <summary>
    /// Business items as the client's Newtonsoft.Json model reads them: {Header:[{Name, Value, DataType,
    /// Required}], UserFields, WorkflowID, Childs:[{Id, Properties:[{Properties:[...]}]}], LicensePlates}.
    /// </summary>
    public static class Bi
    {
        /// <summary>
        /// Property data types as numbers, in the order of the client's PropertyDataType enum
        /// (Unknown, Int, Double, String, Date, Boolean).
        /// </summary>
        public static int DataTypeOf(JToken value)
        {
            if (value == null)
                return 0;
            switch (value.Type)
            {
                case JTokenType.Integer: return 1;
                case JTokenType.Float: return 2;
                case JTokenType.String: return 3;
                case JTokenType.Date: return 4;
                case JTokenType.Boolean: return 5;
                default: return 0;
            }
        }

        public static JObject Prop(string name, JToken value, bool required = false)
        {
            value = value ?? JValue.CreateNull();
            return new JObject { ["Name"] = name, ["Value"] = value.DeepClone(), ["DataType"] = DataTypeOf(value), ["Required"] = required };
        }

        /// <summary>A property list from a flat object, e.g. {"ItemCode":"A100"}.</summary>
        public static JArray Props(JObject flat)
        {
            return new JArray(flat.Properties().Select(p => Prop(p.Name, p.Value)));
        }

        /// <summary>A flat object from a property list.</summary>
        public static JObject Flat(JToken props)
        {
            var result = new JObject();
            if (props is JArray)
                foreach (var p in props.OfType<JObject>())
                    if (p["Name"] != null)
                        result[(string)p["Name"]] = p["Value"] == null ? JValue.CreateNull() : p["Value"].DeepClone();
            return result;
        }

        public static JObject Item(string workflowId, JObject header, JArray childs = null)
        {
            return new JObject
            {
                ["Header"] = Props(header),
                ["UserFields"] = new JArray(),
                ["WorkflowID"] = workflowId ?? "",
                ["Childs"] = childs ?? new JArray(),
            };
        }

        /// <summary>A child list {Id, Properties:[{Properties:[...]}]} from flat rows.</summary>
        public static JObject Child(string id, IEnumerable<JObject> rows)
        {
            return new JObject
            {
                ["Id"] = id,
                ["Properties"] = new JArray(rows.Select(r => new JObject { ["Properties"] = Props(r), ["UserFields"] = new JArray() })),
            };
        }

        /// <summary>A list row as SimpleBusinessItem: {Header:[...], UserFields:[]}.</summary>
        public static JObject Row(JObject flat)
        {
            return new JObject { ["Header"] = Props(flat), ["UserFields"] = new JArray() };
        }

        public static JObject FindProp(JObject bi, string name)
        {
            var header = bi == null ? null : bi["Header"] as JArray;
            if (header == null)
                return null;
            return header.OfType<JObject>().FirstOrDefault(p => string.Equals((string)p["Name"], name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool Has(JObject bi, string name)
        {
            return FindProp(bi, name) != null;
        }

        public static JToken Get(JObject bi, string name)
        {
            var p = FindProp(bi, name);
            return p == null ? null : p["Value"];
        }

        public static string GetString(JObject bi, string name)
        {
            return Str(Get(bi, name));
        }

        /// <summary>Sets a header value, adding the property if the item lacks it.</summary>
        public static void Set(JObject bi, string name, JToken value)
        {
            var p = FindProp(bi, name);
            if (p == null)
            {
                if (!(bi["Header"] is JArray))
                    bi["Header"] = new JArray();
                ((JArray)bi["Header"]).Add(Prop(name, value));
                return;
            }
            value = value ?? JValue.CreateNull();
            p["Value"] = value.DeepClone();
            p["DataType"] = DataTypeOf(value);
        }

        /// <summary>Sets a header value only where the item has the property.</summary>
        public static void SetIfPresent(JObject bi, string name, JToken value)
        {
            if (Has(bi, name))
                Set(bi, name, value);
        }

        public static string Str(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null || value.Type == JTokenType.Undefined)
                return "";
            if (value.Type == JTokenType.Float)
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            if (value.Type == JTokenType.Date)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return value.ToString();
        }

        /// <summary>Numbers from numbers or from text in either decimal notation ("1.5" or "1,5").</summary>
        public static double Num(JToken value)
        {
            if (value == null)
                return 0;
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                return (double)value;
            double d;
            var s = Str(value).Trim().Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static bool Bool(JToken value)
        {
            if (value == null)
                return false;
            if (value.Type == JTokenType.Boolean)
                return (bool)value;
            bool b;
            return bool.TryParse(Str(value), out b) && b;
        }

        /// <summary>
        /// The business items of a request body: a BusinessItem, or a BusinessItemPlaceholder
        /// {BusinessItems:[...]}; an empty or other body gives none.
        /// </summary>
        public static List<JObject> Content(string body)
        {
            var result = new List<JObject>();
            if (string.IsNullOrWhiteSpace(body))
                return result;
            JToken token;
            try
            {
                token = JToken.Parse(body);
            }
            catch (Exception)
            {
                return result;
            }
            // A content parameter may also arrive as a JSON string holding the JSON.
            if (token.Type == JTokenType.String)
                return Content((string)token);
            var obj = token as JObject;
            if (obj == null)
                return result;
            if (obj["BusinessItems"] is JArray)
                result.AddRange(((JArray)obj["BusinessItems"]).OfType<JObject>());
            else if (obj["Header"] != null)
                result.Add(obj);
            return result;
        }

        public static double Round(double value)
        {
            return Math.Round(value, 3);
        }
    }
}
