/*
 * Supplies design-time metadata for the Renvaren control library. It hides some types from the
 * toolbox, hides properties or groups them into named property-grid categories, puts the
 * detail-item controls on their own toolbox tab, and attaches description text. Reading
 * AttributeTable runs CreateAttributeTable, which first assigns the shared attribute fields and
 * then passes one AttributeTableBuilder to each registration method in turn. It then hands that
 * builder to the inherited documentation pass and builds the table. Most registrations are
 * callbacks, so the shared fields are read when the designer invokes them, not when they are
 * registered.
 */
namespace Renvaren.Controls.Design
{
using System;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using System.Reflection;
using Microsoft.Windows.Design.Model;

/// <summary>
/// Implements IProvideAttributeTable so a designer can ask for the table.
/// ProcessAssemblyDocumentation is inherited from MetadataBase, and ProcessTypeOrProperty overrides
/// a base hook that receives one documented type or property at a time.
/// </summary>
public class MetadataStore : MetadataBase, IProvideAttributeTable
{

const string CommonProperties = "Common Properties";

/// <summary>
/// A single Browsable(false) instance shared by every callback that hides a property from the
/// property grid. It is assigned in CreateAttributeTable, so it stays null until the table is first
/// requested.
/// </summary>
BrowsableAttribute hideAttr;
/// <summary>
/// Category instances shared across the registration methods, each created in CreateAttributeTable
/// with the display text the property grid groups by.
/// </summary>
CategoryAttribute commonCategory;
CategoryAttribute fmtCategory;
CategoryAttribute brushesCategory;
CategoryAttribute dataCategory;
CategoryAttribute textCategory;
CategoryAttribute layoutCategory;
/// <summary>
/// editorOtherCategory and editorBrushesCategory are separate instances but both carry the text
/// "Editor". The grid groups by that text, so properties filed under either one appear in the same
/// group.
/// </summary>
CategoryAttribute editorOtherCategory;
CategoryAttribute editorBrushesCategory;
CategoryAttribute labelCategory;
CategoryAttribute otherCategory;


/// <summary>
/// Nothing is set up here; every attribute field is filled by CreateAttributeTable each time
/// AttributeTable is read.
/// </summary>
public MetadataStore()
{
}

void OpenTrace()
{
}

void CloseTrace()
{
}


/// <summary>
/// Turns one documented type or member into a DescriptionAttribute callback, but only for the two
/// control namespaces and only when the caller passes the builder as userData.
/// </summary>
protected override void ProcessTypeOrProperty(Type type, string propertyName, string description, Object userData)
{
  // The namespace must match exactly. Types in nested namespaces such as
  // Renvaren.Controls.Internal or Renvaren.Controls.Toolkit, and types whose Namespace is null,
  // get no description and also skip the base handling.
  if (type.Namespace != "Renvaren.Controls" && type.Namespace != "Renvaren.Controls.Charts")
    return;

  // Base handling runs only for accepted types, and it runs before the description is registered.
  base.ProcessTypeOrProperty(type, propertyName, description, userData);

  // The builder arrives as untyped user data. With any other object, or null, the base call is the
  // only effect of this method.
  var tb = userData as AttributeTableBuilder;
  if (tb != null)
  {
    // The attribute is created now and captured by the callback, so the description text is fixed
    // at this call even though the callback runs later, when the designer asks for the type's
    // attributes.
    var attr = new DescriptionAttribute(description);

    // A null propertyName means the description belongs to the type itself; otherwise it goes on
    // the named member. For example, type DetailItem with propertyName "Label" yields a callback
    // that adds the description to DetailItem's Label property.
    if (propertyName != null)
    {
      tb.AddCallback(type, delegate(AttributeCallbackBuilder b)
        {
          b.AddCustomAttributes(propertyName, attr);
        });
    }
    else
    {
      tb.AddCallback(type, delegate(AttributeCallbackBuilder b)
        {
          b.AddCustomAttributes(attr);
        });
    }
  }
}

/// <summary>
/// Keeps helper and page types out of the toolbox. The attributes are added directly rather than
/// through callbacks, so this step does not depend on the shared fields.
/// </summary>
void ExcludeTypes(AttributeTableBuilder atb)
{
  Type[] types = {
    typeof(Renvaren.Controls.BindingEvaluator), 
    typeof(Renvaren.Controls.Internal.AutoHeightGrid),
    typeof(Renvaren.Controls.Internal.ListPicker),
    typeof(Renvaren.Controls.Internal.MessageBoxControl),
    typeof(Renvaren.Controls.Internal.RelativeAnimatingContentControl),
    typeof(Renvaren.Controls.Toolkit.DatePickerPage),
    typeof(Renvaren.Controls.Toolkit.LoopingSelector),
    typeof(Renvaren.Controls.Toolkit.LoopingSelectorItem),
    typeof(Renvaren.Controls.Toolkit.TimePickerPage),
    };

  foreach (Type type in types)
  {
    // Each type gets its own ToolboxBrowsable(false) instance.
    atb.AddCustomAttributes(type, new ToolboxBrowsableAttribute(false));
  }
}

/// <summary>
/// Registers one callback per detail control type. Each puts the type on the "DetailView" toolbox
/// tab, hides the properties that don't apply to that editor, and files the rest into the shared
/// categories. DetailView itself gets no tab attribute.
/// </summary>
void AddDetaiItemAttribs(AttributeTableBuilder atb)
{
  // One tab attribute instance is shared by all the detail-item callbacks, so they appear together
  // on one toolbox tab.
  ToolboxTabNameAttribute tabAttr = new ToolboxTabNameAttribute("DetailView");

  // Base item: hides Self, EditorValue, ErrorMessage and IsVisible, then splits the remaining
  // properties into the Data, Layout:DetailItem, Editor and Label groups.
  atb.AddCallback(typeof(DetailItem), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("Self", hideAttr);
    builder.AddCustomAttributes("EditorValue", hideAttr);
    builder.AddCustomAttributes("ErrorMessage", hideAttr);
    builder.AddCustomAttributes("IsVisible", hideAttr);
    builder.AddCustomAttributes("DataMember", dataCategory);
    builder.AddCustomAttributes("IsDirty", dataCategory);
    builder.AddCustomAttributes("Value", dataCategory);
    builder.AddCustomAttributes("FormatString", dataCategory);
    builder.AddCustomAttributes("LabelAlignment", layoutCategory);
    builder.AddCustomAttributes("EditorWidth", layoutCategory);
    builder.AddCustomAttributes("EditorHeight", layoutCategory);
    builder.AddCustomAttributes("EditorHorizontalAlignment", layoutCategory);
    builder.AddCustomAttributes("EditorVerticalAlignment", layoutCategory);
    builder.AddCustomAttributes("EditorPadding", layoutCategory);
    builder.AddCustomAttributes("EditorMargin", layoutCategory);
    builder.AddCustomAttributes("LabelWidth", layoutCategory);
    builder.AddCustomAttributes("LabelHeight", layoutCategory);
    builder.AddCustomAttributes("LabelVerticalAlignment", layoutCategory);
    builder.AddCustomAttributes("LabelHorizontalAlignment", layoutCategory);
    builder.AddCustomAttributes("LabelPadding", layoutCategory);
    builder.AddCustomAttributes("LabelMargin", layoutCategory);
    // Template, border thickness and font settings use editorOtherCategory; the brushes further
    // down use editorBrushesCategory. Both show under the one "Editor" heading.
    builder.AddCustomAttributes("EditorTemplate", editorOtherCategory);
    builder.AddCustomAttributes("EditorBorderThickness", editorOtherCategory);
    builder.AddCustomAttributes("EditorFontFamily", editorOtherCategory);
    builder.AddCustomAttributes("EditorFontWeight", editorOtherCategory);
    builder.AddCustomAttributes("EditorFontSize", editorOtherCategory);
    builder.AddCustomAttributes("EditorBackground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorBorderBrush", editorBrushesCategory);
    builder.AddCustomAttributes("EditorDisabledForeground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorDisabledBackground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorDisabledBorderBrush", editorBrushesCategory);
    builder.AddCustomAttributes("EditorForeground", editorBrushesCategory);
    builder.AddCustomAttributes("Label", labelCategory);
    builder.AddCustomAttributes("LabelBorderBrush", labelCategory);
    builder.AddCustomAttributes("LabelForeground", labelCategory);
    builder.AddCustomAttributes("LabelBackground", labelCategory);
    builder.AddCustomAttributes("LabelTemplate", labelCategory);
    builder.AddCustomAttributes("LabelFontFamily", labelCategory);
    builder.AddCustomAttributes("LabelFontWeight", labelCategory);
    builder.AddCustomAttributes("LabelFontSize", labelCategory);
    builder.AddCustomAttributes("LabelBorderThickness", labelCategory);
  });

