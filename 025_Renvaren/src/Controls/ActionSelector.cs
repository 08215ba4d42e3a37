/*
 * Shows a popup of labelled choices with an optional cancel button and reports the chosen position
 * through a callback. Show builds a MessageDialog, shows it and returns it. The dialog uses a
 * scrolling list or plain buttons depending on how many choices there are. A row or button click
 * detaches its own handler, posts the chosen index to the callback and dismisses the dialog.
 * Cancel clears the callback, so nothing is reported.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Renvaren.Controls.Tools;
using AdvancedList = Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls
{
	public class ActionSelector
	{
		private class MessageDialog : PopupDialog
		{
			/// <summary>
			/// Set to null once it has been invoked or the dialog is cancelled, so the caller hears
			/// back at most once.
			/// </summary>
			private Action<int> m_callback;

			public MessageDialog(Context context, Action<int> callback, string title, string cancelButtonText, PopupDialogStyle style, params string[] buttons)
				: base(context, true)
			{
				m_callback = callback;
				// A null style falls back to the inherited Style.
				if (style == null)
					style = Style;

				int buttonHeight = Scale(style.ButtonHeight, style.Units);
				int buttonFontSize = Scale(style.TextSize, style.Units);

				SetTitle(title);

				bool addCancelButton = !String.IsNullOrEmpty(cancelButtonText);

				if (buttons != null)
				{
					// Three or more choices, or two choices plus a cancel button, use a list. Two
					// choices without cancel, or one choice, become separate buttons. A null
					// buttons array adds no choices at all.
					if (buttons.Length > 2 || (buttons.Length == 2 && addCancelButton))
					{
						var actionList = new AdvancedList.AdvancedList(context);
						actionList.PreviewSelection = true;
						actionList.SetSeparatorColors(style.ListSeparatorColor, style.ListSeparatorColor);
						actionList.SetScrollIndicatorColor(style.ListScrollIndicatorColor);
						actionList.ScrollIndicatorWidth = Scale(style.ListScrollIndicatorWidth, style.Units);
						actionList.Id = 1;
						actionList.RowClick += OnRowClick;
						int actionTemplate = actionList.AddTemplate("normal", width: -1, height: buttonHeight, backColor: style.ListBackgroundColor);
						AdvancedList.ListCellStyle actionStyle = new AdvancedList.ListCellStyle();
						actionStyle.ForeColor = style.ListTextColor;
						actionStyle.SelectedForeColor = style.ListTextColorSelected;
						actionStyle.FontSize = buttonFontSize;
						actionStyle.VerticalAlignment = ContentAlignment.Center;
						actionStyle.HorizontalAlignment = ContentAlignment.Center;
						actionList.AddCell(actionTemplate, AdvancedList.ListCellKind.Text, "Item", false, null,
							new int[] { 5, 0, -1, buttonHeight }, AdvancedList.ListCellAnchor.None, actionStyle);
						actionList.TemplateIndex = actionTemplate;
						actionList.SelectedTemplateIndex = actionList.AddTemplate("selected", actionList.TemplateIndex, height: buttonHeight, backColor: style.ListBackgroundColorSelected);
						// The string array itself is the data source, so the selected row index
						// equals the position in buttons that reaches the callback.
						actionList.DataSource = buttons;
						SetContentView(actionList);
					}
					else
					{
						foreach (String buttonText in buttons)
						{
							TextView button = AddButton(buttonText);
							button.Click += OnButtonClick;
						}
					}
				}
				// A null or empty cancel text leaves the dialog without a cancel button.
				if (addCancelButton)
				{
					TextView cancelButton = AddButton(cancelButtonText);
					cancelButton.Click += OnCancelClick;
				}
			}

			private void OnRowClick(object sender, AdvancedList.RowClickEventArgs args)
			{
				AdvancedList.AdvancedList actionList = (AdvancedList.AdvancedList)sender;
				// The handler unsubscribes itself, so further taps while the dialog closes cannot
				// post a second result.
				actionList.RowClick -= OnRowClick;
				if (m_callback != null)
					PostCallback(actionList.SelectedIndex);
				Dismiss();
			}

			private void OnButtonClick(object sender, EventArgs args)
			{
				TextView button = (TextView)sender;
				button.Click -= OnButtonClick;
				if (m_callback != null)
					PostCallback(GetButtonIndex(button));
				Dismiss();
			}

			private void OnCancelClick(object sender, EventArgs args)
			{
				TextView button = (TextView)sender;
				button.Click -= OnCancelClick;
				// Clearing the callback makes cancel report nothing and also silences a callback
				// that was posted but has not yet run.
				m_callback = null;
				Dismiss();
			}

			private void PostCallback(int index)
			{
				// A Handler created this way is tied to the calling thread's looper, so the
				// callback runs later on that thread, after this click handling and Dismiss have
				// finished. The null check and reset inside the posted action make it fire at most
				// once.
				Handler handler = new Handler();
				handler.Post((() =>
				{
					if (m_callback != null)
					{
						m_callback(index);
						m_callback = null;
					}
				}
				));
			}
		}

		public ActionSelector()
		{
		}

		public static PopupDialog Show(Context context, Action<int> callback, string messageText, string cancelButtonText, params string[] buttons)
		{
			// Passes a null style so the dialog uses its inherited Style.
			return Show(context, callback, messageText, cancelButtonText, null, buttons);
		}

		public static PopupDialog Show(Context context, Action<int> callback, string messageText, string cancelButtonText, PopupDialogStyle style, params string[] buttons)
		{
			MessageDialog dlg = new MessageDialog(context, callback, messageText, cancelButtonText, style, buttons);
			dlg.Show();
			return dlg;
		}
	}
}
