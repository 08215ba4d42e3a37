using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Renvaren.Controls.Internal;
using System.Windows.Media;

namespace Renvaren.Controls
{
	/// <summary> Builder for Message dialogs </summary>
	public class MessageDialog
	{
		PopupHost m_popup;
		MessageBoxControl m_box;

		/// <summary>
		/// AskYesNo relies on "yes" and "no" at indexes 2 and 3.
		/// </summary>
		static string[] DefaultButtons = { "ok", "cancel", "yes", "no", "abort", "ignore" };

		public MessageDialog(string title) : this(title, null) { }
		/// <summary> Initializes a new message dialog popup. </summary>
		public MessageDialog(string title, string message)
		{
			m_box = new MessageBoxControl();

			// Created with no buttons; MessageBoxControl supplies them.
			m_popup = new PopupHost(m_box, title, new string[0]);
			m_popup.PopupContainer.VerticalAlignment = VerticalAlignment.Top;

			// Dimming backdrop: alpha 176 of 255 is about 69% opaque black.
			Border layout = new Border()
			{
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Background = new SolidColorBrush(Color.FromArgb(176, 0, 0, 0))
			};

			// The old container is taken before being replaced, then placed inside the border.
			FrameworkElement child = m_popup.PopupContainer;
			m_popup.PopupContainer = layout;
			layout.Child = child;

			// Any button closes the popup with the box's result, which then reaches Callback.
			m_box.ButtonClicked += (s, e) => m_popup.Close(((MessageBoxControl)s).Result);

			// A null message is shown as an empty string.
			Message = message ?? string.Empty;
		}

		public String Title { get { return m_popup.Title; } set { m_popup.Title = value; } }
		public String Message { get { return m_box.messageText.Text; } set { m_box.messageText.Text = value; } }
		public IEnumerable<string> Buttons { get { return m_box.Buttons; } set { m_box.Buttons = value; } }

		public Action<int?> Callback { get; set; }

		public void Show()
		{
			m_popup.Open(this.PopupCallback);
		}

		// Closed event handler
		private void PopupCallback(PopupHost host)
		{
			// The result is passed through unchanged and may be null.
			if (Callback != null)
				Callback(host.Result);
		}

		/// <summary> Shows a message with the given buttons. </summary>
		/// <param name="callback"> Callback will have index of a button under which Message dialog was closed. </param>
		/// <param name="title"> The text to display in the title bar of the message box. </param>
		/// <param name="message"> The text to display in the message box. </param>
		/// <param name="buttons"> List of buttons displayed in message box. Order of buttons defines order of result </param>
		public static void Show(Action<int?> callback, string title, string message, params string[] buttons)
		{
			// The cast selects the IEnumerable overload; without it this overload would call
			// itself.
			Show(callback, title, message, (IEnumerable<string>)buttons);
		}
		/// <summary> Shows a message with the given buttons. </summary>
		/// <param name="callback"> Callback will have index of a button under which Message dialog was closed. </param>
		/// <param name="title"> The text to display in the title bar of the message box. </param>
		/// <param name="message"> The text to display in the message box. </param>
		/// <param name="buttons"> List of buttons displayed in message box. Order of buttons defines order of result </param>
		public static void Show(Action<int?> callback, string title, string message, IEnumerable<string> buttons)
		{
			new MessageDialog(title, message)
			{
				Buttons = buttons,
				Callback = callback
			}.Show();
		}
		/// <summary> Shows a message with Yes and No buttons. </summary>
		/// <param name="callback"> Callback receives true when the dialog was closed with the Yes button. </param>
		/// <param name="title"> The text to display in the title bar of the message box. </param>
		/// <param name="message"> The text to display in the message box. </param>
		public static void AskYesNo(Action<bool> callback, string title, string message)
		{
			new MessageDialog(title, message)
			{
				Buttons = new string[]{ DefaultButtons[2], DefaultButtons[3] },
				Callback = r => callback(r == 0)
			}.Show();
		}
	}
}