  // This local category is created on each call and captured by the callback below.
  // AddButtonAttribs makes its own instance with the same text, so DetailItemCheckBox and
  // PhoneCheckBox show matching group names.
  var cbTextCategory = new CategoryAttribute("CheckBox Text");
  // The check box hides IsNullable and its editor background and border brushes, including the
  // focused and disabled variants, and groups its three state texts.
  atb.AddCallback(typeof(DetailItemCheckBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("IsNullable", hideAttr);
    builder.AddCustomAttributes("EditorBackground", hideAttr);
    builder.AddCustomAttributes("EditorBorderBrush", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", hideAttr);
    builder.AddCustomAttributes("EditorDisabledBorderBrush", hideAttr);
    builder.AddCustomAttributes("TrueText", cbTextCategory);
    builder.AddCustomAttributes("FalseText", cbTextCategory);
    builder.AddCustomAttributes("NullText", cbTextCategory);
  });

  // The combo item hides NullText along with IsNullable and shows the list-related properties
  // under Common.
  atb.AddCallback(typeof(DetailItemComboBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("IsNullable", hideAttr);
    builder.AddCustomAttributes("NullText", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", hideAttr);
    builder.AddCustomAttributes("DisplayMemberPath", dataCategory);
    builder.AddCustomAttributes("ValueMemberPath", dataCategory);
    builder.AddCustomAttributes("ItemsSource", commonCategory);
    builder.AddCustomAttributes("UseInlineList", commonCategory);
    builder.AddCustomAttributes("SelectedItem", commonCategory);
    builder.AddCustomAttributes("ItemTemplate", commonCategory);
    builder.AddCustomAttributes("TextWrapping", textCategory);
  });

  // Unlike the combo, link, password and text box items, the date-time item keeps IsNullable and
  // NullText visible under Data.
  atb.AddCallback(typeof(DetailItemDateTime), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", hideAttr);
    builder.AddCustomAttributes("IsNullable", dataCategory);
    builder.AddCustomAttributes("NullText", dataCategory);
    builder.AddCustomAttributes("DateFormat", commonCategory);
    builder.AddCustomAttributes("TimeFormat", commonCategory);
    builder.AddCustomAttributes("TimeVisibility", commonCategory);
    builder.AddCustomAttributes("DateVisibility", commonCategory);
  });

  atb.AddCallback(typeof(DetailItemLink), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("IsNullable", hideAttr);
    builder.AddCustomAttributes("NullText", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", hideAttr);
    builder.AddCustomAttributes("ButtonContent", commonCategory);
    builder.AddCustomAttributes("ButtonVisibility", commonCategory);
    builder.AddCustomAttributes("TextWrapping", textCategory);
  });

  // This "Basics" category is local to this method; AddTextAttribs creates another instance with
  // the same text for PhoneSpinControl.
  var baseCategory = new CategoryAttribute("Basics");
  atb.AddCallback(typeof(DetailItemNumeric), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    // The numeric item shows its focused brushes under Editor instead of hiding them, as the check
    // box, combo, date-time and link items do.
    builder.AddCustomAttributes("EditorFocusedBackground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", editorBrushesCategory);
    builder.AddCustomAttributes("IsNullable", dataCategory);
    builder.AddCustomAttributes("NullText", dataCategory);
    builder.AddCustomAttributes("ButtonWidth", baseCategory);
    builder.AddCustomAttributes("ButtonHeight", baseCategory);
    builder.AddCustomAttributes("DecimalPlaces", baseCategory);
    builder.AddCustomAttributes("FormatString", baseCategory);
    builder.AddCustomAttributes("IsUpDown", baseCategory);
    builder.AddCustomAttributes("UpDownAlign", baseCategory);
    builder.AddCustomAttributes("Minimum", baseCategory);
    builder.AddCustomAttributes("Maximum", baseCategory);
    builder.AddCustomAttributes("Increment", baseCategory);
    builder.AddCustomAttributes("FormatString", baseCategory);
  });

