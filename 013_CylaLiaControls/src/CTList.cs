/*
 * Extends a list control so that rows are drawn from row templates built out of column or template
 * descriptions, and so that a quick press and release on a row raises a selected-value event.
 * InitUI builds the templates once, either from CTTeplates by name or from Columns as a fixed set
 * of eight. While data loads, CTList_ValidateData chooses each row's template from its HiddenRow,
 * Highlighted, CTListTemplate, Completed and UoM fields. The mouse, scroll and row-select handlers
 * share the recorded mouse-down state to decide what counts as a click. Value reads the ValueField
 * of the selected row or rows through GetValue, and both events are raised only while Value is not
 * null.
 */
using CylaLia.WebAPI.Model;
using CylaLia.WebAPI.Model.UI.ApplicationDescription;
using Renvaren.Controls.AdvancedList;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CylaLia.Controls
{
    /// <summary>
    /// Callers set ValueField, RowHeight, UseMultiSelect and either Columns or CTTeplates, then
    /// call InitUI; the templates are built only at that call, so later changes to those properties
    /// take effect only when InitUI is called again.
    /// </summary>
    public class CTList : AdvancedList
    {
        /// <summary>
        /// Holds the last result of the Value getter; it is overwritten on every read, so it is
        /// never a stale cache that needs clearing.
        /// </summary>
        private string _value;
        /// <summary>
        /// Name of the row field that Value, GetValue and SetSelectionForRow read.
        /// </summary>
        private string _valueField;
        /// <summary>
        /// Column descriptions used by PrepareTemplates when CTTeplates is null.
        /// </summary>
        private CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn[] _columns;
        /// <summary>
        /// Mirrors base.MultiSelect through the UseMultiSelect setter.
        /// </summary>
        private bool _useMultiSelect;
        /// <summary>
        /// Backing delegate for SelectedValue; several handlers compare it with null to decide
        /// whether to raise the event and move row templates at all.
        /// </summary>
        private EventHandler _selectedValueHandler;
        private EventHandler _cellClickHandler;

        /// <summary>
        /// Raised through OnSelectedValue, which only fires while Value is not null, and also
        /// invoked directly by CTList_KeyUp on Enter, which skips that check.
        /// </summary>
        public event EventHandler SelectedValue { add { this._selectedValueHandler += value; } remove { this._selectedValueHandler -= value; } }
        public event EventHandler CellClickForTemplatedRow { add { this._cellClickHandler += value; } remove { this._cellClickHandler -= value; } }

        /// <summary>
        /// Set to true by CTList_MouseUp when it recognises a click on a row; nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool StatusSelectedValue { get; set; }

        public int LastPositionScrollBar { get; set; }

        public int LastActiveRowIndex { get; set; }

        /// <summary>
        /// The mouse-down point, row and time are recorded by CTList_MouseDown and checked by
        /// CTList_MouseUp; Point.Empty and -1 mean that no click is pending.
        /// </summary>
        private Point _mouseDownPosition = Point.Empty;
        private int _mouseDownRowIdx = -1;
        private int _mouseDownTickCount = -1;

        /// <summary>
        /// Base row height before scaling by the application HeightFactor; it is read only when
        /// PrepareTemplates builds the templates.
        /// </summary>
        private int _rowHeight = 38;

        /// <summary>
        /// Row selection is not automatic, because the class decides selection itself from
        /// mouse-down, mouse-up and tick-count data.
        /// </summary>
        public CTList()
        {
            base.AutoSelectRow = false;
            base.Border = false;
            base.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            base.ScrollbarOverlap = false;
            base.TouchScrolling = true;
            base.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.SelectDeselect;
            LastActiveRowIndex = -1;
            base.DelayLoad = true;
            base.ToolTipType = Renvaren.Controls.AdvancedList.ToolTipType.Static;
            // Doubles whatever scrollbar width the base control had by default.
            base.ScrollbarWidth *= 2;
            base.KeyNavigation = true;
            // The base events are wired here once; every handler depends on the shared mouse-down
            // fields declared above.
            base.ValidateData += new ValidateDataEventHandler(CTList_ValidateData);
            base.KeyUp += new KeyEventHandler(CTList_KeyUp);
            base.MouseUp += new MouseEventHandler(CTList_MouseUp);
            base.MouseDown += new MouseEventHandler(CTList_MouseDown);
            base.Scroll += new EventHandler(CTList_Scroll);
            base.RowSelect += new RowEventHandler(CTList_RowSelect);
            base.CellClick += new CellEventHandler(OnCellClick);
        }

        #region Overrided Methods and events
        /// <summary>
        /// Any exception thrown by the base mouse-up handling is swallowed, so a failure there does
        /// not reach the caller of the message loop.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Exceptions are caught and dropped on purpose, so the base mouse-up never throws out
            // of this override.
            try
            {
                base.OnMouseUp(e);
            }
            catch (Exception)
            {
                //ignore;
            }
        }

        /// <summary>
        /// Clearing the recorded point and row on scroll means a press that turns into a scroll is
        /// not later treated as a row click by CTList_MouseUp.
        /// </summary>
        private void CTList_Scroll(object sender, EventArgs e)
        {
            // Cancel last click event - scrollbar was clicked
            _mouseDownPosition = Point.Empty;
            _mouseDownRowIdx = -1;
        }

        /// <summary>
        /// Records where the press happened and on which row, for CTList_MouseUp to compare
        /// against.
        /// </summary>
        private void CTList_MouseDown(object sender, MouseEventArgs e)
        {
            _mouseDownPosition = new Point(e.X, e.Y);
            CellEventArgs cea = GetCellAtPoint(_mouseDownPosition);
            // A press that is not on a cell (no cell, or CellIndex -1) clears the pending click,
            // so the following release cannot select anything.
            if (cea == null || cea.CellIndex == -1)
            {
                _mouseDownPosition = Point.Empty;
                _mouseDownRowIdx = -1;
            }
            else
            {
                _mouseDownRowIdx = cea.RowIndex;
            }
            // The time is recorded even when no cell was hit; CTList_MouseUp also needs a matching
            // row, so this alone never makes a click.
            _mouseDownTickCount = Environment.TickCount;
        }

        /// <summary>
        /// In single-select mode with a SelectedValue subscriber, the clicked row is deselected and
        /// shown with template 2, and the first other row already on template 2 goes back to
        /// template 0. In multi-select mode the row toggles between templates 0 and 2.
        /// OnSelectedValue is raised first in both modes.
        /// </summary>
        private void CTList_CellClick(object sender, CellEventArgs e)
        {
            Console.WriteLine("ct list, row clicked");
            OnSelectedValue(this, EventArgs.Empty);
            // Before Value is read to raise the event, nothing has changed the selection, so the
            // event carries the previous selection.
            if (!base.MultiSelect)
            {
                if (_selectedValueHandler != null)
                {
                    try
                    {
                        if (base.DataRows != null)
                        {
                            // Only the first row found on template 2 is reset, because the loop
                            // breaks; this relies on at most one row being on template 2 in
                            // single-select mode.
                            foreach (Renvaren.Controls.AdvancedList.Row a in base.DataRows)
                            {
                                if (a.TemplateIndex == 2)
                                {
                                    a.TemplateIndex = 0;
                                    break;
                                }
                            }
                        }
                        // The base Selected flag is cleared and the highlight is shown through the
                        // template instead; any exception from this block is ignored.
                        e.DataRow.Selected = false;
                        e.DataRow.TemplateIndex = 2;
                    }
                    catch (Exception)
                    {
                        //ignored;
                    }
                }
            }

            // A row on any template other than 0 (for example 3 from Highlighted) is set to 0 by
            // this toggle, not to 2.
            if (base.MultiSelect)
            {   // for changing color for selected row
                if (e.DataRow.TemplateIndex == 0)
                {
                    e.DataRow.TemplateIndex = 2;
                }
                else
                {
                    e.DataRow.TemplateIndex = 0;
                }
            }
        }

        /// <summary>
        /// A release counts as a click only when it lands on the same row as the press and comes
        /// less than 500 ms later. For example, a press at tick 10,000 on row 4 and a release at
        /// tick 10,350 on row 4 gives diff 350, so the click is taken; a release at 10,600 is not.
        /// </summary>
        private void CTList_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                int currentTickCount = Environment.TickCount;
                // Int subtraction of two TickCount values still gives the right gap when the
                // counter wraps past int.MaxValue, since C# arithmetic is unchecked by default.
                int diff = currentTickCount - _mouseDownTickCount;
                CellEventArgs cea = GetCellAtPoint(new Point(e.X, e.Y));
                // _mouseDownRowIdx can also have been set by CTList_RowSelect, so a row selected
                // by the base control counts as the pressed row.
                if (cea != null && cea.RowIndex != -1
                    && cea.RowIndex == _mouseDownRowIdx && diff < 500)
                {
                    this.StatusSelectedValue = true;
                    if (!base.MultiSelect)
                    {
                        if (_selectedValueHandler != null)
                        {
                            // ActiveRowIndex and LastActiveRowIndex are set to the clicked row
                            // before the event is raised, so handlers see that row as active.
                            this.ActiveRowIndex = this.LastActiveRowIndex = cea.RowIndex;
                            OnSelectedValue(this, EventArgs.Empty);
                            try
                            {
                                // After the event, the first row still showing template 2 returns
                                // to template 0; errors in this reset are swallowed.
                                if (base.DataRows != null)
                                {
                                    foreach (Renvaren.Controls.AdvancedList.Row a in base.DataRows)
                                    {
                                        if (a.TemplateIndex == 2)
                                        {
                                            a.TemplateIndex = 0;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the checks above throw, so every press and release pair is used
                // at most once.
                _mouseDownPosition = Point.Empty;
                _mouseDownRowIdx = -1;
            }
        }

        /// <summary>
        /// Enter in single-select mode confirms the current selection the way a click does, but
        /// only while a SelectedValue subscriber exists.
        /// </summary>
        private void CTList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !base.MultiSelect && null != _selectedValueHandler)
            {
                // This call skips OnSelectedValue, so subscribers are invoked even when Value is
                // null.
                _selectedValueHandler(this, EventArgs.Empty);
                {
                    try
                    {
                        if (base.DataRows != null)
                        {
                            foreach (Renvaren.Controls.AdvancedList.Row a in base.DataRows)
                            {
                                if (a.TemplateIndex == 2)
                                {
                                    a.TemplateIndex = 0;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //ignored;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each row as it is validated and picks its template. Later checks win over
        /// earlier ones: CTListTemplate overrides Highlighted, and Completed can override both.
        /// With the eight default templates from PrepareTemplates, indexes 3 to 7 are copy,
        /// no-stock, low-stock, available and deleted.
        /// </summary>
        private void CTList_ValidateData(object sender, ValidateDataArgs e)
        {
            // Field names are matched ignoring case to test that the field exists; a HiddenRow
            // value of "true" in any case makes the list skip the row.
            if (e.DataRow.FieldNames.Names.Count(n => n.Equals("HiddenRow", StringComparison.OrdinalIgnoreCase)) > 0
                &&
                e.DataRow["HiddenRow"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                e.Skip = true;
            }
            // The fixed keywords map to fixed template indexes. Any other value is treated as a
            // template name, which is how rows pick a template built by
            // PrepareTemplatesUsingTamplates.
            if (e.DataRow.FieldNames.Names.Count(n => n.Equals("Highlighted", StringComparison.OrdinalIgnoreCase)) > 0
                && e.DataRow["Highlighted"] != null)
            {
                String value = e.DataRow["Highlighted"].ToString();
                if (value.Equals("true", StringComparison.OrdinalIgnoreCase))
                    e.DataRow.TemplateIndex = 3;
                else if (value.Equals("NoStock", StringComparison.OrdinalIgnoreCase))
                    e.DataRow.TemplateIndex = 4;
                else if (value.Equals("LowStock", StringComparison.OrdinalIgnoreCase))
                    e.DataRow.TemplateIndex = 5;
                else if (value.Equals("Grey", StringComparison.OrdinalIgnoreCase))
                    e.DataRow.TemplateIndex = 7;
                else
                {
                    // Only the first template whose name matches, ignoring case, is used; if no
                    // name matches, the row keeps its current template.
                    for (int i = 0; i < base.Templates.Count; i++)
                    {
                        if (base.Templates[i].Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                        {
                            e.DataRow.TemplateIndex = i;
                            e.DataRow.SelectedTemplateIndex = i;
                            break;
                        }
                    }
                }
            }

            // A CTListTemplate field names a template directly. Because it is checked after
            // Highlighted, it replaces the template that Highlighted chose.
            if (e.DataRow.FieldNames.Names.Count(n => n.Equals("CTListTemplate", StringComparison.OrdinalIgnoreCase)) > 0
                    && e.DataRow["CTListTemplate"] != null)
            {
                String value = e.DataRow["CTListTemplate"].ToString();
                for (int i = 0; i < base.Templates.Count; i++)
                {
                    if (base.Templates[i].Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        e.DataRow.TemplateIndex = i;
                        e.DataRow.SelectedTemplateIndex = i;
                        break;
                    }
                }
            }

            // For a row with a Completed field, a UoM of "STU" (any case) ends validation here, so
            // that row never gets template 6. Earlier template choices still stand.
            if (e.DataRow.FieldNames.Names.Count(n => n.Equals("Completed", StringComparison.OrdinalIgnoreCase)) > 0)
            {
                if (e.DataRow.FieldNames.Names.Count(n => n.Equals("UoM", StringComparison.OrdinalIgnoreCase)) > 0)
                {
                    string uom = e.DataRow["UoM"] != null ? e.DataRow["UoM"].ToString() : null;
                    // This return only stops the Completed check; e.Skip and the template choices
                    // already made above are kept.
                    if (uom != null && uom.Equals("STU", StringComparison.OrdinalIgnoreCase)) return;
                }

                if (e.DataRow["Completed"] != null)
                {
                    string finished = e.DataRow["Completed"].ToString();
                    // Template 6 is used only when CTTeplates is null, which is when the eight
                    // fixed templates from PrepareTemplates are active; with named templates,
                    // index 6 could be any template or none.
                    if (finished != null && finished.Equals("1", StringComparison.OrdinalIgnoreCase)
                        && CTTeplates == null)
                    {
                        e.DataRow.TemplateIndex = 6;
                    }
                }
            }
        }

        /// <summary>
        /// Lets a row selection made by the base control stand in for a recorded press, so the
        /// following release on that row is taken as a click.
        /// </summary>
        private void CTList_RowSelect(object sender, RowEventArgs e)
        {
            if (!base.MultiSelect && e != null)
            {
                // Only the row is recorded here; CTList_MouseUp still needs a recent mouse-down
                // tick count.
                _mouseDownRowIdx = e.RowIndex;
            }
            // With named templates in multi-select mode, every row selection raises SelectedValue
            // at once instead of waiting for a click.
            if (base.MultiSelect && CTTeplates != null)
            {
                OnSelectedValue(this, e);
            }
        }
        #endregion

        #region Public Methods and Events
        /// <summary>
        /// Raises CellClickForTemplatedRow only when named templates are in use, a subscriber
        /// exists and Value is not null; the base CellClick arguments are passed on unchanged.
        /// </summary>
        protected void OnCellClick(object sender, EventArgs args)
        {
            if (CTTeplates != null && _cellClickHandler != null && Value != null)
                _cellClickHandler(sender, args);
        }

        /// <summary>
        /// Central raise point for SelectedValue. GetValue returns string.Empty rather than null
        /// when nothing is selected, so an empty selection does not by itself stop the event.
        /// </summary>
        protected void OnSelectedValue(object sender, EventArgs args)
        {
            if (null != _selectedValueHandler && Value != null)
                _selectedValueHandler(sender, args);
        }
        /// <summary>
        /// Returns the field's text for the selected row, or for multi-select all selected rows'
        /// values joined with ";". A null or empty field name, or no selection, gives string.Empty.
        /// </summary>
        public string GetValue(string field)
        {
            string value = string.Empty;
            if (!String.IsNullOrEmpty(field))
            {
                if (!base.MultiSelect)
                {
                    if (base.SelectedRow != null)
                    {
                        if (base.SelectedRow[field] != null)
                        {
                            // Double and decimal values are formatted with the invariant culture,
                            // so 3.5 becomes "3.5" whatever the device culture is. Only this
                            // single-select path trims surrounding double quotes.
                            Type t = base.SelectedRow[field].GetType();
                            if (t == typeof(double) || t == typeof(decimal))
                                value = Convert.ToDouble(base.SelectedRow[field]).ToString(System.Globalization.CultureInfo.InvariantCulture).Trim('\"');
                            else
                                value = base.SelectedRow[field].ToString().Trim('\"');
                        }
                        else
                            value = string.Empty;
                    }
                }
                else
                {
                    if (base.SelectedRows != null)
                    {
                        value = string.Empty;
                        int i;
                        // Rows whose field is null are skipped. A separator is added only once
                        // value is non-empty, so rows holding "A", null and "B" give "A;B", and
                        // rows holding "" and "B" give "B".
                        for (i = 0; i < base.SelectedRows.Length; i++)
                        {
                            Row r = base.SelectedRows[i];
                            if (r[field] != null)
                            {
                                // Values in the multi-select result are not quote-trimmed.
                                if (!string.IsNullOrEmpty(value)) value += ";";
                                Type t = r[field].GetType();
                                if (t == typeof(double) || t == typeof(decimal))
                                    value += Convert.ToDouble(r[field]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                else
                                    value += r[field].ToString();
                            }
                        }
                    }
                }
            }
            return value;
        }
        #endregion

        #region Properties
        public String ValueField
        {
            get
            {
                return _valueField;
            }
            set
            {
                this._valueField = value;
            }
        }

        /// <summary>
        /// Read-only; every read queries the current selection again through GetValue and stores
        /// the result in _value.
        /// </summary>
        public String Value
        {
            get
            {
                _value = GetValue(_valueField);
                return _value;
            }
        }

        public CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn[] Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

        /// <summary>
        /// Multi-select lets a click deselect a row; single-select sets SelectOnly. The mode set in
        /// the constructor therefore holds only until this setter is used.
        /// </summary>
        public bool UseMultiSelect
        {
            get
            {
                return _useMultiSelect;
            }
            set
            {
                _useMultiSelect = value;
                base.MultiSelect = value;

                base.SelectionMode = value ? Renvaren.Controls.AdvancedList.SelectionMode.SelectDeselect : Renvaren.Controls.AdvancedList.SelectionMode.SelectOnly;
            }
        }

        /// <summary>
        /// When set before InitUI, the named templates here replace the fixed eight. Several
        /// handlers also test this for null to tell which template set is active.
        /// </summary>
        public CylaLia.WebAPI.Model.UI.ApplicationDescription.Template[] CTTeplates { get; set; }

        /// <summary>
        /// Changing this after InitUI does not resize existing templates.
        /// </summary>
        public int RowHeight
        {
            get { return _rowHeight; }
            set
            {
                _rowHeight = value;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds eight row templates in a fixed order: standard, selected, error, copy, no-stock,
        /// low-stock, available and deleted. That order gives the indexes 0 to 7 that
        /// CTList_ValidateData and the click handlers use. Each visible Text or Image column adds
        /// one cell to every template, and each template gets its own copy of that cell. The
        /// application description must already be registered under "App:description", because its
        /// scale factors are read without a null check.
        /// </summary>
        private void PrepareTemplates()
        {
            /*
             * <RowTemplates>
             * 
             * <standard>
             * 
             * <selected>
             * 
             * <error-row>
             * 
             * <copy>
             * 
             * <no-stock>
             * 
             * <low-stock>
             * 
             * <available>
             * 
             * <deleted>
             * 
             * </RowTemplates>
             * 
             * 
             * */
            CylaLia.WebAPI.Model.UI.AppDescription.CT_Application appDescription = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>("App:description");
            // Clearing first makes the Add calls below return indexes starting at 0, which the
            // fixed index numbers elsewhere rely on.
            this.Templates.Clear();
            Renvaren.Controls.AdvancedList.RowTemplate rt_standard = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_selected = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_error = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_copy = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_nostock = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_lowstock = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_available = new Renvaren.Controls.AdvancedList.RowTemplate();
            Renvaren.Controls.AdvancedList.RowTemplate rt_deleted = new Renvaren.Controls.AdvancedList.RowTemplate();

            rt_selected.BackColor = Color.FromArgb(66, 151, 231);
            rt_copy.BackColor = Color.LightYellow;

            // With no columns, the templates still get the selection image cells, colours and
            // heights, but no data cells.
            if (_columns != null)
            {
                for (int i = 0; i < _columns.Length; i++)
                {
                    if (_columns[i].Visible == true)
                    {
                        Renvaren.Controls.AdvancedList.Cell cellStandard = null, cellSelected = null, cellError = null, cellCopy = null, cellNoStock = null, cellLowStock = null, cellAvailable = null, cellDeleted = null;

                        // Text cells are right-aligned unless ContentAlignment is 1, which centres
                        // them; column types other than Text and Image are skipped by the continue
                        // below.
                        if (_columns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Text)
                        {
                            cellStandard = new Renvaren.Controls.AdvancedList.TextCell();
                            ((Renvaren.Controls.AdvancedList.TextCell)cellStandard).Alignment = Renvaren.Controls.AdvancedList.Alignment.Right;
                            if (_columns[i].ContentAlignment == 1)
                            {
                                ((Renvaren.Controls.AdvancedList.TextCell)cellStandard).Alignment = Renvaren.Controls.AdvancedList.Alignment.Center;
                            }
                        }
                        else if (_columns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Image)
                        {
                            cellStandard = new Renvaren.Controls.AdvancedList.ImageCell();
                            ((Renvaren.Controls.AdvancedList.ImageCell)cellStandard).ImageListIndex = 0;
                            ((Renvaren.Controls.AdvancedList.ImageCell)cellStandard).AutoResize = false;
                            ((Renvaren.Controls.AdvancedList.ImageCell)cellStandard).AutoHeight = false;
                            ((Renvaren.Controls.AdvancedList.ImageCell)cellStandard).AutoTransparent = false;
                            ((Renvaren.Controls.AdvancedList.ImageCell)cellStandard).Alignment = Renvaren.Controls.AdvancedList.Alignment.Left;
                        }
                        // Skipping before any cell is added keeps every template holding the same
                        // number of column cells.
                        if (cellStandard == null)
                            continue;
                        cellStandard.CellSource.SourceType = Renvaren.Controls.AdvancedList.CellSourceType.DataRowField;
                        cellStandard.CellSource.ColumnName = _columns[i].Alias;
                        // Column bounds are scaled by the application width and height factors, so
                        // the layout follows the same scaling as the rest of the UI.
                        cellStandard.Bounds = CylaLia.WebAPI.Model.RectangleTools.GetRectangle(_columns[i].Bounds, appDescription.WidthFactor, appDescription.HeightFactor);
                        rt_standard.CellTemplates.Add(cellStandard);

                        // Each template gets its own copy of the standard cell, built with the
                        // copy constructor, so settings on one template's cell do not reach the
                        // others through a shared instance.
                        if (_columns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Text)
                        {
                            cellSelected = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellError = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellCopy = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellNoStock = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellLowStock = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellAvailable = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                            cellDeleted = new Renvaren.Controls.AdvancedList.TextCell((Renvaren.Controls.AdvancedList.TextCell)cellStandard);
                        }
                        else if (_columns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Image)
                        {
                            cellSelected = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellError = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellCopy = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellNoStock = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellLowStock = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellAvailable = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                            cellDeleted = new Renvaren.Controls.AdvancedList.ImageCell((Renvaren.Controls.AdvancedList.ImageCell)cellStandard);
                        }

                        rt_selected.CellTemplates.Add(cellSelected);
                        rt_error.CellTemplates.Add(cellError);
                        rt_copy.CellTemplates.Add(cellCopy);
                        rt_nostock.CellTemplates.Add(cellNoStock);
                        rt_lowstock.CellTemplates.Add(cellLowStock);
                        rt_available.CellTemplates.Add(cellAvailable);
                        rt_deleted.CellTemplates.Add(cellDeleted);
                    }
                }
            }

            // An extra image cell with constant data is placed only on the selected and error
            // templates, after the column cells.
            Renvaren.Controls.AdvancedList.ImageCell CellSelectImage = new Renvaren.Controls.AdvancedList.ImageCell();
            // It is drawn 34 by 34 at x 200, centred on the row with a 14-unit offset, all scaled.
            // With RowHeight 38 and both factors 1, y is 19 - 14 = 5, giving the rectangle (200,
            // 5, 34, 34).
            CellSelectImage.Bounds = new Rectangle((int)(200 * appDescription.WidthFactor), (int)(RowHeight * appDescription.HeightFactor) / 2 - (int)(14 * appDescription.HeightFactor), (int)(34 * appDescription.WidthFactor), (int)(34 * appDescription.HeightFactor));

            CellSelectImage.CellSource.SourceType = Renvaren.Controls.AdvancedList.CellSourceType.ConstantData;
            // The cell shows constant data instead of a row field, so every row using this
            // template shows the same content; the copy for the error template uses "3".
            CellSelectImage.CellSource.ConstantData = "2";
            CellSelectImage.ImageListIndex = 0;
            CellSelectImage.AutoResize = false;
            CellSelectImage.AutoHeight = false;
            CellSelectImage.Alignment = Renvaren.Controls.AdvancedList.Alignment.Left;

            // Copied from CellSelectImage, so it keeps the bounds and image settings and only its
            // constant data differs.
            Renvaren.Controls.AdvancedList.ImageCell CellSelectedImage = new Renvaren.Controls.AdvancedList.ImageCell(CellSelectImage);
            CellSelectedImage.CellSource.ConstantData = "3";

            rt_selected.CellTemplates.Add(CellSelectImage);
            rt_error.CellTemplates.Add(CellSelectedImage);

            rt_standard.BackColor = Color.WhiteSmoke;
            rt_nostock.BackColor = Color.IndianRed;
            rt_lowstock.BackColor = Color.FromArgb(255, 255, 0);
            rt_available.BackColor = Color.LimeGreen;
            rt_deleted.BackColor = Color.DarkGray;
            rt_deleted.ForeColor = Color.White;

            // An invisible text cell with empty constant data and bounds (0, 0, -1, -1) is
            // appended to six of the templates, each getting a separate Cell copy.
            Renvaren.Controls.AdvancedList.TextCell linecell = new Renvaren.Controls.AdvancedList.TextCell();
            linecell.CellSource.SourceType = Renvaren.Controls.AdvancedList.CellSourceType.ConstantData;
            linecell.CellSource.ConstantData = "";
            linecell.Visible = false;
            linecell.Bounds = new Rectangle(0, 0, -1, -1);

            Renvaren.Controls.AdvancedList.Cell linecellSel = new Renvaren.Controls.AdvancedList.Cell(linecell);
            Renvaren.Controls.AdvancedList.Cell linecellNoStock = new Renvaren.Controls.AdvancedList.Cell(linecell);
            Renvaren.Controls.AdvancedList.Cell linecellLowStock = new Renvaren.Controls.AdvancedList.Cell(linecell);
            Renvaren.Controls.AdvancedList.Cell linecellAvailable = new Renvaren.Controls.AdvancedList.Cell(linecell);
            Renvaren.Controls.AdvancedList.Cell linecellDeleted = new Renvaren.Controls.AdvancedList.Cell(linecell);

            rt_standard.CellTemplates.Add(linecell);
            rt_selected.CellTemplates.Add(linecellSel);
            rt_nostock.CellTemplates.Add(linecellNoStock);
            rt_lowstock.CellTemplates.Add(linecellLowStock);
            rt_available.CellTemplates.Add(linecellAvailable);
            rt_deleted.CellTemplates.Add(linecellDeleted);
            // All eight templates share one height. For example, RowHeight 38 with HeightFactor
            // 1.5 gives (int)57.0 = 57 pixels.
            rt_standard.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_selected.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_error.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_copy.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_nostock.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_lowstock.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_available.Height = (int)(RowHeight * appDescription.HeightFactor);
            rt_deleted.Height = (int)(RowHeight * appDescription.HeightFactor);

            // Standard becomes the default template and selected the template for selected rows,
            // at indexes 0 and 1.
            TemplateIndex = this.Templates.Add(rt_standard);
            SelectedTemplateIndex = this.Templates.Add(rt_selected);

            // These Add calls give indexes 2 to 7, matching the fixed numbers used in
            // CTList_ValidateData and the click handlers.
            this.Templates.Add(rt_error);
            this.Templates.Add(rt_copy);
            this.Templates.Add(rt_nostock);
            this.Templates.Add(rt_lowstock);
            this.Templates.Add(rt_available);
            this.Templates.Add(rt_deleted);
        }

        //für Templates
        private void PrepareTemplatesUsingTamplates()
        {
            // Builds one row template per entry in CTTeplates, named by its TemplateType so
            // CTList_ValidateData can find it by name. As in PrepareTemplates, the application
            // description must be registered, and it supplies the scale factors.
            CylaLia.WebAPI.Model.UI.AppDescription.CT_Application appDescription = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>("App:description");
            this.Templates.Clear();
            // Templates are added in array order, so each one's index is its position in
            // CTTeplates.
            foreach (Template t in this.CTTeplates)
            {
                Renvaren.Controls.AdvancedList.RowTemplate rt = new Renvaren.Controls.AdvancedList.RowTemplate();
                // The name is what Highlighted and CTListTemplate values are matched against,
                // ignoring case.
                rt.Name = t.TemplateType;
                if (t.DisplayColumns != null)
                {
                    for (int i = 0; i < t.DisplayColumns.Length; i++)
                    {
                        // Only columns that are visible and not marked HideOnOldClient get a cell;
                        // this path adds Button cells as well as Text and Image cells.
                        if (t.DisplayColumns[i].Visible == true && t.DisplayColumns[i].HideOnOldClient == false)
                        {
                            Renvaren.Controls.AdvancedList.Cell cell = null;
                            if (t.DisplayColumns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Text)
                            {
                                cell = new Renvaren.Controls.AdvancedList.TextCell();
                                ((Renvaren.Controls.AdvancedList.TextCell)cell).Alignment = Renvaren.Controls.AdvancedList.Alignment.Right;
                                if (t.DisplayColumns[i].ContentAlignment == 1)
                                {
                                    ((Renvaren.Controls.AdvancedList.TextCell)cell).Alignment = Renvaren.Controls.AdvancedList.Alignment.Center;
                                }
                            }
                            else if (t.DisplayColumns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Image)
                            {
                                cell = new Renvaren.Controls.AdvancedList.ImageCell();
                                ((Renvaren.Controls.AdvancedList.ImageCell)cell).ImageListIndex = 0;
                                ((Renvaren.Controls.AdvancedList.ImageCell)cell).AutoResize = false;
                                ((Renvaren.Controls.AdvancedList.ImageCell)cell).AutoHeight = false;
                                ((Renvaren.Controls.AdvancedList.ImageCell)cell).AutoTransparent = false;
                                ((Renvaren.Controls.AdvancedList.ImageCell)cell).Alignment = Renvaren.Controls.AdvancedList.Alignment.Left;
                            }
                            else if (t.DisplayColumns[i].ColumnType == CylaLia.WebAPI.Model.UI.AppDescription.ColumnType.Button)
                            {
                                // The button's text is the translated column header, and its name
                                // is the CommandId or, when that is empty, the column alias; that
                                // name is what identifies the button in a cell click.
                                cell = new Renvaren.Controls.AdvancedList.ButtonCell();
                                ((Renvaren.Controls.AdvancedList.ButtonCell)cell).Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate(t.DisplayColumns[i].Header);
                                ((Renvaren.Controls.AdvancedList.ButtonCell)cell).AutoTransparent = false;
                                ((Renvaren.Controls.AdvancedList.ButtonCell)cell).BackColor = Color.Gray;
                                ((Renvaren.Controls.AdvancedList.ButtonCell)cell).PressedBackColor = Color.DarkGray;

                                // An empty or null CommandId falls back to the column alias.
                                if (!String.IsNullOrEmpty(t.DisplayColumns[i].CommandId))
                                {
                                    ((Renvaren.Controls.AdvancedList.ButtonCell)cell).Name = t.DisplayColumns[i].CommandId;
                                }
                                else
                                {
                                    ((Renvaren.Controls.AdvancedList.ButtonCell)cell).Name = t.DisplayColumns[i].Alias;
                                }
                            }

                            cell.CellSource.SourceType = Renvaren.Controls.AdvancedList.CellSourceType.DataRowField;
                            cell.CellSource.ColumnName = t.DisplayColumns[i].Alias;
                            cell.Bounds = CylaLia.WebAPI.Model.RectangleTools.GetRectangle(t.DisplayColumns[i].Bounds, appDescription.WidthFactor, appDescription.HeightFactor);

                            rt.CellTemplates.Add(cell);
                        }
                    }
                }

                rt.BackColor = Color.WhiteSmoke;

                Renvaren.Controls.AdvancedList.TextCell linecell = new Renvaren.Controls.AdvancedList.TextCell();
                linecell.CellSource.SourceType = Renvaren.Controls.AdvancedList.CellSourceType.ConstantData;
                linecell.CellSource.ConstantData = "";
                linecell.Visible = false;
                linecell.Bounds = new Rectangle(0, 0, -1, -1);

                rt.CellTemplates.Add(linecell);

                // Each named template takes its own height from the description instead of
                // RowHeight.
                rt.Height = (int)(t.Height * appDescription.HeightFactor);
                if (!String.IsNullOrEmpty(t.BackgroundColor))
                {
                    // BackgroundColor is read as "R;G;B", so "255;200;0" gives Color.FromArgb(255,
                    // 200, 0); fewer than three parts or a non-numeric part makes this throw. An
                    // empty value keeps WhiteSmoke.
                    String[] color = t.BackgroundColor.Split(';');
                    rt.BackColor = Color.FromArgb(int.Parse(color[0]), int.Parse(color[1]), int.Parse(color[2]));
                }
                int idx = this.Templates.Add(rt);
                // Names are compared ignoring case; if several templates are named "standard", the
                // last one added becomes the default.
                if (t.TemplateType.Equals("standard", StringComparison.OrdinalIgnoreCase))
                {
                    this.TemplateIndex = idx;
                }
                else if (t.TemplateType.Equals("selected", StringComparison.OrdinalIgnoreCase))
                {
                    this.SelectedTemplateIndex = idx;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Must run after Columns or CTTeplates, RowHeight and the application description are in
        /// place; a non-null CTTeplates takes priority over Columns.
        /// </summary>
        public void InitUI()
        {
            if (this.CTTeplates != null)
                PrepareTemplatesUsingTamplates();
            else
                PrepareTemplates();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Counts all data rows, including rows that CTList_ValidateData skipped as hidden, as long
        /// as DataRows holds them.
        /// </summary>
        public int CTRowCount
        {
            get { return base.DataRows.Count; }
        }

        /// <summary>
        /// Builds a new list on each read, with each row's StringData in DataRows order.
        /// </summary>
        public List<string[]> CTRowData
        {
            get
            {
                List<string[]> data = new List<string[]>();
                foreach (Renvaren.Controls.AdvancedList.Row a in base.DataRows)
                {
                    data.Add(a.StringData);
                }
                return data;
            }
        }

        /// <summary>
        /// Marks every row whose ValueField text equals rowId; matching is exact and
        /// case-sensitive, all duplicates are selected, and rows that already were selected are
        /// left as they are.
        /// </summary>
        public void SetSelectionForRow(string rowId)
        {
            foreach (Renvaren.Controls.AdvancedList.Row r in base.DataRows)
            {
                if (r[ValueField] != null)
                {
                    string value = r[ValueField].ToString();
                    // Rows whose ValueField is null are never matched, so a null rowId selects
                    // nothing.
                    if (value == rowId)
                    {
                        r.Selected = true;
                    }
                }
            }
        }
        #endregion
    }
}
