/*
 * Reads rows from a paged web API and hands them out one at a time through a cursor. Open clears
 * the buffer and fetches the first chunk from Url. MoveNext advances the cursor and fetches the
 * next page from the server's next-page link when the buffered rows run out. Current turns the row
 * at the cursor into an array in Mapping order, formatting dates and some numbers as text. Rows
 * are fetched by GET with a $filter built from QueryParams, or by PUT carrying Urlcontent when it
 * holds business items, and every response's X-Pagination header updates the totals and links.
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
using Renvaren.Controls.AdvancedList;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CylaLia.WebAPI.Client.Datasources
{
  public class RemoteDataSource : IDataConnector, IDisposable
  {
    #region variables

    /// <summary>
    /// Each entry becomes a substring clause in the $filter, and the clauses are joined with " ||
    /// ".
    /// </summary>
    private Dictionary<string, object> _queryParams;

    private Mapping _mapping;

    private bool _isOpen;

    private ServerConnection _connection;

    private string[] _filterColumns;

    private string _bindField;

    private string _namesQueryParam;

    private bool _finished;
    /// <summary>
    /// Holds every page fetched so far, so GetValue and Buffer can reach rows behind the cursor.
    /// </summary>
    private List<SimpleBusinessItem> _buffer;
    /// <summary>
    /// Open and Close set this to -1 so the first MoveNext lands on row 0.
    /// </summary>
    private int _currentIdx;
    private int _totalRows;
    private int _totalPages;
    private string nextLink;
    private string prevLink;

    #endregion variables

    public RemoteDataSource(string url, string[] columns, string[] filter, string bindField)
    {
      Url = url;
      _bindField = bindField;
      _mapping = new Mapping(columns);
      _buffer = new List<SimpleBusinessItem>();
      _connection = new ServerConnection();
      _queryParams = new Dictionary<string, object>();

      _filterColumns = filter;

      // Adds a "Highlighted" column to the mapping as well as the given columns.
      _mapping.AddColumns("Highlighted");
    }

    public void Close()
    {
      _isOpen = false;
      _buffer.Clear();
      _currentIdx = -1;
    }

    /// <summary>
    /// Read on each use, so a reloaded description is the one used.
    /// </summary>
    private static CT_Application ctApp { get { return RootWorkItem.Items.Get<CT_Application>("App:description"); } }

    public IList Current
    {
      get
      {
        // One slot per mapped field; a field the row lacks, or whose value is null, stays null.
        object[] result = new object[_mapping.FieldCount];

        try
        {
          SimpleBusinessItem o = _buffer[_currentIdx];
          Type type;
          object date, number;
          for (int i = 0; i < _mapping.FieldCount; i++)
          {
            if (o.Header.Any(prp => prp.Name.Equals(_mapping.Names[i],StringComparison.OrdinalIgnoreCase)))
            {
              object value = o.Header[_mapping.Names[i]];
              if (value == null)
              {
                continue;
              }
              type = value.GetType();
              // A DateTime becomes a short date string in the application's date format, except in
              // the bind field, which keeps the raw DateTime.
              if (type == typeof(DateTime) && (!_mapping.Names[i].Equals(_bindField,StringComparison.OrdinalIgnoreCase)))
              {
                date = o.Header[_mapping.Names[i]];
                result[i] = DateTimeParser.CTToShortDateString((DateTime)date, ctApp.DateFormat, ctApp.DateSeparator);
               }

              else
              {


                // Only columns whose names start with "Field" (other than the bind field) have
                // decimal, float or double values formatted with QuantityPrecisionFormat; every
                // other value is passed through as is.
                if (_mapping.Names[i].StartsWith("Field", StringComparison.OrdinalIgnoreCase) && !_mapping.Names[i].Equals(_bindField, StringComparison.OrdinalIgnoreCase))
                {

                  if (type == typeof(decimal) || type == typeof(float) || type == typeof(double))
                {
                  number = o.Header[_mapping.Names[i]];
                  result[i] = string.Format(ctApp.QuantityPrecisionFormat, number);
                }
                  else
                  {
                    result[i] = o.Header[_mapping.Names[i]];
                  }
              }
              else
              {
                  result[i] = o.Header[_mapping.Names[i]];
                }



              }
           }
          }
        }
        catch (Exception ex)
        {
          // A failure is logged and the partly filled array is returned. For example, before the
          // first MoveNext the index -1 throws and the array comes back all null.
          var logger = LogManager.GetLogger("Remote Data source");
          logger.Error<Exception>("error", ex);
        }
        return result;
      }
    }

    public bool IsOpen
    {
      get
      {
        return _isOpen;
      }
    }

    public Mapping Mapping
    {
      get
      {
        return _mapping;
      }
    }

    public bool MoveNext()
    {
      // Stops once the cursor reaches the server's TotalCount, even when more rows are buffered.
      if (_currentIdx + 1 == _totalRows)
      {
        return false;
      }
      else if (_buffer.Count == 0 || _currentIdx + 1 == _buffer.Count)
      {
        // The buffer is used up, so the next page is fetched and appended. Example: 25 rows in
        // pages of 10, at index 9 the second page is loaded and the cursor moves to 10. A missing
        // link or a failed fetch ends the iteration with false instead of throwing.
        if (!string.IsNullOrEmpty(nextLink))
        {
          try
          {
            GetDataChunk(nextLink);
            if (_buffer.Count == 0)
            {
              return false;
            }
          }
          catch (System.Exception)
          {
            return false;
          }
        }
        else
          return false;
      }
      _currentIdx++;
      return true;
    }

    /// <summary>
    /// Appends one page to _buffer, or every page in display-all mode, and sets _totalRows,
    /// _totalPages and the links from the response's X-Pagination header.
    /// </summary>
    private void GetDataChunk(string url)
    {
      // Adds "?" or "&" so the filter can follow as a query parameter; with no query parameters
      // the URL just ends with that character.
      if (!url.Contains("?"))
      {
        url += "?";
      }
      else
      {
        url += "&";
      }
      string filterUrl = "";

      if (_queryParams.Count > 0)
      {
        filterUrl = "$filter=";
        int i = 0;
        foreach (var param in _queryParams)
        {
          if (i > 0)
          {
            filterUrl += " || ";
          }
          string valueString = param.Value.ToString();
          // Inserts a quote between the two percent-encoded pipes in the value before it goes into
          // the quoted literal.
          valueString = valueString.Replace("%7C%7C", "%7C'%7C");
          // Example: an entry with key Name and value "ab" gives "$filter=substring('ab', Name)".
          filterUrl += string.Format("substring('{0}', {1})", valueString, param.Key);
          i++;
        }
        url += filterUrl;
      }

      // Without placeholder content the rows come from a plain GET; otherwise the content is sent
      // by PUT in the branch below.
      if (Urlcontent == null || Urlcontent.BusinessItems.Count == 0)
      {
        var r = _connection.Get(url);
        // On the no-license reply a message is shown and the exception is reported, and then
        // header parsing goes on.
        if (r.ResponseContent.Equals("WMSServerNoValidLicense", StringComparison.OrdinalIgnoreCase))
        {
          Renvaren.Controls.MessageBox.MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("WMS Server does not have a valid license"));
          CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), new Exception());
        }

        string X_Pagination = r.Headers["X-Pagination"];
        string jsonContent = r.ResponseContent;
        JObject pagingInfo = JObject.Parse(X_Pagination);
        _totalRows = pagingInfo["TotalCount"].Value<int>();
        _totalPages = pagingInfo["TotalPages"].Value<int>();
        prevLink = pagingInfo["PrevPageLink"].Value<string>();
        nextLink = pagingInfo["NextPageLink"].Value<string>();
        nextLink = ConnectionTools.CorrectServerAddress(nextLink);
        var buffer = JsonConvert.DeserializeObject<SimpleBusinessItem[]>(jsonContent);

        _buffer.AddRange(buffer);
      }
      else
      {
        var pcontent = new ActionDescription();
        bool displayAll = false;
        pcontent.Url = url;
        // A single item is sent on its own. Two or three items whose last one has DisplayAll set
        // send the whole placeholder plus displayall=true. Any other case sends the whole
        // placeholder without the flag.
        if (Urlcontent.BusinessItems.Count == 1)
        {
          pcontent.Parameters = new ActionParameter[] {
              new ActionParameter(){Name="1",Type="content",Value=JsonConvert.SerializeObject( Urlcontent.BusinessItems[0])}
            };
        }
        else if (Urlcontent.BusinessItems.Count == 2 && Urlcontent.BusinessItems[1].Header.GetValue<bool>("DisplayAll")
          || (Urlcontent.BusinessItems.Count == 3 && Urlcontent.BusinessItems[2].Header.GetValue<bool>("DisplayAll")))
        {
          displayAll = true;
          pcontent.Parameters = new ActionParameter[] {
              new ActionParameter(){Name="1",Type="content",Value=JsonConvert.SerializeObject(Urlcontent)},
              new ActionParameter(){Name="displayall",Type="uri",Value="true"}

            };
        }
        else
        {
          pcontent.Parameters = new ActionParameter[] {
              new ActionParameter(){Name="1",Type="content",Value=JsonConvert.SerializeObject( Urlcontent)}
            };
        }

        List<SimpleBusinessItem> buffer = new List<SimpleBusinessItem>();
        // Runs once, unless display-all mode keeps requesting pages until the collected rows reach
        // TotalCount.
        do
        {
          // In display-all mode with no QueryParams filter, the last item's FilterText becomes the
          // filter. An empty FilterText leaves filterUrl empty, so this is checked again on each
          // pass.
          if (displayAll && string.IsNullOrEmpty(filterUrl))
          {
            if (Urlcontent.BusinessItems.Count > 1)
            {
              int i = Urlcontent.BusinessItems.Count;
              if (Urlcontent.BusinessItems[i - 1].Header.Exists(p => p.Name.Equals("FilterText", StringComparison.OrdinalIgnoreCase)))
              {
                var filterValue = Urlcontent.BusinessItems[i - 1].Header.GetValue<string>("FilterText");
                filterUrl = string.IsNullOrEmpty(filterValue) ? "" : String.Format("$filter=substring('{0}', FilterValue)", filterValue);
              }
              pcontent.Url += filterUrl;
            }
          }
          var r = _connection.Put("", pcontent);
          if (r.ResponseContent.Equals("WMSServerNoValidLicense", StringComparison.OrdinalIgnoreCase))
          {
            Renvaren.Controls.MessageBox.MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("WMS Server does not have a valid license"));
            CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), new Exception());
          }

          string X_Pagination = r.Headers["X-Pagination"];
          string jsonContent = r.ResponseContent;
          JObject pagingInfo = JObject.Parse(X_Pagination);
          _totalRows = pagingInfo["TotalCount"].Value<int>();
          _totalPages = pagingInfo["TotalPages"].Value<int>();
          prevLink = pagingInfo["PrevPageLink"].Value<string>();
          nextLink = pagingInfo["NextPageLink"].Value<string>();
          nextLink = ConnectionTools.CorrectServerAddress(nextLink);
          buffer.AddRange(JsonConvert.DeserializeObject<SimpleBusinessItem[]>(jsonContent));
          // The next request goes to the next-page link with the same filter appended.
          pcontent.Url = nextLink + "&" + filterUrl;
        } while (displayAll && buffer.Count < _totalRows);
        this._buffer.AddRange(buffer.ToArray());
      }
    }

    /// <summary>
    /// Returns false rather than throwing if the first fetch fails, leaving the source closed.
    /// </summary>
    public bool Open()
    {
      try
      {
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

    #region IDisposable Members

    /// <summary>
    /// Holds nothing that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
    #region properties

    public string Url { get; private set; }

    /// <summary>
    /// When set with business items, GetDataChunk sends it by PUT instead of issuing a GET.
    /// </summary>
    public BusinessItemPlaceholder Urlcontent { get; set; }

    /// <summary>
    /// Returns the live dictionary; entries are read by GetDataChunk, so they must be added before
    /// Open or before the next page is fetched.
    /// </summary>
    public Dictionary<string, object> QueryParams
    {
      get
      {
        return _queryParams;
      }
    }

    /// <summary>
    /// Names come from the first buffered row's header; the result is empty until a row has been
    /// loaded.
    /// </summary>
    public IEnumerable<string> DataSourceFields
    {
      get
      {
        if (_buffer != null && _buffer.Count > 0)
        {
          return _buffer[0].Header.Select(pr => pr.Name);
        }
        return Enumerable.Empty<string>();
      }
    }

    /// <summary>
    /// offset is an absolute index into _buffer, not relative to the cursor; an offset past the
    /// last buffered row throws IndexOutOfRangeException.
    /// </summary>
    public T GetValue<T>(string key, int offset)
    {
      T ret = default(T);

      if (_buffer.Count <= offset)
      {
        throw new IndexOutOfRangeException("Remote Datasource out of range");
      }
      ret = _buffer[offset].Header.GetValue<T>(key);
      return ret;
    }

    /// <summary>
    /// Exposes the internal list itself, so changes made by callers affect Current and MoveNext.
    /// </summary>
    public List<SimpleBusinessItem> Buffer
    {
      get
      {
        return _buffer;
      }
    }

    #endregion
  }
}
