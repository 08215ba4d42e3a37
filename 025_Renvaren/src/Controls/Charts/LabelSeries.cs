/*
 * Supplies chart labels either from a fixed string list or, lazily, by reading a named property
 * from each item of a data source. An explicitly set DataSource wins over one given through
 * SetImplicitDataSource, and changing the active source clears cached labels so the next Labels
 * read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Reflection;

namespace Renvaren.Controls.Charts
{
	public class LabelSeries
	{
		string[] _Labels;
		string _PropertyPath;
		IEnumerable _DataSource;
		IEnumerable _ImplicitDataSource;

		public LabelSeries(string propertyName)
		{
			_PropertyPath = propertyName;
		}
		public LabelSeries(IEnumerable<string> labels)
		{
			_Labels = labels.ToArray();
		}

		protected internal virtual string[] Labels
		{
			get
			{
				// Labels can still be null after this when there is no source, no property path or
				// no first item, or when the property cannot be resolved.
				if (_Labels == null)
				{
					LoadObjectLabels();
				}
				return _Labels;
			}
		}

		public IEnumerable DataSource
		{
			get { return _DataSource == null ? _ImplicitDataSource : _DataSource;  }
			set 
			{ 
				_DataSource = value;
				Reset();
			}
		}

		void Reset()
		{
			if (!String.IsNullOrEmpty(_PropertyPath))
			{
				// Fixed labels from the list constructor have no property path, so they are never
				// discarded here.
				_Labels = null;
			}
		}


		internal void SetImplicitDataSource(IEnumerable dataSource)
		{
			_ImplicitDataSource = dataSource;
			if (_DataSource == null)
			{
				Reset();
			}
		}

		void LoadObjectLabels()
		{
			if (DataSource != null && !String.IsNullOrEmpty(_PropertyPath))
			{
				var it = DataSource.GetEnumerator();
				if (it!=null && it.MoveNext())
				{
					object obj = it.Current;
					object[] args;
					// The property is resolved once from the first item and reused for every later
					// item.
					PropertyInfo prop = DataSeries.GetPropInfo(obj, _PropertyPath, out args);
					if (prop != null)
					{
						List<string> list = new List<string>();
						do
						{
							obj = it.Current;
							// Null items are skipped, so there can be fewer labels than items.
							if (obj != null)
							{
								object val = prop.GetValue(obj, args);
								// use "empty" string in place of null
								if (val == null || val == System.DBNull.Value)
								{
									list.Add(String.Empty);
								}
								else
								{
									list.Add(val.ToString());
								}
							}
						}
						while (it.MoveNext());
						_Labels = list.ToArray();
					}
				}
			}
		}
	}
}
