/*
 * Puts a checkbox editor inside a detail item and forwards the item's BoolText to it. A BoolText
 * that arrives before the editor exists is held in a field and applied once the item is
 * constructed. A click on the editor starts an edit through OnPrepareEdit. TrueText and FalseText
 * are plain dependency properties that default to "On" and "Off".
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Renvaren.Controls
{
	public class DetailItemCheckBox : DetailItem
	{
		/// <summary>
		/// Holds a BoolText value that arrived while EditorControl was null. OnConstructed applies
		/// it and clears it.
		/// </summary>
		private string m_delayedBoolText;
		public DetailItemCheckBox()
		{
			DefaultStyleKey = typeof(DetailItemCheckBox);
		}

		/// <summary>
		/// Wires the click handler, then pushes any held BoolText into the PhoneCheckBox before
		/// calling the base class.
		/// </summary>
		protected override void OnConstructed()
		{
			EditorControl.Click += EditorControl_Click;
			if (m_delayedBoolText != null)
			{
				((PhoneCheckBox)EditorControl).BoolText = m_delayedBoolText;
				// Cleared so that the held value is applied only once.
				m_delayedBoolText = null;
			}
			base.OnConstructed();
		}

		void EditorControl_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			OnPrepareEdit();
		}

		public CheckBox EditorControl
		{
			// The editor is requested as a PhoneCheckBox, which is why the BoolText code casts it
			// back to that type.
			get { return (CheckBox)GetEditControl(typeof(PhoneCheckBox)); }
		}

		#region TrueText property
		public static readonly DependencyProperty TrueTextProperty = DependencyProperty.Register("TrueText", typeof(string), typeof(DetailItemCheckBox), new PropertyMetadata("On"));

		public string TrueText
		{
			get { return (string)GetValue(TrueTextProperty); }
			set { SetValue(TrueTextProperty, value); }
		}
		#endregion

		#region FalseText property
		public static readonly DependencyProperty FalseTextProperty = DependencyProperty.Register("FalseText", typeof(string), typeof(DetailItemCheckBox), new PropertyMetadata("Off"));

		public string FalseText
		{
			get { return (string)GetValue(FalseTextProperty); }
			set { SetValue(FalseTextProperty, value); }
		}
		#endregion

		#region BoolText property
		public static readonly DependencyProperty BoolTextProperty = DependencyProperty.Register("BoolText", typeof(string), typeof(DetailItemCheckBox), new PropertyMetadata(null, new PropertyChangedCallback(BoolTextPropertyChanged)));

		public string BoolText
		{
			get { return (string)GetValue(BoolTextProperty); }
			set { SetValue(BoolTextProperty, value); }
		}

		/// <summary>
		/// Passes the new value straight to the editor when it exists; otherwise keeps it for
		/// OnConstructed.
		/// </summary>
		private static void BoolTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = (DetailItemCheckBox)d;
			if (item.EditorControl != null)
				((PhoneCheckBox)item.EditorControl).BoolText = (string)e.NewValue;
			else
				item.m_delayedBoolText = (string)e.NewValue;
		}
		#endregion
	}
}
