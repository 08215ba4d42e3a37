/*
 * Extends a list box so that each row can use one data template when unselected and another when
 * selected. Each row gets its own container, which is handed a normal and a selected template.
 * Those templates come from a template selector if one is set, else from the names, indexes or
 * data bindings in NormalTemplate and SelectedTemplate, resolved through the DataTemplates
 * collection or the list's resources, else from the default text template. When a row's selection
 * changes, its content template is swapped. A row that becomes selected is also scrolled into
 * view. DataSource hands IList sources straight to ItemsSource and wraps any other enumerable in a
 * read-only list that loads items as they are asked for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Renvaren.Controls
{
	public class AdvancedList : ListBox
	{
		/// <summary>
		/// XAML for the fallback item template: one TextBlock bound to the whole data item, so each
		/// row shows that item's text form.
		/// </summary>
		private const string dt = @"
<DataTemplate
	xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
	xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
>
	<TextBlock Text=""{Binding}""/>
    </DataTemplate>
";
        /// <summary>
        /// Backs DataTemplates. TemplateConverter looks up entries here by index or by name, and
        /// BindListItem uses entries 0 and 1 as the default normal and selected templates.
        /// </summary>
        private readonly ObservableCollection<DataTemplate> templateCollection = new ObservableCollection<DataTemplate>();
        /// <summary>
        /// Parsed once when the type initialises, and shared by every list instance.
        /// </summary>
        private static DataTemplate DefaultTemplate = (DataTemplate)XamlReader.Load(dt);
        public AdvancedList()
		{
			// Set here because TemplateConverter and BindListItem fall back to ItemTemplate when
			// no other template resolves.
			this.ItemTemplate = DefaultTemplate;
		}

		/// <summary>
		/// The selector, when present, wins and is told the new selection state; otherwise the
		/// item's stored normal or selected template is used. Only the selected branch scrolls.
		/// </summary>
		internal void OnSelectionChanged(AdvancedListItem item)
        {
            if (!item.IsSelected)
            {
                DataTemplate dataTemplate = null;
                if (ItemTemplateSelector != null)
                    dataTemplate = ItemTemplateSelector.SelectTemplate(item.Content, item, false);
                else
                   dataTemplate = item.NormalTemplate;
                item.SetContentTemplate(dataTemplate);
            }
            else
            {
                DataTemplate dataTemplate = null;
                if (ItemTemplateSelector != null)
                    dataTemplate = ItemTemplateSelector.SelectTemplate(item.Content, item, true);
                else
                    dataTemplate = item.SelectedTemplate;
                item.SetContentTemplate(dataTemplate);
                // Queued through the dispatcher rather than called inline, so the scroll runs
                // after the current selection handling has returned.
                this.Dispatcher.BeginInvoke(new Action<object>(base.ScrollIntoView), new object[]
			    {
				    item.Content
			    });
            }
        }

        /// <summary>
        /// Same template choice as OnSelectionChanged but without scrolling, for re-applying a
        /// template after the data or the templates change.
        /// </summary>
        public void RefreshItemTemplate(AdvancedListItem item)
        {
            if (!item.IsSelected)
            {
                DataTemplate dataTemplate = null;
                if (ItemTemplateSelector != null)
                    dataTemplate = ItemTemplateSelector.SelectTemplate(item.Content, item, false);
                else
                    dataTemplate = item.NormalTemplate;
                item.SetContentTemplate(dataTemplate);
            }
            else
            {
                DataTemplate dataTemplate = null;
                if (ItemTemplateSelector != null)
                    dataTemplate = ItemTemplateSelector.SelectTemplate(item.Content, item, true);
                else
                    dataTemplate = item.SelectedTemplate;
                item.SetContentTemplate(dataTemplate);
            }
        }

        public void RefreshItemTemplate(object dataItem)
        {
            // ContainerFromItem gives null when no container exists for the item, for example one
            // that has not been generated, and then nothing is refreshed.
            AdvancedListItem item = (AdvancedListItem)ItemContainerGenerator.ContainerFromItem(dataItem);
            if (item != null)
                RefreshItemTemplate(item);
        }

		public event EventHandler<PhoneButtonClickEventArgs> ButtonClick;
		/// <summary>
		/// Wraps the row container in the event args so handlers can tell which row's button was
		/// pressed; sender is passed through unchanged.
		/// </summary>
		public virtual void OnButtonClick(object sender, AdvancedListItem advancedListItem)
		{
			if (this.ButtonClick != null)
			{
				this.ButtonClick(sender, new PhoneButtonClickEventArgs(advancedListItem));
			}
		}

		public event EventHandler RowClick;
		public virtual void OnRowClick(object sender)
		{
			if (this.RowClick != null)
			{
				this.RowClick(sender, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each container is built with a reference to this list and gets its templates from
		/// BindListItem before the items control prepares it.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			AdvancedListItem item = new AdvancedListItem(this);
			BindListItem(item);
			return item;
		}
        /// <summary>
        /// Property paths on the data item. When set, each row's IsSelected and IsEnabled are bound
        /// two-way to these properties in PrepareContainerForItemOverride.
        /// </summary>
        public static readonly DependencyProperty ItemIsSelectedPathProperty = DependencyProperty.Register("ItemIsSelectedPath", typeof(string), typeof(AdvancedList), null);
        public static readonly DependencyProperty ItemIsEnabledPathProperty = DependencyProperty.Register("ItemIsEnabledPath", typeof(string), typeof(AdvancedList), null);
        /// <summary>
        /// Runs after the base has set the container's content. The initial template uses the
        /// selector with the current selection state; otherwise it is NormalTemplate, even for a
        /// row that is already selected. The else branch is also taken when a selector exists but
        /// Content is null.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			AdvancedListItem alstItem = element as AdvancedListItem;
			if (alstItem != null)
			{
                if(!string.IsNullOrEmpty(ItemIsSelectedPath))
                    alstItem.SetBinding(ListBoxItem.IsSelectedProperty,new Binding(ItemIsSelectedPath) { Mode =BindingMode.TwoWay});
                if(!string.IsNullOrEmpty(ItemIsEnabledPath))
                    alstItem.SetBinding( Control.IsEnabledProperty ,new Binding(ItemIsEnabledPath) { Mode =BindingMode.TwoWay});
                if (ItemTemplateSelector != null && alstItem.Content != null)
                {
                    DataTemplate dataTemplate = ItemTemplateSelector.SelectTemplate(alstItem.Content, alstItem, alstItem.IsSelected);
                    alstItem.SetContentTemplate(dataTemplate);
                }
                else
                {
                    alstItem.SetContentTemplate(alstItem.NormalTemplate);
                }
			}
		}


        public string ItemIsSelectedPath
        {
            get
            {
                return (string)GetValue(ItemIsSelectedPathProperty);
            }
            set
            {
                SetValue(ItemIsSelectedPathProperty, value);
            }
        }
        public string ItemIsEnabledPath
        {
            get
            {
                return (string)GetValue(ItemIsEnabledPathProperty);
            }
            set
            {
                SetValue(ItemIsEnabledPathProperty, value);
            }
        }
        /// <summary>
        /// BindTemplates decides how NormalTemplate and SelectedTemplate are read. When true they
        /// are binding paths on each data item; when false they are a template index or name,
        /// resolved once per container.
        /// </summary>
        public static readonly DependencyProperty BindTemplatesProperty = DependencyProperty.Register("BindTemplates", typeof(bool), typeof(AdvancedList), new PropertyMetadata(false));
        public static readonly DependencyProperty NormalTemplateProperty = DependencyProperty.Register("NormalTemplate", typeof(string), typeof(AdvancedList), null);
        public static readonly DependencyProperty SelectedTemplateProperty = DependencyProperty.Register("SelectedTemplate", typeof(string), typeof(AdvancedList), null);
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector", typeof(IDataTemplateSelector), typeof(AdvancedList), null);
        /// <summary>
        /// Shared converter instances, used both as binding converters and called directly from
        /// BindListItem with the row container as the parameter.
        /// </summary>
        private static TemplateConverter NormalProvider = new TemplateConverter();
        private static TemplateConverter SelectedProvider = new TemplateConverter { IsSelected = true };

        /// <summary>
        /// Resolution order: a DataTemplate is returned as-is. If DataTemplates has entries, a
        /// string that parses as an integer is an index, any other string is matched against a
        /// template's Name, and a non-string throws. With no entries, a string is looked up as a
        /// resource key. Anything unresolved falls back to ItemTemplate. Example with three
        /// templates: "1" gives DataTemplates[1], "5" throws.
        /// </summary>
        class TemplateConverter : IValueConverter
        {
            public bool IsSelected
            {
                get;
                set;
            }
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is DataTemplate)
                    return value;
                AdvancedListItem item = (AdvancedListItem)parameter;
                AdvancedList list = item.List;
                if (list.DataTemplates != null && list.DataTemplates.Count > 0)
                {
                    int index;
                    if (value is string)
                    {
                        string strValue = (string)value;
                        if (int.TryParse(strValue, out index))
                        {
                            if (index < 0 || index >= list.DataTemplates.Count)
                                throw new ArgumentException("The list template index is invalid :" + index, "ListTemplate");
                            return list.DataTemplates[index];
                        }
                        else
                        {
                            // Matches on the x:Name given to the template, for example "Compact"
                            // picks the template declared with that name.
                            DataTemplate template = list.DataTemplates.FirstOrDefault(t => ((string)t.GetValue(FrameworkElement.NameProperty)).Equals(strValue));
                            if (template != null)
                                return template;
                            throw new ArgumentException("The list template name is invalid :" + strValue, "ListTemplate");
                        }
                    }
                    else

                        throw new ArgumentException("The list template name is invalid", "ListTemplate");
                }
                else if (list.Resources != null && (value is string))
                {
                    // A missing key yields null, so execution falls through to ItemTemplate.
                    DataTemplate template = (DataTemplate)list.Resources[value];
                    if (template != null)
                        return template;
                }
                return list.ItemTemplate;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Read-only list over a forward-only enumerator that pulls items in chunks only when an
        /// index or enumeration reaches them. Until the source runs out, Count reports a
        /// placeholder. When the source runs out, Count becomes the real total and a Reset
        /// notification is raised. Every mutating member throws NotSupportedException.
        /// </summary>
        class ListSource<T> : IList, ICollection, IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, System.Collections.Specialized.INotifyCollectionChanged
        {
            private IEnumerator m_enumerator;
            private List<object> m_innerList;
            /// <summary>
            /// Placeholder total reported until the enumerator is exhausted. Example with a 45-item
            /// source: the constructor loads 1 item; reading index 1 loads up to 31; reading index
            /// 31 asks for 61, hits the end at 45, sets Count to 45 and raises Reset.
            /// </summary>
            private int m_count = 10000;
            public ListSource(System.Collections.IEnumerable source)
            {
                m_enumerator = source.GetEnumerator();
                m_innerList = new List<object>();
                // Reads the first item at once. For an empty source this already closes the
                // enumerator and sets Count to 0, before any handler can be subscribed.
                EnsureLoaded(0, 1); //preload
            }
            /// <summary>
            /// Returns true straight away when the index is already loaded. Otherwise it reads
            /// until index + loadCount items are held or the source ends, and returns whether the
            /// index now exists.
            /// </summary>
            private bool EnsureLoaded(int index, int loadCount)
            {
                if (index >= m_innerList.Count)
                {
                    // A null enumerator means the source has finished or was closed, so indexes
                    // past the loaded items report false.
                    if (m_enumerator == null)
                        return false;
                    // Example: index 40 with loadCount 30 keeps reading until 70 items are held.
                    var bottomLimit = index + loadCount; //preload 
                    while (m_innerList.Count < bottomLimit)
                    {
                        if (m_enumerator.MoveNext())
                        {
                            m_innerList.Add(m_enumerator.Current);
                            continue;
                        }
                        //completed
                        CloseEnumerator();
                        m_count = m_innerList.Count;
                        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                        break;
                    }
                    return index < m_innerList.Count;
                }
                return true;
            }
            /// <summary>
            /// Nulls the field before disposing, so any later EnsureLoaded call stops reading.
            /// DataSource calls this on the old wrapper when it is replaced.
            /// </summary>
            public void CloseEnumerator() //dispose
            {
                if (m_enumerator != null)
                {
                    var disposable = m_enumerator as IDisposable;
                    m_enumerator = null;
                    if (disposable != null) disposable.Dispose();
                }
            }

            #region IList<T> Members

            /// <summary>
            /// Searches only the items loaded so far and never triggers loading.
            /// </summary>
            public int IndexOf(T item)
            {
                return m_innerList.IndexOf(item);
            }

            public void Insert(int index, T item)
            {
                throw new System.NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new System.NotSupportedException();
            }

            public T this[int index]
            {
                get
                {
                    // An index past the end of the source yields default(T) instead of throwing.
                    return EnsureLoaded(index, 30) ? (T)m_innerList[index] : default(T);
                }
                set
                {
                    throw new System.NotSupportedException();
                }
            }

            #endregion

            #region ICollection<T> Members

            public void Add(T item)
            {
                throw new System.NotSupportedException();
            }

            public void Clear()
            {
                throw new System.NotSupportedException();
            }

            public bool Contains(T item)
            {
                return m_innerList.Contains(item);
            }

            public void CopyTo(T[] array, int arrayIndex)
            {
            }

            public int Count
            {
                get { return m_count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(T item)
            {
                throw new System.NotSupportedException();
            }

            #endregion

            #region IEnumerable<T> Members

            /// <summary>
            /// Each step loads up to 30 items ahead, so a full enumeration drains the underlying
            /// source and finally fixes Count.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                for (var i = 0; EnsureLoaded(i, 30); i++)
                    yield return (T)m_innerList[i];
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion

            public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
            /// <summary>
            /// Raised from inside EnsureLoaded, so handlers run during the indexer or enumeration
            /// call that reached the end.
            /// </summary>
            public void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                if (CollectionChanged != null)
                    CollectionChanged(this, args);
            }

            #region IList Members

            public int Add(object value)
            {
                throw new System.NotSupportedException();
            }

            public bool Contains(object value)
            {
                return ((IList)m_innerList).Contains(value);
            }

            public int IndexOf(object value)
            {
                return ((IList)m_innerList).IndexOf(value);
            }

            public void Insert(int index, object value)
            {
                throw new System.NotSupportedException();
            }

            public bool IsFixedSize
            {
                get { return true; }
            }

            public void Remove(object value)
            {
                throw new System.NotSupportedException();
            }

            object System.Collections.IList.this[int index]
            {
                get
                {
                    return this[index];
                }
                set
                {
                    throw new System.NotSupportedException();
                }
            }

            #endregion

            #region ICollection Members

            /// <summary>
            /// Copies only the items loaded so far.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                ((ICollection)m_innerList).CopyTo(array, index);
            }

            public bool IsSynchronized
            {
                get { return ((ICollection)m_innerList).IsSynchronized; }
            }

            public object SyncRoot
            {
                get { return ((ICollection)m_innerList).SyncRoot; }
            }

            #endregion
        }

		/// <summary>
		/// Carries the row container whose button was pressed.
		/// </summary>
		public class PhoneButtonClickEventArgs : System.EventArgs
		{
			public AdvancedListItem Row
			{
				get;
				private set;
			}

			public PhoneButtonClickEventArgs(AdvancedListItem row)
			{
				this.Row = row;
			}
		}

        /// <summary>
        /// An IList is used directly. Any other enumerable is wrapped in a lazily loading
        /// ListSource, so only viewed rows are read from it. The scroll position is reset to the
        /// top-left after every assignment.
        /// </summary>
        public System.Collections.IEnumerable DataSource
        {
            get
            {
                return this.ItemsSource;
            }
            set
            {
                // Only a wrapper created by this setter is closed; an IList source is left alone.
                ListSource<object> oldSource = this.ItemsSource as ListSource<object>;
                if (oldSource != null)
                    oldSource.CloseEnumerator();
                if (value != null)
                {
                    var cc = value as IList;
                    if (cc != null)
                    {
                        this.ItemsSource = value;
                    }
                    else
                    {
                        var ds = new ListSource<object>(value);
                        this.ItemsSource = ds;
                    }
                }
                else
                    this.ItemsSource = null;


                // GetTemplateChild gives null before the control template is applied or when it
                // has no part with this name, so the reset is skipped.
                ScrollViewer sv = (ScrollViewer)GetTemplateChild("ScrollViewer");
                if (sv != null)
                {
                    sv.ScrollToHorizontalOffset(0.0);
                    sv.ScrollToVerticalOffset(0.0);
                }
            }
        }

        /// <summary>
        /// No setter: the same collection instance lives as long as the list, and is filled from
        /// XAML or code.
        /// </summary>
        public ObservableCollection<DataTemplate> DataTemplates { get { return templateCollection; } }

        public bool BindTemplates
        {
            get
            {
                return (bool)GetValue(BindTemplatesProperty);
            }
            set
            {
                SetValue(BindTemplatesProperty, value);
            }
        }
        public string NormalTemplate
        {
            get
            {
                return (string)GetValue(NormalTemplateProperty);
            }
            set
            {
                SetValue(NormalTemplateProperty, value);
            }
        }
        public string SelectedTemplate
        {
            get
            {
                return (string)GetValue(SelectedTemplateProperty);
            }
            set
            {
                SetValue(SelectedTemplateProperty, value);
            }
        }

        /// <summary>
        /// Skipped entirely when a selector is set, since the selector chooses templates when they
        /// are applied. With BindTemplates, the template properties are bound to paths on the data
        /// item. Otherwise they are resolved once: normal is NormalTemplate, else DataTemplates[0],
        /// else ItemTemplate; selected is SelectedTemplate, else DataTemplates[1] when two or more
        /// exist, else the normal one. Example: two templates and neither name set gives normal [0]
        /// and selected [1].
        /// </summary>
        internal virtual void BindListItem(AdvancedListItem item)
        {
            if (ItemTemplateSelector != null)
                return;
            if (BindTemplates)
            {
                // The converter receives the row container as its parameter, so it can reach the
                // list's DataTemplates and Resources while resolving the bound value.
                item.SetBinding(AdvancedListItem.NormalTemplateProperty, new Binding(NormalTemplate) { Converter = NormalProvider, ConverterParameter = item });
                item.SetBinding(AdvancedListItem.SelectedTemplateProperty, new Binding(SelectedTemplate) { Converter = SelectedProvider, ConverterParameter = item });
            }
            else
            {
                DataTemplate normal = null;
                if (string.IsNullOrEmpty(NormalTemplate))
                {
                    if (DataTemplates == null || DataTemplates.Count == 0)
                        normal = ItemTemplate;
                    else
                        normal = DataTemplates[0];
                }
                else
                    normal = (DataTemplate)NormalProvider.Convert(NormalTemplate, null, item, null);

                item.NormalTemplate = normal;
                if (string.IsNullOrEmpty(SelectedTemplate))
                    item.SelectedTemplate = DataTemplates.Count > 1 ? DataTemplates[1] : normal;
                else
                    item.SelectedTemplate = (DataTemplate)SelectedProvider.Convert(SelectedTemplate, null, item, null);
            }
        }

        /// <summary>
        /// When set, this overrides the per-item normal and selected templates in every code path
        /// that applies a template.
        /// </summary>
        public IDataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (IDataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                SetValue(ItemTemplateSelectorProperty, value);
            }
        }
    }
}
