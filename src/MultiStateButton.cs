using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	/// <summary>
	/// This is the primary button-click component in OpenSaveLibrary
	/// </summary>
	public sealed class MultiStateButton : System.Windows.Forms.Panel
	{

		/// <summary>
		/// NORMAL draws a raised border, PRESSED a sunken one, and CHECKED a bump border.
		/// </summary>
		public enum states { NORMAL, PRESSED, CHECKED };


		/// <summary>
		/// Use this method to programmatically check/uncheck this button.
		/// This is more convenient than accessing the inner-state-variable
		/// </summary>
		public states CurrentState { 
			get { 
				return currentState;
			} 
			// The setter repaints, but the ButtonImage setter does not. After changing the image,
			// the caller must invalidate.
			set { 
				currentState = value;
				this.Invalidate();
			} 
		}

		/// <summary>
		/// Set this image to have the button rendered with including an optional border indicating the current state
		/// </summary>
		public System.Drawing.Image ButtonImage { get { return buttonImage; } set { buttonImage = value; } }

		/// <summary>
		/// Choose whether you want to fit the button image to its size
		/// </summary>
		public bool FillWithImage { get { return this.fillWithImage; } set { fillWithImage = value; } }

		MultiStateButton.states currentState;
		System.Drawing.Image buttonImage;
		bool fillWithImage = false;
		System.Windows.Forms.Control owner;

		public MultiStateButton(System.Windows.Forms.Control _owner) : base()
		{
			this.owner = _owner;
			currentState = states.NORMAL;
			this.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
		}
		protected override void OnMouseHover(System.EventArgs e)
		{
			base.OnMouseHover (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			switch(currentState)
			{
				case (states.NORMAL):
					drawButton(e.Graphics);
					drawRaisedBorder(e.Graphics);
					break;
				case (states.PRESSED):
					drawButton(e.Graphics);
					drawSunkenBorder(e.Graphics);
					break;
				case (states.CHECKED):
					drawButton(e.Graphics);
					drawHighLightBorder(e.Graphics);
					break;
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Mouse down always shows PRESSED and mouse up always returns to NORMAL. A CHECKED state
		/// set by a MouseDown handler is therefore cleared on release.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			currentState = states.PRESSED;
			this.Invalidate();
			base.OnMouseDown (e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			currentState = states.NORMAL;
			this.Invalidate();
			base.OnMouseUp (e);
		}

		/// <summary>
		/// The image is drawn before the border, so the border paints over its edges. With no
		/// image, only the border appears.
		/// </summary>
		private void drawButton(Graphics g)
		{
			if(buttonImage == null) return;
			if(fillWithImage) {
				g.DrawImage(buttonImage,0,0,this.Width,this.Height);
			}
			else {
				// Centres the image at its own size. An image larger than the button gets a
				// negative offset and is clipped evenly; a 20-wide image in a 16-wide button
				// starts at x = -2.
				int location_x = (this.Width - buttonImage.Width)/2;
				int location_y = (this.Height - buttonImage.Height)/2;

				g.DrawImage(buttonImage,location_x,location_y);
			}
		}



		private void drawRaisedBorder(Graphics g)
		{
			ControlPaint.DrawBorder3D(g,this.ClientRectangle,Border3DStyle.Raised);
		}

		private void drawSunkenBorder(Graphics g)
		{
			ControlPaint.DrawBorder3D(g,this.ClientRectangle,Border3DStyle.Sunken);
		}

		private void drawHighLightBorder(Graphics g)
		{
			ControlPaint.DrawBorder3D(g,this.ClientRectangle,Border3DStyle.Bump);
		}
	}
}