  // The password item hides the null settings and lists Password, MaxLength and MaskingChar under
  // Common.
  atb.AddCallback(typeof(DetailItemPasswordBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("IsNullable", hideAttr);
    builder.AddCustomAttributes("NullText", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", editorBrushesCategory);
    builder.AddCustomAttributes("MaxLength", commonCategory);
    builder.AddCustomAttributes("Password", commonCategory);
    builder.AddCustomAttributes("MaskingChar", commonCategory);
  });

  // Besides the null settings, the text box item also hides EditorForeground.
  atb.AddCallback(typeof(DetailItemTextBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes(tabAttr);
    builder.AddCustomAttributes("IsNullable", hideAttr);
    builder.AddCustomAttributes("NullText", hideAttr);
    builder.AddCustomAttributes("EditorForeground", hideAttr);
    builder.AddCustomAttributes("EditorFocusedBackground", editorBrushesCategory);
    builder.AddCustomAttributes("EditorFocusedBorderBrush", editorBrushesCategory);
    builder.AddCustomAttributes("AcceptsReturn", commonCategory);
    builder.AddCustomAttributes("MaxLength", commonCategory);
    builder.AddCustomAttributes("TextWrapping", textCategory);
  });

  // DetailView gets no tab attribute. Only its Content and ContentTemplate are hidden, and IsDirty
  // and Children are shown under Common.
  atb.AddCallback(typeof(DetailView), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Content", hideAttr);
    builder.AddCustomAttributes("ContentTemplate", hideAttr);
    builder.AddCustomAttributes("IsDirty", commonCategory);
    builder.AddCustomAttributes("Children", commonCategory);
  });

}  //AddDetaiItemAttribs()

/// <summary>
/// Groups the properties of the date and time editors and the two calendar controls.
/// calendarCategory is shared by DateEditor and WeekCalendar, so both show a group named
/// "Calendar".
/// </summary>
void AddDateAttribs(AttributeTableBuilder atb)
{
  var calendarCategory = new CategoryAttribute("Calendar");

  atb.AddCallback(typeof(DateEditor), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("UseCalendar", calendarCategory);
    builder.AddCustomAttributes("CalendarDataSource", calendarCategory);
    builder.AddCustomAttributes("Value", commonCategory);
    // Text goes to Other, leaving Value as the Common entry; TimeEditor below follows the same
    // split.
    builder.AddCustomAttributes("Text", otherCategory);
  });

