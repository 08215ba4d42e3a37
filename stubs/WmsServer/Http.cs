// Stand-in for the WMS web API server: one request and its reply, and the list replies (filtering with
// $filter, column choice with names=, paging with the X-Pagination header) that the client's remote data
// sources read.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WmsServer
{
    /// <summary>
    /// A request: method, path segments, query (decoded once, keys ignore case), body and the caller's
    /// session.
    /// </summary>
    public class Call
    {
        public string Method;
        /// <summary>Path without leading or doubled slashes, e.g. "api/Lists/bins".</summary>
        public string Path;
        /// <summary>The path's segments in lower case, for routing.</summary>
        public string[] Segments;
        public NameValueCollection Query = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        /// <summary>Query pairs in the order sent, for building paging links.</summary>
        public List<KeyValuePair<string, string>> QueryPairs = new List<KeyValuePair<string, string>>();
        public byte[] BodyBytes = new byte[0];
        public string ContentType = "";
        public string Token;
        public Session Session;

        public string Body
        {
            get { return Encoding.UTF8.GetString(BodyBytes); }
        }

        public string Q(string name)
        {
            return Query[name];
        }

        public static Call From(HttpListenerRequest request)
        {
            var call = new Call { Method = request.HttpMethod.ToUpperInvariant(), ContentType = request.ContentType ?? "" };
            call.Token = request.Headers["token"];
            // RawUrl keeps the query as sent; a doubled slash (base address ending in '/' plus "/api/...")
            // names the same address.
            string raw = request.RawUrl ?? "/";
            if (raw.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                raw = new Uri(raw).PathAndQuery;
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            string query = q < 0 ? "" : raw.Substring(q + 1);
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Unescape).ToArray();
            call.Path = string.Join("/", segments);
            call.Segments = segments.Select(s => s.ToLowerInvariant()).ToArray();
            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
                call.Query.Add(key, value);
                call.QueryPairs.Add(new KeyValuePair<string, string>(key, value));
            }
            using (var ms = new MemoryStream())
            {
                if (request.HasEntityBody)
                    request.InputStream.CopyTo(ms);
                call.BodyBytes = ms.ToArray();
            }
            return call;
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>
        /// A whole number from the query; text after the digits (such as a '/' the client appends to a
        /// paging link) is ignored.
        /// </summary>
        public int Int(string name, int fallback)
        {
            var m = Regex.Match(Q(name) ?? "", @"^\s*(-?\d+)");
            int value;
            return m.Success && int.TryParse(m.Groups[1].Value, out value) ? value : fallback;
        }

        public bool Flag(string name)
        {
            var v = (Q(name) ?? "").Trim().TrimEnd('/');
            return v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "1";
        }
    }

    /// <summary>A reply: status, body text, content type and extra headers.</summary>
    public class Reply
    {
        public int Status = 200;
        public string Body = "";
        public string ContentType = "application/json; charset=utf-8";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Reply Json(JToken body, int status = 200)
        {
            return new Reply { Status = status, Body = body.ToString(Formatting.None) };
        }

        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, Body = text ?? "", ContentType = "text/plain; charset=utf-8" };
        }

        /// <summary>A reply the client tells apart by its WMSContentType header.</summary>
        public static Reply Kind(string kind, JToken body)
        {
            var r = Json(body);
            r.Headers["WMSContentType"] = kind;
            return r;
        }

        public static Reply Error(string message)
        {
            return Text(500, message);
        }

        public static Reply NoContent()
        {
            return new Reply { Status = 204, ContentType = null };
        }

        public void Send(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            foreach (var h in Headers)
                response.Headers[h.Key] = h.Value;
            if (Status == 204)
            {
                response.Close();
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(Body);
            if (ContentType != null)
                response.ContentType = ContentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    /// <summary>
    /// List replies: rows (flat objects) filtered by the query and the request content, cut to the named
    /// columns and paged. The body is SimpleBusinessItem[]; the X-Pagination header carries TotalCount,
    /// TotalPages and the links to the previous and next pages (relative to the server address).
    /// </summary>
    public static class Lists
    {
        static readonly string[] Reserved = { "$filter", "names", "page", "pageSize", "displayall", "ignoreQuestion" };

        static readonly Regex Term = new Regex(@"substring\(\s*'(?<v>.*?)'\s*,\s*(?<f>[^)\s]+)\s*\)", RegexOptions.IgnoreCase);

        public static Reply Reply(Call call, IEnumerable<JObject> source, int defaultPageSize, IEnumerable<string> contentKeys = null)
        {
            var rows = source.ToList();
            var columns = new HashSet<string>(rows.SelectMany(r => r.Properties().Select(p => p.Name)), StringComparer.OrdinalIgnoreCase);

            // A query parameter that names a column keeps the rows holding that value, e.g. bins?WhsCode=01.
            foreach (var pair in call.QueryPairs)
            {
                if (Reserved.Contains(pair.Key, StringComparer.OrdinalIgnoreCase) || !columns.Contains(pair.Key))
                    continue;
                var value = pair.Value.TrimEnd('/');
                rows = rows.Where(r => Bi.Str(Value(r, pair.Key)).Equals(value, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // The PUT form: the content's header values of the list's key fields narrow the list too.
            if (contentKeys != null)
            {
                var items = Bi.Content(call.Body);
                foreach (var key in contentKeys)
                {
                    var holder = items.FirstOrDefault(i => !string.IsNullOrEmpty(Bi.GetString(i, key)));
                    if (holder == null)
                        continue;
                    var value = Bi.GetString(holder, key);
                    rows = rows.Where(r => Bi.Str(Value(r, key)).Equals(value, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }

            // $filter=substring('v', Field) terms joined with "or" or "||": a row stays when any term
            // matches. A field that is no column matches against every column.
            var filter = call.Q("$filter");
            if (!string.IsNullOrWhiteSpace(filter))
            {
                var terms = Term.Matches(filter).Cast<Match>()
                    .Select(m => new KeyValuePair<string, Regex>(m.Groups["f"].Value, Pattern(m.Groups["v"].Value.Replace("''", "'"))))
                    .ToList();
                if (terms.Count > 0)
                    rows = rows.Where(r => terms.Any(t => Matches(r, t.Key, t.Value, columns))).ToList();
            }

            int total = rows.Count;
            int size = Math.Max(1, call.Int("pageSize", defaultPageSize));
            int pages = Math.Max(1, (total + size - 1) / size);
            int page = Math.Min(Math.Max(1, call.Int("page", 1)), pages);

            var names = (call.Q("names") ?? "").Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
            var body = new JArray(rows.Skip((page - 1) * size).Take(size).Select(r => Bi.Row(Pick(r, names))));

            var paging = new JObject
            {
                ["TotalCount"] = total,
                ["TotalPages"] = pages,
                ["PrevPageLink"] = page > 1 ? Link(call, page - 1, size) : null,
                ["NextPageLink"] = page < pages ? Link(call, page + 1, size) : null,
            };
            var reply = WmsServer.Reply.Json(body);
            reply.Headers["X-Pagination"] = paging.ToString(Formatting.None);
            return reply;
        }

        static JToken Value(JObject row, string column)
        {
            var p = row.Properties().FirstOrDefault(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Value;
        }

        /// <summary>Case-insensitive "contains"; '*' in the text stands for any run of characters.</summary>
        static Regex Pattern(string text)
        {
            var parts = text.Split('*').Select(Regex.Escape);
            return new Regex(string.Join(".*", parts), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        static bool Matches(JObject row, string field, Regex pattern, HashSet<string> columns)
        {
            if (columns.Contains(field))
                return pattern.IsMatch(Bi.Str(Value(row, field)));
            return row.Properties().Any(p => pattern.IsMatch(Bi.Str(p.Value)));
        }

        static JObject Pick(JObject row, string[] names)
        {
            if (names.Length == 0)
                return row;
            var result = new JObject();
            foreach (var n in names)
            {
                var p = row.Properties().FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
                if (p != null)
                    result[p.Name] = p.Value.DeepClone();
            }
            return result;
        }

        /// <summary>
        /// The same address for another page: the request's own parameters less the filter, the column
        /// list and the flags (the client adds those to every page), then pageSize and page last.
        /// </summary>
        static string Link(Call call, int page, int size)
        {
            var parts = call.QueryPairs
                .Where(p => !Reserved.Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))
                .ToList();
            parts.Add("pageSize=" + size.ToString(CultureInfo.InvariantCulture));
            parts.Add("page=" + page.ToString(CultureInfo.InvariantCulture));
            return call.Path + "?" + string.Join("&", parts);
        }
    }
}
