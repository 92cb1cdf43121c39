/*
 * A Button used as the slider's handle, painted as a flat button with a focus rectangle. It turns
 * arrow keys, PageUp/PageDown and the mouse wheel into Up and Down events whose argument marks a
 * big step. Key pre-processing is turned off except for Tab, so these keys reach WndProc as raw
 * key-down messages.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	public class VolumeTrackBarHandle : Button
	{
		
		const int WM_MOUSEWHEEL = 0x020A;
		const int WM_KEYDOWN = 0x0100;
		const int WM_KEYUP = 0x0101;        
		
		public delegate void UpEvent(bool _bigstep);
		public delegate void DownEvent(bool _bigstep);

		public event UpEvent Up;
		public event DownEvent Down;

		public VolumeTrackBarHandle()
		{			
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			ControlPaint.DrawButton(e.Graphics, ClientRectangle, ButtonState.Flat);
			if (Focused)
				ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
						
			base.OnPaint (e);
		}

		public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
		{			
			// Only a message whose WParam equals the Tab key code gets normal pre-processing,
			// which keeps Tab focus navigation working.
			if ((int)msg.WParam == (int)Keys.Tab)
				return base.PreProcessMessage(ref msg);
			return false;
		}

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys	keyData)
		{			
			return false;
		}

		protected override bool ProcessKeyMessage(ref Message m)
		{
			return false;
		}
		
		protected override bool ProcessKeyPreview(ref Message m)
		{		
			return false;
		}

		/// <summary>
		/// The message pump. Mouse wheel.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch (m.Msg)
			{
				
				case WM_KEYDOWN:				
					// handle keystrokes !			
					if ((int)m.WParam == (int)Keys.Down)
						if (Down != null)
							Down(false);// false=no bigstep
					if ((int)m.WParam == (int)Keys.Up)
						if (Up != null)
							Up(false);
					if ((int)m.WParam == (int)Keys.PageDown)
						if (Down != null)
							Down(true); // true = big step
					if ((int)m.WParam == (int)Keys.PageUp)
						if (Up != null)
							Up(true);

					break;
				
				case WM_MOUSEWHEEL:

					// The high word of WParam is the signed wheel delta; a positive delta steps up
					// by BigStep, and anything else, zero included, steps down.
					if ((int)m.WParam.ToInt64()>>16 > 0)
					{
						if (Up != null)
							Up(true);
					}
					else
					{
						if (Down != null)
							Down(true);
					}
					break;
							

			} // switch
			// The base handler runs for every message, so normal button behaviour continues
			// alongside these events.
			base.WndProc (ref m);			
		}


	}
}
