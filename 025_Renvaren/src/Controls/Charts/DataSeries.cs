/*
 * Holds one chart series as a list of doubles, read by reflection from each item of an enumerable
 * through a property name or a bracketed indexer key such as "[Name]" or "[2]". An explicit
 * DataSource takes precedence over the implicit one handed in by the chart. Reset clears the
 * cached values, count, minimum and maximum, and they are rebuilt lazily on the next read. Count,
 * Minimum and Maximum all come from one pass in CalculateMinMax over Values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Renvaren.Controls.Charts
{
	/// <summary>
	/// Class that represents one series in ChartDataProvider.
	/// </summary>
	public class DataSeries
	{
		public DataSeries(string propertyName)
		{
			_PropertyPath = propertyName;
		}

		public string Title { get { return _Title; } set { _Title = value; } }
		public int Color
		{
			// Falls back to _DefaultColor when no color of its own has been set.
			get { return !ColorEx.IsEmpty(_Color) ? _Color : _DefaultColor; }
			set { _Color = value; }
		}
		
		public IEnumerable DataSource
		{
			get { return _DataSource == null ? _ImplicitDataSource : _DataSource; }
			// Resetting here makes the next read of Values enumerate the new source.
			set { _DataSource = value; Reset(); }
		}
		public virtual IEnumerable<double> Values
		{
			get
			{
				// The list is built once and kept until Reset or the setter replaces it.
				if (_Values == null)
				{
					_Values = new List<double>();
					IEnumerable items = DataSource;
					if (items != null && !string.IsNullOrEmpty(_PropertyPath))
					{
						IEnumerator enumerator = items.GetEnumerator();

						if (enumerator != null && enumerator.MoveNext())
						{
							object item = enumerator.Current;
							object[] paramsArr;
							// The property is resolved once from the first item's runtime type and
							// reused for every later item.
							PropertyInfo pi = GetPropInfo(item, _PropertyPath, out paramsArr);
							// When no property matches, _Values stays an empty list rather than
							// null, so Count becomes 0.
							if (pi != null)
							{
								do
								{
									item = enumerator.Current;
									// Null items add nothing, so the list can be shorter than the
									// source.
									if (item != null)
									{
										object val = pi.GetValue(item, paramsArr);
                                        // Null and DBNull become NaN, which LineChart draws as a
                                        // gap in the line.
                                        if (val == null || val == DBNull.Value)
											_Values.Add(double.NaN);
                                        else
                                            _Values.Add(Convert.ToDouble(val));
									}
								} while (enumerator.MoveNext());
							}
						}
					}
				}
				return _Values;
			}
			set
			{
				Reset();
				_Values = value.ToList<double>();
			}
		}

		public Func<double, string> ValueFormatter { get; set; }

		#region internal

		internal void Reset()
		{
			_Values = null;
			// -1 and NaN are the "not yet computed" markers tested by Count, Minimum and Maximum.
			_Count = -1;
			_Min = _Max = double.NaN;
		}

		internal void SetImplicitDataSource(IEnumerable dataSource)
		{
			_ImplicitDataSource = dataSource;
			// A new implicit source only matters while no explicit one is set.
			if(_DataSource == null)
				Reset();
		}

		internal int Count
		{
			get
			{
				if (_Count < 0)
					CalculateMinMax();
				return _Count;
			}
		}

		internal double Minimum
		{
			get
			{
				if (double.IsNaN(_Min))
					CalculateMinMax();
				return _Min;
			}
		}

		internal double Maximum
		{
			get
			{
				if (double.IsNaN(_Max))
					CalculateMinMax();
				return _Max;
			}
		}

		private void CalculateMinMax()
		{
			_Count = 0;

			IEnumerable<double> values = Values;
			if (values != null)
			{
				_Min = double.MaxValue;
				_Max = double.MinValue;
				// NaN fails every comparison, so it is counted but never becomes min or max: {3,
				// NaN, 7} gives count 3, min 3, max 7.
				foreach (double val in values)
				{
					_Count++;
					if (val < _Min) _Min = val;
					if (val > _Max) _Max = val;
				}
				// No values leaves _Min at MaxValue, above _Max, so both become NaN. An all-NaN
				// series ends the same way.
				if (_Min > _Max)
					_Min = _Max = double.NaN;
			}
		}

		#endregion

		#region public event

		public event EventHandler Changed;

		protected void OnChanged(EventArgs args)
		{
			if (Changed != null)
				Changed(this, args);
		}
		#endregion

		#region private
		private string _PropertyPath;
		private List<double> _Values;

		private int _Count = -1;
		private string _Title = string.Empty;
		private int _Color;
		internal int _DefaultColor;
 		
		private IEnumerable _DataSource;
		private IEnumerable _ImplicitDataSource;

		double _Min = double.NaN;
		double _Max = double.NaN;

		/// <summary>
		/// "[Price]" on an item with a string indexer returns the Item property with paramsArr
		/// {"Price"}. "[2]" on an int indexer gives {2}. Any other single-parameter type goes
		/// through Convert.ChangeType.
		/// </summary>
		static internal PropertyInfo GetPropInfo(object obj, string binding, out object[] paramsArr)
		{
			if (obj != null && binding != null)
			{
				if (binding.StartsWith("[") && binding.EndsWith("]"))
				{
					binding = binding.Substring(1, binding.Length - 2); // "[xyz]" -> "xyz"
					PropertyInfo itemProp = obj.GetType().GetProperty("Item");
					if (itemProp != null)
					{
						ParameterInfo[] paramsInfo = itemProp.GetIndexParameters();
						// Only indexers with exactly one parameter are used; otherwise the method
						// returns null.
						if (paramsInfo != null && paramsInfo.Length == 1)
						{
							ParameterInfo firstParam = paramsInfo[0];
							if (firstParam.ParameterType == typeof(string))
							{
								paramsArr = new object[] { binding };
								return itemProp;
							}
							else if (firstParam.ParameterType == typeof(int))
							{
							    try
							    {
							        int idx = Convert.ToInt32(binding);
							        paramsArr = new object[] { idx };
							        return itemProp;
							    }
							    catch
								{}
							}
                            object paramObj = Convert.ChangeType(binding, firstParam.ParameterType, null);
						    paramsArr = new object[] { paramObj };
                            return itemProp;
						}
					}
				}
				else
				{
					paramsArr = null;
					// A plain name is a public property lookup with no index arguments.
					return obj.GetType().GetProperty(binding);
				}
			}
			paramsArr = null;
			return null;
		}

		#endregion
	}

}
