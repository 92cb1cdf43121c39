/*
 * A user control that draws a gradient bar between a min and a max text box. The user can click on
 * the bar to place up to MaxBands LimitBand markers, drag them with the mouse or nudge them with
 * the arrow keys, and remove the focused marker with Delete. The limits list is kept sorted by X,
 * so when OverLap is false a band's neighbours bound how far it can move. draggedBand and
 * lastBandPos carry the drag state from mouse down through move to mouse up. A band's pixel
 * position is scaled linearly into an integer between Min and Max and shown with Unit under the
 * band. Ranges passed to setInvalidAreas are painted as gray overlays.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

namespace OpenSaveLibrary
{
	public class RangeSelector : System.Windows.Forms.UserControl
	{
		private	System.Windows.Forms.Label	label1;
		private int vertical_padding = 5;
		/// <summary>
		/// Slack in pixels used when hit-testing a band, and also the gap kept between neighbouring
		/// bands.
		/// </summary>
		private int tolerance = 2;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox minTextBox;
		private System.Windows.Forms.TextBox maxTextBox;

		/// <summary>
		/// Holds the LimitBand instances in ascending X order; each of them is also a child
		/// control.
		/// </summary>
		private ArrayList limits;
		/// <summary>
		/// Holds DecimalPair instances, sorted by their first value.
		/// </summary>
		private ArrayList disallowedRanges;

		private Rectangle rangeRect;

		private Font ValueDisplayFont;
		private int lastBandPos;
		/// <summary>
		/// Non-null while a drag is in progress; OnMouseMove uses it to choose between dragging and
		/// only changing the cursor.
		/// </summary>
		private LimitBand draggedBand;

		/// <summary>
		/// The delegates are created once, so the same instances are attached to every new band.
		/// </summary>
		private MouseEventHandler BandMouseDownHandler;
		private MouseEventHandler BandMouseUpHandler;
		private MouseEventHandler BandMouseMoveHandler;
		private KeyEventHandler BandKeyDownHandler;
		private LimitBand.LeftDelegate BandLeftHandler;
		private LimitBand.RightDelegate BandRightHandler;

		private System.Windows.Forms.Label valueLabel;

		[Category("Presentation"),
		Description("The string description of the unit the value is displayed in")]
		public string Unit
		{
			get
			{
				return unitString;
			}
			set
			{
				unitString = value;
			}
		}
		private string unitString = String.Empty;

		[Category("Presentation"),
		Description("Minimum value")]
		public int Min
		{
			get
			{
				return minValue;
			}
			set
			{
				// The value is clamped against the current Max, so the order of assignments
				// matters: with the default Max of 10, setting Min to 20 before raising Max leaves
				// Min at 10.
				if(value < 0)
					minValue = 0;
				else if(value > maxValue)
					minValue = maxValue;
				else
					minValue = value;
				minTextBox.Text = minValue.ToString();
			}
		}
		private int minValue = 0;

		[Category("Presentation"),
		Description("Maximum value")]
		public int Max
		{
			get
			{
				return maxValue;
			}
			set
			{
				// The value is clamped to at least 0 and at least the current Min.
				if(value < 0)
					maxValue = 0;
				else if(value < minValue)
					maxValue = minValue;
				else
					maxValue = value;
				maxTextBox.Text = maxValue.ToString();
			}
		}
		private int maxValue = 10;


		[Category("Presentation"),
		Description("The text displayed at top")]
		public string Title
		{
			get
			{
				return label1.Text;
			}
			set
			{
				label1.Text = value;
			}
		}

		[Category("Behaviour"),
		Description("Set to true to allow limits to move over one another. Do not set this parameter at runtime.")]
		public bool OverLap
		{
			get
			{
				return _overlap;
			}
			set
			{
				_overlap = value;
			}
		}
		private bool _overlap;

		[Category("Behaviour"),
		Description("Maximum number of bands allowed to place. Set to negative value for infinite")]
		public int MaxBands
		{
			get
			{
				return _maxBands;
			}
			set
			{
				_maxBands = value;
				// Every negative value is stored as -1, which OnMouseDown treats as no limit on
				// the number of bands.
				if(_maxBands < 0)
					_maxBands = -1;
			}
		}
		private int _maxBands = 2;

		public RangeSelector()
		{
			InitializeComponent();

			limits = new ArrayList();
			disallowedRanges = new ArrayList();

			BandMouseDownHandler = new MouseEventHandler(OnBandMouseDown);
			BandMouseUpHandler = new MouseEventHandler(OnBandMouseUp);
			BandMouseMoveHandler = new MouseEventHandler(OnBandMouseMove);
			BandKeyDownHandler = new KeyEventHandler(OnBandKeyDown);
			BandLeftHandler = new LimitBand.LeftDelegate(OnBandLeft);
			BandRightHandler = new LimitBand.RightDelegate(OnBandRight);

			ValueDisplayFont = new Font(this.Font.FontFamily.Name, 10, FontStyle.Bold);

			// The layout has to exist before any band can be placed; updateValueLabel(null) then
			// clears the designer text of the value label.
			calculateLayout();
			updateValueLabel(null);
		}

		/// <summary>
		/// The ranges are added to the existing ones rather than replacing them, then sorted by
		/// their first value.
		/// </summary>
		public void setInvalidAreas(DecimalPair[] invalidRanges)
		{
			foreach(DecimalPair d in invalidRanges)
				disallowedRanges.Add(d);
			disallowedRanges.Sort();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.minTextBox = new System.Windows.Forms.TextBox();
			this.maxTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.valueLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// minTextBox
			// 
			this.minTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.minTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.minTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.minTextBox.Location = new System.Drawing.Point(0, 16);
			this.minTextBox.Name = "minTextBox";
			this.minTextBox.Size = new System.Drawing.Size(56, 15);
			this.minTextBox.TabIndex = 0;
			this.minTextBox.Text = "MIN";
			this.minTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// maxTextBox
			// 
			this.maxTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))));
			this.maxTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.maxTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.maxTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.maxTextBox.Location = new System.Drawing.Point(208, 16);
			this.maxTextBox.Name = "maxTextBox";
			this.maxTextBox.Size = new System.Drawing.Size(56, 15);
			this.maxTextBox.TabIndex = 1;
			this.maxTextBox.Text = "MAX";
			this.maxTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(56, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 32);
			this.label1.TabIndex = 2;
			this.label1.Text = "title";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// valueLabel
			// 
			this.valueLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.valueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.valueLabel.Location = new System.Drawing.Point(64, 104);
			this.valueLabel.Name = "valueLabel";
			this.valueLabel.Size = new System.Drawing.Size(64, 16);
			this.valueLabel.TabIndex = 3;
			this.valueLabel.Text = "value";
			this.valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// RangeSelector
			// 
			this.Controls.Add(this.valueLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.maxTextBox);
			this.Controls.Add(this.minTextBox);
			this.Name = "RangeSelector";
			this.Size = new System.Drawing.Size(264, 120);
			this.ResumeLayout(false);

		}
		#endregion

		private void calculateLayout()
		{
			// The bar runs from the centre of the min box for a width equal to the distance
			// between the two boxes' left edges. With the designer layout this gives X 28 and
			// width 208, so the bar ends at 236, the centre of the max box. Y is 31 + 5 = 36, and
			// the height is 120 - 36 - 16 = 68.
			rangeRect.X = minTextBox.Location.X + minTextBox.Width / 2;
			rangeRect.Width = maxTextBox.Location.X - minTextBox.Location.X;
			rangeRect.Y = minTextBox.Bottom + vertical_padding;
			rangeRect.Height = this.Height - rangeRect.Y - valueLabel.Height;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A click outside the bar skips everything below and only refreshes the label, which
			// clears it when no drag is active.
			if(e.Y <= rangeRect.Bottom && e.Y >= rangeRect.Top 
				&& e.X >= rangeRect.Left && e.X <= rangeRect.Right)
			{
				// hit a limit?
				foreach(LimitBand lb in limits)
				{
					// The loop does not break, so when two bands lie within tolerance of the
					// click, the later one in sorted order (the rightmost) is picked.
					if(e.X >= (lb.X - tolerance) 
						&& e.X <= (lb.X + lb.Width + tolerance))
					{
						lastBandPos = lb.X;
						draggedBand = lb;
						draggedBand.Focus();
					}
				}

				// else new band...
				if(draggedBand == null)
				{
					// Once the limit is reached, a click on an empty part of the bar returns
					// before the label update and before base.OnMouseDown.
					if(_maxBands != -1 && limits.Count >= _maxBands)
						return;
	
					LimitBand lb = new LimitBand(e.X);
					lb.Location = new Point(lb.X, rangeRect.Y);
					lb.Height = rangeRect.Height;
					lb.MouseDown += BandMouseDownHandler;
					lb.MouseUp += BandMouseUpHandler;
					lb.MouseMove += BandMouseMoveHandler;
					lb.KeyDown += BandKeyDownHandler;
					lb.Left += BandLeftHandler;
					lb.Right += BandRightHandler;
					limits.Add(lb);
					// Sorting after the add keeps neighbour lookups in UpdateRegionOnMove correct.
					limits.Sort();
					this.Controls.Add(lb);
					this.Invalidate(rangeRect, true);

					draggedBand = lb;
					draggedBand.Focus();
				}
			}

			updateValueLabel(draggedBand);

			base.OnMouseDown (e); 
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(draggedBand != null)
			{
				// lastBandPos feeds the invalidation strip and is then updated to the band's
				// clamped position rather than to the raw mouse X.
				UpdateRegionOnMove(draggedBand, lastBandPos, e.X);
				lastBandPos = draggedBand.X;
				return;
			}
			else
			{
				if(e.Y <= rangeRect.Bottom && e.Y >= rangeRect.Top 
					&& e.X >= rangeRect.Left && e.X <= rangeRect.Right)
				{
					// hit a limit?
					foreach(LimitBand lb in limits)
					{
						if(e.X >= (lb.X - tolerance) 
							&& e.X <= (lb.X + lb.Width + tolerance))
						{
							Cursor.Current = Cursors.SizeWE;
							break;
						}
					}
				}
			}

			base.OnMouseMove (e); 
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			draggedBand = null;

			base.OnMouseUp (e); 
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Nothing is drawn while the layout gives an empty bar.
			if(rangeRect.Width != 0 && rangeRect.Height != 0)
			{
				// fill main rectangle
				Brush theRectBrush 
					= new System.Drawing.Drawing2D.LinearGradientBrush(rangeRect, Color.LightSkyBlue
					, Color.Tomato, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
				e.Graphics.FillRectangle(theRectBrush, rangeRect);
				// Width - 1 keeps the outline inside rangeRect, because DrawRectangle covers one
				// pixel more than the size it is given.
				e.Graphics.DrawRectangle(Pens.Black, rangeRect.X, rangeRect.Y, rangeRect.Width - 1, rangeRect.Height - 2);
				theRectBrush.Dispose();

				// paint disallowed ranges, if any
				Brush grayBrush = new SolidBrush(Color.FromArgb(100, Color.Gray));
				foreach(DecimalPair dp in disallowedRanges)
				{
					// The decimal bounds are truncated to int before they are mapped to pixels.
					int left = getPosFromValue((int) dp.first);
					int right = getPosFromValue((int) dp.second);

					Console.WriteLine("left="+left.ToString() + " right=" + right.ToString());

					e.Graphics.FillRectangle(grayBrush, left, rangeRect.Top,
						right - left, rangeRect.Height);
				}
				grayBrush.Dispose();
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			calculateLayout();
			base.OnSizeChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			minTextBox.BackColor = this.BackColor;
			maxTextBox.BackColor = this.BackColor;

			base.OnBackColorChanged(e);
		}

		protected void OnBandMouseDown(object sender, System.Windows.Forms.MouseEventArgs me)
		{
			// A click on a band goes to the band rather than to this control, so this handler
			// starts the drag in place of OnMouseDown.
			draggedBand = (LimitBand) sender;
			draggedBand.Focus();
		}

		protected void OnBandMouseUp(object sender, System.Windows.Forms.MouseEventArgs me)
		{
			draggedBand = null;
		}
		
		protected void OnBandMouseMove(object sender, System.Windows.Forms.MouseEventArgs me)
		{
			// transform the coordinates from sender (band to this control)
			Point p = ((LimitBand)sender).PointToScreen(new Point(me.X, me.Y));
			// The band's own mouse coordinates are relative to the band, so they go through screen
			// coordinates to become client coordinates of this control before OnMouseMove uses
			// them.
			p = this.PointToClient(p);
			MouseEventArgs e = new MouseEventArgs(me.Button, me.Clicks, p.X, p.Y, me.Delta);
			OnMouseMove(e);
		}
	
		protected void OnBandKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			LimitBand lb = (LimitBand) sender;
			if(e.KeyCode == Keys.Delete)
			{
				// The index is read before the removal. The band that was on the left then sits at
				// index - 1, and the band that was on the right moves to index: deleting the
				// middle of A, B, C focuses A, while deleting A focuses B.
				int index = limits.IndexOf(lb);
				limits.Remove(lb);
				limits.Sort();
				this.Controls.Remove(lb);
				lb.Dispose();
				this.Invalidate(true);
				if(limits.Count != 0)
				{
					LimitBand newSelection;
					if(index == 0)
						newSelection = (LimitBand) limits[index];
					else
						newSelection = (LimitBand) limits[index - 1];
					newSelection.Focus();
					updateValueLabel(newSelection);
				}
				else
					updateValueLabel(null);
			}
		}
	
		protected void OnBandLeft(object sender, bool bigStep)
		{
			LimitBand lb = (LimitBand) sender;
			// An arrow key moves the band one pixel, using the same clamping and repainting as a
			// drag.
			UpdateRegionOnMove(lb, lastBandPos, lb.X - 1);
			lastBandPos = lb.X;
		}
		
		protected void OnBandRight(object sender, bool bigStep)
		{
			LimitBand lb = (LimitBand) sender;
			UpdateRegionOnMove(lb, lastBandPos, lb.X + 1);
			lastBandPos = lb.X;
		}

		/// <summary>
		/// Given a new position to place the limit band to, this function updates
		/// its positiion taking into account the minimum width of 2 pixels and the
		/// boundaries of the containing panel and limits. 
		/// </summary>
		/// <param name="lb">the limit band which has been moved</param>
		/// <param name="oldX">the previous x-coordinate</param>
		/// <param name="newX">the attempted push to a new x-coordinate</param>
		private void UpdateRegionOnMove(LimitBand lb, int oldX, int newX)
		{
			// minimum, after these two conditionals, there is a 2 pixel width between the
			// neighbouring limits
			int left = rangeRect.Left;
			int right = rangeRect.Right;
			if(!OverLap)
			{
				// The index in the sorted list gives the neighbours. A left neighbour at X 50 with
				// width 2 has Bounds.Right 52, so this band can go no further left than 54.
				int mypos = limits.IndexOf(lb);
				if(mypos > 0)
					left = ((LimitBand)limits[mypos - 1]).Bounds.Right + tolerance;
				if(mypos < limits.Count - 1)
					right = ((LimitBand)limits[mypos + 1]).Bounds.Left - tolerance;
			}

			if(newX < left)
				newX = left; 
			// Subtracting the band's width keeps its right edge inside the bound: with a bound of
			// 236 and width 2, X can be at most 234.
			if(newX > right - lb.Width)
				newX = right - lb.Width;

			lb.X = newX; 

			// now, find what portion of the area the moving limit wants to update...
			Rectangle invalidRect = new Rectangle();
			invalidRect.Y = rangeRect.Y;
			invalidRect.Height = rangeRect.Height;
			// The repainted strip spans both the old and the new position plus the band's width:
			// moving from 100 to 110 with width 2 repaints X 100 with width 12.
			if(newX > oldX)
			{
				invalidRect.X = oldX;
				invalidRect.Width = newX - oldX + lb.Width;
			}
			else
			{
				invalidRect.X = newX;
				invalidRect.Width = oldX - newX + lb.Width;
			}
			this.Invalidate(invalidRect, true);

			updateValueLabel(lb);
		}

		private void updateValueLabel(LimitBand lb)
		{
			if(lb == null)
			{
				valueLabel.Text = String.Empty;
				return;
			}

			// The label is centred on the band's left edge: a 64-pixel label over X 100 starts at
			// 68.
			valueLabel.Location = new Point(lb.X - valueLabel.Width / 2, 
				valueLabel.Location.Y);
			
			valueLabel.Text = getValueFromCurrentPos(lb).ToString() 
				+ " " + unitString;
			valueLabel.Invalidate();
		}

		private int getValueFromCurrentPos(LimitBand lb)
		{
			// When min equals max, every position reports min.
			if(maxValue == minValue)
				return minValue;
			// The value scales over max - min + 1 steps above min; for example with min 0, max 10
			// and a 200-pixel bar, X 100 pixels from the left gives 0.5 * 11 = 5.
			return minValue + (int)((((float)(lb.X - rangeRect.Left) / (float)(rangeRect.Right - rangeRect.Left)) * (maxValue - minValue + 1)));
		}

		private int getPosFromValue(int _value)
		{
			// This is the opposite of getValueFromCurrentPos: a value maps to the left edge of its
			// step, one of max - min + 1 equal steps.
			float relpos = (float)(_value - minValue) / (float)(maxValue - minValue + 1);
			Console.WriteLine("relpos=" + relpos.ToString());

			// For min 0, max 10, a bar left edge of 28 and width 200, the value 5 gives a relpos
			// of 5 / 11 ≈ 0.4545 and a pixel position of 28 + 90.9, truncated to 118.
			return (int)(rangeRect.Left + relpos * rangeRect.Width);
		}
	}
}
