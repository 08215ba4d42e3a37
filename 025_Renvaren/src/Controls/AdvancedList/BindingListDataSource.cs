using System;
using System.ComponentModel;


namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// This data source uses BindingList as a data source.
	/// When data in the underlying list changes AdvancedList will update according to the change.
	/// Supported change types:
	///  - ItemAdded
	///  - ItemChanged
	///  - ItemDeleted
	///  - Reset
	/// </summary>
	public class BindingListDataSource: ListDataSource
	{
		/// <summary>
		/// Subscribes to ListChanged; Dispose unsubscribes.
		/// </summary>
		public BindingListDataSource(IBindingList dataSource): base(dataSource) {
			var bl = dataSource as IBindingList;
			if (bl != null) {
				bl.ListChanged += OnListChanged;
			}
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				var bl = DataSource as IBindingList;
				if (bl != null) {
					bl.ListChanged -= OnListChanged;				
				}
			}
				
			base.Dispose(disposing);
		}
		#endregion



		/// <summary>
		/// Mirrors each change in CachedData at e.NewIndex. Changes at or past the cache's count
		/// are not mirrored, ItemChanged replaces only non-null slots, and Reset empties the whole
		/// cache. Changed fires for every change type.
		/// </summary>
		protected virtual void OnListChanged(object sender, ListChangedEventArgs e) {
			var list = CachedData;
			int ix = e.NewIndex;
			switch (e.ListChangedType) {
				case ListChangedType.ItemAdded:
					if (ix < list.Count)
						list.Insert(ix, new DataSourceItem(DataSource[ix]));
					break;
				case ListChangedType.ItemChanged:
					if (ix < list.Count && list[ix] != null) {
						list[ix] = new DataSourceItem(DataSource[ix]);
					}
					break;
				case ListChangedType.ItemDeleted:
					if (ix < list.Count)
						list.RemoveAt(ix);
					break;
				case ListChangedType.Reset:
					list.Clear();
					break;
			}

			if (Changed != null)
				Changed(this, e);
		}

		/// <summary>
		/// Occurs when the list is changed
		/// </summary> 
		public event ListChangedEventHandler Changed;
	}
}
