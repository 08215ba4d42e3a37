/*
 * Serves the rows of a SubBusinessItem to an AdvancedList one at a time. Open resets the cursor,
 * MoveNext advances it and Current reads the row at the cursor, all through DS. DS filters the
 * containers against QueryParams every time it is read, so a change to QueryParams or Datasource
 * applies to the next MoveNext or Current without reopening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using CylaLia.WebAPI.Model.BusinessItem;
using Renvaren.Controls.AdvancedList;
using NLog;

namespace CylaLia.Controls.Datasources
{
    /// <summary>
    /// Adapts a SubBusinessItem to a Renvaren AdvancedList connector. Each child container is one row,
    /// and rows are filtered live by QueryParams.
    /// </summary>
    public class LocalDataSource : Renvaren.Controls.AdvancedList.IDataConnector, IDisposable
    {
        private Renvaren.Controls.AdvancedList.Mapping _mapping;
        private bool _isOpen;
        /// <summary>
        /// -1 means no row is selected yet; the first MoveNext moves the cursor to row 0.
        /// </summary>
        private int _currentIdx = -1;
        private SubItemDataType _type;
        private CylaLia.WebAPI.Model.BusinessItem.SubBusinessItem _datasource;
        private Dictionary<String, Object> _queryParams;
        private String _namesQueryParam;
        private String[] _filterColumns;

        public SubBusinessItem Datasource
        {
            get { return _datasource; }
            set { _datasource = value; }
        }

        public LocalDataSource(CylaLia.WebAPI.Model.BusinessItem.SubBusinessItem subItem, String[] columns, String[] filter)
        {
           // PArametry
            _datasource = subItem;
            _mapping = new Mapping(columns);
            _queryParams = new Dictionary<string, object>();

            _namesQueryParam = string.Format("names={0}", string.Join(",",columns));
            _filterColumns = filter;
            // An extra trailing column, so FieldCount is the number of given columns plus one.
            _mapping.AddColumns("Highlighted");
        }

        public void Close()
        {
            _isOpen = false;
            _currentIdx = -1;
        }

        public IList Current
        {
            get {

                Object[] values = new Object [Mapping.FieldCount];
                try
                {
                    // ElementAt runs the DS filter again on each read. Any exception, such as an
                    // index past the filtered rows, is only logged, and a partially filled or
                    // all-null array is returned.
                    var row = DS.ElementAt(_currentIdx);
                    for (int i = 0; i < Mapping.FieldCount; i++)
                    {
                        // Names are matched without regard to case. A column the row has no
                        // property for, often Highlighted, stays null.
                        if (row.Properties.Any(prp => prp.Name.Equals(_mapping.Names[i], StringComparison.InvariantCultureIgnoreCase)))
                        {
                            values[i] = row[Mapping.Names[i]];
                        } 
                    }
                }
                catch (Exception ex)
                {
                    var _logger = LogManager.GetLogger("Local Data source");
                    _logger.Error("error", ex);
                }
                return values;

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
            // With three filtered rows the cursor goes -1, 0, 1, 2, and the next call sees 2+1 ==
            // 3 and returns false. TotalCount recounts the filtered rows on each call.
            if (_currentIdx+1 == TotalCount)
            {
                return false;
            }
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
            get { return _type;  }
            set { _type = value; }
        }

        public int TotalCount
        {
            get { return DS.Count(); }
        }

        public Dictionary<String, Object> QueryParams
        {
            get { return _queryParams; }
        }

        public IEnumerable<SubBusinessItemContainer> DS
        {
            get
            {   
                if (_datasource == null) { return Enumerable.Empty<SubBusinessItemContainer>(); }

                // jesli nie ma parametrów query to zwróc wszystko
                if (QueryParams.Count == 0) { return _datasource.Properties; }
                
                // A container is kept if any of its properties has a name that is a key in
                // QueryParams and a non-null value containing that parameter's text, ignoring
                // case. Several parameters therefore act as OR. For example {"Code":"ab"} keeps a
                // container whose Code is "XAB1". The key lookup itself uses the dictionary's
                // default, case-sensitive comparer.
                return
                        _datasource.Properties.Where(
                            c => (c.Properties.Any(p => QueryParams.ContainsKey(p.Name) && p.Value != null && p.Value.ToString().ToLower(CultureInfo.InvariantCulture).Contains(QueryParams[p.Name].ToString().ToLower(CultureInfo.InvariantCulture))) ));
            }
        }
    }
}
