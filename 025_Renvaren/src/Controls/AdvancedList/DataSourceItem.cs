/*
 * Wraps one bound row object for the list. It relays that object's PropertyChanged events as its
 * own and holds per-row layout state: cached heights of auto-height cells, a computed row height
 * and the cell under edit. Subscription follows the wrapped object: the constructor and the Data
 * setter attach, and the setter and Dispose detach, so only the current object is listened to.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Renvaren.Controls.AdvancedList
{
	public class DataSourceItem : Disposable, INotifyPropertyChanged
	{
		private object				_data;
		/// <summary>
		/// Heights keyed by int; cleared whenever Data is replaced, since they were measured for
		/// the old object.
		/// </summary>
		private Dictionary<int, int>	_autoHeightCellsHeights;

		public DataSourceItem(object data)
		{
			_data = data;
        	RegisterPropertyChangedEvent(_data, true);
			_autoHeightCellsHeights = new Dictionary<int, int>();
			// -1 is the reset value; the Data setter sets it again together with clearing the
			// height cache.
			ComputedRowHeight = -1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                RegisterPropertyChangedEvent(_data, false);
				_data = null;
				CellInEdit = null;
			}

			base.Dispose(disposing);
		}

		public object Data
		{
			get { return _data; }
			set 
			{
                // Detach from the old object first; otherwise it would keep this item reachable
                // and keep forwarding its changes.
                RegisterPropertyChangedEvent(_data, false);
                _data = value;
                RegisterPropertyChangedEvent(_data, true);
				_autoHeightCellsHeights.Clear();
                ComputedRowHeight = -1;
			}
		}

        public event PropertyChangedEventHandler PropertyChanged;

        private void RegisterPropertyChangedEvent(object obj, bool register)
        {
            INotifyPropertyChanged notifyPropertyChanged = obj as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                if (register)
                {
                    notifyPropertyChanged.PropertyChanged += OnPropertyChanged;
                }
                else
                {
                    notifyPropertyChanged.PropertyChanged -= OnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Re-raises with the original sender, so handlers receive the data object rather than this
        /// wrapper.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, e);
            }
        }

		internal Dictionary<int, int> AutoHeightCellsHeights { get { return _autoHeightCellsHeights; } }
		internal int ComputedRowHeight { get; set; }
		internal Cell CellInEdit { get; set; }
	}
}
