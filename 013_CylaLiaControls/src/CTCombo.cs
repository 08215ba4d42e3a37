/*
 * Wraps the AdvancedComboBox as a bordered, touch-scrolling combo whose row layout is rebuilt from
 * DisplayColumn descriptions. Assigning Columns triggers PrepareTemplates. It reads the scale
 * factors of the CT_Application registered as "App:description", loads four bitmaps into a new
 * image list, and builds default, selected and extra item templates. Each template gets one cell
 * per visible text or image column. Value reports the selected value as text, while HasValue and
 * SelectValue search the loaded items by their first or second string field.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

using Renvaren.Controls.AdvancedComboBox;

using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.Controls
{
    public class CTCombo : Renvaren.Controls.AdvancedComboBox.AdvancedComboBox
    {
        /// <summary>
        /// Holds the last result computed by the Value getter; it is overwritten on every read and
        /// is not read anywhere else.
        /// </summary>
        private string _value;
        private DisplayColumn[] _columns;
        /// <summary>
        /// Unscaled row height; PrepareTemplates multiplies it by HeightFactor, so the default 20
        /// with a factor of 1.5 gives rows 30 pixels high.
        /// </summary>
        private int _rowHeight = 20;

        public CTCombo()
        {
            this.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Standard;
            this.TouchScrolling = true;
            this.DelayLoad = true;
            this.ShowScrollbar = true;
        }

        /// <summary>
        /// Returns SelectedValue as text, or an empty string when nothing is selected or field is
        /// null; field is only checked for null and does not choose which value is returned.
        /// </summary>
        public string GetValue(string field)
        {
            string result = "";
            if (field != null && this.SelectedValue != null)
            {
                return this.SelectedValue.ToString();
            }
            return result;
        }

        /// <summary>
        /// Recomputed from the current selection on every read with ValueMember as the field, so it
        /// reads as empty when ValueMember or SelectedValue is null.
        /// </summary>
        public string Value
        {
            get
            {
                _value = GetValue(this.ValueMember);
                return _value;
            }
        }

        /// <summary>
        /// Setting this rebuilds all templates immediately, so RowHeight and the CT_Application
        /// registered as "App:description" must already be in place, since both are read only at
        /// that moment.
        /// </summary>
        public DisplayColumn[] Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
                PrepareTemplates();
            }
        }

        /// <summary>
        /// Changing this after Columns has been assigned leaves existing rows at their old height
        /// until Columns is assigned again.
        /// </summary>
        public int RowHeight
        {
            get
            {
                return _rowHeight;
            }
            set
            {
                _rowHeight = value;
            }
        }

        /// <summary>
        /// Runs on each Columns assignment; Templates is cleared first, but each run appends
        /// another image list to ImageLists.
        /// </summary>
        private void PrepareTemplates()
        {
            // Supplies WidthFactor and HeightFactor, which scale every cell rectangle and every
            // template height below.
            CT_Application ctApp = OpenNETCF.IoC.RootWorkItem.Items.Get<CT_Application>("App:description");
            this.Templates.Clear();

            ItemTemplate defaultTemplate = new ItemTemplate();
            ItemTemplate selectedTemplate = new ItemTemplate();
            ItemTemplate extraTemplate = new ItemTemplate();

            // Bitmaps are added in a fixed order (accept_grey, accept, check_selected, check), so
            // they take positions 0 to 3 in this list.
            System.Windows.Forms.ImageList images = new System.Windows.Forms.ImageList();
            string imagesDirectory = CylaLia.Tools.Utils.GetImagesDirectory();
            string imagePath = Path.Combine(imagesDirectory, "accept_grey.png");
            images.Images.Add(new Bitmap(imagePath));
            imagePath = Path.Combine(imagesDirectory, "accept.png");
            images.Images.Add(new Bitmap(imagePath));
            imagePath = Path.Combine(imagesDirectory, "check_selected.png");
            images.Images.Add(new Bitmap(imagePath));
            imagePath = Path.Combine(imagesDirectory, "check.png");
            images.Images.Add(new Bitmap(imagePath));
            this.ImageLists.Add(images);

            selectedTemplate.BackColor = Color.FromArgb(66, 151, 231);

            if (_columns != null)
            {
                for (int i = 0; i < _columns.Length; i++)
                {
                    // Hidden columns get no cell in any template, so all three templates end up
                    // with the same number of cells.
                    if (!_columns[i].Visible) continue;

                    Cell cell = null;
                    Cell selectedCell = null;
                    Cell extraCell = null;

                    // ColumnType must be 0 (text) or 1 (image); any other column is left out.
                    if (_columns[i].ColumnType == ColumnType.Text)
                    {
                        TextCell textCell = new TextCell();
                        // Text is right-aligned by default; ContentAlignment 1 switches to
                        // centred, and any other value keeps right alignment.
                        textCell.Alignment = Alignment.TopRight;
                        if (_columns[i].ContentAlignment == 1)
                        {
                            textCell.Alignment = Alignment.TopCenter;
                        }
                        cell = textCell;
                    }
                    else if (_columns[i].ColumnType == ColumnType.Image)
                    {
                        ImageCell imageCell = new ImageCell();
                        imageCell.ImageListIndex = 0;
                        imageCell.AutoResize = false;
                        imageCell.AutoHeight = false;
                        imageCell.AutoTransparent = false;
                        imageCell.Alignment = Alignment.TopLeft;
                        cell = imageCell;
                    }

                    if (cell == null)
                        continue;
                    // Each cell reads its content from the data column named by the column's
                    // alias. Its pixel bounds are the column's Bounds scaled by the application
                    // factors.
                    cell.CellSource.SourceType = CellSourceType.ColumnName;
                    cell.CellSource.ColumnName = _columns[i].Alias;
                    cell.Bounds = CylaLia.WebAPI.Model.RectangleTools.GetRectangle(_columns[i].Bounds, ctApp.WidthFactor, ctApp.HeightFactor);
                    defaultTemplate.CellTemplates.Add(cell);

                    // The selected and extra templates each receive a new cell object constructed
                    // from the default cell, so no cell instance is shared between templates.
                    if (_columns[i].ColumnType == ColumnType.Text)
                    {
                        selectedCell = new TextCell(cell as TextCell);
                        extraCell = new TextCell(cell as TextCell);
                    }
                    else if (_columns[i].ColumnType == ColumnType.Image)
                    {
                        selectedCell = new ImageCell(cell as ImageCell);
                        extraCell = new ImageCell(cell as ImageCell);
                    }

                    selectedTemplate.CellTemplates.Add(selectedCell);
                    extraTemplate.CellTemplates.Add(extraCell);
                }
            }

            defaultTemplate.BackColor = Color.WhiteSmoke;
            // Heights are truncated rather than rounded: RowHeight 20 with HeightFactor 1.33 gives
            // 26.
            defaultTemplate.Height = (int)(RowHeight * ctApp.HeightFactor);
            selectedTemplate.Height = (int)(RowHeight * ctApp.HeightFactor);
            extraTemplate.Height = (int)(RowHeight * ctApp.HeightFactor);

            // The default template becomes the normal row layout and the blue selected template
            // becomes the layout for the selected row; the extra template is added third, but no
            // index property is pointed at it here.
            this.TemplateIndex = this.Templates.Add(defaultTemplate);
            this.SelectedTemplateIndex = this.Templates.Add(selectedTemplate);
            this.Templates.Add(extraTemplate);
        }

        /// <summary>
        /// Scans items in order and compares value, ignoring case under the invariant culture,
        /// against each item's first string and, if present, its second. For an item with strings
        /// "5" and "Apple", both "5" and "apple" match. Returns false when there are no items.
        /// </summary>
        public bool HasValue(string value)
        {
            if (this.Items.Count > 0)
            {
                foreach (ListItem item in this.Items)
                {
                    if (item.StringData[0].Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    if (item.StringData.Count() > 1 && item.StringData[1].Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same matching as HasValue and selects the first item that matches; when nothing
        /// matches, the current selection is left unchanged.
        /// </summary>
        public void SelectValue(string value)
        {
            if (this.Items.Count > 0)
            {
                foreach (ListItem item in this.Items)
                {
                    if (item.StringData[0].Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.SelectedItem = item;
                        return;
                    }
                    if (item.StringData.Count() > 1 && item.StringData[1].Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.SelectedItem = item;
                        return;
                    }
                }
            }
        }
    }
}
