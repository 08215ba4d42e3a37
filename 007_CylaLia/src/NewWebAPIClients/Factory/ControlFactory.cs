/*
 * Builds one WinForms control from a screen item description. It picks and configures a control
 * kind by the item's numeric type, then applies the shared font, size, position, enabled state,
 * name, title and colours, scaled by the application's width and height factors. Optional custom
 * bindings in "Property=value;..." form are then applied by reflection from the business item's
 * header values. A value that contains a space is treated as an expression: its names are replaced
 * from the header and the result is evaluated with DataTable.Compute. The application description
 * is read from the root work item on every use, so it must be stored under "App:description"
 * before any call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using CylaLia.Controls;
using CylaLia.Controls.Controls;
using CylaLia.Tools;
using CylaLia.Tools.Config;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.BusinessItem.Base;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;
using Renvaren.Controls.CommonControls;
using Renvaren.Controls.NumericUpDown;
using Renvaren.Controls.OutlookControls;
using Button = System.Windows.Forms.Button;
using ComboBox = System.Windows.Forms.ComboBox;
using Control = System.Windows.Forms.Control;
using NumericUpDown = Renvaren.Controls.NumericUpDown.NumericUpDown;
using System.Windows.Forms;

namespace NewWebAPIClients.Factory
{
    public class ControlFactory
    {
        // Read on each use: a reload of the main menu stores a new description with its own factors.
        public static CT_Application CTApp { get { return RootWorkItem.Items.Get<CT_Application>("App:description"); } }

        /// <summary>
        /// Types 1, 5, 6, 8 and 10 return null before any common settings run. Every other branch
        /// below only configures the type-specific parts, and the shared font, size, location and
        /// colour steps at the end finish the control.
        /// </summary>
        public static Control CreateControl(Item itm,
                                            BusinessItem bi)
        {
            // When ShowButtonsBorder is missing or empty, showLight stays false. Otherwise it goes
            // through bool.Parse, which throws for anything but true/false text. It only affects
            // the focused border of type 7 buttons.
            var config = new ConfigReader();
            var configString = config.ReadValue("ShowButtonsBorder");
            var showLight = false;
            if (!string.IsNullOrEmpty(configString))
            {
                showLight = bool.Parse(configString);
            }

            // The constants cap the factors used for items that do not scale with the screen. For
            // example, WidthFactor 6.5 gives constWidth 5, and HeightFactor 3 gives constHeight 3,
            // since 3 is under the cap of 4.
            var widthFactorConstant = 5;
            var heightFactorConstant = 4;
            var widthFactor = CTApp.WidthFactor;
            var heightFactor = CTApp.HeightFactor;
            var constWidth = CTApp.WidthFactor > widthFactorConstant ? widthFactorConstant : CTApp.WidthFactor;
            var constHeight = CTApp.HeightFactor > heightFactorConstant ? heightFactorConstant : CTApp.HeightFactor;
            Control c = null;
            // Each type check is separate rather than else-if. At most one matches, because every
            // branch tests a different value.
            if (itm.Type == 0)
            {
                c = new CTTextBox2(itm.Specyfic.Multiline);
            }

            if (itm.Type == 1)
            {
                return null;
            }

            if (itm.Type == 2)
            {
                // The combo takes its key column, row height and displayed columns from the item's
                // data binding.
                var cb = new CTCombo { TouchScrolling = true, DelayLoad = false };
                cb.ArrowBoxWidth = 30;
                cb.ValueMember = itm.Specyfic.Databind.ValueMember;
                cb.RowHeight = itm.Specyfic.RowHeight;
                cb.Columns = itm.Specyfic.Databind.DisplayColumns;

                c = cb;
            }

            if (itm.Type == 3)
            {
                c = new Button();
            }

            if (itm.Type == 4)
            {
                // Type 4 labels always get this fixed grey background, which a BackgroundColor on
                // the item later overrides.
                c = new CTLabel();
                c.BackColor = Color.FromArgb(168, 178, 186);
                // ContentAlignment 1 centres the text and 2 right-aligns it. 0 or any other value
                // keeps the label's default alignment.
                if (itm.Specyfic.ContentAlignment != 0)
                {
                    if (itm.Specyfic.ContentAlignment == 1)
                    {
                        (c as CTLabel).TextAlign = ContentAlignment.TopCenter;
                    }

                    if (itm.Specyfic.ContentAlignment == 2)
                    {
                        (c as CTLabel).TextAlign = ContentAlignment.TopRight;
                    }
                }

                (c as CTLabel).Multiline = itm.Specyfic.Multiline;
            }

            if (itm.Type == 5)
            {
                return null;
            }

            if (itm.Type == 6)
            {
                return null;
            }
            if (itm.Type == 7)
            {
                var btn = new Renvaren.Controls.OutlookControls.ImageButton();
                // A DefaultImage makes the button image-only and transparent. PressedImage is then
                // loaded as well, so both file names are expected to point into the images
                // directory.
                if (!string.IsNullOrEmpty(itm.Specyfic.DefaultImage))
                {
                    var imgsDirectory = Utils.GetImagesDirectory();
                    var imageFile = Path.Combine(imgsDirectory, itm.Specyfic.DefaultImage);
                    var img = (Image)new Bitmap(imageFile);
                    imageFile = Path.Combine(imgsDirectory, itm.Specyfic.PressedImage);
                    var imgPress = (Image)new Bitmap(imageFile);
                    btn.BackColor = Color.Transparent;
                    btn.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Normal;
                    btn.BorderColor = Color.Transparent;

                    btn.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;
                    btn.AutoTransparent = false;
                    btn.ImageDefault = img;
                    btn.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
                    btn.ImagePressed = imgPress;
                    btn.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;
                    btn.PressedBorderColor = Color.Transparent;
                    btn.StretchImage = true;
                    btn.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
                }
                else
                {
                    // Without images, the button is drawn as a flat light-grey gradient that turns
                    // dark grey while pressed.
                    btn.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Vista;
                    btn.VistaButtonInflate = new Size(-1, -1);
                    btn.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Flat;
                    btn.GradientColors.StartColor = Color.LightGray;
                    btn.GradientColors.EndColor = Color.LightGray;
                    btn.GradientColorsPressed.StartColor = Color.DarkGray;
                    btn.GradientColorsPressed.EndColor = Color.DarkGray;
                    btn.BackColor = Color.WhiteSmoke;

                    btn.AutoEllipsis = true;
                }

                // The ShowButtonsBorder setting only decides whether a focused image button shows
                // a black border or none.
                if (showLight)
                {
                    btn.FocusedBorderColor = Color.Black;
                }
                else
                {
                    btn.FocusedBorderColor = Color.Transparent;
                }

                c = btn;
            }

            if (itm.Type == 8)
            {
                return null;
            }

            if (itm.Type == 9)
            {
                var cBox = new TouchCheckBox();
                var imgsDirectory = Utils.GetImagesDirectory();
                // The unchecked and checked images are optional and set independently of each
                // other.
                if (!string.IsNullOrEmpty(itm.Specyfic.DefaultImage))
                {
                    var img = Path.Combine(imgsDirectory, itm.Specyfic.DefaultImage);
                    Bitmap bmg = new Bitmap(img);
                    cBox.UncheckedImage = bmg;
                }

                if (!string.IsNullOrEmpty(itm.Specyfic.PressedImage))
                {
                    var imgPress = Path.Combine(imgsDirectory, itm.Specyfic.PressedImage);
                    Bitmap bmgPress = new Bitmap(imgPress);
                    cBox.CheckedImage = bmgPress;
                }

                cBox.ThreeState = false;
                cBox.CheckBoxBorder = true;
                // The check box size always uses the full factors, even when the item does not
                // scale its dimensions.
                cBox.CheckBoxSize = new Size((int)(itm.Width * widthFactor), (int)(itm.Height * heightFactor));
                if (itm.Specyfic.ContentAlignment == 2)
                {
                    cBox.CheckBoxLocation = TouchCheckBox.RenvarenCheckBoxLocation.Right;
                }

                // If either side exceeds 110, both sides become 110. For example, 120x50 becomes
                // 110x110, so the box stays square at the cap.
                if (cBox.CheckBoxSize.Width > 110 || cBox.CheckBoxSize.Height > 110)
                {
                    cBox.CheckBoxSize = new Size(110, 110);
                }

                c = cBox;
            }

            if (itm.Type == 10)
            {
                return null;
            }

            if (itm.Type == 11)
            {
                // The picker takes its date format, separator and two-digit-year limit from the
                // application description.
                c = new CTDatePicker(CTApp.DateFormat, CTApp.DateSeparator, CTApp.TwoDigitYearMax);
            }

            if (itm.Type == 12)
            {
                // The list is built from the item's binding settings, including templates and
                // multi-select. InitUI runs only after all of them are assigned.
                var list = new CTList();
                list.ValueField = itm.Specyfic.Databind.ValueMember;
                list.RowHeight = itm.Specyfic.RowHeight;
                list.Columns = itm.Specyfic.Databind.DisplayColumns;
                list.UseMultiSelect = itm.Specyfic.Databind.MultiSelect;
                list.CTTeplates = itm.Specyfic.Databind.Templates;

                list.InitUI();
                c = list;
            }

            if (itm.Type == 13)
            {
                var num = new NumericUpDown();
                num.TextAlign = HorizontalAlignment.Left;
                num.VisualStyle = VisualStyle.Vista;
                num.UpDownWidth = 25;
                num.Minimum = 0;
                // These defaults apply to a plain numeric box. DecimalPlaces follows the
                // application's quantity precision.
                num.Maximum = 100000000;
                num.DecimalPlaces = (uint)CTApp.QuantityPrecision;
                num.UpDownAlign = UpDownAlignment.Right;
                // A Numeric specification switches to image plus and minus buttons on the left,
                // with no upper limit.
                if (itm.Specyfic.Numeric != null)
                {
                    num.UpDownAlign = UpDownAlignment.Left;
                    var imgsDirectory = Utils.GetImagesDirectory();
                    if (itm.ScaleDimensions)
                    {
                        // The spinner width is half the item height. For example, Height 30 with
                        // HeightFactor 3 gives 45, and any result over 110 is capped.
                        num.UpDownWidth = (int)(itm.Height * heightFactor * 0.5);
                    }
                    else
                    {
                        num.UpDownWidth = (int)(itm.Height * constHeight * 0.5);
                    }
                    if (num.UpDownWidth > 110)
                    {
                        num.UpDownWidth = 110;
                    }
                    if (itm.ScaleDimensions)
                    {
                        // Each of the plus and minus buttons takes half of the item width, using
                        // either the full or the capped factor.
                        num.MinusButton.Width = (int)(itm.Width * widthFactor) / 2;
                        num.PlusButton.Width = (int)(itm.Width * widthFactor) / 2;
                    }
                    else
                    {
                        num.MinusButton.Width = (int)(itm.Width * constWidth) / 2;
                        num.PlusButton.Width = (int)(itm.Width * constWidth) / 2;
                    }

                    num.Font = new Font(FontFamily.GenericSerif, 15, FontStyle.Regular);
                    num.Maximum = decimal.MaxValue;
                    // The four button images are fixed file names in the images directory, so they
                    // must exist whenever Numeric is set.
                    var img = Path.Combine(imgsDirectory, "minus_rectagle.png");
                    num.MinusButton.VisualStyle = VisualStyle.Vista;
                    num.MinusButton.AdornmentType = AdornmentType.ImageOnly;
                    num.MinusButton.ImageDefault = new Bitmap(img);
                    num.MinusButton.ImageVgaDefault = new Bitmap(img);
                    num.MinusButton.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Gray3D;
                    img = Path.Combine(imgsDirectory, "minus_rectagle_grey.png");
                    num.MinusButton.ImagePressed = new Bitmap(img);
                    num.MinusButton.ImageVgaPressed = new Bitmap(img);
                    num.PlusButton.VisualStyle = VisualStyle.Vista;
                    num.PlusButton.AdornmentType = AdornmentType.ImageOnly;
                    num.PlusButton.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Black3D;
                    img = Path.Combine(imgsDirectory, "plus_rectagle.png");
                    num.PlusButton.ImageDefault = new Bitmap(img);
                    num.PlusButton.ImageVgaDefault = new Bitmap(img);
                    img = Path.Combine(imgsDirectory, "plus_rectagle_grey.png");
                    num.PlusButton.ImagePressed = new Bitmap(img);
                    num.PlusButton.ImageVgaPressed = new Bitmap(img);
                    num.Minimum = 0.0m;
                    num.PlusButton.Update();
                }
                c = num;
            }

            if (itm.Type == 14)
            {
                var labelT = new TitleLabel();
                c = labelT;
            }

            if (itm.Type == 15)
            {
                var label = new TransparentLabel();
                label.AutoSize = false;
                label.TextAlignment = Renvaren.Controls.CommonControls.Alignment.BottomLeft;
                if (itm.Specyfic.ContentAlignment != 0)
                {
                    if (itm.Specyfic.ContentAlignment == 1)
                    {
                        label.TextAlignment = Renvaren.Controls.CommonControls.Alignment.Center;
                    }

                    if (itm.Specyfic.ContentAlignment == 2)
                    {
                        label.TextAlignment = Renvaren.Controls.CommonControls.Alignment.BottomRight;
                    }
                }

                c = label;
            }

            if (itm.Type == 16)
            {
                var pictureBox = new PictureBox();
                var imgsDirectory = Utils.GetImagesDirectory();
                if (!string.IsNullOrEmpty(itm.Specyfic.DefaultImage))
                {
                    var imageFile = Path.Combine(imgsDirectory, itm.Specyfic.DefaultImage);
                    pictureBox.Image = new Bitmap(imageFile);
                }

                c = pictureBox;
                // SendToBack is called on the picture box before it has a parent.
                c.SendToBack();
            }

            //autouzupelnienie z listy
            if (itm.Type == 17)
            {
                var picker = new CTComboPicker();
                var list = new CTList();
                // The drop-down list has a fixed 240x320 size, independent of the item and the
                // factors. It does not get the templates that type 12 lists receive.
                list.Size = new Size(240, 320);

                list.ValueField = itm.Specyfic.Databind.ValueMember;
                list.RowHeight = itm.Specyfic.RowHeight;
                list.Columns = itm.Specyfic.Databind.DisplayColumns;
                list.UseMultiSelect = itm.Specyfic.Databind.MultiSelect;
                list.InitUI();
                picker.CTList = list;
                c = picker;
            }

            if (itm.Type == 18)
            {
                c = new CTDocSignature();
            }

            if (itm.Type == 19)
            {
                c = new CTExpanderCF();
            }

            // TextStyle 1 is bold and 2 is italic. Any other value stays regular.
            var bold = FontStyle.Regular;
            if (itm.TextStyle == 1)
            {
                bold = FontStyle.Bold;
            }
            else if (itm.TextStyle == 2)
            {
                bold = FontStyle.Italic;
            }

            // Title and transparent labels are forced to Arial at the item's font size. Types 0, 4
            // and 13 keep their own family at that size. The remaining types keep both family and
            // size and only take the style, while picture boxes and signatures keep their font
            // untouched.
            if (itm.Type == 14 || itm.Type == 15)
            {
                c.Font = new Font("Arial", (float)itm.FontSize, bold);
            }
            else if (itm.Type == 0 || itm.Type == 4 || itm.Type == 13)
            {
                c.Font = new Font(c.Font.Name, (float)itm.FontSize, bold);
            }

            else if (itm.Type != 16 && itm.Type != 18)
            {
                c.Font = new Font(c.Font.Name, c.Font.Size, bold);
            }

            // Only ScaleDimensions items grow with the full factors. For example, Width 40 with
            // WidthFactor 6.5 gives 260 when scaled, but 200 through constWidth.
            if (itm.ScaleDimensions)
            {
                c.Size = new Size((int)(itm.Width * widthFactor), (int)(itm.Height * heightFactor));
            }

            else
            {
                c.Size = new Size((int)(itm.Width * constWidth), (int)(itm.Height * constHeight));
            }

            // The position always uses the full factors, so unscaled items still move with the
            // screen size.
            c.Location = new Point((int)(itm.Left * widthFactor), (int)(itm.Top * heightFactor));
            // Only the value 1 enables the control; 0 and any other value disable it.
            c.Enabled = itm.Enabled == 1;
            // The control's Name is the item's Uid.
            c.Name = itm.Uid;
            if (itm.Specyfic != null && !string.IsNullOrEmpty(itm.Specyfic.Title))
            {
                c.Text = itm.Specyfic.Title;
            }

            // A ForeColor of 0 keeps the control's default colour. Any other value is read as a
            // packed ARGB integer.
            if (itm.ForeColor != 0)
            {
                c.ForeColor = Color.FromArgb(itm.ForeColor);
            }

            if (!string.IsNullOrEmpty(itm.BackgroundColor))
            {
                // BackgroundColor is read as "red;green;blue" decimal text, for example
                // "168;178;186". Fewer than three parts or non-numeric text makes this throw.
                var colors = itm.BackgroundColor.Split(';');
                c.BackColor = Color.FromArgb(Int32.Parse(colors[0]), Int32.Parse(colors[1]), Int32.Parse(colors[2]));
                // An expander also gets the same colour on its button.
                if (c is CTExpanderCF)
                {
                    (c as CTExpanderCF).BtnBackColor = Color.FromArgb(Int32.Parse(colors[0]),
                                                                      Int32.Parse(colors[1]),
                                                                      Int32.Parse(colors[2]));
                }
            }
            // Custom bindings run last, so they can override anything set above, but only when a
            // business item is given and the binding text is not empty.
            if (bi != null)
            {
                if (!string.IsNullOrEmpty(itm.CustomPropertyBinding))
                {
                    SetCustomBindingForControl(itm, bi, c);
                }
            }
            return c;
        }

        /// <summary>
        /// Turns a binding expression into text that DataTable.Compute can evaluate. "!" becomes
        /// "not", parentheses get spaces around them, and " eq " and " ne " become "=" and
        /// "&lt;&gt;". Each remaining word is replaced by the header value of the same name
        /// (matched without regard to case), or by "false" when no such header exists. For example,
        /// "!Closed and Active" splits into not, Closed, and, Active. If Closed's value prints as
        /// true and Active is not in the header, the result is "not true and false", which
        /// evaluates to false.
        /// </summary>
        private static object Compute(string expression,
                                     BusinessItem bi)
        {
            object result = string.Empty;
            try
            {
                var expression2 = expression.Replace("!", " not ").Replace("(", " ( ").Replace(")", " ) ").Replace(" eq ", " = ").Replace(" ne ", " <> ");
                // Padding with spaces can leave empty words between double spaces. The "" entry in
                // the reserved list keeps those from being looked up.
                var words = expression2.Trim().Split(' ');
                var reserved = new List<string>()
                {
                    "+",
                    "-",
                    "or",
                    "and",
                    "not",
                    "false",
                    "true",
                    "eq",
                    "ne",
                    "=",
                    "<>",
                    ""
                };
                for (var i = 0; i < words.Length; i++)
                {
                    var w = words[i];
                    // Parentheses are trimmed only for the lookup. Replace works on the original
                    // word, so a bracket attached to a name survives the substitution.
                    var trimmed = w.Trim(new[] { '(' }).Trim(new[] { ')' });
                    if (!reserved.Contains(trimmed))
                    {
                        var refferedValue = "false";
                        if (bi.Header.Exists(prp => prp.Name.Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
                        {
                            refferedValue = bi.Header[trimmed].ToString();
                        }

                        words[i] = w.Replace(trimmed, refferedValue);
                    }
                }

                // Errors from the lookups or from DataTable.Compute reach the caller unchanged
                // through the catch below.
                expression2 = string.Join(" ", words);
                var table = new DataTable();
                result = table.Compute(expression2, "");

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// The binding text is a list of "Property=value" pairs separated by ';'. Each property
        /// name is matched case-insensitively against the control's public properties, and names
        /// with no match are skipped.
        /// </summary>
        public static void SetCustomBindingForControl(Item itm,
                                    BusinessItem bi,
                                    Control c)
        {
            var expr = itm.CustomPropertyBinding.Split(';');
            var type = c.GetType();
            var properties = type.GetProperties();
            foreach (var s in expr)
            {
                var props = s.Split('=');
                var setMethod = properties.FirstOrDefault(p => p.Name.Equals(props[0], StringComparison.OrdinalIgnoreCase));
                if (setMethod != null)
                {

                    // A value that still contains a space after trimming is treated as an
                    // expression. Its computed result, as text, replaces the value before the
                    // checks below.
                    if (props[1].Trim().Contains(" "))
                    {
                        var val = Compute(props[1], bi);
                        props[1] = val.ToString();
                    }
                    // "!Name" sets the property to the negation of that header value read as a
                    // boolean. For example, Visible=!IsClosed gives false when IsClosed prints as
                    // True.
                    if (props[1].Contains("!"))
                    {
                        setMethod.SetValue(c, !bool.Parse(
                                                          bi.Header[
                                                                    props[1].Replace("!", "")]
                                                                  .ToString()), null);
                    }
                    else
                    {
                        // A value that names a header field passes that field's object as-is, so
                        // its type must suit the property.
                        if (bi.Header.Exists(prp => prp.Name.Equals(props[1], StringComparison.OrdinalIgnoreCase)))
                        {
                            setMethod.SetValue(c, bi.Header[props[1]], null);
                        }
                        else if (setMethod.PropertyType == typeof(int))
                        {
                            // Literal values are parsed according to the property type. For
                            // example, Height=40 with no header named 40 sets the integer 40;
                            // other property types receive the raw text.
                            setMethod.SetValue(c, Int32.Parse(props[1]), null);

                        }
                        else if (setMethod.PropertyType == typeof(double))
                        {
                            setMethod.SetValue(c, Double.Parse(props[1]), null);

                        }
                        else if (setMethod.PropertyType == typeof(decimal))
                        {
                            setMethod.SetValue(c, Decimal.Parse(props[1]), null);

                        }
                        else if (setMethod.PropertyType == typeof(bool))
                        {
                            setMethod.SetValue(c, bool.Parse(props[1]), null);
                        }
                        else
                        {
                            setMethod.SetValue(c, props[1], null);
                        }
                    }
                }
            }
        }
        
    }
}
