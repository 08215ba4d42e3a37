/*
 * Shows five small dots that slide across the control's padded width, staggered in time, as a busy
 * indicator. Method picks how they move: a 30 ms DispatcherTimer or the per-frame Rendering event,
 * both driving UpdateProgressBar from elapsed ticks, or a generated Storyboard that repeats
 * forever. The dots are built on Loaded, and IsActive changes start or stop the chosen mechanism
 * only once they exist. ThemeColors builds black or white brushes whose opacity depends on whether
 * the theme background is light.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Renvaren.Controls
{
	public class IndeterminateProgressBar : UserControl
	{
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(IndeterminateProgressBar), new PropertyMetadata(false, IsActiveChanged));

		public IndeterminateProgressBar()
		{
			Foreground = Application.Current.Resources["PhoneAccentBrush"] as Brush;
			Background = Application.Current.Resources["PhoneAccentBrush"] as Brush;
			IsHitTestVisible = false;
			Padding = (Thickness)Application.Current.Resources["PhoneHorizontalMargin"];
			Loaded += new RoutedEventHandler(PerformanceProgressBar_Loaded);
			Unloaded += new RoutedEventHandler(PerformanceProgressBar_Unloaded);

			// Timer is the default mechanism; callers can pick another before the control loads.
			Method = IndeterminateProgressBarMethod.Timer;

		}
		private void PerformanceProgressBar_Loaded(object sender, RoutedEventArgs e)
		{
			MakeLayout();
			// MakeLayout has just assigned R1, so this check passes here; it matters in
			// IsActiveChanged, which can fire before the first Loaded.
			if (IsLoaded)
				StartStopAnimation();
		}
		private void PerformanceProgressBar_Unloaded(object sender, RoutedEventArgs e)
		{
			// Every mechanism is stopped; Loaded rebuilds the layout and restarts from IsActive.
			StartStopPerFrameAnimation(false);
			StartStopTimerAnimation(false);
			StartStopStoryboardAnimation(false);
		}

        private bool IsLoaded
        {
            get
            {
                // R1 is only ever assigned, never cleared, so after the first Loaded this stays
                // true.
                return R1 != null;
            }
        }
        public IndeterminateProgressBarMethod Method { get; set; }

        private EasingFunctionBase ProgressBarEase = new MyEase();
		/// <summary>
		/// Length of one full cycle in milliseconds, used as the modulus in UpdateProgressBar and
		/// as the Storyboard duration.
		/// </summary>
		private int m_duration = 4400;

		public int Duration
		{
			get { return m_duration; }
			set
			{
				// Values of 4000 or less are silently ignored and the previous duration is kept.
				if (value > 4000)
					m_duration = value;
			}
		}

        /// <summary>
        /// Used only by the Storyboard key frames; the ease-out frame runs into 33% and the ease-in
        /// frame runs into 100%.
        /// </summary>
        private ExponentialEase ProgressBarEaseOut = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 1 };
        private ExponentialEase ProgressBarEaseIn = new ExponentialEase() { EasingMode = EasingMode.EaseIn, Exponent = 1 };

		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}
		static private void IsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IndeterminateProgressBar ipb = (IndeterminateProgressBar)d;
			if (ipb.IsLoaded)
				ipb.StartStopAnimation();
		}

		private Storyboard m_animation;

		#region conditional animation startup
		/// <summary>
		/// If Method matches none of the three branches, only the dots' visibility changes.
		/// </summary>
		private void StartStopAnimation()
		{
            if (Method == IndeterminateProgressBarMethod.Storyboard)
                StartStopStoryboardAnimation(IsActive);
            else if (Method == IndeterminateProgressBarMethod.Timer)
                StartStopTimerAnimation(IsActive);
            else if (Method == IndeterminateProgressBarMethod.PerFrame)
                StartStopPerFrameAnimation(IsActive);
            Show(IsActive);
		}
		private int m_startTime;
		#endregion

		#region CompositionTarget.Rendering event
		private void StartStopPerFrameAnimation(bool bStart)
		{
			if (bStart)
			{
				m_startTime = Environment.TickCount;
				CompositionTarget.Rendering += UpdateProgressBar;
			}
			else
				CompositionTarget.Rendering -= UpdateProgressBar;
		}
		#endregion

		#region dispatcher timer animation
		private System.Windows.Threading.DispatcherTimer m_timer;

		private void StartStopTimerAnimation(bool bStart)
		{
			if (bStart)
			{
				// A running timer is left alone, so a repeated start does not reset the cycle or
				// add a second timer.
				if (m_timer == null)
				{
					m_startTime = Environment.TickCount;
					// Positions the dots at once, before the first 30 ms tick.
					UpdateProgressBar(null, null);
					m_timer = new System.Windows.Threading.DispatcherTimer();
					m_timer.Interval = new TimeSpan(0, 0, 0, 0, 30);
					m_timer.Tick += new EventHandler(UpdateProgressBar);
					m_timer.Start();
				}
			}
			else if (m_timer != null)
			{
				m_timer.Stop();
				m_timer.Tick -= new EventHandler(UpdateProgressBar);
				m_timer = null;
			}
		}
		#endregion

		const double m_sensitivity = 2;

		private void UpdateProgressBar(object sender, EventArgs e)
		{
			// Each dot runs 150 ms behind the one before. Example with duration 4400, 3000 ms
			// after start: cycleTime 3000, so R1 to R4 get 3000, 2850, 2700 and 2550 and are
			// dimmed, while R5 gets 2400 and is near the right edge.
			int cycleTime = (Environment.TickCount - m_startTime) % m_duration;
			HandleRectangle(R1, cycleTime);
			HandleRectangle(R2, cycleTime - 150);
			HandleRectangle(R3, cycleTime - 300);
			HandleRectangle(R4, cycleTime - 450);
			HandleRectangle(R5, cycleTime - 600);
		}

		private void HandleRectangle(Rectangle r, int time)
		{
			// Outside a dot's 2500 ms window it is made almost transparent but stays in layout.
			if (time < 0 || time > 2500)
			{
				r.Opacity = 0.01; 
				return;
			}

			TranslateTransform t = (TranslateTransform)r.RenderTransform;
			// The ease maps time/2500 to a fraction of the padded width. Example: Width 480,
			// padding 12 on each side gives w 456, so a fraction of 0.5 puts the dot at X 240.
			double x = ProgressBarEase.Ease(time / 2500.0);
			Thickness p = Padding;
			double w= this.Width - p.Left - p.Right;
			double newX = p.Left + w * x;
			double dx = Math.Abs(newX - t.X);
			// Moves of 2 pixels or less are skipped, and opacity is restored to 1 only when the
			// dot actually moves.
			if (dx > m_sensitivity)
			{
				r.Opacity = 1;
				t.X = newX;
			}
		}

		#region Storyboard animation
		private void StartStopStoryboardAnimation(bool bStart)
		{
			if (bStart)
			{
				// A new Storyboard is built on every start, so it uses the Width, Padding and
				// duration in effect at that moment.
				m_animation = MakeStoryboard();
				m_animation.Begin();
			}
			else
			{
				if (m_animation != null)
				{
					m_animation.Stop();
					m_animation = null;
				}
			}
		}

		#region timeline factory methods
		/// <summary>
		/// The dot's X reaches the left edge at 0 ms, 33% at 500 ms, 66% at 2000 ms and the right
		/// edge at 2500 ms, so it is fast at both ends and slow in the middle.
		/// </summary>
		private Timeline CreateTranslateAnimation(TimeSpan beginTime, UIElement target)
		{
			DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
			animation.BeginTime = beginTime;
			Storyboard.SetTargetProperty(animation, new PropertyPath("X"));
			Storyboard.SetTarget(animation, target.RenderTransform);
			Thickness p = Padding;
			double w= this.Width - p.Left - p.Right;

			animation.KeyFrames.Add(new LinearDoubleKeyFrame() { KeyTime = kt1, Value = p.Left});
			animation.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = kt2, Value = p.Left + w * 0.33, EasingFunction=ProgressBarEaseOut });
			animation.KeyFrames.Add(new LinearDoubleKeyFrame() { KeyTime = kt3, Value = p.Left + w * 0.66 });
			animation.KeyFrames.Add(new EasingDoubleKeyFrame() { KeyTime = kt4, Value = p.Left + w, EasingFunction = ProgressBarEaseIn});

			return animation;
		}

		/// <summary>
		/// The dot is visible from its begin time until 2.5 s later, then hidden for the rest of
		/// the cycle.
		/// </summary>
		private Timeline CreateVisibilityAnimation(TimeSpan beginTime, UIElement target)
		{
			DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
			animation.BeginTime = beginTime;
			Storyboard.SetTarget(animation, target);
			Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

			animation.KeyFrames.Add(new DiscreteDoubleKeyFrame() { KeyTime = kt1, Value = 1 });
			animation.KeyFrames.Add(new DiscreteDoubleKeyFrame() { KeyTime = kt4, Value = 0 });
			return animation;
		}

		private KeyTime kt1 = KeyTime.FromTimeSpan(TimeSpan.Zero);
		private KeyTime kt2 = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 500));
		private KeyTime kt3 = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 2, 0));
		private KeyTime kt4 = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 2, 500));
		#endregion

		private Storyboard MakeStoryboard()
		{
			Storyboard sb = new Storyboard() { RepeatBehavior = RepeatBehavior.Forever };
			// TimeSpan counts 100 ns ticks, 10000 per millisecond, so 4400 becomes 4.4 s.
			sb.Duration = new Duration(new TimeSpan(10000 * m_duration));

			TimeSpan t0 = TimeSpan.Zero;
			// The Storyboard staggers dots by 200 ms, while the timer path uses 150 ms.
			TimeSpan t1 = new TimeSpan(0, 0, 0, 0, 200);
			TimeSpan t2 = new TimeSpan(0, 0, 0, 0, 400);
			TimeSpan t3 = new TimeSpan(0, 0, 0, 0, 600);
			TimeSpan t4 = new TimeSpan(0, 0, 0, 0, 800);

			sb.Children.Add(CreateTranslateAnimation(t0, R1));
			sb.Children.Add(CreateTranslateAnimation(t1, R2));
			sb.Children.Add(CreateTranslateAnimation(t2, R3));
			sb.Children.Add(CreateTranslateAnimation(t3, R4));
			sb.Children.Add(CreateTranslateAnimation(t4, R5));

			sb.Children.Add(CreateVisibilityAnimation(t0, R1));
			sb.Children.Add(CreateVisibilityAnimation(t1, R2));
			sb.Children.Add(CreateVisibilityAnimation(t2, R3));
			sb.Children.Add(CreateVisibilityAnimation(t3, R4));
			sb.Children.Add(CreateVisibilityAnimation(t4, R5));



			return sb;
		}
		#endregion

		#region layout
		Rectangle R1;
		Rectangle R2;
		Rectangle R3;
		Rectangle R4;
		Rectangle R5;

		private void MakeLayout()
		{
			// All dots share the grid's single cell at the left; only their TranslateTransform
			// sets their horizontal position.
			Grid panel = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
			R1 = MakeDot();
			panel.Children.Add(R1);
			R2 = MakeDot();
			panel.Children.Add(R2);
			R3 = MakeDot();
			panel.Children.Add(R3);
			R4 = MakeDot();
			panel.Children.Add(R4);
			R5 = MakeDot();
			panel.Children.Add(R5);

			Content = panel;
		}

		private Rectangle MakeDot()
		{
			// Dots start collapsed and become visible only through Show.
			Rectangle r = new Rectangle()
			{
			    Height = 4, Width = 4, IsHitTestVisible = false, Opacity = 1, Visibility = Visibility.Collapsed, CacheMode=new BitmapCache()
			};
			// Binding Fill to the control's own Foreground means that changing Foreground
			// recolours every dot.
			Binding b = new Binding("Foreground") { Source=this };
			r.SetBinding(Rectangle.FillProperty, b);
			r.RenderTransform = new TranslateTransform();
			return r;
		}

		private void Show(bool bShow)
		{
			var v = bShow ? Visibility.Visible : Visibility.Collapsed;
			R1.Visibility = v;
			R2.Visibility = v;
			R3.Visibility = v;
			R4.Visibility = v;
			R5.Visibility = v;
		}
		#endregion
	}

	static class ThemeColors
	{
		/// <summary>
		/// Declared before the brushes so it is initialised first; static initialisers run in
		/// textual order, and moved below them the brushes would read false.
		/// </summary>
		private static bool ActiveLightTheme = GetActiveTheme();

		public static Brush PhoneInactiveTextBoxBrush = MakeThemeBrush(0.15, 0.75);
		public static Brush PhoneLabelBrush = MakeThemeBrush(0.66, 0.75);
		
		private static bool GetActiveTheme()
		{
			// In the designer the dark theme is assumed; otherwise a background colour with red
			// 0xff counts as the light theme.
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
				return false;
			else
				return ((Application.Current.Resources["PhoneBackgroundColor"] as Color?).Value.R == 0xff);				
		}
		private static Brush MakeThemeBrush(double c1, double c2)
		{
			// Light theme gives black at opacity c1, dark gives white at c2; for example
			// PhoneLabelBrush is black at 0.66 on light and white at 0.75 on dark.
			double Opacity = ActiveLightTheme ? c1 : c2;
			byte color = (byte)(ActiveLightTheme ? 0 : 255);
			Color c = Color.FromArgb(255, color, color, color);
			SolidColorBrush result = new SolidColorBrush(c);
			result.Opacity = Opacity;
			return result;
		}

	}

}
