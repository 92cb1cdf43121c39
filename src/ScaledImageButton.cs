/*
 * A button that paints UpImage, or DownImage while the mouse is held down, stretched over the
 * whole client area. The pressed state is tracked only through mouse down and mouse up. OnPaint
 * does not call the base, so the standard button face and text are never drawn, and with no image
 * set nothing is drawn at all.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace OpenSaveLibrary
{
	/// <summary>
	/// A button capable of displaying different images on mouse-down and mouse-up,
	/// and which scales them.
	/// </summary>
	public class ScaledImageButton : Button
	{
		enum States { DOWN, UP };
		[Description("Image painted when button not pressed")]
		public Image UpImage
		{
			get
			{
				return upImage;
			}
			set
			{
				upImage = value;
			}
		}
		private Image upImage;

		[Description("Image painted when button pressed")]
		public Image DownImage
		{
			get
			{
				return downImage;
			}
			set
			{
				downImage = value;
			}
		}
		private Image downImage;

		/// <summary>
		/// Hides the inherited Image from the property grid and from designer serialization, since
		/// painting uses only the up and down images.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Image Image
		{
			get
			{
				return base.Image;
			}
			set
			{
				base.Image = value;
			}
		}

		/// <summary>
		/// The state changes only on mouse events, so a press made with the keyboard keeps showing
		/// the up image.
		/// </summary>
		private States state = States.UP; // pressed or not
		
		public ScaledImageButton() : base()
		{
		}
	
		protected override void OnMouseDown(MouseEventArgs e)
		{
			state = States.DOWN;

			base.OnMouseDown (e); 
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			state = States.UP;
			
			base.OnMouseUp (e); 
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// When no down image is set, a pressed button falls back to the up image.
			if(state == States.DOWN && downImage != null)
			{
				e.Graphics.DrawImage(downImage, this.ClientRectangle);
			}
			else
			{
				if(upImage != null)
					e.Graphics.DrawImage(upImage, this.ClientRectangle);
			}
		}
	}
}
