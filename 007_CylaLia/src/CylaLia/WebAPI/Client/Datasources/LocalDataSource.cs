/*
 * Serves the rows of a sub business item as a forward-only cursor. Open or Close resets the
 * position, MoveNext advances it, and Current reads the row at that position into an array ordered
 * by the mapping. Rows come from DS, which reapplies the query-parameter filter on every access,
 * so TotalCount and Current reflect the parameters as they are at that moment.
 */
using CylaLia.WebAPI.Model.BusinessItem;
using NLog;
using Renvaren.Controls.AdvancedList;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CylaLia.WebAPI.Client.Datasources
{
    /// <summary>
    /// Feeds the records of a local sub-item into a Renvaren list, filtered by the query parameters.
    /// </summary>
    public class LocalDataSource : IDataConnector, IDisposable
    {
        Mapping _mapping;
        bool _isOpen;
        SubItemDataType _type;
        SubBusinessItem _datasource;
        public SubBusinessItem Datasource
        {
            get { return _datasource; }
            set { _datasource = value; }
        }

        Dictionary<string, object> _queryParams;
        string _namesQueryParam;

        string[] _filterColumns;

        int _currentIdx = -1;

        public LocalDataSource(SubBusinessItem subItem, string[] columns, string[] filter)
        {

            
           _datasource = subItem;
           // The mapping holds the requested columns, followed by the extra Highlighted column
           // appended below.
           _mapping = new Renvaren.Controls.AdvancedList.Mapping(columns);
           _queryParams = new Dictionary<string, object>();



           _namesQueryParam = string.Format("names={0}", String.Join(",", columns));




           _filterColumns = filter;

           _mapping.AddColumns("Highlighted");

        }

        


        public void Close()
        {
            _isOpen = false;
            _currentIdx = -1;
        }

        public System.Collections.IList Current
        {
            get
            {
                // A field with no matching property in the row, such as Highlighted when the row
                // lacks it, stays null.
                var retValues = new object[Mapping.FieldCount];

                try
                {

                    // ElementAt walks the filtered sequence from the start, so reading Current
                    // takes time proportional to the position. On an error it is logged and the
                    // partly filled array is still returned.
                    var container = DS.ElementAt(_currentIdx);

                    for (int i = 0; i < Mapping.FieldCount; i++)
                    {
                        if (container.Properties.Any(prp=>prp.Name.Equals(this._mapping.Names[i], StringComparison.CurrentCultureIgnoreCase)))
                            retValues[i] = container[Mapping.Names[i]];
                    }

                }
                catch (Exception ex)
                {
                    NLog.Logger logger = LogManager.GetLogger("Local Data source");
                    logger.Error("error",ex);
                }
                    
               
                return retValues;

               
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        

        public Mapping Mapping
        {
            get { return _mapping; }
        }

        public bool MoveNext()
        {
            // Starting from -1, a source with 3 rows yields positions 0, 1 and 2; the fourth call
            // sees 2+1 == 3 and returns false. An empty source returns false at once.
            if (_currentIdx + 1 == TotalCount)
                return false;

            _currentIdx++;

            return true;


        }

        public bool Open()
        {
            _isOpen = true;



            _currentIdx = -1;

            return true;
        }

        public void Dispose()
        {
            
        }

        public SubItemDataType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public int TotalCount
        {
            get
            {
                return DS.Count();
            }
        }

        public Dictionary<string, object> QueryParams { get { return _queryParams; } }

        public IEnumerable<SubBusinessItemContainer> DS
        {
            get
            {
                IEnumerable<SubBusinessItemContainer> ds;

                // No sub-item means no rows rather than an error.
                if (_datasource == null)
                    return Enumerable.Empty<SubBusinessItemContainer>();

                if (QueryParams.Count == 0)
                    return _datasource.Properties;

                // A row is kept when any of its properties named like a query key contains that
                // key's value as a substring, ignoring case. For example, {Name: "ab"} keeps a row
                // whose Name is "XABy". Keys must match the property name exactly, and a null
                // property value counts as an empty string.
                ds = _datasource.Properties.Where(c => c.Properties.Any(p => QueryParams.ContainsKey(p.Name) &&  ((p.Value ?? string.Empty).ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(QueryParams[p.Name].ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)))));

                return ds;



               
            }
        }


    }
}
