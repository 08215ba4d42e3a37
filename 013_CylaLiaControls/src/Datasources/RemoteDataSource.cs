/*
 * Reads rows for the list control from a paged web API, one page at a time as the list advances.
 * Open clears the buffer and fetches the first page. MoveNext steps through the buffered rows;
 * when it reaches the end of what has arrived, it fetches the page named by the server's next-page
 * link and appends it. The buffer therefore keeps every row read so far. Each request is either a
 * GET of the URL with the requested column names and any QueryParams filter, or a PUT carrying
 * Urlcontent when that holds items. The X-Pagination response header supplies the totals and the
 * links. Current returns the row at the cursor, projected onto the mapped columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renvaren.Controls.AdvancedList;
using CylaLia.Connection;
using CylaLia.WebAPI.Model.BusinessItem;
using OpenNETCF.IoC;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.WebAPI.Model.BusinessItem.Base;
using CylaLia.WebAPI.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CylaLia.WebAPI.Model.Placeholders;

namespace CylaLia.Controls.Datasources
{
    public class RemoteDataSource : IDataConnector
    {
        /// <summary>
        /// Maps a column name to a search value. Each entry becomes one substring term in $filter,
        /// and the terms are joined with " || ".
        /// </summary>
        Dictionary<string, Object> _queryParams;
        Mapping _mapping;
        Boolean _isOpen;
        ServerConnection _connection;
        String[] _filterColumns;
        String _bindField;
        String _namesQueryParam;
        Boolean _finished;
        /// <summary>
        /// Read on each use, so a reloaded description is the one used.
        /// </summary>
        static CT_Application ctApp { get { return RootWorkItem.Items.Get<CT_Application>("App:description"); } }

        public RemoteDataSource(String url, String[] columns, String[] filter, String bindField)
        {
            Url = url;
            _bindField = bindField;
            _mapping = new Mapping(columns);
            _buffer = new List<SimpleBusinessItem>();
            _connection = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
            _queryParams = new Dictionary<string, Object>();
            // Only the constructor's columns are requested. For example, {"Id","Date"} gives
            // names=Id,Date.
            _namesQueryParam = String.Format("names={0}", string.Join(",", columns));
            _filterColumns = filter;
            // Highlighted is added to the mapping after the request columns, so FieldCount is the
            // column count plus one, and Highlighted is never requested.
            _mapping.AddColumns("Highlighted");
        }
        #region IDataConnector Members

        public void Close()
        {
            _isOpen = false;
            _buffer.Clear();
            // Resets the cursor to -1, so the next MoveNext after a reopen starts at row 0.
            _currentIdx = -1;
            
        }

        public System.Collections.IList Current
        {
            get {
                //only return fields requested in constructor

                Object[] results = new Object[_mapping.FieldCount];
                try
                {
                    var row = _buffer[_currentIdx];

                    for (Int32 idx = 0; idx < _mapping.FieldCount; idx++)
                    {
                        // A mapped name that is missing from the row's header leaves its slot
                        // null. Names are matched without regard to case.
                        if (row.Header.Any(prp => prp.Name.Equals(_mapping.Names[idx], StringComparison.OrdinalIgnoreCase)))
                        {
                            // DateTime values become short date strings in the application's
                            // configured format and separator. The bind field is the exception and
                            // is returned as the raw DateTime.
                            if ((row.Header[_mapping.Names[idx]] is DateTime) && !_mapping.Names[idx].Equals(_bindField, StringComparison.OrdinalIgnoreCase))
                            {

                                var value = row.Header[_mapping.Names[idx]];
                                results[idx] = DateTimeParser.CTToShortDateString((DateTime)value, ctApp.DateFormat, ctApp.DateSeparator);

                            }
                            else
                            {
                                results[idx] = row.Header[_mapping.Names[idx]];
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any error is logged rather than thrown, and the partly filled array is
                    // returned. For example, reading Current while the cursor is still -1 lands
                    // here.
                    NLog.Logger _logger = NLog.LogManager.GetLogger("Remote Data source");
                    _logger.Error("error", ex);
                }
                return results;
               
            }
        }


        public Boolean IsOpen
        {
            get { return _isOpen; }
        }



        public Mapping Mapping
        {
            get { return _mapping; }
        }

        public Boolean MoveNext()
        {
            // Worked example with TotalCount 25 and pages of 10. Open buffers rows 0 to 9, and
            // MoveNext moves the cursor through 0 to 9. At cursor 9 the buffer is used up, so page
            // two is appended (20 rows) and the cursor goes to 10. After row 24, cursor + 1 equals
            // 25, and this returns false without making a request.
            if (_currentIdx + 1 == _totalRows)
            {//end of all data
                return false;
            }

            if (_buffer.Count == 0 || _currentIdx + 1 == _buffer.Count)
            {//end of received data                               
                // An empty next-page link means the server reported no further page.
                if (!String.IsNullOrEmpty(nextLink))
                {
                    try
                    {
                        GetDataChunk(nextLink);
                        if (_buffer.Count == 0)
                        {//emergency, should never happen
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed page fetch ends the iteration instead of throwing to the list.
                        return false;
                    }
                }
                else
                {//no more link, no exception thrown
                    return false;
                }

            }

            _currentIdx++;
            return true;
        }

        private void GetDataChunk(String url)
        {
            // The names parameter is joined with ? or &, depending on whether the URL already has
            // a query.
            if (!url.Contains("?"))
            {
                url = url + "?";
            }
            else
            {
                url = url + "&";
            }
            url = url + _namesQueryParam;
            if (_queryParams.Count > 0)
            {
                // Example: QueryParams {Name: "ab", City: "x"} appends &$filter=substring('ab',
                // Name) || substring('x', City). Values are inserted as they are, except that a
                // quote is placed between the two %7C in each encoded %7C%7C.
                String query = "&$filter=";
                Int32 idx = 0;
                foreach (var item in _queryParams)
                {
                    if (idx > 0)
                    {
                        query = query + " || ";
                    }
                    string qp = item.Value.ToString();
                    qp = qp.Replace("%7C%7C", "%7C'%7C");
                    query = query + String.Format("substring('{0}', {1})", qp, item.Key);
                    
                    idx++;
                }
                url = url + query;
            }

            SimpleBusinessItem[] items =null;
            // With no Urlcontent items the page is fetched with a GET. Otherwise the URL and the
            // content travel in an ActionDescription, sent by PUT with an empty address argument.
            if (Urlcontent == null || Urlcontent.BusinessItems.Count == 0)
            {
                ConnectionResult cr = _connection.Get(url);
                String header = cr.Headers["X-Pagination"];
                String body = cr.ResponseContent;
                
                

                // The X-Pagination header holds JSON. A missing header or field throws here, and
                // Open or MoveNext turn that into a false result.
                JObject pagination = JObject.Parse(header);
                _totalRows = pagination["TotalCount"].Value<Int32>();
                _totalPages = pagination["TotalPages"].Value<Int32>();
                prevLink = pagination["PrevPageLink"].Value<String>();
                nextLink = pagination["NextPageLink"].Value<String>();

                // Each request updates these fields, and nextLink is passed through
                // CorrectServerAddress before the following request uses it.
                nextLink = ConnectionTools.CorrectServerAddress(nextLink);

                    items = JsonConvert.DeserializeObject<SimpleBusinessItem[]>(body);
            }
            else
            {
                ActionDescription actionDescription = new ActionDescription();
                actionDescription.Url = url;
                // A single item is serialized on its own. Two or more items send the whole
                // placeholder.
                if (Urlcontent.BusinessItems.Count == 1)
                {
                    actionDescription.Parameters = new ActionParameter[]
                    {
                        new ActionParameter(){Name = "1", Type = "content", Value = JsonConvert.SerializeObject(Urlcontent.BusinessItems[0])}
                    };
                }
                else
                {
                    actionDescription.Parameters = new ActionParameter[]
                    {
                        new ActionParameter(){Name = "1", Type = "content", Value = JsonConvert.SerializeObject(Urlcontent)}
                    };

                }

                ConnectionResult cr = _connection.Put("", actionDescription);
                String header = cr.Headers["X-Pagination"];
                String body = cr.ResponseContent;



                JObject pagination = JObject.Parse(header);
                _totalRows = pagination["TotalCount"].Value<Int32>();
                _totalPages = pagination["TotalPages"].Value<Int32>();
                prevLink = pagination["PrevPageLink"].Value<String>();
                nextLink = pagination["NextPageLink"].Value<String>();

                nextLink = ConnectionTools.CorrectServerAddress(nextLink);

                items = JsonConvert.DeserializeObject<SimpleBusinessItem[]>(body);


            }
                
            // Rows are appended and never replaced, because the cursor in MoveNext indexes the
            // whole accumulated buffer.
            _buffer.AddRange(items);
        }

        public Boolean Open()
        {
            try
            {
                _buffer.Clear();
                // If the fetch throws, the buffer stays cleared and the source reports itself
                // closed.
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
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion


        public String Url { get; private set; }

        public BusinessItemPlaceholder Urlcontent { get; set; }

        public Dictionary<string, Object> QueryParams
        {
            get { return _queryParams;  }
        }

        public IEnumerable<String> DataSourceFields
        {
            get
            {
                // Field names come from the first buffered row, so the list is empty until Open
                // has fetched at least one row.
                if (_buffer != null && _buffer.Count > 0)
                {
                    return _buffer[0].Header.Select(pr => pr.Name);
                }
                else
                {
                    return Enumerable.Empty<String>();
                }
            }
        }

        public T GetValue<T>(String key, Int32 offset)
        {
            T returnValue = default(T);

            // offset indexes the accumulated buffer, not the current page. An offset at or past
            // the rows fetched so far throws, even when the server has more rows.
            if(_buffer.Count <= offset)
            { 
                throw new IndexOutOfRangeException("Remote Datasource out of range");
            }
            returnValue = _buffer[offset].Header.GetValue<T>(key);

            return returnValue;
        }






        public List<SimpleBusinessItem> Buffer { get { return _buffer; } }

        List<SimpleBusinessItem> _buffer;

        //count of rows as returned by webapi (TotalCount x-header. When filter is applied will be count of filtered items
        Int32 _totalRows = 0;
        //total pages like above
        Int32 _totalPages = 0;

        /// <summary>
        /// -1 means before the first row. MoveNext increments it before a row is read.
        /// </summary>
        Int32 _currentIdx = -1;     
        string nextLink=string.Empty;
        string prevLink=string.Empty;

    }
}
