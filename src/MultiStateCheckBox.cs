/*
 * A panel that shows one icon-sized picture and, on each click, steps through the images of the
 * items that callers add to SelectFormItems, using indexes into SelectFormImages. Hovering over
 * the picture rebuilds a borderless popup form and shows it just below the control, with one image
 * and one text label per item. Leaving the panel or the picture hides the popup again. The popup
 * is sized by SelectFormWidth and SelectFormBorder and is rebuilt on every hover, so changes to
 * the items show up the next time it opens.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	public class MultiStateCheckBox : System.Windows.Forms.Panel
	{
		/// <summary>
		/// This one size is used for the panel, the picture, the ImageList image size and every
		/// popup icon.
		/// </summary>
		private int ICON_SIZE = SMALL_ICON_SIZE;
		private const int SMALL_ICON_SIZE = 16;
		private const int LARGE_ICON_SIZE = 32;

		private const int DEFAULT_SEL_FORM_WIDTH = 200;
		private const int DEFAULT_SEL_FORM_HEIGHT = 24;
		private const int DEFAULT_SEL_FORM_BORDER = 4;

		/// <summary>
		/// -1 means no item has been chosen yet, so the picture stays empty until the first click.
		/// </summary>
		private int state = -1;

		private Form selectForm;
		private PictureBox thePicture;

		public ImageList SelectFormImages
		{
			get
			{
				return selectFormImages;
			}
		}
		private ImageList selectFormImages;

		public System.Collections.ArrayList SelectFormItems
		{
			get
			{
				return selectFormItems;
			}
		}
		private ArrayList selectFormItems = null;

		/// <summary>
		/// The popup's width is read and written directly; calculateSelectForm divides whatever
		/// width is set among the item labels.
		/// </summary>
		public int SelectFormWidth
		{
			get
			{
				return selectForm.Size.Width;
			}
			set
			{
				selectForm.Size = new Size(value, selectForm.Height);
			}
		}

		public int SelectFormBorder
		{
			get
			{
				return selectFormBorder;
			}
			set
			{
				selectFormBorder = value;
			}
		}
		private int selectFormBorder = DEFAULT_SEL_FORM_BORDER;
			
		public MultiStateCheckBox()  : base()
		{
			this.Size = new Size(ICON_SIZE, ICON_SIZE);

			selectFormItems = new ArrayList();
			selectFormImages = new ImageList();
			selectFormImages.ImageSize = new Size(ICON_SIZE, ICON_SIZE);

			thePicture = new PictureBox();
			thePicture.Size = new Size(ICON_SIZE, ICON_SIZE);
			thePicture.Location = new Point(0, 0);
			thePicture.Visible = true;
			thePicture.Click += new EventHandler(OnClickPicture);
			thePicture.MouseHover += new EventHandler(OnMouseHoverPicture);
			thePicture.MouseLeave += new EventHandler(OnMouseLeavePicture);
			this.Controls.Add(thePicture);

			selectForm = new Form();
			selectForm.Size = new Size(DEFAULT_SEL_FORM_WIDTH, DEFAULT_SEL_FORM_HEIGHT);
			selectForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			selectForm.StartPosition = FormStartPosition.Manual;
			selectForm.Visible = false;
			selectForm.BackColor = Color.FromKnownColor(KnownColor.FloralWhite);

			// The item list is still empty at this point, so this returns at once; the real layout
			// is built on hover.
			calculateSelectForm();

		}

		private void calculateSelectForm()
		{
			if(SelectFormItems.Count == 0)
				return;

			// Disposing a child removes it from its parent's Controls collection, which is what
			// lets this loop end.
			while(selectForm.Controls.Count > 0)
				selectForm.Controls[0].Dispose();
			selectForm.Controls.Clear();

			selectForm.Height = (2 * SelectFormBorder + ICON_SIZE);
			// The label width is the popup width minus one icon per item and count + 1 borders,
			// shared equally among the items: width 200, border 4 and 2 items give (200 - 32 - 12)
			// / 2 = 78 pixels per label.
			int width = selectForm.Width - (ICON_SIZE * SelectFormItems.Count)
				- ((SelectFormItems.Count + 1) * selectFormBorder);
			width /= SelectFormItems.Count;

			int nextXPos = SelectFormBorder;

			foreach(SelectFormItem item in SelectFormItems)
			{
				PictureBox p = new PictureBox();
				p.Size = new Size(ICON_SIZE, ICON_SIZE);
				// ImageIndex must be a valid index into SelectFormImages, otherwise the Images
				// indexer throws.
				p.Image = selectFormImages.Images[item.ImageIndex];
				p.Location = new Point(nextXPos, selectFormBorder); 
				nextXPos += ICON_SIZE;
				nextXPos += selectFormBorder;
				selectForm.Controls.Add(p);

				Label l = new Label();
				l.Text = item.Text;
				l.TextAlign = ContentAlignment.MiddleLeft;
				l.Location = new Point(nextXPos, selectFormBorder);
				l.Size = new Size(width, ICON_SIZE);
				l.BackColor = Color.FromKnownColor(KnownColor.FloralWhite);
				nextXPos += width;
				nextXPos += selectFormBorder;
				selectForm.Controls.Add(l);
			}

		}

		protected void OnClickPicture(object sender, System.EventArgs e)
		{
			// The state starts at -1, so the first click shows the first item's image; with no
			// items a click does nothing.
			if(SelectFormItems.Count == 0)
				return;
			// With 3 items the state runs 0, 1, 2, 0 and so on.
			state = (state + 1) % SelectFormItems.Count;

			thePicture.Image = selectFormImages.Images[((SelectFormItem) SelectFormItems[state]).ImageIndex];
			this.Invalidate(true);

		}

		protected void OnMouseHoverPicture(object sender, System.EventArgs e)
		{
			// The popup is placed in screen coordinates at this control's bottom-left corner, so
			// it opens directly under it.
			selectForm.Location = this.PointToScreen(new Point(0, this.Height));
			
			calculateSelectForm();

			selectForm.Show();

			OnMouseHover(e);
		}

		protected void OnMouseLeavePicture(object sender, System.EventArgs e)
		{
			// Leaving the picture is routed through this panel's OnMouseLeave override so that the
			// popup hides.
			OnMouseLeave(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			selectForm.Hide();
			base.OnMouseLeave (e); 
		}
	}

	/// <summary>
	/// Pairs an index into SelectFormImages with the text shown beside that image in the popup.
	/// </summary>
	public class SelectFormItem
	{
		public int ImageIndex;
		public string Text;
		public SelectFormItem(int imageIndex, string text)
		{
			ImageIndex = imageIndex;
			Text = text;
		}
	}
}
