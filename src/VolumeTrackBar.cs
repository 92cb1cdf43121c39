/*
 * Draws a vertical slider control. It has a draggable handle button and can also show a tick
 * column, min/max labels, a current-value readout and a border, and it keeps an integer value in
 * step with the handle's vertical position. Property setters store a setting, call CalculateLayout
 * to split the width into columns and recompute the handle's travel limits, then call updateView
 * or Invalidate to move the handle and repaint. Mouse input on the handle is relayed into this
 * control's own mouse handlers in client coordinates, while keys and the wheel arrive as the
 * handle's Up and Down events and go through CurrentValue. Value and position convert both ways,
 * with the top of the track meaning MaxValue, and ValueChanged fires only when the value actually
 * differs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	/// <summary>
	/// Left puts the range labels and ticks left of the track and the readout right of it; Right
	/// puts the readout at the left, then the track, then the ticks and the range labels.
	/// </summary>
	public enum TicksAlign
	{	
		Right,
		Left
	}

	public enum VisualType
	{
		Simple,
		Volume
	}


	public enum BorderStyleType
	{
		Simple,
		Raised
	}	

	public enum Behaviours
	{
		OPEN_WITH_MOUSEOVER,
		OPEN_WITH_RIGHTMOUSE
	}

	public class VolumeTrackBar : System.Windows.Forms.UserControl
	{        
        // Constants for Getting the Appearance right
        // Down Arrow Relative Width					
        private int TICKS_REL_WIDTH = 1;
        // Scroll Relative Width
        private int RANGE_REL_WIDTH = 2;
        // Slots Relative Width
        private int CURRVALUE_REL_WIDTH = 2;
		// Box Relative Width
		private int SLIDER_REL_WIDTH = 2;
		
		// Drawing Rectangles for the ScrollBar
		private int minCurrentValueRectWidthToFitFont;
		/// <summary>
		/// Corners of the Volume polygon; the fourth repeats the first to close the shape, and
		/// CalculateLayout rewrites them to fit the track.
		/// </summary>
		private Point[] VolumeTrianglePoints;
        private Rectangle backgroundImageRect;
        private Rectangle ticksRect;
        private Rectangle ticksRangeRect;
        private Rectangle currentValueRect;

		private int horVolMargin = 4;
		/// <summary>
		/// Vertical inset at the top and bottom of the track; it is never assigned, so it keeps the
		/// default 0.
		/// </summary>
		private int vertVolMargin;
		private int sliderMarginHorz = 2;
		private int lastSliderYPosition;			// last y pos of slider button
		private int maxSliderHandle;				// Highest Y position for the slider button
		private int minSliderHandle;				// Lowest Y position for the slider button
		/// <summary>
		/// Pixels the handle's top edge can travel; with height 60, handle 12 and margin 0 it is
		/// 48, and both value/position conversions scale by it.
		/// </summary>
		private int sliderRange;					// Range of movement for the button on the slider
		/// <summary>
		/// Set by a left press inside the track and cleared on release; OnMouseMove drags the
		/// handle only while it is true.
		/// </summary>
		private bool handleMoving;			

		// drawing permanent objects
		private Pen SimpleLinePen = new Pen(Brushes.Black, 1.5f);		
		/// <summary>
		/// Off-screen bitmap and its Graphics for double-buffer mode; refreshImageBuffer replaces
		/// both, and Dispose releases them.
		/// </summary>
		private Bitmap doubleBufferedImage = null;
		private Graphics doubleBufferedGrfx = null;		
		/// <summary>
		/// Font for the readout, copied from Font once in the constructor; OnFontChanged measures
		/// MaxValue's text in it.
		/// </summary>
		private Font currentValueFont;

		// Color of the Slider Handle
		public Color SliderColor
		{
			set
			{
				sliderHandleButton.BackColor = value;
			}
			get
			{
				return sliderHandleButton.BackColor;
			}
		}			
		
		private VolumeTrackBarHandle sliderHandleButton;		// The tag along button thingy

		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// Type of visuals rendered in the background of the sliderhandle
		private TicksAlign align = TicksAlign.Left;
		private VisualType currentVisualType = VisualType.Simple;
		private BorderStyleType borderAppearance = BorderStyleType.Simple;
		private Color gradientTopColor = Color.Black;
		private Color gradientBottomColor = Color.White;
		
		// Display properties
		private bool forceFontToFit = false;
		private bool doubleBufferRenderingMode = false;
		private bool border = false;
		private bool displayTicks = false;
		private bool displayRange = false;
		private bool displayCurrentValue = false;
        private bool gradientBackground = false;
		private Bitmap backgroundImage = null;
        private Bitmap transparentbgImage = null;
        private bool transparentBackgroundForImage = false;
        private bool useBackgroundImage = false;
        private int max = 10;
		private int min = 0;
		private int currentValue;
		private int sliderHandleHeight = 12;

		[Description("The Style of the border for the control")]
		public BorderStyleType BorderAppearance
		{
			set 
			{
				borderAppearance = value;
				Invalidate();
				updateView();
			}
			get
			{
				return borderAppearance;
			}
		}
		
		[Description("If GradientBackground is set, this defines the bottom color used for gradient")]
		public Color GradientBottomColor
		{
			set
			{
				gradientBottomColor = value;
				Invalidate();
			}
			get
			{
				return gradientBottomColor;
			}
		}

		[Description("If GradientBackground is set, this defines the top color used for gradient")]
		public Color GradientTopColor
		{
			set
			{
				gradientTopColor = value;
				Invalidate();
			}
			get
			{
				return gradientTopColor;
			}
		}

		[Description("The height, in pixels, of the slider handle")]
		public int SliderHandleHeight
		{
			set 
			{	
				sliderHandleHeight = value;
				// Caps the handle at half the control height, so a 60 px control allows at most
				// 30; layout runs before updateView because the travel range depends on this
				// height.
				if (sliderHandleHeight > Height/2) sliderHandleHeight = Height/2;
				CalculateLayout();
				Invalidate();
				updateView();
			}
			get
			{
				return sliderHandleHeight;
			}
		}
		
		[Description("Set the type if the graphic drawn behind the slider handle. Volume control style or a simple line")]
		public VisualType CurrentVisualType
		{
			set 
			{
				currentVisualType = value;
				CalculateLayout();
				updateView();
			}
			get
			{
				return currentVisualType;
			}
		}		

		public bool ForceFontToFit
		{
			set
			{
				forceFontToFit = value;
				CalculateLayout();
				updateView();
			}
			get
			{				
				return forceFontToFit;
			}
		}
		
		/// <summary>
		/// Unlike most setters this neither relayouts nor invalidates, so the change shows at the
		/// next repaint.
		/// </summary>
		[Description("Set to true to use a gradient background for this control")]
		public bool GradientBackground
		{
			set 
			{
				gradientBackground = value;
			}
			get
			{
				return gradientBackground;
			}
		}
				
		public bool DoubleBufferRenderingMode
		{
			set 
			{
				doubleBufferRenderingMode = value;
				// The buffer is rebuilt at the current client size whenever the mode is set, even
				// when turning it off.
				refreshImageBuffer();
			}
			get
			{
				return doubleBufferRenderingMode;
			}
		}
		
		/// <summary>
		/// Raised with the new value by the CurrentValue setter and by drag updates, only when it
		/// differs from the previous value.
		/// </summary>
		public delegate void ValueChangedDelegate(VolumeTrackBar sender, int newValue);
		// The data value changed event for the control		
		public event ValueChangedDelegate ValueChanged;

		[Description("Set the value of the control")]
		public int CurrentValue 
		{
			set 
			{
				int oldValue = currentValue;
				currentValue = value;
				
				// Out-of-range input is clamped rather than rejected: with min 0 and max 10,
				// setting 15 stores 10 and setting -3 stores 0.
				if (currentValue > max)
				{
					currentValue = max; // don't allow value to go too high
				}
				else if (currentValue < min)
				{
					currentValue = min; // don't allow value to go too low
				}
				// The handle moves on every set, even when the value is unchanged, so re-assigning
				// the same value also resyncs the handle.
				setSliderPosFromCurrentValue();
				// only fire the event if the value has changed and we are subscribed	
				if (oldValue != currentValue && ValueChanged != null)
				{
					ValueChanged(this, currentValue);
				}				
			}
			get
			{
				return currentValue;
			}
		}
		
		
		[Description("Set to true to display a border")]
		public bool Border
		{
			set 
			{
				border = value;
				CalculateLayout();
				Invalidate();
			}
			get
			{
				return border;
			}
		}

		// Set to true to display ticks
		public bool DisplayTicks
		{
			set 
			{
				displayTicks = value;
				CalculateLayout();
				Invalidate();
			}
			get
			{
				return displayTicks;
			}
		}

		//	 Set to true to display the range
		public bool DisplayRange
		{
			set 
			{
				displayRange = value;
				CalculateLayout();
				Invalidate();
			}
			get
			{
				return displayRange;
			}
		}

        // Set to true to display current value
        public bool DisplayCurrentValue
		{
			set 
			{
				displayCurrentValue = value;
				CalculateLayout();
				Invalidate();
			}
			get
			{
				return displayCurrentValue;
			}
		}

		public TicksAlign Align
		{
			set 
			{
				align = value;
				CalculateLayout();
				updateView();
			}
			get
			{
				return align;
			}
		}


		public Bitmap BackgroundImage
		{
			set 
			{
				backgroundImage = value;
				try 
				{
					// The copy leaves the original untouched, and the colour of pixel (1,1)
					// becomes transparent in it. A failure is swallowed: a null image leaves
					// transparentbgImage unchanged, and an image too small for that pixel leaves
					// an untreated copy.
					transparentbgImage = new Bitmap(backgroundImage);
					transparentbgImage.MakeTransparent(transparentbgImage.GetPixel(1, 1));
				}
				catch (Exception e)
				{
                    e.ToString();
				}
				CalculateLayout();
				updateView();
			}
			get
			{
				return backgroundImage;
			}
		}

		public bool TransparentBackgroundForImage
		{
			set 
			{
				transparentBackgroundForImage = value;
				CalculateLayout();
				updateView();	
			}
			get
			{
				return transparentBackgroundForImage;
			}
		}

		public bool UseBackgroundImage
		{
			set 
			{
				useBackgroundImage = value;
				CalculateLayout();
				updateView();

			}
			get
			{
				return useBackgroundImage;
			}
		}

		// Maximum allowed value
        [Description("Maximum allowed value")]
		public int MaxValue
		{
			set 
			{
				max = value;
				CalculateLayout();
				// Re-assigning the current value re-clamps it into the new range and repositions
				// the handle; if clamping changes it, ValueChanged fires.
				CurrentValue = currentValue;
				updateView();
			}
			get
			{
				return max;
			}
		}
		///	Minimum allowed value
		[Description("Minimum allowed value")]
		public int MinValue
		{
			set 
			{
				min = value;
				CalculateLayout();
				// Same re-clamp as MaxValue: raising min from 0 to 4 while the value is 2 moves it
				// to 4 and raises ValueChanged.
				CurrentValue = currentValue;
				updateView();
			}
			get
			{
				return min;
			}
		}

		//	The step taken by the PageUp and PageDown keys
		int bigStep = 5;
		[Description("The step taken by the PageUp and PageDown keys")]
		public int BigStep
		{
			set 
			{
				bigStep = value;
				// Caps the page step at the count of values in the range, so min 0 and max 10
				// allow at most 11; the cap is not reapplied when MaxValue or MinValue change
				// later.
				int AreaRange = (MaxValue - MinValue) + 1;
				if (bigStep > AreaRange) bigStep = AreaRange;
			}
			get
			{
				return bigStep;
			}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed resources are released only on a disposing call; the buffer Graphics goes
			// before the bitmap it draws on.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				SimpleLinePen.Dispose();
				doubleBufferedGrfx.Dispose();
				doubleBufferedImage.Dispose();
				if(transparentbgImage != null)
					transparentbgImage.Dispose();
			}
			base.Dispose( disposing );
		}
		

		#region Code
		public VolumeTrackBar()
		{
			InitializeComponent();
		
            // Setting Size raises OnSizeChanged, which runs CalculateLayout while the handle is
            // still null; CalculateLayout skips the handle in that case.
            Size = new Size(20, 60);

			// Initial layout with no side columns: the track is the whole client area, and with
			// margin 0 the handle's top ranges over 0 to 48.
			backgroundImageRect = ClientRectangle;
				
			minSliderHandle	= vertVolMargin;
			maxSliderHandle = backgroundImageRect.Height-vertVolMargin-sliderHandleHeight; // max sliderY position 
			sliderRange = maxSliderHandle - minSliderHandle;

			// Initial polygon for a 20x60 control; CalculateLayout replaces these points whenever
			// it runs.
			VolumeTrianglePoints = new Point[4];
			VolumeTrianglePoints[0] = new Point(1,1);
			VolumeTrianglePoints[1] = new Point(19,1);
			VolumeTrianglePoints[2] = new Point(19,59);
			VolumeTrianglePoints[3] = new Point(1,1);

		
			//  create the fancy slider button	
			sliderHandleButton  = new VolumeTrackBarHandle();
			// As a child control the handle receives mouse, key and wheel input itself; the
			// handlers below forward it into this control's logic.
			sliderHandleButton.Location = new Point(sliderMarginHorz,0);	

			// hook up to the events we need
			Controls.Add(sliderHandleButton);
			// Arrow, page and wheel input on the handle arrives here and changes the value by 1 or
			// by BigStep.
			sliderHandleButton.Up +=new VolumeTrackBarHandle.UpEvent(this.sliderHandleButton_Up);
			sliderHandleButton.Down +=new VolumeTrackBarHandle.DownEvent(this.sliderHandleButton_Down);				
			sliderHandleButton.MouseDown  += new MouseEventHandler(OnSliderHandleButtonMouseDown);
			sliderHandleButton.MouseMove += new MouseEventHandler(OnSliderHandleButtonMouseMove);
			sliderHandleButton.MouseUp += new MouseEventHandler(OnSliderHandleButtonMouseUp);				
			// init everything
			try 
			{ 
				currentValueFont = Font;
			}
			catch (Exception e) { e.ToString(); }

            // Setup the initial bmp (if no methods are called before drawing occurs)
            doubleBufferedImage = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            doubleBufferedGrfx = Graphics.FromImage(doubleBufferedImage);

            // Setup the view
            updateView();
        }
	
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics graphx;
			
			// In double-buffer mode everything is drawn into the off-screen bitmap first and
			// copied to the screen at the end.
			if (!doubleBufferRenderingMode)
				graphx = e.Graphics;
			else
				graphx = doubleBufferedGrfx;

			if (e != null && graphx != null)
			{
				// An enabled image replaces both the gradient and the track graphic; transparent
				// mode draws the copy whose corner colour was made transparent.
				if (useBackgroundImage && backgroundImage != null)
				{
					try 
					{                        
                        if (transparentBackgroundForImage)
                            graphx.DrawImage(transparentbgImage, backgroundImageRect);                            
                        
                        else
							graphx.DrawImage(backgroundImage, backgroundImageRect);
							                        
					}
					catch (Exception ex)
					{						
                        ex.ToString();
					}					
				}
                else
                {
                    if (gradientBackground)
                    {
                        LinearGradientBrush gradz = new LinearGradientBrush(backgroundImageRect, gradientTopColor, gradientBottomColor, LinearGradientMode.Vertical);
                        graphx.FillRectangle(gradz, backgroundImageRect);  
                        gradz.Dispose();
                    }

                    switch(currentVisualType)
                    {
                        case VisualType.Simple:
                            // Runs down the middle of the track from half a handle height below
                            // the top to half a handle height above the bottom, so its ends match
                            // the handle's centre at either limit.
                            graphx.DrawLine(SimpleLinePen, backgroundImageRect.X+backgroundImageRect.Width/2, backgroundImageRect.Y + vertVolMargin+sliderHandleHeight/2, backgroundImageRect.X+backgroundImageRect.Width/2, (backgroundImageRect.Height-vertVolMargin)-sliderHandleHeight/2);
                            break;

                        case VisualType.Volume:
                            // The triangle spans the top of the track and narrows down the right
                            // edge to a point at the bottom right.
                            graphx.FillPolygon(Brushes.Black, VolumeTrianglePoints, FillMode.Alternate);
                            break;
                    }
                }

				if (DisplayTicks)	
				{   // draw ticks
					int lb = ticksRect.Left+1,
						rb = ticksRect.Right-1;
					int bR = backgroundImageRect.Height,
						i,
						y;
					// Draws one line per value, max-min+1 lines spread over the full height, starting
					// at y 0. Min 0 and max 10 with height 60 give a line every 6 px; a single value
					// gives one line at y 0.
					for (i = 0; i <= max-min; i++)
					{
						y = (int)(((float)i/(float)Math.Max(max-min, 1))*(bR));
						graphx.DrawLine(Pens.Black, lb, y, rb, y);
					}										
				}

				if (DisplayRange)
				{
					// draw range markers					
					RectangleF topRangeRect = ticksRangeRect;
					RectangleF bottomRangeRect = ticksRangeRect;

					// Each label box is one font line tall; MaxValue sits at the top and MinValue
					// at the bottom, matching a slider whose top is the maximum.
					topRangeRect.Height = Font.Height;
					bottomRangeRect.Height = Font.Height;
					bottomRangeRect.Y = ticksRect.Bottom-bottomRangeRect.Height;														

					graphx.DrawString(max.ToString(), Font, Brushes.Black, topRangeRect);
					graphx.DrawString(min.ToString(), Font, Brushes.Black, bottomRangeRect);
				}
				
				if (DisplayCurrentValue)
				{
					// The readout is one line of currentValueFont tall, pinned to the bottom of
					// its column.
					RectangleF currentValueDrawRect = currentValueRect;
					currentValueDrawRect.Height = currentValueFont.Height;
					currentValueDrawRect.Y = (currentValueRect.Bottom-currentValueDrawRect.Height);					
					graphx.DrawString(CurrentValue.ToString(), currentValueFont, Brushes.Black, currentValueDrawRect);					
				}							

				int i_X = this.ClientRectangle.X;
				int i_Y = this.ClientRectangle.Y;
				int i_Width= this.ClientRectangle.Width;
				int i_Height = this.ClientRectangle.Height;

				if (border && borderAppearance == BorderStyleType.Simple)
				{
					graphx.DrawRectangle(Pens.Black, i_X, i_Y, i_Width-1, i_Height-1);
				}
				else if (border && borderAppearance == BorderStyleType.Raised)
				{
					// A dark outline is drawn first; the left and top edges are then redrawn in
					// the light system colour so the control looks raised.
					graphx.DrawRectangle(SystemPens.ControlDarkDark, i_X, i_Y, i_Width-1, i_Height-1);

					// left edge
					graphx.DrawLine(SystemPens.ControlLightLight, i_X, i_Y, i_X, i_Y+i_Height-1);
					// top edge
					graphx.DrawLine(SystemPens.ControlLightLight, i_X, i_Y, i_X+i_Width-1, i_Y);					
				}
			}
																
			#region Double buffering
			// do double buffering?
			if (doubleBufferRenderingMode)
			{
				// The finished buffer is copied to the screen and then cleared with BackColor, so
				// the next paint starts from a blank image.
				Brush bgBrush = new SolidBrush(BackColor);			
				e.Graphics.DrawImage (doubleBufferedImage, ClientRectangle);
				graphx.FillRectangle(bgBrush, ClientRectangle);
				bgBrush.Dispose();
			}
			#endregion
			
			// default draw?
			if (!(useBackgroundImage || gradientBackground))
                base.OnPaint(e);
		}
        #endregion
        #region Handlers
        // Relay Slider Handle Button mouse events to this control		
        protected void OnSliderHandleButtonMouseMove(object sender, MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			// The handle reports coordinates relative to itself; mapping through screen
			// coordinates turns them into this control's client coordinates.
			Point temp = PointToClient(sliderHandleButton.PointToScreen(new Point(e.X, e.Y)));			
			MouseEventArgs mouseEvArgs = new MouseEventArgs(e.Button, e.Clicks, temp.X, temp.Y, e.Delta);
			OnMouseMove(mouseEvArgs);
		}
		protected void OnSliderHandleButtonMouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			// Adds the handle's offset within this control, giving the same client coordinates as
			// the move handler.
			OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + sliderHandleButton.Left, e.Y + sliderHandleButton.Top, e.Delta));
		}
		protected void OnSliderHandleButtonMouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			// Passed on unconverted; OnMouseUp's own logic reads only the button, so MouseUp
			// subscribers receive handle-relative coordinates.
			OnMouseUp(e);
		}
		
		//	Standard Windows Control events

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{			
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			// Focus goes to the handle so later arrow, page and wheel input reaches its message
			// handler.
			sliderHandleButton.Focus();
			
			// Only presses within the track's horizontal span start a drag; clicks on the tick,
			// range or readout columns are ignored.
			if (e.X <= backgroundImageRect.Right && e.X >= backgroundImageRect.Left)
			{				
				handleMoving = true;				
				// Centres the handle on the press and clamps it: with a 12 px handle, a press at y
				// 30 puts its top at 24, and a press at y 2 clamps to minSliderHandle.
				int newSliderPosY = e.Y-sliderHandleHeight/2;
				if (newSliderPosY < minSliderHandle) newSliderPosY = minSliderHandle;
				if (newSliderPosY > maxSliderHandle) newSliderPosY = maxSliderHandle;
				sliderHandleButton.Location = new Point(sliderHandleButton.Location.X, newSliderPosY);
				setCurrentValueFromSliderPos();				
				base.OnMouseDown(e);
				updateView();
			}
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			
			if (handleMoving)
			{
				// Centres on the handle's current height, and the value is recomputed on every
				// move, so ValueChanged can fire many times in one drag.
				int newSliderPosY = e.Y-sliderHandleButton.Height/2;
				if (newSliderPosY < minSliderHandle) newSliderPosY = minSliderHandle;
				if (newSliderPosY > maxSliderHandle) newSliderPosY = maxSliderHandle;
				lastSliderYPosition = sliderHandleButton.Location.Y;
				sliderHandleButton.Location = new Point(sliderHandleButton.Location.X, newSliderPosY);
				setCurrentValueFromSliderPos();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(e.Button != System.Windows.Forms.MouseButtons.Left) return;
			
			// updateView snaps the handle to the exact position of the whole-number value the
			// pixel-level drag produced.
			handleMoving = false;
			updateView();
			base.OnMouseUp (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{			
			// The buffer must match the new client size before the next paint; layout and handle
			// position follow because the travel range depends on the height.
			if (doubleBufferRenderingMode)
				refreshImageBuffer();

			CalculateLayout();
			setSliderPosFromCurrentValue(); 
			Invalidate(true);
			base.OnSizeChanged (e);
		}
		
		/// Our Custom Button Handlers
		// bigstep decrease
		protected void sliderHandleButton_Down(bool _bigStep)
		{
			// Page keys and the wheel pass true for BigStep, arrow keys step by 1; the setter
			// clamps, so stepping past either end stops at the limit.
			int r;
			if (_bigStep) r = bigStep; else r = 1;
			CurrentValue = CurrentValue-r;				
		}

		// bigstep increase
		protected void sliderHandleButton_Up(bool _bigStep)
		{
			int r;
			if (_bigStep) r = bigStep; else r = 1;			
			CurrentValue = CurrentValue+r;
		}
		#endregion
		#region Code		
		
		/// <summary>
		/// Splits the width in proportion: n sums the relative widths of the side areas shown, and
		/// the track takes SLIDER_REL_WIDTH. With all three shown and width 70, the divisor is 7,
		/// the ticks get 70/7 = 10, the range and value areas 2*70/7 = 20 each, and the track
		/// gets 70 - 50 = 20.
		/// </summary>
		private void CalculateLayout()
		{	
			int n = 0;
			n += (DisplayTicks ? TICKS_REL_WIDTH:0);
			n += (DisplayRange ? RANGE_REL_WIDTH:0);
			n += (DisplayCurrentValue ? CURRVALUE_REL_WIDTH:0);

			// With no side columns the track takes the whole client area.
			if (!DisplayCurrentValue && !DisplayRange && !DisplayTicks)
			{
				backgroundImageRect = ClientRectangle; 
			}
			else
			{
				// Integer division floors each column and the track, computed by subtraction,
				// takes the remainder: width 71 with all three shown gives 10, 20 and 20, leaving
				// 21 for the track.
				ticksRect.Width = TICKS_REL_WIDTH * Bounds.Width/(n+SLIDER_REL_WIDTH);
				ticksRect.Height = ClientRectangle.Height;
			
				ticksRangeRect.Width = RANGE_REL_WIDTH * Bounds.Width/(n+SLIDER_REL_WIDTH);
				ticksRangeRect.Height = ClientRectangle.Height;

				currentValueRect.Width = CURRVALUE_REL_WIDTH * Bounds.Width/(n+SLIDER_REL_WIDTH);
				currentValueRect.Height = ClientRectangle.Height;
		    
				// When forced, the readout is widened to MaxValue's measured text width; if the
				// control is narrower still, it is widened to that plus 10, which raises
				// OnSizeChanged and reruns this layout.
				if (displayCurrentValue && forceFontToFit && currentValueRect.Width < minCurrentValueRectWidthToFitFont)
				{
					currentValueRect.Width = minCurrentValueRectWidthToFitFont;
					if (Width < currentValueRect.Width)
						Width=currentValueRect.Width+10;
				}

                backgroundImageRect.Height = ClientRectangle.Height;
                backgroundImageRect.Width = ClientRectangle.Width - (displayTicks ? ticksRect.Width : 0) - (displayRange ? ticksRangeRect.Width : 0) - (displayCurrentValue ? currentValueRect.Width : 0);
			}
			
			backgroundImageRect.X = ClientRectangle.X;
			backgroundImageRect.Y = ClientRectangle.Y;
		
			
			// Left alignment at width 70 with all shown: range 0-20, ticks 20-30, track 30-50,
			// readout 50-70.
			if (align == TicksAlign.Left)
			{
				if (displayTicks)
				{
					ticksRect.X = 0;
					ticksRect.Y = ClientRectangle.Y;

					backgroundImageRect.X+= ticksRect.Width;
				}

				if (DisplayRange)
				{
					ticksRangeRect.X = 0;
					ticksRangeRect.Y = ClientRectangle.Y;
				
					ticksRect.X += ticksRangeRect.Width;

					backgroundImageRect.X += ticksRangeRect.Width;
				}

				if (displayCurrentValue)
				{
					currentValueRect.X = backgroundImageRect.Right;
					currentValueRect.Y = ClientRectangle.Y;
				}		
				
			}
			else if (align == TicksAlign.Right)
			{
				// Mirror of the left layout: readout first, then the track, with the ticks and
				// then the range labels placed after the track.
				if (displayCurrentValue)
				{
					currentValueRect.X = 0;
					currentValueRect.Y = ClientRectangle.Y;
					backgroundImageRect.X += currentValueRect.Width;
				}

				if (DisplayTicks)
				{
					ticksRect.X = backgroundImageRect.Right;
					ticksRect.Y = ClientRectangle.Y;						
				}

				if (DisplayRange)
				{
					ticksRangeRect.X = ticksRect.Right;
					ticksRangeRect.Y = ClientRectangle.Y;
				}
			}

			// Update slider position stuff	
			
			if (sliderHandleButton != null)
			{	
				// resize the slider button handle to fit new layout parameters
				sliderHandleButton.Width = (backgroundImageRect.Width - 2*sliderMarginHorz);
				// With the width just set, the handle spans the track minus sliderMarginHorz on
				// each side; its Y is kept and only X is realigned.
				sliderHandleButton.Height = sliderHandleHeight;
				sliderHandleButton.Location = new Point(backgroundImageRect.X + sliderMarginHorz, sliderHandleButton.Location.Y);
			}
			
			if (VolumeTrianglePoints != null)
			{
				// Top-left and top-right are inset by horVolMargin, then bottom-right follows; the
				// fourth point repeats the first.
				VolumeTrianglePoints[0].X = backgroundImageRect.X+horVolMargin;
				VolumeTrianglePoints[0].Y = backgroundImageRect.Y+vertVolMargin;
			
				VolumeTrianglePoints[1].X = backgroundImageRect.X+backgroundImageRect.Width-horVolMargin;
				VolumeTrianglePoints[1].Y = backgroundImageRect.Y+vertVolMargin;

				VolumeTrianglePoints[2].X = backgroundImageRect.X+backgroundImageRect.Width-horVolMargin;
				VolumeTrianglePoints[2].Y = backgroundImageRect.Y+backgroundImageRect.Height-vertVolMargin;

				VolumeTrianglePoints[3] = VolumeTrianglePoints[0];
			}

			// The handle's top may travel from vertVolMargin down to where its bottom meets the
			// lower margin: height 60, handle 12 and margin 0 give 0 to 48.
			minSliderHandle	= vertVolMargin;
			maxSliderHandle = backgroundImageRect.Height-vertVolMargin-sliderHandleHeight; // max sliderY position 
			sliderRange = maxSliderHandle - minSliderHandle;
		}	

		private void refreshImageBuffer()
		{ 
			// The old bitmap and Graphics are released before replacements are made at the current
			// client size; a zero-sized client area makes the Bitmap constructor throw.
			doubleBufferedGrfx.Dispose();
			doubleBufferedImage.Dispose();			
			// Create double buffering graphic
			doubleBufferedImage = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
			doubleBufferedGrfx = Graphics.FromImage(doubleBufferedImage);
		}

		protected override void OnFontChanged (EventArgs e)
		{
			// Measures MaxValue's text at the time of the font change; the width feeds
			// ForceFontToFit in CalculateLayout and is not remeasured when MaxValue changes.
			using (Graphics g = CreateGraphics())
				minCurrentValueRectWidthToFitFont =(int) g.MeasureString(max.ToString(), currentValueFont).Width;
			base.OnFontChanged (e);
		}

		private void InitializeComponent()
		{
			// 
			// VolumeTrackBar
			// 
			this.Name = "VolumeTrackBar";
			this.Size = new System.Drawing.Size(24, 64);
		}
		
		void setCurrentValueFromSliderPos()
		{				
			int oldValue = currentValue;

			// Maps the handle's top edge to a value, with the top meaning MaxValue: for 0..10 over
			// a travel of 48, Y 24 gives 10 - 5 = 5, and Y 29 gives 10 - (int)6.04 = 4.
			float percentY = ((float)sliderHandleButton.Location.Y)/((float)sliderRange);
			int range = MaxValue - MinValue;
			int v = (MinValue + range) - (int)(percentY*range);
		
			currentValue = v;
			
			// only fire the event if the value has changed and we are subscribed
			if (currentValue != oldValue && ValueChanged != null)
				ValueChanged(this, currentValue);
		}

		void setSliderPosFromCurrentValue()
		{
			int newButtonPos;
			int range = MaxValue - MinValue;
			// Inverse mapping: value 5 in 0..10 gives 0.5, placing the top at 48 - 24 = 24, and
			// the result is clamped to 0..maxSliderHandle.
			float percentY = ((float)(CurrentValue-MinValue))/((float)range);
						
			newButtonPos = maxSliderHandle - (int)(percentY*sliderRange);
			
			if (newButtonPos > maxSliderHandle)
				newButtonPos = maxSliderHandle;
			else if (newButtonPos < 0)
				newButtonPos = 0;
			
			if (sliderHandleButton != null)
			{
				sliderHandleButton.Location = new Point(sliderHandleButton.Location.X, newButtonPos);
			}

			// don't fire an event. this is just a view change, not a data change
		}					

		// update the view for any changes
		void updateView()
		{								
			// The handle is positioned before invalidating, so the repaint shows the track and the
			// handle for the same value.
			setSliderPosFromCurrentValue();
			Invalidate();
		}		
		#endregion
	}
}
