/*
 * Raises a key-down preview event for key-down and system-key-down messages before the base
 * control handles them, so handlers can consume the key. Character messages skip the event and go
 * straight to the base. When a handler sets SuppressKeyPress, queued character messages for this
 * window are pulled off the queue so no character follows.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MekmTranslator
{
	public class TransUserControlKeyPreview : TransUserControl
	{
		private const int WmChar = 0x0102;
		private const int WmSysChar = 0x0106;
		private const int WmImeChar = 0x0286;

		public event EventHandler<KeyEventArgs> KeyDownPreview;

		protected virtual void OnKeyDownPreview(KeyEventArgs e)
		{
			if (KeyDownPreview != null)
			{
				KeyDownPreview(this, e);
			}
		}

		protected override bool ProcessKeyPreview(ref Message m)
		{
			if (m.Msg != WmChar && m.Msg != WmSysChar && m.Msg != WmImeChar)
			{
				// WParam holds the virtual-key code, and the current modifiers are ORed in so
				// handlers see combinations such as Ctrl+C.
				KeyEventArgs e = new KeyEventArgs((Keys)((int)m.WParam) | ModifierKeys);
				if (m.Msg == (int)WindowsMessageDefinition.Wm_Keydown || m.Msg == (int)WindowsMessageDefinition.Wm_Syskeydown)
				{
					OnKeyDownPreview(e);
				}

				// Setting SuppressKeyPress also sets Handled, so a suppressed key both drains
				// pending characters and skips base processing.
				if (e.SuppressKeyPress)
				{
					RemovePendingMessages(WmChar, WmChar);
					RemovePendingMessages(WmSysChar, WmSysChar);
					RemovePendingMessages(WmImeChar, WmImeChar);
				}

				if (e.Handled)
				{
					return e.Handled;
				}
			}

			return base.ProcessKeyPreview(ref m);
		}

		private void RemovePendingMessages(int msgMin, int msgMax)
		{
			// Returning early avoids reading Handle on a disposed control.
			if (IsDisposed)
			{
				return;
			}

			MSG msg = new MSG();
			IntPtr handle = Handle;
			// PM_REMOVE takes each matching message off the queue, and the loop runs until none in
			// the range remain.
			while (PeekMessage(ref msg, new HandleRef(this, handle), msgMin, msgMax, (int)PeekMessageRemove.PmRemove))
			{
				// Do nothing
			}
		}

		[DllImport("user32.dll", EntryPoint = "PeekMessage", CharSet = CharSet.Auto)]
		static extern bool PeekMessage([In, Out] ref MSG msg, HandleRef hwnd, int msgMin, int msgMax, int remove);

		/// <summary>
		/// Fields follow the Win32 MSG layout that PeekMessage fills.
		/// </summary>
		private struct MSG
		{
			public IntPtr hwnd;
			public int message;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public int pt_x;
			public int pt_y;
		}
	}
}
