/*
 * A single-line text box that accepts only the digits 0 to 9. WndProc drops typed characters that
 * are not digits or one of a few allowed key codes. OnTextChanged catches any other non-digit
 * text, such as pasted or assigned text, and restores the last all-digit content. Empty text
 * counts as valid.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace OpenSaveLibrary
{
	public class NumericTextField : System.Windows.Forms.TextBox
	{
		private const int WM_CHAR = 0x0102;
		
		private string lastValidContent = String.Empty;
		/// <summary>
		/// Restoring the text raises TextChanged again, and this flag makes that nested call return
		/// at once.
		/// </summary>
		private bool reactToTextChanged = true;

		[Browsable(false)]
		public
		override bool Multiline
		{
			get { return false; }
		}

		public NumericTextField() : base()
		{
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			if(!reactToTextChanged)
				return;

			bool valid = true;
			for(int i=0; i<this.Text.Length; i++)
			{
				if(this.Text[i] != '0' && this.Text[i] != '1' && this.Text[i] != '2' && this.Text[i] != '3' 
					&& this.Text[i] != '4' && this.Text[i] != '5'  && this.Text[i] != '6' && this.Text[i] != '7' 
					&& this.Text[i] != '8'  && this.Text[i] != '9' )
				{
					valid = false;
					break;
				}				
			}

			if(!valid)
			{
				reactToTextChanged = false;
				this.Text = lastValidContent;
				reactToTextChanged = true;
				return;
			}
			else
				lastValidContent = this.Text;

			// The base is reached only for valid text, so TextChanged subscribers never see
			// rejected content.
			base.OnTextChanged (e);
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if(m.Msg == WM_CHAR)
			{
				// The Keys values D0 to D9 equal the character codes '0' to '9', and Back, Tab and
				// Enter equal 8, 9 and 13. Left and Right equal 37 and 39, the codes of '%' and
				// the apostrophe, so those characters pass here and are then reverted by
				// OnTextChanged.
				if( (int)m.WParam != (int)Keys.D0 
					&& (int)m.WParam != (int)Keys.D1
					&& (int)m.WParam != (int)Keys.D2
					&& (int)m.WParam != (int)Keys.D3
					&& (int)m.WParam != (int)Keys.D4
					&& (int)m.WParam != (int)Keys.D5
					&& (int)m.WParam != (int)Keys.D6
					&& (int)m.WParam != (int)Keys.D7
					&& (int)m.WParam != (int)Keys.D8
					&& (int)m.WParam != (int)Keys.D9
					&& (int)m.WParam != (int)Keys.Back 
					&& (int)m.WParam != (int)Keys.Left 
					&& (int)m.WParam != (int)Keys.Right
					&& (int)m.WParam != (int)Keys.Enter
					&& (int)m.WParam != (int)Keys.Tab)
				{
					return;
				}
			}

			base.WndProc (ref m);
		}
	}
}