  atb.AddCallback(typeof(TimeEditor), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Value", commonCategory);
    builder.AddCustomAttributes("Text", otherCategory);
  });

  var selDateCategory = new CategoryAttribute("Date Selector");
  // MonthCalendar keeps title, data source and date under Common and puts the selection settings
  // under "Date Selector".
  atb.AddCallback(typeof(MonthCalendar), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("ShowTitle", commonCategory);
    builder.AddCustomAttributes("DataSource", commonCategory);
    builder.AddCustomAttributes("Date", commonCategory);
    builder.AddCustomAttributes("ShowSelected", selDateCategory);
    builder.AddCustomAttributes("SelectedDate", selDateCategory);
  });

  var eventsCategory = new CategoryAttribute("Calendar Events");
  // WeekCalendar puts header, week start, hour range and limits under Calendar, and its event data
  // binding under "Calendar Events".
  atb.AddCallback(typeof(WeekCalendar), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Date", commonCategory);
    builder.AddCustomAttributes("HeaderFormat", calendarCategory);
    builder.AddCustomAttributes("WeekStartDay", calendarCategory);
    builder.AddCustomAttributes("InitialHour", calendarCategory);
    builder.AddCustomAttributes("WorkHoursStart", calendarCategory);
    builder.AddCustomAttributes("WorkHoursEnd", calendarCategory);
    builder.AddCustomAttributes("WorkHoursShow", calendarCategory);
    builder.AddCustomAttributes("WorkHoursBrush", calendarCategory);
    builder.AddCustomAttributes("Minimum", calendarCategory);
    builder.AddCustomAttributes("Maximum", calendarCategory);
    builder.AddCustomAttributes("DisplayMemberPath", eventsCategory);
    builder.AddCustomAttributes("DataSource", eventsCategory);
    builder.AddCustomAttributes("ItemTemplate", eventsCategory);
    builder.AddCustomAttributes("SelectedItem", eventsCategory);
  });

}  //AddDateAttribs()


