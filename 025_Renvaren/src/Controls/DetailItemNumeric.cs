namespace Renvaren.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// Edit numeric data item in DetailPanel
	/// </summary>
	public class DetailItemNumeric : DetailItem
	{

		/// <summary>
		/// DependencyProperty for the ButtonWidth Property
		/// </summary>
		public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register(
			"ButtonWidth",
			typeof(Double),
			typeof(DetailItemNumeric),
			new PropertyMetadata(80d)
			);

		/// <summary>
		/// DependencyProperty for the ButtonHeight Property
		/// </summary>
		public static readonly DependencyProperty ButtonHeightProperty = DependencyProperty.Register(
			"ButtonHeight",
			typeof(double),
			typeof(DetailItemNumeric),
			new PropertyMetadata(double.NaN)
			);

		/// <summary>
		/// DependencyProperty for the IsUpDown Property
		/// </summary>
		public static readonly DependencyProperty IsUpDownProperty = DependencyProperty.Register(
			"IsUpDown",
			typeof(Boolean),
			typeof(DetailItemNumeric),
			new PropertyMetadata(true));

		/// <summary>
		/// DependencyProperty for the UpDownAlign Property
		/// </summary>
		public static readonly DependencyProperty UpDownAlignProperty = DependencyProperty.Register(
			"UpDownAlign",
			typeof(PhoneSpinControlUpDownAlign),
			typeof(DetailItemNumeric),
			new PropertyMetadata(PhoneSpinControlUpDownAlign.Right));

		/// <summary>
		/// DependencyProperty for the Minimum Property
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			"Minimum",
			typeof(Double),
			typeof(DetailItemNumeric),
			new PropertyMetadata(double.NaN)
			);

		/// <summary>
		/// DependencyProperty for the Maximum Property
		/// </summary>
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			"Maximum",
			typeof(Double),
			typeof(DetailItemNumeric),
			new PropertyMetadata(double.NaN)
			);

		/// <summary>
		/// DependencyProperty for the DecimalPlaces Property
		/// </summary>
		public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(
			"DecimalPlaces",
			typeof(int),
			typeof(DetailItemNumeric),
			new PropertyMetadata(2)
			);

		/// <summary>
		/// DependencyProperty for the Increment Property
		/// </summary>
		public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
			"Increment",
			typeof(Double),
			typeof(DetailItemNumeric),
			new PropertyMetadata(1d)
			);

		/// <summary>
		/// DependencyProperty for the InputScope Property
		/// </summary>
		public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register(
			"InputScope",
			typeof(InputScope),
			typeof(DetailItemNumeric),
			null);



		/// <summary>
		/// Initializes a new instance of the <see cref="DetailItemNumeric"/> class.
		/// </summary>
		public DetailItemNumeric()
		{
			// Makes the control take its template from the default style keyed by this type
			// instead of the one for DetailItem.
			this.DefaultStyleKey = typeof(DetailItemNumeric);
		}

		/// <summary>
		/// Initialize events
		/// </summary>
		protected override void OnConstructed()
		{
			// Every PrepareEdit raised by the spin editor is passed on to the item's own
			// OnPrepareEdit.
			EditorControl.PrepareEdit += new EventHandler(EditorControl_PrepareEdit);
			base.OnConstructed();
		}

		/// <summary>
		/// Occurs when PrepareEdit event is raised
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EditorControl_PrepareEdit(object sender, EventArgs e)
		{
			// Neither sender nor e is used, so every PrepareEdit leads to the same base call.
			base.OnPrepareEdit();
		}

		/// <summary>
		/// Gets the value of the numeric control used to edit the data item
		/// </summary>
		public PhoneSpinControl EditorControl
		{
			get
			{
				// The cast throws InvalidCastException if GetEditControl returns another control
				// type. A null result passes through, and the subscription in OnConstructed then
				// throws NullReferenceException.
				return (PhoneSpinControl)GetEditControl(typeof(PhoneSpinControl));
			}
		}

		/// <summary>
		/// Gets or sets the width of the left and right buttons
		/// </summary>
		public double ButtonWidth
		{
			get
			{
				return (double)GetValue(ButtonWidthProperty);
			}
			set
			{
				SetValue(ButtonWidthProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the height of the left and right buttons
		/// </summary>
		public double ButtonHeight
		{
			get
			{
				return (double)GetValue(ButtonHeightProperty);
			}
			set
			{
				SetValue(ButtonHeightProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets if the left and right buttons should be visible
		/// </summary>
		public bool IsUpDown
		{
			get
			{
				return (bool)GetValue(IsUpDownProperty);
			}
			set
			{
				SetValue(IsUpDownProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets how the control places the left and right buttons
		/// </summary>
		public PhoneSpinControlUpDownAlign UpDownAlign
		{
			get
			{
				return (PhoneSpinControlUpDownAlign)GetValue(UpDownAlignProperty);
			}
			set
			{
				SetValue(UpDownAlignProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the minimum value
		/// </summary>
		public Double Minimum
		{
			get
			{
				// The default is NaN, and every comparison with NaN is false, so a limit test must
				// check double.IsNaN first.
				return (double)GetValue(MinimumProperty);
			}
			set
			{
				SetValue(MinimumProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the maximum value
		/// </summary>
		public Double Maximum
		{
			get
			{
				// The default is NaN, like Minimum, so a limit test must check double.IsNaN first.
				return (double)GetValue(MaximumProperty);
			}
			set
			{
				SetValue(MaximumProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the number of decimal places to use
		/// </summary>
		public int DecimalPlaces
		{
			get
			{
				// The property is registered as int with default 2, so SetValue with a boxed value
				// of another type, such as a double, throws.
				return (int)GetValue(DecimalPlacesProperty);
			}
			set
			{
				SetValue(DecimalPlacesProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the amount that a user changes the value of Value each time that user presses a button
		/// </summary>
		public Double Increment
		{
			get
			{
				// The value is registered as Double with default 1d. The d suffix is required,
				// because a default that does not match the registered type makes registration
				// throw.
				return (double)GetValue(IncrementProperty);
			}
			set
			{
				SetValue(IncrementProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the InputScope control to use for this argument
		/// </summary>
		public InputScope InputScope
		{
			get
			{
				// No metadata is registered, so this returns null until a scope is set.
				return (InputScope)GetValue(InputScopeProperty);
			}
			set
			{
				SetValue(InputScopeProperty, value);
			}
		}

	};
};
