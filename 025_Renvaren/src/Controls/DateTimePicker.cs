/*
 * Shows a date picker, a time picker or both in a popup dialog with Today, an optional None and
 * Done buttons, and reports the chosen value as a nullable DateTime. DateTimePicker owns a
 * DateTimeView, which hosts the platform DatePicker and TimePicker and keeps its own DateTime copy
 * in step with them. The view raises DateChanged after each change, and the dialog then reformats
 * its title. Every button ends in OnDone, which reads the pickers back into the view, raises Done
 * and dismisses the dialog; Date is null while None is selected. LinearLayoutEx flips the button
 * row on smaller screens, and DateTimeView places its pickers side by side, stacked, or one at a
 * time with arrow buttons, depending on space.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Graphics;
using Renvaren.Controls.Tools;
using Android.Runtime;
using Java.Lang;
using System.ComponentModel;
using Android.Text.Format;
using Android.Util;
using Android.Text.Style;

namespace Renvaren.Controls
{
  /// <summary>
  /// Dialog wrapper. Most settings are properties forwarded to the inner view, and the result is
  /// read from Date once Done fires.
  /// </summary>
  public class DateTimePicker : PopupDialog
  {
    private LinearLayoutEx _mainLayout;
    private DateTimeView _dateTimeView;

    private TextView _todayButton;
    private TextView _noneButton;
    private TextView _doneButton;

    private bool _allowNone;
    /// <summary>
    /// True after None is pressed or null is assigned to Date. While true, Date returns null
    /// whatever the view holds.
    /// </summary>
    private bool _noneSelected;

    /// <summary>
    /// Custom DateTime format string for the title; UpdateTitle handles the case where it cannot be
    /// applied.
    /// </summary>
    private string _format;

    public enum Parts
    {
      DateTime,
      Date,
      Time
    }

    /// <summary>
    /// The view is built before LinkHoursToMinutes is touched, because that property forwards to
    /// _dateTimeView. style decides which buttons exist: Time gets no Today button, and None exists
    /// only when allowNoneButton is true, so those fields stay null otherwise.
    /// </summary>
    public DateTimePicker(Context context, bool allowNoneButton, Parts style, string format)
      : base(context, true)
    {
      _format = format;
      _allowNone = allowNoneButton;
      _noneSelected = false;

      _dateTimeView = new DateTimeView(context, new Color(Style.DateTimePickerArrowsColor));
      _dateTimeView.Style = style;
      LinkHoursToMinutes = false;
      // Keeps the title in step with every picker change, not only on Done.
      _dateTimeView.DateChanged += (s, e) => UpdateTitle();

      if (style != Parts.Time)
      {
        _todayButton = AddButton("Today");
        _todayButton.Click += OnToday;
      }

      if (_allowNone)
      {
        _noneButton = AddButton("None");
        _noneButton.Click += OnNone;
      }

      _doneButton = AddButton("Done");
      _doneButton.Click += OnDone;

      _mainLayout = new LinearLayoutEx(context);
      _mainLayout.Orientation = Orientation.Vertical;
      // Date-only or time-only pickers fill the parent. The combined picker wraps its content, so
      // DateTimeView's measure logic decides the size.
      _mainLayout.LayoutParameters = (style != Parts.DateTime) ? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent) : new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
      _mainLayout.SetGravity(GravityFlags.CenterHorizontal);

      // This id must equal LinearLayoutEx.MainID, because DispatchDraw finds the button row with
      // FindViewById using that value.
      const int MainID = 10;
      LinearLayout buttonuLayout = new LinearLayout(context);
      buttonuLayout.Id = MainID;
      buttonuLayout.Orientation = Orientation.Horizontal;
      buttonuLayout.SetGravity(GravityFlags.CenterHorizontal);

      _mainLayout.AddView(_dateTimeView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
      _mainLayout.AddView(buttonuLayout, new ViewGroup.LayoutParams((style != Parts.DateTime) ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent));

      SetContentView(_mainLayout);

      // Sets the first title from the view's starting value, which is the current time without
      // seconds.
      UpdateTitle();
    }

    /// <summary>
    /// Set to false in the constructor. When true, stepping the minute past 59 or below 0 also
    /// moves the hour (see DateTimeView.OnTimeChanged).
    /// </summary>
    public bool LinkHoursToMinutes
    {
      get { return _dateTimeView.LinkHoursToMinutes; }
      set { _dateTimeView.LinkHoursToMinutes = value; }
    }

    public string TodayText
    {
      get
      {
        return _todayButton.Text.ToString();
      }
      set
      {
        // Ignored when the Today button was never created, as with Parts.Time; a null value
        // becomes empty text.
        if (_todayButton != null)
        {
          if (value == null)
            value = string.Empty;

          _todayButton.Text = value;
        }
      }
    }

    /// <summary>
    /// Replaces the button text with a placeholder string whose full length carries an ImageSpan,
    /// so only the bitmap is drawn. Does nothing when there is no Today button.
    /// </summary>
    public void SetTodayButtonImage(Bitmap img)
    {
      if (_todayButton != null)
      {
        using (SpannableString text = new SpannableString("img"))
        {
          using (ImageSpan gif = new ImageSpan(Context, img))
          {
            text.SetSpan(gif, 0, text.Length(), 0);
            _todayButton.TextFormatted = text; ;
          }
        }
      }
    }

    public string NoneText
    {
      get
      {
        return _noneButton.Text.ToString();
      }
      set
      {
        if (_noneButton != null)
        {
          if (value == null)
            value = string.Empty;

          _noneButton.Text = value;
        }
      }
    }

    /// <summary>
    /// Same image technique as the Today button; does nothing when None was not enabled.
    /// </summary>
    public void SetNoneButtonImage(Bitmap img)
    {
      if (_noneButton != null)
      {
        using (SpannableString text = new SpannableString("img"))
        {
          using (ImageSpan gif = new ImageSpan(Context, img))
          {
            text.SetSpan(gif, 0, text.Length(), 0);
            _noneButton.TextFormatted = text;
          }
        }
      }
    }

    public string DoneText
    {
      get
      {
        return _doneButton.Text.ToString();
      }
      set
      {
        if (value == null)
          value = string.Empty;
        _doneButton.Text = value;
      }
    }

    /// <summary>
    /// No null check is needed here, because the Done button is created in every style.
    /// </summary>
    public void SetDoneButtonImage(Bitmap img)
    {
      using (SpannableString text = new SpannableString("img"))
      {
        using (ImageSpan gif = new ImageSpan(Context, img))
        {
          text.SetSpan(gif, 0, text.Length(), 0);
          _doneButton.TextFormatted = text;
        }
      }
    }

    public DateTime? Date
    {
      get
      {
        // The flag is checked first, so after None the view's leftover value is never returned.
        return _noneSelected ? null : new DateTime?(_dateTimeView.Date);
      }
      set
      {
        // For null, the view shows the current time, but the getter keeps returning null until a
        // non-null value is assigned or Today or Done is pressed.
        _noneSelected = !value.HasValue;
        if (value.HasValue)
          _dateTimeView.Date = value.Value;
        else
          _dateTimeView.Date = GetStrippedNow(false);

        UpdateTitle();
      }
    }

    /// <summary>
    /// Minute step used by DateTimeView.OnTimeChanged; it is taken modulo 60, and 0 acts as 1.
    /// </summary>
    public int TimeIncrement
    {
      get
      {
        return _dateTimeView.TimeIncrement;
      }
      set
      {
        _dateTimeView.TimeIncrement = value;
      }
    }

    /// <summary>
    /// Formats the view's date with _format and the current culture. If that throws, for example a
    /// FormatException for a bad pattern, the title falls back to the default ToString form instead
    /// of failing.
    /// </summary>
    private void UpdateTitle()
    {
      try
      {
        SetTitle(_dateTimeView.Date.ToString(_format, System.Globalization.DateTimeFormatInfo.CurrentInfo));
      }
      catch
      {
        SetTitle(_dateTimeView.Date.ToString());
      }
    }

    /// <summary>
    /// Raised once per button press, before the dialog is dismissed; by then Date already reflects
    /// the choice.
    /// </summary>
    public event EventHandler Done;

    /// <summary>
    /// Common end point of all three buttons. ClearFocus runs before Synchronize so focus leaves
    /// the pickers before their values are read back. Synchronize then rebuilds the view's date
    /// from the pickers with seconds set to 0.
    /// </summary>
    private void OnDone(object sender, EventArgs e)
    {
      _dateTimeView.ClearFocus();
      _dateTimeView.Synchronize();
      // Done itself means the picked date is taken, also after an earlier None.
      if (sender == _doneButton)
        _noneSelected = false;

      if (Done != null)
        Done(this, e);
      
      Dismiss();
    }

    /// <summary>
    /// Sets the current time with seconds stripped, then finishes through OnDone. Passing this as
    /// sender keeps OnDone from touching _noneSelected, which is already false here.
    /// </summary>
    private void OnToday(object sender, EventArgs e)
    {
      _noneSelected = false;
      _dateTimeView.Date = GetStrippedNow(false);

      OnDone(this, e);
    }

    /// <summary>
    /// Finishes through OnDone with this as sender, so _noneSelected stays true and Date reads
    /// null. Assigning DateTime.MinValue sets the time picker to 00:00 but leaves the date picker
    /// on its previous day; Synchronize then rebuilds the view's date from both pickers.
    /// </summary>
    private void OnNone(object sender, EventArgs e)
    {
      _noneSelected = true;
      _dateTimeView.Date = DateTime.MinValue;

      OnDone(this, e);
    }

    /// <summary>
    /// Current local time cut to the minute unless includeSeconds is true. Milliseconds are always
    /// dropped because the constructor takes none, and Kind is kept. Example: 14:37:52.481 gives
    /// 14:37:00.000, or 14:37:52.000 with includeSeconds.
    /// </summary>
    internal static DateTime GetStrippedNow(bool includeSeconds)
    {
      DateTime now = DateTime.Now;
      return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, (includeSeconds) ? now.Second : 0, now.Kind);
    }

    /// <summary>
    /// Vertical root layout. On screens it counts as small, it switches the button row's
    /// orientation at draw time to match the current width and height.
    /// </summary>
    class LinearLayoutEx : LinearLayout
    {
      const int MainID = 10;

      private bool _resizeable = true;

      public LinearLayoutEx(Context context)
        : base(context)
      {
        // Screen size is estimated as the longer side in pixels divided by dpi, using integer
        // division. Example: 1280 px at 160 dpi gives 8, so resizing is turned off; 1920 px at 480
        // dpi gives 4, so it stays on. Both the 1024 px limit and the 6 limit must be met to turn
        // it off.
        int longerSide = System.Math.Max(Context.Resources.DisplayMetrics.WidthPixels, Context.Resources.DisplayMetrics.HeightPixels);

        int density = (int)Context.Resources.DisplayMetrics.DensityDpi;
        const int minPhysSize = 1024;
        const int minSizeScreen = 6;
        if (longerSide >= minPhysSize && longerSide / density >= minSizeScreen)
          _resizeable = false;
      }

      /// <summary>
      /// Checks the orientation on every draw. The button row should be vertical when width is not
      /// greater than height. If it needs flipping, this changes it, requests a redraw and skips
      /// drawing this pass; the next pass finds the orientation already right and draws normally.
      /// </summary>
      protected override void DispatchDraw(Android.Graphics.Canvas canvas)
      {
        if (_resizeable)
        {
          LinearLayout buttonLayout = FindViewById(MainID) as LinearLayout;

          if (buttonLayout != null)
          {
            Orientation newOrientationOfButtons = (Context.Resources.DisplayMetrics.WidthPixels <= Context.Resources.DisplayMetrics.HeightPixels) ?
                                Orientation.Vertical : Orientation.Horizontal;
            if (buttonLayout.Orientation != newOrientationOfButtons)
            {
              buttonLayout.Orientation = newOrientationOfButtons;
              Invalidate();
              return;
            }
          }
        }

        base.DispatchDraw(canvas);
      }
    }

    /// <summary>
    /// Hosts a DatePicker and a TimePicker and keeps _date as its own copy of the selected value.
    /// Gone means a picker is hidden by Style. Invisible means it is hidden for now because only
    /// one picker fits, and the &lt; and &gt; buttons page between the two.
    /// </summary>
    class DateTimeView : ViewGroup
    {
      private DatePicker _datePicker;
      private DateChangedListener _dateChangedListener;
      private TimePicker _timePicker;
      private TextView _leftButton;
      private TextView _rightButton;
      /// <summary>
      /// Value returned by Date; updated by picker events, by the Date setter and by Synchronize.
      /// </summary>
      private DateTime _date;

      private Parts _style;
      /// <summary>
      /// Set while Date writes into the pickers. The change events that this writing causes are
      /// then not treated as user edits, which would rerun rounding and loop back through the Date
      /// setter.
      /// </summary>
      private bool _ignoreOnChange;

      public DateTimeView(Context context, Color arrowsColor)
        : base(context)
      {
        Initialize(arrowsColor);
      }

      /// <summary>
      /// Changes visibility only when the value differs. _style starts at Parts.DateTime, the enum
      /// default, and both pickers start visible, so setting DateTime on a new view changes
      /// nothing.
      /// </summary>
      public Parts Style
      {
        get
        {
          return _style;
        }
        set
        {
          if (_style != value)
          {
            _style = value;
            _datePicker.Visibility = (_style != Parts.Time) ? ViewStates.Visible : ViewStates.Gone;
            _timePicker.Visibility = (_style != Parts.Date) ? ViewStates.Visible : ViewStates.Gone;
          }
        }
      }

      /// <summary>
      /// Stores _date first, then pushes hour, minute and day into the pickers with _ignoreOnChange
      /// raised. Android months are zero based, hence Month - 1. DateTime.MinValue, as None
      /// assigns, skips the date picker, so it keeps its previous day.
      /// </summary>
      public DateTime Date
      {
        get
        {
          return _date;
        }
        set
        {
          _date = value;

          _ignoreOnChange = true;

          if (_timePicker != null)
          {
            _timePicker.CurrentHour = new Integer(_date.Hour);
            _timePicker.CurrentMinute = new Integer(_date.Minute);
          }

          if (_datePicker != null)
            if (DateTime.MinValue.Equals(_date) == false)
              _datePicker.UpdateDate(_date.Year, _date.Month - 1, _date.Day);

          _ignoreOnChange = false;
        }
      }

      /// <summary>
      /// Overwrites _date from the current picker values, converting the zero-based month and
      /// dropping seconds. OnDone calls this so the result matches what the pickers show.
      /// </summary>
      public void Synchronize()
      {
        _date = new DateTime(_datePicker.Year, _datePicker.Month + 1, _datePicker.DayOfMonth, (_timePicker.CurrentHour).IntValue(), (_timePicker.CurrentMinute).IntValue(), 0);
      }

      public int TimeIncrement
      {
        get;
        set;
      }

      public bool LinkHoursToMinutes
      {
        get;
        set;
      }

      /// <summary>
      /// Both pickers start at the current time without seconds. The DatePicker is wired through
      /// DateChangedListener because Init takes a Java listener object rather than a .NET event.
      /// </summary>
      private void Initialize(Color arrowsColor)
      {
        _date = GetStrippedNow(false);

        _timePicker = new TimePicker(Context);
        _timePicker.CurrentHour = new Integer(_date.Hour);
        _timePicker.CurrentMinute = new Integer(_date.Minute);
        _timePicker.SetIs24HourView(new Java.Lang.Boolean(DateFormat.Is24HourFormat(Context)));
        _timePicker.TimeChanged += OnTimeChanged;
        AddView(_timePicker);

        _dateChangedListener = new DateChangedListener();
        _dateChangedListener.DateChanged += OnDateChanged;
        _datePicker = new DatePicker(Context);
        _datePicker.Init(_date.Year, _date.Month - 1, _date.Day, _dateChangedListener);

        // remove daycalendar from DatePicker on 3.0 and higher
        bool success = false;
        try
        {
          // Looks up setCalendarViewShown through JNI and calls it with false. If a lookup returns
          // a zero handle or anything throws, success stays false.
          IntPtr cls = JNIEnv.FindClass("android/widget/DatePicker");

          if (cls != IntPtr.Zero)
          {
            IntPtr method = JNIEnv.GetMethodID(cls, "setCalendarViewShown", "(Z)V");

            if (method != IntPtr.Zero)
            {
              JValue[] val = new JValue[1];
              val[0] = new JValue(false);
              JNIEnv.CallVoidMethod(_datePicker.Handle, method, val);
              success = true;
            }
          }
        }
        catch { }

        if (!success)
        {
          // otherwise try it via reflection
          PropertyDescriptor prop = TypeDescriptor.GetProperties(_datePicker)["CalendarViewShown"];
          if (prop != null)
            prop.SetValue(_datePicker, false);
        }

        AddView(_datePicker);

        _leftButton = new TextView(Context);
        _leftButton.Text = "<";
        _leftButton.Gravity = GravityFlags.Center;
        // The arrow buttons start Gone and are shown only in OnMeasure's third case, when neither
        // the side-by-side nor the stacked layout fits.
        _leftButton.Visibility = ViewStates.Gone;
        _leftButton.SetTextSize(ComplexUnitType.Sp, 30);
        _leftButton.SetBackgroundColor(Color.Transparent);
        _leftButton.SetTextColor(arrowsColor);
        _leftButton.Click += OnLeftButtonClick;
        AddView(_leftButton);

        _rightButton = new TextView(Context);
        _rightButton.Text = ">";
        _rightButton.Gravity = GravityFlags.Center;
        _rightButton.Visibility = ViewStates.Gone;
        _rightButton.SetTextSize(ComplexUnitType.Sp, 30);
        _rightButton.SetBackgroundColor(Color.Transparent);
        _rightButton.SetTextColor(arrowsColor);
        _rightButton.Click += OnRightButtonClick;
        AddView(_rightButton);
      }

      /// <summary>
      /// Removes the children from the layout first. It then unhooks the click and date handlers
      /// this view added, disposes the child wrappers and nulls the fields, so a second call skips
      /// them.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          RemoveAllViewsInLayout();
          if (_leftButton != null)
          {
            _leftButton.Click -= OnLeftButtonClick;
            _leftButton.Dispose();
            _leftButton = null;
          }
          if (_rightButton != null)
          {
            _rightButton.Click -= OnRightButtonClick;
            _rightButton.Dispose();
            _rightButton = null;
          }
          if (_datePicker != null)
          {
            _datePicker.Dispose();
            _datePicker = null;
          }
          if (_dateChangedListener != null)
          {
            _dateChangedListener.DateChanged -= OnDateChanged;
            _dateChangedListener.Dispose();
            _dateChangedListener = null;
          }
          if (_timePicker != null)
          {
            _timePicker.Dispose();
            _timePicker = null;
          }
        }
        base.Dispose(disposing);
      }

      /// <summary>
      /// Measures each non-Gone picker with AtMost limits of the full size, then picks one of three
      /// arrangements that OnLayout repeats: side by side if the widths fit, stacked if the heights
      /// fit, otherwise one picker at a time with arrows. Example: width 600, height 500, date
      /// picker 400x350, time picker 300x250. Since 700 &gt; 600 and 600 &gt; 500, the third case
      /// applies.
      /// </summary>
      protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
      {
        int widthSize = View.MeasureSpec.GetSize(widthMeasureSpec);
        int heightSize = View.MeasureSpec.GetSize(heightMeasureSpec);

        MeasureSpecMode widthMode = View.MeasureSpec.GetMode(widthMeasureSpec);
        MeasureSpecMode heightMode = View.MeasureSpec.GetMode(heightMeasureSpec);

        const MeasureSpecMode minMode = MeasureSpecMode.AtMost;
        int childWidthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(widthSize, minMode);
        int childHeightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(heightSize, minMode);

        int datePickerWidth = 0;
        int datePickerHeight = 0;
        int timePickerWidth = 0;
        int timePickerHeight = 0;

        if (_datePicker.Visibility != ViewStates.Gone)
        {
          _datePicker.Measure(childWidthMeasureSpec, childHeightMeasureSpec);
          datePickerWidth = _datePicker.MeasuredWidth;
          datePickerHeight = _datePicker.MeasuredHeight;
        }

        if (_timePicker.Visibility != ViewStates.Gone)
        {
          _timePicker.Measure(childWidthMeasureSpec, childHeightMeasureSpec);
          timePickerWidth = _timePicker.MeasuredWidth;
          timePickerHeight = _timePicker.MeasuredHeight;
        }

        // Both fit side by side: pickers paged out earlier are made visible again and the arrows
        // are hidden. Under AtMost the size shrinks to the content.
        if (widthSize >= datePickerWidth + timePickerWidth)
        {
          if (_datePicker.Visibility == ViewStates.Invisible)
            _datePicker.Visibility = ViewStates.Visible;

          if (_timePicker.Visibility == ViewStates.Invisible)
            _timePicker.Visibility = ViewStates.Visible;

          if (_leftButton.Visibility != ViewStates.Gone)
            _leftButton.Visibility = ViewStates.Gone;

          if (_rightButton.Visibility != ViewStates.Gone)
            _rightButton.Visibility = ViewStates.Gone;

          if (widthMode == minMode)
            widthSize = datePickerWidth + timePickerWidth;

          if (heightMode == minMode)
            heightSize = System.Math.Min(heightSize, System.Math.Max(datePickerHeight, timePickerHeight));
        }
        else if (heightSize >= datePickerHeight + timePickerHeight)
        {
          // Both fit stacked: the same restore as above, and the AtMost height becomes the sum of
          // both heights.
          if (_datePicker.Visibility == ViewStates.Invisible)
            _datePicker.Visibility = ViewStates.Visible;

          if (_timePicker.Visibility == ViewStates.Invisible)
            _timePicker.Visibility = ViewStates.Visible;

          if (_leftButton.Visibility != ViewStates.Gone)
            _leftButton.Visibility = ViewStates.Gone;

          if (_rightButton.Visibility != ViewStates.Gone)
            _rightButton.Visibility = ViewStates.Gone;

          if (widthMode == minMode)
            widthSize = System.Math.Min(widthSize, System.Math.Max(datePickerWidth, timePickerWidth));

          if (heightMode == minMode)
            heightSize = datePickerHeight + timePickerHeight;
        }
        else
        {
          // Pages only when both pickers are visible, so an earlier page choice survives later
          // measures. The focused picker stays on screen: a focused time picker hides the date
          // picker and shows <; otherwise the time picker is hidden and > is shown.
          if (_datePicker.Visibility == ViewStates.Visible && _timePicker.Visibility == ViewStates.Visible)
          {
            if (_timePicker.HasFocus)
            {
              _datePicker.Visibility = ViewStates.Invisible;
              _leftButton.Visibility = ViewStates.Visible;
              _rightButton.Visibility = ViewStates.Invisible;
            }
            else
            {
              _timePicker.Visibility = ViewStates.Invisible;
              _leftButton.Visibility = ViewStates.Invisible;
              _rightButton.Visibility = ViewStates.Visible;
            }
          }

          if (heightMode == minMode)
            heightSize = System.Math.Min(heightSize, System.Math.Max(datePickerHeight, timePickerHeight));

          // Each arrow is measured against the width left beside the picker it goes with: < sits
          // beside the time picker and > beside the date picker, and both get the exact height. In
          // the example, < gets 600 - 300 = 300 and > gets 600 - 400 = 200.
          childWidthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(widthSize - timePickerWidth, minMode);
          childHeightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(heightSize, MeasureSpecMode.Exactly);

          _leftButton.Measure(childWidthMeasureSpec, childHeightMeasureSpec);

          childWidthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(widthSize - datePickerWidth, minMode);

          _rightButton.Measure(childWidthMeasureSpec, childHeightMeasureSpec);

          // Under AtMost, the width becomes the wider of the two pages, each being a picker plus
          // its arrow, capped at the offered width.
          if (widthMode == minMode)
            widthSize = System.Math.Min(widthSize, System.Math.Max(datePickerWidth + _rightButton.MeasuredWidth, timePickerWidth + _leftButton.MeasuredWidth));
        }

        SetMeasuredDimension(widthSize, heightSize);
      }

      /// <summary>
      /// Uses the measured sizes and repeats OnMeasure's tests against the final bounds. Invisible
      /// pickers still get positions here.
      /// </summary>
      protected override void OnLayout(bool changed, int l, int t, int r, int b)
      {
        int actualWidth = r - l;
        int actualHeight = b - t;
        Rect rterctDatePicker = null;
        Rect rectTimePicker = null;
        int datePickerWidth = 0;
        int datePickerHeight = 0;
        int timePickerWidth = 0;
        int timePickerHeight = 0;

        if (_datePicker.Visibility != ViewStates.Gone)
        {
          datePickerWidth = _datePicker.MeasuredWidth;
          datePickerHeight = _datePicker.MeasuredHeight;
        }

        if (_timePicker.Visibility != ViewStates.Gone)
        {
          timePickerWidth = _timePicker.MeasuredWidth;
          timePickerHeight = _timePicker.MeasuredHeight;
        }

        if (actualWidth >= datePickerWidth + timePickerWidth)
        {
          // put it into single line
          int offsetX = (actualWidth - datePickerWidth - timePickerWidth) / 2;
          // The pair is centred horizontally as one block, and each picker is centred vertically
          // on its own. A Gone picker has width 0 and gets no rectangle.
          if (datePickerWidth > 0)
          {
            int topY = (actualHeight - datePickerHeight) / 2;
            rterctDatePicker = new Rect(offsetX, topY, offsetX + datePickerWidth, topY + datePickerHeight);
          }
          if (timePickerWidth > 0)
          {
            offsetX += datePickerWidth;
            int topY = (actualHeight - timePickerHeight) / 2;
            rectTimePicker = new Rect(offsetX, topY, offsetX + timePickerWidth, topY + timePickerHeight);
          }
        }
        else if (actualHeight >= datePickerHeight + timePickerHeight)
        {
          // put it into one column
          int offsetY = (actualHeight - datePickerHeight - timePickerHeight) / 2;
          // In the column case the time picker goes above the date picker, each centred
          // horizontally.
          if (timePickerHeight > 0)
          {
            int leftX = (actualWidth - timePickerWidth) / 2;
            rectTimePicker = new Rect(leftX, offsetY, leftX + timePickerWidth, offsetY + timePickerHeight);
          }
          if (datePickerHeight > 0)
          {
            offsetY += datePickerHeight;
            int leftX = (actualWidth - datePickerWidth) / 2;
            rterctDatePicker = new Rect(leftX, offsetY, leftX + datePickerWidth, offsetY + datePickerHeight);
          }
        }
        else
        {
          // Paged case: both non-Gone pickers are placed even if one is Invisible. The date picker
          // starts at the left edge, and the time picker is moved right by the width of <. The <
          // button sits at the top left and > at the top right.
          if (_datePicker.Visibility != ViewStates.Gone)
          {
            int topY = (actualHeight - datePickerHeight) / 2;
            rterctDatePicker = new Rect(0, topY, datePickerWidth, topY + datePickerHeight);
          }

          if (_timePicker.Visibility != ViewStates.Gone)
          {
            int offsetX = _leftButton.MeasuredWidth;
            int topY = (actualHeight - timePickerHeight) / 2;
            rectTimePicker = new Rect(offsetX, topY, offsetX + timePickerWidth, topY + timePickerHeight);
          }

          _leftButton.Layout(0, 0, _leftButton.MeasuredWidth, _leftButton.MeasuredHeight);
          _rightButton.Layout(actualWidth - _rightButton.MeasuredWidth, 0, actualWidth, _rightButton.MeasuredHeight);
        }

        if (rterctDatePicker != null)
        {
          _datePicker.Layout(rterctDatePicker.Left, rterctDatePicker.Top, rterctDatePicker.Right, rterctDatePicker.Bottom);
          // The Rect is only needed for its coordinates, so it is disposed right after use.
          rterctDatePicker.Dispose();
        }

        if (rectTimePicker != null)
        {
          _timePicker.Layout(rectTimePicker.Left, rectTimePicker.Top, rectTimePicker.Right, rectTimePicker.Bottom);
          rectTimePicker.Dispose();
        }
      }

      /// <summary>
      /// Pages to the date picker: shows it and &gt;, hides the time picker and &lt;.
      /// OnRightButtonClick is the mirror image.
      /// </summary>
      private void OnLeftButtonClick(object sender, EventArgs e)
      {
        _datePicker.Visibility = ViewStates.Visible;
        _rightButton.Visibility = ViewStates.Visible;
        _timePicker.Visibility = ViewStates.Invisible;
        _leftButton.Visibility = ViewStates.Invisible;
      }

      private void OnRightButtonClick(object sender, EventArgs e)
      {
        _timePicker.Visibility = ViewStates.Visible;
        _leftButton.Visibility = ViewStates.Visible;
        _datePicker.Visibility = ViewStates.Invisible;
        _rightButton.Visibility = ViewStates.Invisible;
      }

      /// <summary>
      /// Turns one-minute spinner steps into TimeIncrement steps, then rebuilds _date through the
      /// Date setter, which writes the rounded values back into the picker under _ignoreOnChange.
      /// Example: TimeIncrement 15, _date 10:30, spinner moves to 10:31: delta 1, minute 45, Date
      /// becomes 10:45. Changes of more than one minute pass through unchanged.
      /// </summary>
      private void OnTimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
      {
        // implements round functionality
        if (!_ignoreOnChange)
        {
          int minute = e.Minute;
          int prevMinutes = _date.Minute;
          int minuteDelta = minute - _date.Minute;
          int hour = e.HourOfDay;
          int prevHour = _date.Hour;

          // If the minute changed and the hour changed with it, the hour goes back to its previous
          // value unless the difference is exactly 12. Example: 9 to 21 keeps 21, but 9 to 10
          // reverts to 9.
          if (minuteDelta != 0 && hour != prevHour && System.Math.Abs((hour - prevHour) % 24) != 12)
            hour = prevHour;

          // A spinner wrapping from 0 to 59 or from 59 to 0 reports a delta of -59 or 59. These
          // lines turn that into a single step down or up.
          if (minute == 59 && prevMinutes == 0)
            minuteDelta = -1;
          else if (minute == 0 && prevMinutes == 59)
            minuteDelta = 1;

          if (minuteDelta == -1 || minuteDelta == 1)
          {
            // Example: TimeIncrement 75 gives a step of 15, and 0 gives 1.
            int step = TimeIncrement % 60;
            if (step == 0)
              step = 1;
            minute = _date.Minute + minuteDelta * step;

            // Wraps the minute into 0..59. Example: step 15 going down from 10:00 gives -15, which
            // becomes 45; the result is 09:45 with LinkHoursToMinutes, otherwise 10:45.
            if (minute >= 60)
            {
              minute -= 60;
              if (LinkHoursToMinutes)
              {
                hour++;
                if (hour > 23)
                  hour = 0;
              }
            }
            else if (minute < 0)
            {
              minute += 60;
              if (LinkHoursToMinutes)
              {
                hour--;
                if (hour < 0)
                  hour = 23;
              }
            }
          }

          // Seconds become 0, and the date part is kept from _date.
          Date = new DateTime(_date.Year, _date.Month, _date.Day, hour, minute, 0);
          FireDateChanged();
        }
      }

      /// <summary>
      /// Rebuilds _date from the event's date and the time picker's current hour and minute,
      /// converting the zero-based month and keeping the previous seconds. It writes the field
      /// directly rather than using the Date setter, so nothing is pushed back into the pickers.
      /// </summary>
      private void OnDateChanged(object sender, DatePicker.DateChangedEventArgs e)
      {
        if (!_ignoreOnChange)
        {
          _date = new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth, (_timePicker.CurrentHour).IntValue(), (_timePicker.CurrentMinute).IntValue(), _date.Second);
          FireDateChanged();
        }
      }

      public event EventHandler DateChanged;

      private void FireDateChanged()
      {
        if (DateChanged != null)
          DateChanged(this, EventArgs.Empty);
      }

      /// <summary>
      /// Adapts the Java date-changed listener interface into a .NET event, passing Android's
      /// zero-based month through unchanged.
      /// </summary>
      class DateChangedListener : Java.Lang.Object, DatePicker.IOnDateChangedListener
      {
        public event EventHandler<DatePicker.DateChangedEventArgs> DateChanged;

        public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
          if (DateChanged != null)
          {
            DatePicker.DateChangedEventArgs e = new DatePicker.DateChangedEventArgs(year, monthOfYear, dayOfMonth);
            DateChanged(view, e);
          }
        }
      }
    }
  }
}