/// <summary>
/// Files PhoneButton's pressed and disabled brushes under Brushes, PhoneCheckBox's state texts
/// under "CheckBox Text" with BoolText hidden, and PhoneImageButton's image sources under Images.
/// </summary>
void AddButtonAttribs(AttributeTableBuilder atb)
{
  atb.AddCallback(typeof(PhoneButton), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("PressedBackground", brushesCategory);
    builder.AddCustomAttributes("PressedForeground", brushesCategory);
    builder.AddCustomAttributes("PressedBorderBrush", brushesCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
    builder.AddCustomAttributes("ActiveMargin", commonCategory);
    builder.AddCustomAttributes("BorderCornerRadius", commonCategory);
  });

  var cbTextCategory = new CategoryAttribute("CheckBox Text");
  atb.AddCallback(typeof(PhoneCheckBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("TrueText", cbTextCategory);
    builder.AddCustomAttributes("FalseText", cbTextCategory);
    builder.AddCustomAttributes("IndeterminateText", cbTextCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("BoolText", hideAttr);
  });


  var imagesCategory = new CategoryAttribute("Images");
  atb.AddCallback(typeof(PhoneImageButton), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Stretch", imagesCategory);
    builder.AddCustomAttributes("Source", imagesCategory);
    builder.AddCustomAttributes("PressedSource", imagesCategory);
    builder.AddCustomAttributes("DisabledSource", imagesCategory);
  });

} //AddButtonAttribs()

