/*
 * A touch-oriented list control built on AdvancedList that turns taps, Enter presses and row
 * selections into a SelectedValue event and chooses a row template for each data row. InitUI must
 * run first. It builds the row templates either as a fixed set of seven from the Columns array or
 * from the CTTeplates descriptions, scaling every size by the width and height factors of the
 * application description registered under "App:description". As rows load, CTList_ValidateData
 * hides rows and picks their template index from their HiddenRow, Highlighted and Completed
 * fields. The mouse handlers share the press position, row and tick fields to tell a tap from a
 * drag or scroll, and Value reads the ValueField column of the selected row or rows as text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CylaLia.WebAPI.Model;
using CylaLia.WebAPI.Model.UI;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;
using Renvaren.Controls.AdvancedList;
using System.Linq;
using CylaLia.WebAPI.Model.UI.ApplicationDescription;



namespace CylaLia.Controls
{
    public class CTList: AdvancedList

    {


        /// <summary>
        /// Raised when a row is chosen by a tap, an Enter key or a multi-select row selection. The
        /// tap and multi-select paths raise it through OnSelectedValue, which also requires a
        /// non-null Value, while Enter raises it directly.
        /// </summary>
        public event EventHandler SelectedValue;

        /// <summary>
        /// Set to true by a tap on a row. Nothing in this class sets it back to false, so code that
        /// reads it has to reset it itself.
        /// </summary>
        public bool StatusSelectedValue { get; set; }

        /// <summary>
        /// Row index of the last tap in single-select mode with a SelectedValue subscriber; it
        /// starts at -1.
        /// </summary>
        public int LastPositionScrollBar { get; set; }

        public int LastActiveRowIndex { get; set; }

        /// <summary>
        /// Configures the list for touch use and connects the input and data events to this class's
        /// handlers. The scrollbar width is doubled from the base default, and LastActiveRowIndex
        /// starts at -1, meaning no row has been tapped yet.
        /// </summary>
        public CTList()
        {
            AutoSelectRow = false;
            Border = false;
            BorderStyle = BorderStyle.Fixed3D;
            ScrollbarOverlap = false;
            TouchScrolling = true;
            // Selection starts as multi-row here; UseMultiSelect later sets MultiSelect and
            // SelectionMode together.
            SelectionMode = SelectionMode.Multi;
            LastActiveRowIndex = -1;
            DelayLoad = true;
            ToolTipType = ToolTipType.Complex;
            this.ScrollbarWidth *= 2;
            KeyNavigation = true;
           
            // ValidateData fires for each data row as it loads, and this is where rows are hidden
            // and their templates are chosen.
            ValidateData += new Renvaren.Controls.AdvancedList.ValidateDataEventHandler(CTList_ValidateData);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(CTList_KeyUp);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(CTList_MouseUp);
            this.MouseDown += new MouseEventHandler(CTList_MouseDown);
            this.Scroll += new EventHandler(CTList_Scroll);
            this.RowSelect += new Renvaren.Controls.AdvancedList.RowEventHandler(CTList_RowSelect);
          
           

        }

        /// <summary>
        /// Wraps the base mouse-up handling so that any exception it throws is caught and dropped
        /// here.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                base.OnMouseUp(e);
            }
            catch (Exception)
            {

            }
           

            
        }

        /// <summary>
        /// A scroll between press and release cancels the pending tap, so lifting the finger after
        /// a drag does not select the row under it.
        /// </summary>
        void CTList_Scroll(object sender, EventArgs e)
        {
            _mouseDownPosition = Point.Empty;
            _mouseDownRowIdx = -1;

        }

        /// <summary>
        /// Press state shared by the mouse, scroll and row-select handlers; Point.Empty and -1 mean
        /// there is no pending press on a row.
        /// </summary>
        Point _mouseDownPosition = Point.Empty;
        int _mouseDownRowIdx = -1;
        /// <summary>
        /// Environment.TickCount at the last press, compared on release to enforce the 500 ms tap
        /// limit.
        /// </summary>
        int _mouseDownTickCount = -1;

        void CTList_MouseDown(object sender, MouseEventArgs e)
        {
            _mouseDownPosition = new Point(e.X,e.Y);
            var c = GetCellAtPoint(_mouseDownPosition);
            
            // A press outside any cell, or on a spot with no cell index, clears the pending press
            // so the release cannot count as a tap.
            if (c == null || c.CellIndex == -1)
            {
                _mouseDownPosition = Point.Empty;
                _mouseDownRowIdx = -1;
            }
            else
            {
                _mouseDownRowIdx = c.RowIndex;


 
            }
            // The time is recorded even when the press missed a row; the row check on release
            // still rejects such a tap.
            _mouseDownTickCount = Environment.TickCount;
           
    


        }
        
        void CTList_CellClick(object sender, CellEventArgs e)
        {
            Console.WriteLine("ct list, row clicked");
            
            OnSelectedValue(this, new EventArgs());
            if (!MultiSelect && SelectedValue != null)
            {
                try
                {

                    if (DataRows != null)
                    {
                        foreach (Row dr in DataRows)
                        {
                            if (dr.TemplateIndex == 2)
                            {
                                dr.TemplateIndex = 0;
                                break;
                            }
                        }
                    }
                    e.DataRow.Selected = false;
                    e.DataRow.TemplateIndex = 2;

                }
                catch (Exception)
                {

                }

            }

            if (MultiSelect)
            {
                if (e.DataRow.TemplateIndex == 0)
                {
                    e.DataRow.TemplateIndex =2;
                    
                    
                }
                else
                {
                    e.DataRow.TemplateIndex = 0;
                    
                }
            }


        }

        /// <summary>
        /// Treats a release as a tap when it lands on the same row as the press within 500 ms. For
        /// example, a press on row 3 at tick 10000 and a release on row 3 at tick 10350 gives dt
        /// 350 and counts, while the same release at tick 10600 does not. The int subtraction stays
        /// correct across TickCount wrap-around in an unchecked context.
        /// </summary>
        void CTList_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                int t = Environment.TickCount;
                int dt = t - _mouseDownTickCount;
                
                CellEventArgs c = GetCellAtPoint(new Point(e.X, e.Y));
                
                if (c != null && c.RowIndex != -1 && c.RowIndex == _mouseDownRowIdx && dt < 500)
                {
                    // Set for every tap, in both single- and multi-select mode.
                    StatusSelectedValue = true;
                    if (!MultiSelect && SelectedValue != null)
                    {
                        // The tapped row becomes active and is stored in LastActiveRowIndex before
                        // the event fires, so handlers can read it from there.
                        this.ActiveRowIndex = LastActiveRowIndex = c.RowIndex;
                        OnSelectedValue(this, new EventArgs());
                        try
                        {

                            // After the event, the first row still on template 2 goes back to the
                            // standard template 0. The loop stops at the first match, so at most
                            // one row is reset per tap.
                            if (DataRows != null)
                            {
                                foreach (Row dr in DataRows)
                                {
                                    if (dr.TemplateIndex == 2)
                                    {
                                        dr.TemplateIndex = 0;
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
            finally
            {
                // Cleared in every case, even when the handler throws, so each release ends the
                // pending press.
                _mouseDownPosition = Point.Empty;
                _mouseDownRowIdx = -1;
            }

        }

        /// <summary>
        /// Enter acts like a tap for single-select lists. It raises SelectedValue directly, without
        /// the non-null Value check in OnSelectedValue, and it sets neither ActiveRowIndex nor
        /// StatusSelectedValue.
        /// </summary>
        void CTList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (!MultiSelect && SelectedValue != null)
                

                {
                    SelectedValue(this, new EventArgs());
                   
                    try
                    {

                        // This is the same reset as after a tap: the first row on template 2
                        // returns to template 0.
                        if (DataRows != null)
                        {
                            foreach (Row dr in DataRows)
                            {
                                if (dr.TemplateIndex == 2)
                                {
                                    dr.TemplateIndex = 0;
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

        /// <summary>
        /// Decides for each row, as it loads, whether to skip it and which template it uses. Field
        /// names are matched ignoring case, and the checks run in the order HiddenRow, Highlighted,
        /// Completed, so a Completed value of 1 overrides any Highlighted template. A hidden row is
        /// marked with Skip but still goes through the later checks.
        /// </summary>
        void CTList_ValidateData(object sender, Renvaren.Controls.AdvancedList.ValidateDataArgs e)
        {
            // A HiddenRow of "true" in any casing skips the row; any other value keeps it.
            if (e.DataRow.FieldNames.Names.Count(n => n.Equals("HiddenRow", System.StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                if (e.DataRow["HiddenRow"].ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    e.Skip = true;
            }
            
            if(e.DataRow.FieldNames.Names.Count(n => n.Equals("Highlighted", StringComparison.InvariantCultureIgnoreCase))>0)
            {
           
                // The indices below follow the order in which PrepareTemplates adds its templates:
                // 3 is light yellow, 4 indian red, 5 pure yellow and 6 lime green. With templates
                // built from CTTeplates, each index means whatever template was added at that
                // position.
                if (e.DataRow["Highlighted"]!=null)
                {
                    var con = e.DataRow["Highlighted"].ToString();

                    if (con.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        e.DataRow.TemplateIndex = 3;
                    }
                    else if (con.Equals("NoStock", StringComparison.InvariantCultureIgnoreCase))
                    {
                        e.DataRow.TemplateIndex = 4;

                    }
                    else if (con.Equals("LowStock", StringComparison.InvariantCultureIgnoreCase))
                    {
                        e.DataRow.TemplateIndex = 5;

                    }
                    else
                    {
                        // Any other Highlighted value is looked up as a template name, ignoring
                        // case, against RowTemplate.Name, which PrepareTemplatesUsingTamplates
                        // sets from TemplateType. The first match becomes both the normal and the
                        // selected template of the row, and with no match the row keeps its
                        // template.
                        for (int i = 0; i < Templates.Count; i++)
                        {
                            if (Templates[i].Name.Equals(con, StringComparison.InvariantCultureIgnoreCase))
                            {
                                e.DataRow.TemplateIndex = i;
                                e.DataRow.SelectedTemplateIndex = i;
                                break;
                            }
                        }
                    }
                }
           
            }

            if(e.DataRow.FieldNames.Names.Count(n=>n.Equals("Completed", System.StringComparison.InvariantCultureIgnoreCase))>0)
            {
                // Rows whose UoM is STU leave the method here, so their Completed value never
                // changes the template; a null UoM is read as an empty string.
                if (e.DataRow.FieldNames.Names.Count(n => n.Equals("UoM", System.StringComparison.InvariantCultureIgnoreCase))>0)
                {
                    var p = (e.DataRow["UoM"] ?? "").ToString();
                    if (p.Equals("STU", StringComparison.InvariantCultureIgnoreCase))
                        return;
                }

                
                var v = e.DataRow["Completed"].ToString();
                // Only the exact text "1" marks a row completed and selects template 6.
                if (v.Equals("1", StringComparison.InvariantCultureIgnoreCase))
                {
                    e.DataRow.TemplateIndex = 6;
                }
                            
                        
                    
                
            }

        }

        /// <summary>
        /// In single-select mode the selected row is stored as the pending press row. In
        /// multi-select mode with described templates, each row selection is forwarded as
        /// SelectedValue with the RowEventArgs as its argument.
        /// </summary>
        void CTList_RowSelect(object sender, RowEventArgs e)
        {
           
            if (!MultiSelect && e!=null)
            {
                _mouseDownRowIdx = e.RowIndex;
            }

            if (MultiSelect && CTTeplates!=null)
            {
                OnSelectedValue(this, e);
            }
        }

       

        /// <summary>
        /// Raises SelectedValue only when it has a subscriber and Value is not null; reading Value
        /// recomputes it from the current selection through GetValue.
        /// </summary>
        protected void OnSelectedValue(object sender, EventArgs args)
        {
            if (SelectedValue != null)
            {
                if (Value != null)
                {
                    SelectedValue(sender, args);
                }
            }
        }

        
       /// <summary>
       /// Holds the last result computed by the Value getter; nothing else reads it.
       /// </summary>
       private string _value;

       /// <summary>
       /// Returns the given field of the selected row as text, or, in multi-select mode, of all
       /// selected rows joined by semicolons. A null or empty field name, or no selection, gives an
       /// empty string. Double and decimal values are written with the invariant culture, so the
       /// decimal separator is always a dot; other values use their own ToString.
       /// </summary>
       public string GetValue(string field)
       {
           var s = "";
           if(!string.IsNullOrEmpty(field))
           {
            if (MultiSelect)
            {
                if (SelectedRows != null)
                {
                    s = "";
                    // For example, selected rows holding the doubles 1.5 and 2.0 give "1.5;2". A
                    // semicolon is added before each value once the text so far is non-empty.
                    for (int i = 0; i < SelectedRows.Length; i++)
                    {
                        var r = SelectedRows[i];
                        if (!string.IsNullOrEmpty(s))
                        {
                            s += ";";
                        }

                        var type=r[field].GetType();
                        if(type == typeof(double) || type == typeof(decimal))
                        {
                            s += Convert.ToDouble(r[field]).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            s += r[field].ToString();
                        }

                        
                    }
                }
            }
            else
            {
                if (SelectedRow != null)
                {
                   
                    // In single-select mode, leading and trailing double quotes are trimmed, so a
                    // stored "\"A12\"" comes back as A12; the multi-select branch does not trim.
                    var type = SelectedRow[field].GetType();
                    if (type == typeof(double) || type == typeof(decimal))
                    {
                        s = Convert.ToDouble(SelectedRow[field]).ToString(System.Globalization.CultureInfo.InvariantCulture).Trim(new char[] { '"' });
                    }
                    else
                    {
                        s = SelectedRow[field].ToString().Trim(new char[] { '"' });
                    }

                }
            }
           }
           return s;
       }

        private string _valueField;

        /// <summary>
        /// Name of the data column whose content Value and SetSelectionForRow read.
        /// </summary>
        public string ValueField { get { return _valueField; } set { _valueField = value; } }

        /// <summary>
        /// Computed from the current selection on every read; there is no setter.
        /// </summary>
        public string Value { get {

            _value = GetValue(_valueField);
            
            return _value;
        } }

        private DisplayColumn[] _columns;

        
        /// <summary>
        /// Column descriptions that PrepareTemplates turns into cells when CTTeplates is null.
        /// </summary>
        public DisplayColumn[] Columns { get { return _columns; } set { _columns = value; } }

        private bool _useMultiSelect;

        /// <summary>
        /// Keeps the stored flag, the base MultiSelect property and SelectionMode in step; the
        /// other handlers branch on MultiSelect.
        /// </summary>
        public bool UseMultiSelect { get { return _useMultiSelect; } set { 
            _useMultiSelect = value;
            this.MultiSelect = value;
            SelectionMode = value ? SelectionMode.Multi : SelectionMode.Single;
        } }



        /// <summary>
        /// Template descriptions; when set before InitUI, they replace the fixed template set built
        /// from Columns.
        /// </summary>
        public Template[] CTTeplates { get; set; }

        private int _rowHeight = 20;

        /// <summary>
        /// Row height before scaling by the application's height factor; the default is 20.
        /// </summary>
        public int RowHeight { get { return _rowHeight; } set { _rowHeight = value; } }

        /// <summary>
        /// Builds seven row templates from Columns, all with the same column cells, and registers
        /// them in a fixed order: 0 standard, 1 selected, 2 highlighted blue, 3 highlighted yellow,
        /// 4 highlighted red, 5 highlighted yellow error and 6 highlighted green.
        /// CTList_ValidateData and the tap and Enter handlers use these positions as numbers, so
        /// the Add order at the end must not change.
        /// </summary>
        private void PrepareTemplates()
        {

            // The application description supplies WidthFactor and HeightFactor, which scale every
            // bound and height below; it must already be registered in RootWorkItem.
            var ctAppDesc = RootWorkItem.Items.Get<CT_Application>("App:description");

            // Previous templates are dropped, so calling InitUI again rebuilds the set from
            // scratch.
            this.Templates.Clear();

            RowTemplate TemplateStandard = new RowTemplate();
            RowTemplate TemplateSelected = new RowTemplate();
            TemplateSelected.BackColor = Color.FromArgb(66, 151, 231);

            RowTemplate TemplateHighlightedBlue = new RowTemplate();
            RowTemplate TemplateHighlightedYellow = new RowTemplate();
            TemplateHighlightedYellow.BackColor = Color.LightYellow;
            RowTemplate TemplateHighlightedRed = new RowTemplate();
            RowTemplate TemplateHighlightedYellowError = new RowTemplate();
            RowTemplate TemplateHighlightedGreen = new RowTemplate();
            if (_columns != null)
            {
                var width = base.Width;

                for (int i = 0; i < _columns.Length; i++)
                {
                    // Only visible columns get cells; a visible column whose ColumnType is neither
                    // 0 nor 1 is skipped by the continue below.
                    if (_columns[i].Visible)
                    {
                        Cell cell = null;
                        Cell cellSelected = null;
                        Cell TemplateHighlightedBlueCell = null;
                        Cell TemplateHighlightedYellowCell = null;
                        Cell TemplateHighlightedRedCell = null;
                        Cell TemplateHighlightedYellowErrorCell = null;
                        Cell TemplateHighlightedGreenCell = null;

                        if (_columns[i].ColumnType == 0) //FIELDTYPE
                        {

                            cell = new TextCell();
                            (cell as TextCell).Alignment = Alignment.MidLeft;  //AUTOMATIC ALIGN
                            // Text cells start mid-left; a ContentAlignment of 1 switches them to
                            // mid-right, and any other value keeps mid-left.
                            if (_columns[i].ContentAlignment == 0) //LEFT
                            {}
                            else if (_columns[i].ContentAlignment == 1) //RIGHT
                            {
                               (cell as TextCell).Alignment = Alignment.MidRight;
                            }


                        }
                        else if (_columns[i].ColumnType == 1) //IMAGETYPE
                        {
                            cell = new ImageCell();

                        
                            ( cell as ImageCell).ImageListIndex = 0;
                            (cell as ImageCell).AutoResize = false;
                            (cell as ImageCell).AutoHeight = false;
                            (cell as ImageCell).AutoTransparent = false;
                            (cell as ImageCell).Alignment = Alignment.MidCenter;


                            
                        }

                        if (cell == null)
                            continue;
                        cell.CellSource.SourceType = CellSourceType.SourceColumn;
                        cell.CellSource.ColumnName = _columns[i].Alias;
                        // Column bounds are scaled by the application's factors through
                        // RectangleTools.GetRectangle.
                        cell.Bounds = RectangleTools.GetRectangle(_columns[i].Bounds, ctAppDesc.WidthFactor, ctAppDesc.HeightFactor);

                        TemplateStandard.CellTemplates.Add(cell);

                        // Each of the other six templates gets a separate cell object constructed
                        // from this one by the constructor of the matching cell type.
                        if (_columns[i].ColumnType == 0) //FIELDTYPE
                        {
                            cellSelected = new TextCell(cell as TextCell);
                            TemplateHighlightedBlueCell = new TextCell(cell as TextCell);
                            TemplateHighlightedYellowCell = new TextCell(cell as TextCell);
                            TemplateHighlightedRedCell = new TextCell(cell as TextCell);
                            TemplateHighlightedYellowErrorCell = new TextCell(cell as TextCell);
                            TemplateHighlightedGreenCell = new TextCell(cell as TextCell);
                        }
                        else if (_columns[i].ColumnType == 1) //IMAGETYPE
                        {
                            cellSelected = new ImageCell(cell as ImageCell);
                            TemplateHighlightedBlueCell = new ImageCell(cell as ImageCell);
                            TemplateHighlightedYellowCell = new ImageCell(cell as ImageCell);
                            TemplateHighlightedRedCell = new ImageCell(cell as ImageCell);
                            TemplateHighlightedYellowErrorCell = new ImageCell(cell as ImageCell);
                            TemplateHighlightedGreenCell = new ImageCell(cell as ImageCell);
                        }

                            TemplateSelected.CellTemplates.Add(cellSelected);
                            TemplateHighlightedBlue.CellTemplates.Add(TemplateHighlightedBlueCell);
                            TemplateHighlightedYellow.CellTemplates.Add(TemplateHighlightedYellowCell);
                            TemplateHighlightedRed.CellTemplates.Add(TemplateHighlightedRedCell);
                            TemplateHighlightedYellowError.CellTemplates.Add(TemplateHighlightedYellowErrorCell);
                            TemplateHighlightedGreen.CellTemplates.Add(TemplateHighlightedGreenCell);

                    }
                }

            }

            
            

            // The selected template shows a constant image cell with data "2", and the highlighted
            // blue template one with data "3". Both are 34 by 34 scaled units at x 200. The top is
            // half the scaled row height minus half of 28 scaled units: with RowHeight 20 and both
            // factors 1, y is 10 - 14 = -4, so the image starts above the row's top edge.
            var selImg = new ImageCell();
            selImg.Bounds = new Rectangle((int)(200 * ctAppDesc.WidthFactor),(int)(RowHeight * ctAppDesc.HeightFactor) / 2 - (int)(28 * ctAppDesc.HeightFactor) / 2,
             (int)(34 * ctAppDesc.WidthFactor), (int)(34 * ctAppDesc.HeightFactor));
             selImg.CellSource.SourceType = CellSourceType.ConstantData;
             selImg.CellSource.ConstantData = "2";
             selImg.ImageListIndex = 0;
             selImg.AutoResize = false;
             selImg.AutoHeight = false;
             selImg.Alignment = Alignment.MidCenter;

            var nonSelImg = new ImageCell(selImg);
             nonSelImg.CellSource.ConstantData = "3";
            var SelImgH = new ImageCell(selImg);
            SelImgH.AutoTransparent = true;




            TemplateSelected.CellTemplates.Add(selImg);
            TemplateHighlightedBlue.CellTemplates.Add(nonSelImg);

            // BACKGROUND COLOR

            TemplateStandard.BackColor = Color.WhiteSmoke;
            TemplateHighlightedRed.BackColor = Color.IndianRed;

            TemplateHighlightedYellowError.BackColor = Color.FromArgb(255, 255, 0);
            TemplateHighlightedGreen.BackColor = Color.LimeGreen;


            // An invisible text cell with empty constant data and bounds of -1 by -1, added to the
            // standard, selected, red, yellow error and green templates.
            Cell PickCellStandard = new TextCell()
            {
                CellSource = { SourceType = CellSourceType.ConstantData, ConstantData = "" },
                Visible = false,
                Bounds = new Rectangle() { X = 0, Y = 0, Width = -1, Height = -1 }
            };
            Cell PickCellSelected = new Cell(PickCellStandard);
            Cell PickCellHighlightedYellow = new Cell(PickCellStandard);
            Cell PickCellHighlightedRed = new Cell(PickCellStandard);
            Cell PickCellHighlightedGreen = new Cell(PickCellStandard);
    

        


            TemplateStandard.CellTemplates.Add(PickCellStandard);
            TemplateSelected.CellTemplates.Add(PickCellSelected);
            TemplateHighlightedRed.CellTemplates.Add(PickCellHighlightedRed);
            TemplateHighlightedYellowError.CellTemplates.Add(PickCellHighlightedYellow);
            TemplateHighlightedGreen.CellTemplates.Add(PickCellHighlightedGreen);

            // ROW HEIGHT
            TemplateStandard.Height = (int) ( RowHeight * ctAppDesc.HeightFactor);
            // All seven templates get the same height, RowHeight scaled by the height factor and
            // truncated to an int; for example, 20 with a factor of 1.5 gives 30.
            TemplateSelected.Height = (int)(RowHeight * ctAppDesc.HeightFactor);
            TemplateHighlightedBlue.Height = (int)(RowHeight * ctAppDesc.HeightFactor);
            TemplateHighlightedYellow.Height = (int)(RowHeight * ctAppDesc.HeightFactor);
            TemplateHighlightedRed.Height = (int)(RowHeight * ctAppDesc.HeightFactor);
            TemplateHighlightedYellowError.Height = (int)(RowHeight * ctAppDesc.HeightFactor);
            TemplateHighlightedGreen.Height = (int)(RowHeight * ctAppDesc.HeightFactor);

            // Templates.Add returns the position of the added template; the standard and selected
            // positions become the list's default and selected templates.
            this.TemplateIndex = Templates.Add(TemplateStandard);
            this.SelectedTemplateIndex = Templates.Add(TemplateSelected);
            Templates.Add(TemplateHighlightedBlue);
            Templates.Add(TemplateHighlightedYellow);
            Templates.Add(TemplateHighlightedRed);
            Templates.Add(TemplateHighlightedYellowError);
            Templates.Add(TemplateHighlightedGreen);
            

        }





        /// <summary>
        /// Builds one row template per entry of CTTeplates, in order, instead of the fixed set.
        /// Each template is named after its TemplateType, which CTList_ValidateData can match
        /// against a Highlighted value. It gets cells for its visible DisplayColumns: text for type
        /// 0, image for type 1, and for type 2 a gray button that shows the column header and
        /// carries the column alias as its name.
        /// </summary>
        private void PrepareTemplatesUsingTamplates()
        {

            var ctAppDesc = RootWorkItem.Items.Get<CT_Application>("App:description");

            this.Templates.Clear();


            foreach (Template template in CTTeplates)
            {
                RowTemplate rowTemplate = new RowTemplate();
                rowTemplate.Name=template.TemplateType;

                if (template.DisplayColumns != null)
            {
                var width = base.Width;

                for (int i = 0; i < template.DisplayColumns.Length; i++)
                {
                    if (template.DisplayColumns[i].Visible)
                    {
                        Cell cell = null;
                       


                        if (template.DisplayColumns[i].ColumnType ==0) //TEXTCELL
                        {

                            cell = new TextCell();
                            (cell as TextCell).Alignment = Alignment.MidLeft;  //AUTOMATIC ALIGN
                            if (template.DisplayColumns[i].ContentAlignment == 0) //LEFT
                            {}
                            else if (template.DisplayColumns[i].ContentAlignment == 1) //RIGHT
                            {
                               (cell as TextCell).Alignment = Alignment.MidRight;
                            }

                        }
                        else if (template.DisplayColumns[i].ColumnType == 1) //IMAGECELL
                        {
                            cell = new ImageCell();

                        
                            ( cell as ImageCell).ImageListIndex = 0;
                            (cell as ImageCell).AutoResize = false;
                            (cell as ImageCell).AutoHeight = false;
                            (cell as ImageCell).AutoTransparent = false;
                            (cell as ImageCell).Alignment = Alignment.MidCenter;

                        }
                        else if (template.DisplayColumns[i].ColumnType == 2) //BUTTONCELL
                        {
                            cell = new ButtonCell();

                            (cell as ButtonCell).Text = template.DisplayColumns[i].Header;
                            (cell as ButtonCell).AutoTransparent = false; ;
		                    (cell as ButtonCell).BackColor=System.Drawing.Color.Gray;
		                    (cell as ButtonCell).PressedBackColor=System.Drawing.Color.DarkGray;
		                    (cell as ButtonCell).Name=template.DisplayColumns[i].Alias;

                        }

                        cell.CellSource.SourceType = CellSourceType.SourceColumn;
                        cell.CellSource.ColumnName = template.DisplayColumns[i].Alias;
                        cell.Bounds = RectangleTools.GetRectangle(template.DisplayColumns[i].Bounds, ctAppDesc.WidthFactor, ctAppDesc.HeightFactor);

                        rowTemplate.CellTemplates.Add(cell);

                        

                    }
                }

            }

            
            

            var selImg = new ImageCell();
            selImg.Bounds = new Rectangle((int)(200 * ctAppDesc.WidthFactor),(int)(RowHeight * ctAppDesc.HeightFactor) / 2 - (int)(28 * ctAppDesc.HeightFactor) / 2,
             (int)(34 * ctAppDesc.WidthFactor), (int)(34 * ctAppDesc.HeightFactor));
             selImg.CellSource.SourceType = CellSourceType.ConstantData;
             selImg.CellSource.ConstantData = "2";
             selImg.ImageListIndex = 0;
             selImg.AutoResize = false;
             selImg.AutoHeight = false;
             selImg.Alignment = Alignment.MidCenter;

            var nonSelImg = new ImageCell(selImg);
             nonSelImg.CellSource.ConstantData = "3";
            
            var SelImgH = new ImageCell(selImg);
            SelImgH.AutoTransparent = true;




            // BACKGROUND COLOR

            rowTemplate.BackColor = Color.WhiteSmoke;

          
            // The same hidden cell used in PrepareTemplates is appended after the column cells.
            Cell PickCellStandard = new TextCell()
            {
                CellSource = { SourceType = CellSourceType.ConstantData, ConstantData = "" },
                Visible = false,
                Bounds = new Rectangle() { X = 0, Y = 0, Width = -1, Height = -1 }
            };


            rowTemplate.CellTemplates.Add(PickCellStandard);

            

            // ROW HEIGHT
            rowTemplate.Height = (int)(template.Height * ctAppDesc.HeightFactor);

            // BackgroundColor, when given, holds red, green and blue separated by semicolons and
            // replaces the WhiteSmoke default; for example, "255;200;0" gives Color.FromArgb(255,
            // 200, 0). Each part goes through int.Parse.
            if (!string.IsNullOrEmpty(template.BackgroundColor))
            {
                var bgc = template.BackgroundColor.Split(new char[] { ';' });

                rowTemplate.BackColor = System.Drawing.Color.FromArgb(int.Parse(bgc[0]), int.Parse(bgc[1]), int.Parse(bgc[2]));
            }

                int idx=Templates.Add(rowTemplate);

                // A TemplateType of standard or selected, in any casing, makes this template the
                // default or the selected template. If several entries share a type the last one
                // wins, and a template of any other type is reached only by name or index.
                if (template.TemplateType.Equals("standard", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.TemplateIndex = idx;
                }
                else if (template.TemplateType.Equals("selected", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.SelectedTemplateIndex = idx;
                }

                
              
            }
            
        }


        /// <summary>
        /// Builds the row templates, so it must run after CTTeplates or Columns, RowHeight and the
        /// application description are in place. Described templates take priority over Columns
        /// whenever CTTeplates is not null.
        /// </summary>
        public void InitUI()
        {
            if(CTTeplates!=null)
            {
                PrepareTemplatesUsingTamplates();

                return;
            }

            PrepareTemplates();
            
        }

        

        /// <summary>
        /// Number of data rows currently in the list.
        /// </summary>
        public int CTRowCount
        {
            get{
                return DataRows.Count;
            }
        }

        /// <summary>
        /// A new list on each read, holding each data row's StringData in row order.
        /// </summary>
        public List<string[]> CTRowData
    {
            get
            {
               var l = new List<string[]>();
               foreach(Row row in DataRows)
               {
                   l.Add(row.StringData);
               }

                return l;

            }
        }



        /// <summary>
        /// Marks as selected every row whose ValueField content, as a string, equals rowId. Rows
        /// with a null value are passed over, and rows that are already selected stay selected.
        /// </summary>
        public void SetSelectionForRow(string rowId)
        {

            foreach (Row dr in DataRows)
            {
                if (dr[ValueField] != null)
                {
                    var f = dr[ValueField].ToString();
                    if (f == rowId)
                    {
                        dr.Selected = true;
                    }
                }
            }
        }
    }
}
