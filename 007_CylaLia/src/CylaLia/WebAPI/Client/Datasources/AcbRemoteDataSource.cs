/*
 * A forward-only row reader over a paged remote endpoint, behind IDataConnector. Open clears the
 * buffer and fetches the first page from Url. MoveNext walks the buffered items. When it reaches
 * the end of the buffer, it fetches the page named by the server's next link and appends it. Each
 * fetch adds the configured column names, plus any QueryParams as an OR'd substring filter. It
 * sends the request as a GET, or as a PUT of Urlcontent's items when there are any. Current
 * projects the item at the cursor onto the mapped columns, formatting dates and some numbers with
 * the application description.
 */
using CylaLia.Connection;
using CylaLia.WebAPI.Model;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.BusinessItem.Base;
using CylaLia.WebAPI.Model.Placeholders;
using CylaLia.WebAPI.Model.UI.AppDescription;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using OpenNETCF.IoC;
using Renvaren.Controls.AdvancedComboBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CylaLia.WebAPI.Client.Datasources
{
    public class AcbRemoteDataSource : IDataConnector
    {
        /// <summary>
        /// Column name to value pairs, exposed through QueryParams for callers to fill before Open.
        /// Each pair becomes one substring clause of the $filter, and when the dictionary is empty
        /// no filter is sent.
        /// </summary>
        private Dictionary<string, object> _queryParams;
        private Mapping _mapping;
        private bool _isOpen;
        private ServerConnection _connection;

        private string[] _filterColumns;
        private string _namesQueryParam;
        /// <summary>
        /// Read on each use, so a reloaded description is the one used.
        /// </summary>
        private static CT_Application ctApp { get { return RootWorkItem.Items.Get<CT_Application>("App:description"); } }
        private bool _finished = false;

        public AcbRemoteDataSource(string url, string[] columns, string[] filter)
        {
            Url = url;
            _mapping = new Mapping(columns);
            _buffer = new List<SimpleBusinessItem>();
            _connection = new ServerConnection();
            _queryParams = new Dictionary<string, object>();
            // For example, columns {"Code","Name"} give "names=Code,Name", which is appended to
            // every page request, including those built from next links.
            _namesQueryParam = String.Format("names={0}", String.Join(",", columns));
            _filterColumns = filter;
        }

        public void Close()
        {
            _isOpen = false;
            _buffer.Clear();
            _currentIdx = -1;
        }

        public IList Current
        {
            get
            {
                // The array is always FieldCount long. Mapped columns the item lacks stay null. If
                // anything throws, the partly filled array is still returned after the error is
                // logged.
                object[] values = new object[_mapping.FieldCount];

                try
                {
                    SimpleBusinessItem sbi = _buffer[_currentIdx];

                    for (int i = 0; i < _mapping.FieldCount; i++)
                        if (sbi.Header.Any(prp => prp.Name.Equals(_mapping.Names[i], StringComparison.InvariantCultureIgnoreCase)))
                        {
                            if (sbi.Header[_mapping.Names[i]] == null)
                            {
                                values[i] = null;
                            }
                            else if (sbi.Header[_mapping.Names[i]].GetType() == typeof(DateTime))
                            {
                                DateTime tmp = (DateTime)sbi.Header[_mapping.Names[i]];
                                // The format and separator come from the application description
                                // read at this moment.
                                values[i] = DateTimeParser.CTToShortDateString(tmp, ctApp.DateFormat, ctApp.DateSeparator);
                            }


                            else if (_mapping.Names[i].StartsWith("Field", StringComparison.InvariantCultureIgnoreCase) && (sbi.Header[_mapping.Names[i]].GetType() == typeof(decimal) || sbi.Header[_mapping.Names[i]].GetType() == typeof(float) || sbi.Header[_mapping.Names[i]].GetType() == typeof(double)))
                            {
                                // Only columns whose mapped name starts with "Field" and whose
                                // value is a decimal, float or double get the quantity precision
                                // format. Other numbers pass through unchanged.
                                object tmpVal = sbi.Header[_mapping.Names[i]];
                                values[i] = String.Format(ctApp.QuantityPrecisionFormat, tmpVal);
                            }
                            else
                            {
                                values[i] = sbi.Header[_mapping.Names[i]];
                            }
                        }
                }
                catch (Exception ex)
                {
                    var lg = LogManager.GetLogger("Acb remote Data source");
                    lg.Error("error", ex);
                }

                return values;
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        public string Url { get; private set; }

        public Mapping Mapping
        {
            get { return _mapping; }
        }

        List<SimpleBusinessItem> _buffer;
        /// <summary>
        /// A value of -1 means before the first row. Current only reads a row after MoveNext has
        /// returned true at least once since Open.
        /// </summary>
        int _currentIdx = -1;
        /// <summary>
        /// Set from the X-Pagination TotalCount on every fetch. It stays -1 until a page has been
        /// read.
        /// </summary>
        int _totalRows = -1;
        int _totalPages = -1;
        string nextLink, prevLink;

        public bool MoveNext()
        {
            // Iteration stops at the server's total without asking for another page. For example,
            // with TotalCount 25, once the cursor is at 24, 24+1 == 25 and MoveNext returns false.
            if (_currentIdx + 1 == _totalRows)
                return false;

            // At the end of the buffered rows the next page is appended, so indices keep counting
            // across pages. A missing next link or a failed fetch ends iteration with false.
            if (_currentIdx + 1 == _buffer.Count)
                if (!string.IsNullOrEmpty(nextLink))
                {
                    try
                    {
                        GetDataChunk(nextLink);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            _currentIdx++;
            return true;
        }

        private void GetDataChunk(string url)
        {
            // The separator depends on whether the url already has a query, as a server's next
            // link may.
            if (!url.Contains("?"))
                url += "?";
            else
                url += "&";

            url += _namesQueryParam;

            if (_queryParams.Count > 0)
            {
                string p = "&$filter=";
                int i = 0;
                foreach (var prm in _queryParams)
                {
                    if (i > 0)
                        p += " or ";
                    // Single quotes in a value are doubled inside the quoted literal. For example,
                    // {"Name": "O'Hara"} gives substring('O''Hara', Name). Further pairs are
                    // joined with " or ".
                    p += String.Format("substring('{0}', {1})", Convert.ToString(prm.Value).Replace("'", "''"), prm.Key);
                    i++;
                }
                url += p;
            }

            SimpleBusinessItem[] arr = null;
            ConnectionResult result;

            // With no placeholder, or an empty one, the page is fetched by GET. Otherwise the
            // items are serialized into one "content" parameter and PUT: a single item is sent on
            // its own, several as the whole placeholder.
            if (Urlcontent == null || Urlcontent.BusinessItems.Count == 0)
            {
                result = _connection.Get(url);
                string Xpagination = result.Headers["X-Pagination"];
                string responseContent = result.ResponseContent;
                // Paging state comes from the JSON in the X-Pagination header. The next link is
                // passed through CorrectServerAddress before MoveNext requests it.
                JObject page = JObject.Parse(Xpagination);

                _totalRows = (int)page["TotalCount"];
                _totalPages = (int)page["TotalPages"];
                prevLink = (string)page["PrevPageLink"];
                nextLink = (string)page["NextPageLink"];
                nextLink = ConnectionTools.CorrectServerAddress(nextLink);
                arr = JsonConvert.DeserializeObject<SimpleBusinessItem[]>(responseContent);
            }
            else
            {
                ActionDescription desc = new ActionDescription();
                desc.Url = url;
                if (Urlcontent.BusinessItems.Count == 1)
                    desc.Parameters = new ActionParameter[1] { new ActionParameter { Name = "1", Type = "content", Value = JsonConvert.SerializeObject(Urlcontent.BusinessItems[0]) } };
                else
                    desc.Parameters = new ActionParameter[1] { new ActionParameter { Name = "1", Type = "content", Value = JsonConvert.SerializeObject(Urlcontent) } };

                result = _connection.Put("", desc);
                string Xpagination = result.Headers["X-Pagination"];
                string responseContent = result.ResponseContent;
                JObject page = JObject.Parse(Xpagination);

                _totalRows = (int)page["TotalCount"];
                _totalPages = (int)page["TotalPages"];
                prevLink = (string)page["PrevPageLink"];
                nextLink = (string)page["NextPageLink"];
                nextLink = ConnectionTools.CorrectServerAddress(nextLink);
                arr = JsonConvert.DeserializeObject<SimpleBusinessItem[]>(responseContent);
            }

            foreach (var simpleBI in arr)
            {
                foreach (BusinessProperty prp in simpleBI.Header)
                {
                    // Date properties whose name contains "date" in any case are rewritten as
                    // yyyy-MM-dd strings. Values that DateTime.Parse cannot read, using the
                    // current culture, are left unchanged.
                    if (prp.DataType == BusinessProperty.PropertyDataType.Date && prp.Name.ToLower(CultureInfo.InvariantCulture).Contains("date"))
                    {
                        try
                        {
                            DateTime dt = DateTime.Parse(prp.Value.ToString());

                            prp.Value = dt.ToString("yyyy-MM-dd");
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Pages are appended, never replaced, so the buffer holds every row fetched since Open
            // and _currentIdx indexes into all of them.
            _buffer.AddRange(arr);
        }


        public bool Open()
        {
            try
            {
                // The buffer is cleared first so that reopening starts from the first page. Any
                // exception leaves IsOpen false, and Open returns false instead of throwing.
                _buffer.Clear();
                GetDataChunk(Url);
                _isOpen = true;
                _currentIdx = -1;
            }
            catch (Exception)
            {
                _isOpen = false;
            }

            return IsOpen;
        }

        public Dictionary<string, object> QueryParams
        {
            get
            {
                return _queryParams;
            }
        }

        public BusinessItemPlaceholder Urlcontent { get; set; }

        public bool HasValue(object value)
        {
            bool res = false;

            // The value is compared as a string, ignoring case, against the first header property
            // of each buffered item. Only rows already fetched are searched, not the server's full
            // result.
            var _cnt = _buffer.Count(sbi => sbi.Header[0].ToString().Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase));

            res = _cnt > 0;

            return res;
        }

        public void Dispose()
        {

        }
    }
}