/// <summary>
/// Categorizes the spin, password, text box and text display controls. Brushes for the focused,
/// disabled and selection states go to the shared Brushes category.
/// </summary>
void AddTextAttribs(AttributeTableBuilder atb)
{
  var baseCategory = new CategoryAttribute("Basics");
  atb.AddCallback(typeof(PhoneSpinControl), delegate(AttributeCallbackBuilder builder)
  {
    // Value and IsNullable go to Common, and display formatting to Formatting. Button geometry and
    // the range settings go to Basics.
    builder.AddCustomAttributes("Value", commonCategory);
    builder.AddCustomAttributes("IsNullable", commonCategory);
    builder.AddCustomAttributes("FormatString", fmtCategory);
    builder.AddCustomAttributes("NullText", fmtCategory);
    builder.AddCustomAttributes("DecimalPlaces", fmtCategory);
    builder.AddCustomAttributes("ButtonWidth", baseCategory);
    builder.AddCustomAttributes("ButtonHeight", baseCategory);
    builder.AddCustomAttributes("IsUpDown", baseCategory);
    builder.AddCustomAttributes("UpDownAlign", baseCategory);
    builder.AddCustomAttributes("Minimum", baseCategory);
    builder.AddCustomAttributes("Maximum", baseCategory);
    builder.AddCustomAttributes("Increment", baseCategory);
    builder.AddCustomAttributes("FocusedBackground", brushesCategory);
    builder.AddCustomAttributes("FocusedBorderBrush", brushesCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
  });

  atb.AddCallback(typeof(PhonePasswordBox), delegate(AttributeCallbackBuilder builder)
  {
    // PasswordChar and FontSource are hidden, while MaskingChar is listed under Common.
    builder.AddCustomAttributes("PasswordChar", hideAttr);
    builder.AddCustomAttributes("FontSource", hideAttr);

    builder.AddCustomAttributes("Password", commonCategory);
    builder.AddCustomAttributes("MaxLength", commonCategory);
    builder.AddCustomAttributes("MaskingChar", commonCategory);

    builder.AddCustomAttributes("SelectionBackground", brushesCategory);
    builder.AddCustomAttributes("SelectionForeground", brushesCategory);
    builder.AddCustomAttributes("FocusedBackground", brushesCategory);
    builder.AddCustomAttributes("FocusedForeground", brushesCategory);
    builder.AddCustomAttributes("FocusedBorderBrush", brushesCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
    builder.AddCustomAttributes("CaretBrush", otherCategory);
  });

  atb.AddCallback(typeof(PhoneTextBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("FocusedBackground", brushesCategory);
    builder.AddCustomAttributes("FocusedBorderBrush", brushesCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
  });

  atb.AddCallback(typeof(PhoneTextControl), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Text", commonCategory);
    builder.AddCustomAttributes("FormatString", fmtCategory);
    builder.AddCustomAttributes("NullText", fmtCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("DisabledForeground", brushesCategory);
    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
    // FormattedText is hidden, while FormatString and NullText stay visible under Formatting.
    builder.AddCustomAttributes("FormattedText", hideAttr);
    builder.AddCustomAttributes("TextDecoration", textCategory);
    builder.AddCustomAttributes("TextWrapping", textCategory);
  });
}

/// <summary>
/// BaseChart's appearance properties go to "Chart", and its axis, series, data source, legend and
/// formatter objects go to "Chart-Other". The four chart types registered after it add their own
/// settings to "Chart". Their namespace also passes the filter in ProcessTypeOrProperty.
/// </summary>
void AddChartsAttribs(AttributeTableBuilder atb)
{

  var chartCategory = new CategoryAttribute("Chart");
  var chartOtherCategory = new CategoryAttribute("Chart-Other");

  atb.AddCallback(typeof(Renvaren.Controls.Charts.BaseChart), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("AllowSelection", chartCategory);
    builder.AddCustomAttributes("GridStroke", chartCategory);
    builder.AddCustomAttributes("GridStrokeThickness", chartCategory);
    builder.AddCustomAttributes("Padding", chartCategory);
    builder.AddCustomAttributes("Title", chartCategory);
    builder.AddCustomAttributes("TitleForeground", chartCategory);
    builder.AddCustomAttributes("TitlePadding", chartCategory);
    builder.AddCustomAttributes("TitleTextSize", chartCategory);

    builder.AddCustomAttributes("AxisX", chartOtherCategory);
    builder.AddCustomAttributes("AxisY", chartOtherCategory);
    builder.AddCustomAttributes("DataSeriesCollection", chartOtherCategory);
    builder.AddCustomAttributes("DataSource", chartOtherCategory);
    builder.AddCustomAttributes("LabelSeries", chartOtherCategory);
    builder.AddCustomAttributes("Legend", chartOtherCategory);
    builder.AddCustomAttributes("ValueFormatter", chartOtherCategory);
  });

  atb.AddCallback(typeof(Renvaren.Controls.Charts.BarChart), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("BarPadding", chartCategory);
    builder.AddCustomAttributes("SeriesPadding", chartCategory);
    builder.AddCustomAttributes("ShowValues", chartCategory);
  });

  atb.AddCallback(typeof(Renvaren.Controls.Charts.ColumnChart), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("BarPadding", chartCategory);
    builder.AddCustomAttributes("SeriesPadding", chartCategory);
    builder.AddCustomAttributes("ShowValues", chartCategory);
  });

  atb.AddCallback(typeof(Renvaren.Controls.Charts.LineChart), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("LinePointFill", chartCategory);
    builder.AddCustomAttributes("LinePointSize", chartCategory);
    builder.AddCustomAttributes("ShowValues", chartCategory);
    builder.AddCustomAttributes("StrokeThickness", chartCategory);
  });

  atb.AddCallback(typeof(Renvaren.Controls.Charts.PieChart), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("ShowValues", chartCategory);
    builder.AddCustomAttributes("TextForeground", chartCategory);
  });

}  //AddChartsAttribs()


