/*
 * Shows a list of rows under a search box and narrows the rows as the user types. Rows come either
 * from an object assigned to Data, which becomes the list's source, or from a data connector that
 * the list loads itself. Each text change sends the box's text to OnFilterCriteriaChanged, which
 * builds a filtered source from the Data object without changing that object, so clearing the box
 * restores it. DisplayFields must be set before filtering or reading values, because it drives
 * both the row template and the fields searched. Picked values are read back through GetValue,
 * ReturnValue and DisplayValue using the ValueFields column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CylaLia.WebAPI.Model.BusinessItem;
using Newtonsoft.Json.Linq;
using Renvaren.Controls;
using Renvaren.Controls.AdvancedList;
using Renvaren.Controls.CommonControls;

namespace CylaLia.Controls
{
    /// <summary>
    /// A filter text box above a Renvaren AdvancedList. Typing filters the rows of Data only when Data
    /// is a JArray or SubBusinessItemContainers. For other source types, non-empty filter text
    /// leaves the list unchanged.
    /// </summary>
    public class FilterList : UserControl
    {
        /// <summary>
        /// Raised when a row is picked, but only in single-select mode; handlers read the pick
        /// through ReturnValue or GetValue.
        /// </summary>
        public event EventHandler SelectedValue;

        private TouchTextBox _tbxFilterText;
        private AdvancedList _list;

        private String[] _searchFields;
        private String _selectStatment;
        private String _selectParamValue;
        private String _returnValue;
        private String _valueFields;
        private String[] _displayValue;
        private Boolean _multiSelect;
        private String[] _displayFields;
        /// <summary>
        /// Unfiltered source, kept apart from the list's DataSource, which filtering replaces with
        /// a subset; every filter pass starts again from this object.
        /// </summary>
        private Object _data;
        
        /// <summary>
        /// Lays out the search box and list from the size set by InitializeComponent (224 by 299).
        /// If the box keeps its 21-pixel height, the box is 218 wide at (3,3), and the list starts
        /// at y = 5 + 21 + 10 = 36 with height 299 - 2 - 21 - 20 - 21 = 235; OnResize later
        /// recomputes the height as Height - 36 - 5.
        /// </summary>
        public FilterList()
        {
            InitializeComponent();
            _tbxFilterText = new TouchTextBox();
            _tbxFilterText.Location = new Point(3, 3);
            _tbxFilterText.Size = new Size(Width - 6, 21);
            _tbxFilterText.BorderStyle = RenvarenBorderStyle.SingleLine;
            _tbxFilterText.DefaultText = "Wyszukiwanie";
            _tbxFilterText.TextChanged += new EventHandler(_tbxFilterText_TextChanged);

            _list = new AdvancedList();
            _list.AutoSelectRow = false;
            _list.Border = false;
            _list.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _list.Size = new Size(Width, Height - 2 - _tbxFilterText.Height - 20 - _tbxFilterText.Height);
            _list.Location = new Point(0, 5 + _tbxFilterText.Height + 10);
            _list.ScrollbarOverlap = false;
            _list.TouchScrolling = true;
            _list.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.Single;
            _list.ShowScrollbar = false;
            _list.RowSelect += new RowEventHandler(_list_RowSelect);

            this.Controls.Add(_list);
            this.Controls.Add(_tbxFilterText);

            this.BackColor = Color.White;
        }

      

        /// <summary>
        /// Every edit, including one made by the SelectParamValue setter, runs the filter again
        /// with the full box text.
        /// </summary>
        void _tbxFilterText_TextChanged(object sender, EventArgs e)
        {
            OnFilterCriteriaChanged(_tbxFilterText.Text);
        }
        void _list_RowSelect(object sender, RowEventArgs e)
        {
            // In multi-select mode a row click only changes the selection, so listeners get no
            // event.
            if (MultiSelect == false)
            {
                if (SelectedValue != null)
                    SelectedValue(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            base.OnPaint(e);
            Rectangle rect = this.ClientRectangle;
            rect.Height -= 1;
            rect.Width -= 1;
        }
      
        /// <summary>
        /// Keeps the box 3 pixels in from each side and stretches the list to 5 pixels above the
        /// bottom edge, leaving its top where the constructor put it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The null checks matter because InitializeComponent sets the size, which can raise a
            // resize before the constructor has created these controls.
            if (_tbxFilterText != null)
            {
                _tbxFilterText.Size = new Size(Width - 6, 21);
            }
            if (_list != null)
            {
                _list.Size = new Size(Width, (Height - _list.Location.Y) - 5);
            }
        }
 
        
        /// <summary>
        /// Returns the text of one column of the picked row, or an empty string when field is null
        /// or nothing is picked. Single-select mode strips double quotes from both ends, so a cell
        /// reading "A1" with its quote marks gives A1. Multi-select mode joins the column values of
        /// all picked rows with semicolons, for example A1;B7, without trimming quotes. With
        /// nothing picked in multi-select mode and a source of exactly one item, it uses that
        /// item's column value.
        /// </summary>
        public string GetValue(string field)
        {
            string ret = "";
            if (field != null)
            {
                _displayValue = new string[_displayFields.Length];

                if (MultiSelect == false)
                {
                    if (_list.SelectedRow != null)
                    {
                        ret = _list.SelectedRow[field].ToString().Trim(new char[] { '"' });
                    }
                }
                else
                {
                    if (_list.SelectedRows != null && _list.SelectedRows.Length > 0)
                    {
                        ret = "";
                        for (int i = 0; i < _list.SelectedRows.Length; i++)
                        {
                            // The separator goes before each value except the first, so the result
                            // has no leading or trailing semicolon.
                            if (ret!="")
                                ret += ";";
                            ret += _list.SelectedRows[i][field].ToString();
                            
                        }
                    }
                    else if (ItemsCount == 1)
                    {
                        // The assignment is the same on every pass, giving the first row's value
                        // of field; the length of the ValueFields string only decides whether it
                        // runs at all.
                        for (int i = 0; i < _valueFields.Length; i++)
                        {
                            ret = _list.DataRows[0][field].ToString();
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Only stored; filtering searches DisplayFields, not these fields.
        /// </summary>
        public string[] SearchFields
        {
            set
            {
                _searchFields = value;
                OnSearchFieldsChanged();
            }
            get
            {
                return _searchFields;
            }
        }

        /// <summary>
        /// Setting the fields rebuilds the row templates; each cell takes the list's width at that
        /// moment, so size the control first.
        /// </summary>
        public string[] DisplayFields
        {
            set
            {
                _displayFields = value;
                prepareTemplate();
            }
            get
            {
                return _displayFields;
            }
        }
        /// <summary>
        /// Writing the box text fires TextChanged, so the list is filtered to this value at once;
        /// the caret then moves after the last character, so further typing appends.
        /// </summary>
        public string SelectParamValue
        {
            set
            {
                _selectParamValue = value;
                _tbxFilterText.Text = _selectParamValue;
                _tbxFilterText.SelectionStart = _tbxFilterText.Text.Length;
            }
            get
            {
                return _selectParamValue;
            }
        }

        /// <summary>
        /// The getter recomputes from the picked row on every read, so a value passed to the setter
        /// is replaced on the next read.
        /// </summary>
        public string ReturnValue
        {
            set
            {
                _returnValue = value;
            }
            get
            {
                _returnValue = GetValue(_valueFields);
                return _returnValue;
            }
        }

        public string ValueFields
        {
            set
            {
                _valueFields = value;
            }
            get
            {
                return _valueFields;
            }
        }

        /// <summary>
        /// Wraps the same single value that ReturnValue gives, even in multi-select mode, where it
        /// is one semicolon-joined string.
        /// </summary>
        public string[] DisplayValue
        {
            get
            {
                _displayValue = new String[] { GetValue(_valueFields) };
                return _displayValue;
            }
        }

        /// <summary>
        /// The flag is kept here as well as on the list because RowSelect and GetValue branch on
        /// it.
        /// </summary>
        public Boolean MultiSelect
        {
            set
            {
                _multiSelect = value;
                _list.MultiSelect = value;
            }
            get
            {
                return _multiSelect;
            }
        }

        /// <summary>
        /// Write-only: hands row loading to the connector with delayed loading, expecting 50 rows,
        /// and starts the load at once. Filtering reads Data, not rows loaded this way.
        /// </summary>
        public IDataConnector DataConnector
        {
            set
            {
                _list.DelayLoad = true;
                _list.ExpectedRows = 50;
                _list.DataConnector = value;
                _list.LoadData();
            }
        }

        /// <summary>
        /// Setting a source also clears the active row (index -1), so no old position carries over
        /// to the new rows; the current filter text is not applied again.
        /// </summary>
        public Object Data
        {
            get { return _data; }
            set
            {
                _data = value;
                _list.DataSource = _data;
                _list.ActiveRowIndex = -1;
            }
        }

        /// <summary>
        /// Returns -1 when there is no source, or when the source is neither a DataTable nor a
        /// System.Array; a JArray or any other collection counts as -1.
        /// </summary>
        public Int32 ItemsCount
        {
            get
            {
                if (_list.DataSource != null)
                {
                    if (_list.DataSource is DataTable)
                        return (_list.DataSource as DataTable).Rows.Count;
                    else if (_list.DataSource is Array)
                        return (_list.DataSource as Array).Length;
                }
                return -1;
            }
        }

        protected void OnDataChanged()
        {

        }
        protected void OnSearchFieldsChanged()
        {
            StringBuilder sb = new StringBuilder();

        }
        /// <summary>
        /// An empty box restores the full Data object. Otherwise only JArray and
        /// SubBusinessItemContainers sources are filtered: a row stays when the lower-cased text of
        /// any display field contains the lower-cased filter, using the invariant culture so
        /// results do not shift with the device's locale. Each pass batches the change between
        /// BeginUpdate and EndUpdate and clears the selection, since the old selected row may no
        /// longer be shown.
        /// </summary>
        protected void OnFilterCriteriaChanged(string filterValue)
        {
            if (String.IsNullOrEmpty(filterValue))
            {
                _list.DataSource = _data;
                return;
            }
            if (_data != null)
            {//odfiltrowanie w przypadku JArray
                JArray array = _data as JArray;
                if (array != null)
                {
                    var firstToken =_displayFields.First();
                    var filteredData = new List<JToken>();

                    //wyszukiwanie JObject po kryteriach
                    for (int i = 0; i < _displayFields.Length;i++)
                    {
                        // Each field's matches are collected in a separate pass, so a row that
                        // matches two fields lands here twice; List.AddRange runs the query within
                        // the same iteration, so the lambda reads the current i.
                        filteredData.AddRange(array.Where(tk => (tk.Value<string>(_displayFields[i])).ToLower(System.Globalization.CultureInfo.InvariantCulture)
                            .Contains(filterValue.ToLower( System.Globalization.CultureInfo.InvariantCulture))));
                    }
                    
                    var finalFiltereData = new JArray();
                    
                    //usunięcie powtarzających się przedmiotów
                    foreach (var f in filteredData)
                    {
                        // JTokenEqualityComparer compares tokens by deep value, so a row matched
                        // on several fields, like any rows with identical content, keeps one copy.
                        // Example: filter ab with fields Name and Code keeps the row {Name: Abc,
                        // Code: xab} once.
                        if(!finalFiltereData.Contains(f , new Newtonsoft.Json.Linq.JTokenEqualityComparer()))
                            finalFiltereData.Add(f);
                    }

                    var itemsCount = 0;
                    // When nothing matches, the list gets no source and zero expected rows instead
                    // of an empty array.
                    if (finalFiltereData.Count == 0)
                        finalFiltereData = null;
                    else
                        itemsCount = finalFiltereData.Count;

                    _list.BeginUpdate();
                    _list.ExpectedRows = itemsCount;
                    _list.DataSource = finalFiltereData;
                    _list.SelectedRow = null;
                    _list.EndUpdate();
                }
                //odfiltrowanie w przypadku SubBusinessItemContainers - czyli ConfirmationDetail
                else
                {
                    var subBusinessItemContainers = _data as SubBusinessItemContainers;
                    if (subBusinessItemContainers != null)
                    {
                        SubBusinessItemContainers filteredData = new SubBusinessItemContainers();

                        var firstToken = _displayFields.First();

                        //wyszukiwanie JObject po kruiteriach
                        for (int i = 0; i < _displayFields.Length; i++)
                        {
                            // The Contains test skips rows already taken for an earlier field, so
                            // the result holds no repeats; matching uses the text of each row's
                            // indexer value.
                            filteredData.AddRange(subBusinessItemContainers.Where(tk => 
                                !filteredData.Contains(tk) &&
                                tk[_displayFields[i]].ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)
                                .Contains(filterValue.ToLower(System.Globalization.CultureInfo.InvariantCulture))));
                        }

                      
                        _list.BeginUpdate();
                        _list.ExpectedRows = filteredData.Count;
                        _list.DataSource = filteredData;
                        _list.SelectedRow = null;
                        _list.EndUpdate();
                    }
                }
            }
        }
        /// <summary>
        /// Builds one row layout with one text cell per display field, stacked top to bottom, each
        /// as wide as the list and 20 pixels tall, plus a pressed-state copy. It sets these as the
        /// list's normal and selected templates.
        /// </summary>
        private void prepareTemplate()
        {
            
            _list.Templates.Clear();

            // Create a row template (the cell templates are added to this)
            RowTemplate rt = new RowTemplate();
            RowTemplate rt_MouseDown = new RowTemplate();
            RowTemplate rt_Selected = new RowTemplate();

            // Current position and size
            int offsetY = 0;
            if (_displayFields != null)
            {
                int cellWidth = _list.Width;
                int cellHeight = 20;

                // Example: three fields give cells at y 0, 20 and 40, and offsetY ends at 60,
                // which becomes the row height of both templates that are added.
                for (int i = 0; i < _displayFields.Length; i++)
                {
                    // Create cell template
                    TextCell ct = new TextCell();

                    // IMPORTANT: Set data source of template
                    ct.CellSource.SourceType = CellSourceType.ColumnData;

                    // Set column to read data from
                    ct.CellSource.ColumnName = _displayFields[i];

                    // Set position and size
                    ct.Bounds = new Rectangle(0, offsetY, cellWidth, cellHeight);

                    // Set text alignment
                    ct.Alignment = Renvaren.Controls.AdvancedList.Alignment.CenterLeft;

                    // Add cell template to row template
                    rt.CellTemplates.Add(ct);

                    // Create a copy of the cell and add it to the pressed template
                    // - Even thou the row is the same the cells may be different
                    TextCell ctPressed = new TextCell(ct);
                    rt_MouseDown.CellTemplates.Add(ctPressed);

                    // Create another copy of the cell
                    TextCell ctSelected = new TextCell(ct);
                    ctSelected.CellSource.SourceType = CellSourceType.TableValue;

                    // Update offset for next cell
                    offsetY = (offsetY + cellHeight);
                }
            }
            // Set background color
            rt.BackColor = Color.WhiteSmoke;
            rt_MouseDown.BackColor = Color.DarkGray;

            // Create a gradient color for the selected template
            rt_Selected.GradientBackColor = new Renvaren.Drawing.GradientColor(Color.WhiteSmoke, Color.Gainsboro, Color.Silver, Color.Gray, Renvaren.Drawing.FillDirection.TopToBottom);

            // Set row template height
            rt.Height = offsetY;
            rt_MouseDown.Height = offsetY;
            rt_Selected.Height = 21;

            // Add row template to list and get back index to be used with templates
            _list.TemplateIndex = _list.Templates.Add(rt);

            // Assign the pressed templates
            _list.SelectedTemplateIndex = _list.Templates.Add(rt_MouseDown);

            // The template set is also written to template.xml in the folder of the executing
            // assembly's first module, each time DisplayFields is set.
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            path = System.IO.Path.Combine(path, "template.xml");
            _list.SaveXml(path);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        private void InitializeComponent()
        {
             this.SuspendLayout();
             // 
             // UserControl1
             // 
             this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
             this.Name = "UserControl1";
             this.Size = new System.Drawing.Size(224, 299);
             this.ResumeLayout(false);
        }
    }
}