/// <summary>
/// Categorizes the remaining controls: progress bar, ink box, combo box and advanced list.
/// </summary>
void AddOtherAttribs(AttributeTableBuilder atb)
{
  atb.AddCallback(typeof(IndeterminateProgressBar), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Method", commonCategory);
    builder.AddCustomAttributes("Duration", commonCategory);
    builder.AddCustomAttributes("IsActive", commonCategory);
  });

  // "Behavior" is used only by InkBox, for its scaling, rotation and read-only switches.
  var behaviorCategory = new CategoryAttribute("Behavior");
  atb.AddCallback(typeof(InkBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("StrokeWidth", commonCategory);
    builder.AddCustomAttributes("StrokeColor", commonCategory);
    builder.AddCustomAttributes("IsDirty", commonCategory);
    builder.AddCustomAttributes("Source", commonCategory);

    builder.AddCustomAttributes("DisabledBorderBrush", brushesCategory);
    builder.AddCustomAttributes("DisabledBackground", brushesCategory);
    builder.AddCustomAttributes("AutoScale", behaviorCategory);
    builder.AddCustomAttributes("AutoRotate", behaviorCategory);
    builder.AddCustomAttributes("IsReadOnly", behaviorCategory);
  });

  atb.AddCallback(typeof(PhoneComboBox), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("Value", commonCategory);
    builder.AddCustomAttributes("DisplayMemberPath", commonCategory);
    builder.AddCustomAttributes("ValueMemberPath", commonCategory);
    builder.AddCustomAttributes("ItemsSource", commonCategory);
    builder.AddCustomAttributes("SelectedItem", commonCategory);
    builder.AddCustomAttributes("ItemTemplate", commonCategory);
    builder.AddCustomAttributes("SelectorLabel", commonCategory);
  });

  var templCategory = new CategoryAttribute("ItemTemplate");
  var ibCategory = new CategoryAttribute("Item Binding");
  // ItemTemplate and ItemsSource are hidden, leaving DataSource and the template set under
  // "ItemTemplate" as the visible way to configure items.
  atb.AddCallback(typeof(AdvancedList), delegate(AttributeCallbackBuilder builder)
  {
    builder.AddCustomAttributes("ItemIsSelectedPath", ibCategory);
    builder.AddCustomAttributes("ItemIsEnabledPath", ibCategory);

    builder.AddCustomAttributes("DataSource", commonCategory);

    builder.AddCustomAttributes("DataTemplates", templCategory);
    builder.AddCustomAttributes("BindTemplates", templCategory);
    builder.AddCustomAttributes("NormalTemplate", templCategory);
    builder.AddCustomAttributes("SelectedTemplate", templCategory);
    builder.AddCustomAttributes("ItemTemplateSelector", templCategory);

    builder.AddCustomAttributes("ItemTemplate", hideAttr);
    builder.AddCustomAttributes("ItemsSource", hideAttr);
  });

} //AddOtherAttribs()

/// <summary>
/// Builds a complete table from scratch on every call. The order is: shared fields, builder,
/// toolbox exclusions, category callbacks, documentation descriptions, then CreateTable.
/// </summary>
AttributeTable CreateAttributeTable()
{
  // These fields must hold instances before the finished table is used, because the callbacks read
  // them through this object when they run. A later call replaces them with instances of the same
  // values, which earlier tables' callbacks then also see.
  hideAttr = new BrowsableAttribute(false);
  commonCategory = new CategoryAttribute("Common");
  fmtCategory = new CategoryAttribute("Formatting");
  brushesCategory = new CategoryAttribute("Brushes");
  dataCategory = new CategoryAttribute("Data");
  textCategory = new CategoryAttribute("Text");  
  layoutCategory = new CategoryAttribute("Layout:DetailItem");
  editorOtherCategory = new CategoryAttribute("Editor");
  // This has the same text as editorOtherCategory, so both land in one "Editor" group.
  editorBrushesCategory = new CategoryAttribute("Editor");
  labelCategory = new CategoryAttribute("Label");
  otherCategory = new CategoryAttribute("Other");

  OpenTrace();

  Trace.WriteLine("new AttributeTableBuilder");
  AttributeTableBuilder atb = new AttributeTableBuilder();

  ExcludeTypes(atb);

  AddDetaiItemAttribs(atb);
  AddDateAttribs(atb);
  AddButtonAttribs(atb);
  AddTextAttribs(atb);
  AddChartsAttribs(atb);
  AddOtherAttribs(atb);


  // The control assembly is found through DetailItem. Its documentation is processed with atb as
  // user data, which is the object the ProcessTypeOrProperty override casts back to register
  // description callbacks.
  Assembly assembly = typeof(DetailItem).Assembly;
  if (assembly != null)
  {
    ProcessAssemblyDocumentation(assembly, atb);
  }

  // CreateTable is called only after every registration step, so the table covers all the
  // attributes and callbacks added above.
  AttributeTable attributeTable = atb.CreateTable();
  Trace.WriteLine("Returning AttributeTable");
  CloseTrace();
  return attributeTable;
}

/// <summary>
/// The IProvideAttributeTable member. Nothing is cached, so each read builds a new table and
/// reassigns the shared attribute fields.
/// </summary>
public AttributeTable AttributeTable
{
  get { return CreateAttributeTable(); }
}

}   //class MetadataStore

}
