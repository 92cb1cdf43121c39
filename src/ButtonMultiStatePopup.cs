/*
 * A panel that shows one main button and, when expanded, a row of up to MAX_STATES selectable
 * popup buttons with text labels under a description strip; picking one makes it the current state
 * and copies its image onto the main button. initCode creates every popup button and the main
 * button, attaches one shared set of mouse handlers to all of them, and lays them out through
 * calculateLayout, which NumStates, ButtonSize and ItemWidth re-run. Depending on Behaviour, the
 * popup opens either after hovering over the main button (via showTimer) or on a right click. It
 * closes through hideTimer after the cursor leaves, on release of a popup button when
 * CloseOnPopupSelect is set, or on another right click. expand and shrink resize the panel itself
 * so that popup buttons placed outside the collapsed bounds come into view, and setState is the
 * one place that changes state and raises StateChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace OpenSaveLibrary
{
	/// <summary>
	/// Represents an expandable control, which can display color-schemes etc.
	/// </summary>
	public class ButtonMultiStatePopup : System.Windows.Forms.Panel
	{
		#region GUI Controls
		/// <summary>
		/// Signature shared by PopupClosed and StateChanged: sender is this control and state is
		/// the index of the selected popup button.
		/// </summary>
		public delegate void PopupEventHandler(System.Windows.Forms.Control sender, int state);
		/// <summary>
		/// Access point to the individual button controls in the popup window. This is needed to set the ButtonImage property of each control
		/// Only NumStates of them are being used.
		/// </summary>
		[Description("Access point to the individual button controls in the popup window. This is needed to set the ButtonImage property of each control")]
		public MultiStateButton[] Buttons { get { return buttons; } }

		/// <summary>
		/// Access point to set the texts for each button
		/// </summary>
		[Description("Access point to set the texts for each button")]
		public string[] ButtonTexts { get { return buttonTexts; } }


		/// <summary>
		/// Select how many states the button will have
		/// </summary>
		public int NumStates { 
			get { 
				return numStates; 
			} 
			// Clamps to 0..MAX_STATES (12 becomes 10, -1 becomes 0), shows the first numStates
			// popup buttons, hides the rest, then recomputes their positions.
			set { 
				numStates = value;
				if(numStates < 0) numStates = 0;
				else if(numStates > MAX_STATES) numStates = MAX_STATES;
				for(int i = 0; i<numStates; ++i) {
					buttons[i].Visible = true;	
				}
				// hide the unused buttons
				for(int i = numStates; i<MAX_STATES; ++i) {
					if(buttons[i] != null) buttons[i].Visible = false;
				}
				calculateLayout();
				this.Invalidate();
			} 
		}

		/// <summary>
		/// The buttons, text and layout arrays below are sized from this value when each instance
		/// is created, and NumStates clamps against it.
		/// </summary>
		public static int MAX_STATES = 10;

		/// <summary>
		/// Set the size of the buttons in this control, which will implicitly set the size of a closed control as well
		/// </summary>
		[Description("Set the size of the buttons in this control, which will implicitly set the size of a closed control as well")]
		public System.Drawing.Size ButtonSize { 
			get {
				return button.Size; 
			}
			// Gives the main button and every popup button the same size and records it in
			// buttonWidth/buttonHeight, then recomputes the layout because popup buttons are
			// centred by the main button's width.
			set {
				if(button!=null) button.Size = value;
				for(int i = 0; i<MAX_STATES; ++i) if(buttons[i] != null) buttons[i].Size = value;
				buttonHeight = value.Height;
				buttonWidth = value.Width;
				calculateLayout();
			}
		}

		MultiStateButton[] buttons = new MultiStateButton[MAX_STATES]; // The little buttons for the popup-window

		string[] buttonTexts = new string[MAX_STATES];

		/// <summary>
		/// One label area per state in panel coordinates, filled by calculateLayout and drawn into
		/// by OnPaint.
		/// </summary>
		Rectangle[] textLayoutRectangles = new Rectangle[MAX_STATES];


		int buttonWidth = 16;
		int buttonHeight = 16;
		/// <summary>
		/// Ratios of the font's auto-scale size to the 5x13 base, e.g. a width of 6 gives scaleX
		/// 1.2; they multiply item widths, label heights and expand steps.
		/// </summary>
		float scaleX = 1.0f;
		float scaleY = 1.0f;

		string descriptionText = "";

		int timerDelay = 200;

		int itemWidth = 50;
		bool allowToggle = true;
		bool closeOnPopupSelect = true;

		#endregion

		#region GUI Event Handling
		public event PopupEventHandler PopupClosed;

		public event PopupEventHandler StateChanged;
		#endregion

		#region Constructor
		public ButtonMultiStatePopup() : base()
		{
			initCode(buttonWidth,buttonHeight);
		}
		public ButtonMultiStatePopup(int _width, int _height) : base()
		{
			this.initCode(_width,_height);
		}
		#endregion

		#region Initialization
		void initCode(int _width, int _height)
		{
			// in case of custom scaling mode (eg. i have at least 120 dpi font size mode)
			scaleX = Form.GetAutoScaleSize(this.Font).Width/5.0f; // 5.0f is the default X AutoScaleSize in Framework
			scaleY = Form.GetAutoScaleSize(this.Font).Height/13.0f; // 13.0f is the default Y AutoScaleSize in Framework



			// All MAX_STATES popup buttons exist from the start whatever NumStates is, so
			// NumStates only has to switch their visibility.
			for(int i = 0; i<MAX_STATES; ++i) {
				buttons[i] = new MultiStateButton(this);
				buttons[i].FillWithImage = true;
			}
			state = 0;
			expanded = false;

			this.BackColor = Color.FromArgb(192,192,220); 

			// Both timers use timerDelay: showTimer delays expansion after hovering the main
			// button, hideTimer delays collapse after the cursor leaves.
			showTimer = new Timer();
			showTimer.Interval = timerDelay;
			showTimer.Tick += new EventHandler(showTimerTickListener);
			hideTimer = new Timer();
			hideTimer.Interval = timerDelay;
			hideTimer.Tick += new EventHandler(hideTimerTickListener);


			button = new MultiStateButton(this);
			button.FillWithImage = true;

			button.Location = new Point(0,0);

			buttonWidth = _width;
			buttonHeight = _height;

			this.Width = _width;
			this.Height = _height;
			button.Width = buttonWidth;
			button.Height = buttonHeight;

			button.BackColor = Color.FromKnownColor(KnownColor.Control);

			this.Controls.Add(button);

			// The same delegates go on the main button and on every popup button; the handlers
			// tell them apart by comparing sender with button.
			buttonMouseDownListener = new MouseEventHandler(buttonMouseDown);
			buttonMouseEnterListener = new EventHandler(buttonMouseEnter);
			buttonMouseLeaveListener = new EventHandler(buttonMouseLeave);
			buttonMouseUpListener = new MouseEventHandler(buttonMouseUp);
			button.MouseDown += buttonMouseDownListener;
			button.MouseEnter += buttonMouseEnterListener;
			button.MouseLeave += buttonMouseLeaveListener;


			// lets scale the button object
			button.Scale(scaleX,scaleY);
			

			// now, hook up the popup window buttons
			for(int i = 0; i<MAX_STATES; ++i) {
				buttons[i].MouseDown += buttonMouseDownListener;
				buttons[i].MouseUp += buttonMouseUpListener;
				buttons[i].MouseEnter += buttonMouseEnterListener;
				buttons[i].MouseLeave += buttonMouseLeaveListener;
			}

			textBrush = System.Drawing.Brushes.Black;
			textFont = this.Font;
			textFontBold = new Font(textFont,FontStyle.Bold);
			textFormatter = new StringFormat();
			textFormatter.Alignment = StringAlignment.Center;
			textFormatter.LineAlignment = StringAlignment.Center;
			borderPen = System.Drawing.Pens.Black;

			// The description strip starts at the main button's right edge on the top row;
			// OnSizeChanged later stretches it to the panel's right edge.
			descriptionTextRect = new System.Drawing.Rectangle(button.Right,0,0,(int)(20*scaleY));


			// numStates is still 0 here, so this only sizes the label areas and computes the
			// expand steps, with zero horizontal steps.
			calculateLayout();

			for(int i = 0; i < MAX_STATES; ++i) {
				this.Controls.Add(buttons[i]);
			}
		}
		#endregion

		#region GUI Event handlers
		/// <summary>
		/// Left click on the main button cycles to the next state when AllowToggle is set; left
		/// click on a visible popup button selects its index; right click on the main button opens
		/// or closes the popup only under OPEN_WITH_RIGHTMOUSE.
		/// </summary>
		protected void buttonMouseDown(object sender, MouseEventArgs mea)
		{
			if(mea.Button == System.Windows.Forms.MouseButtons.Left) {
				if(sender == button) {
					if(this.AllowToggle == false) {
						return;	
					} else {
						toggleState();
					}
				}
				else {
					for(int i = 0; i<numStates; ++i) {
						if(sender == buttons[i]) {
							setState(i);
							break;
						}
					}
					return;
				}
			}
			else if ( mea.Button == System.Windows.Forms.MouseButtons.Right && sender == button && currentBehaviour == Behaviours.OPEN_WITH_RIGHTMOUSE) {
				if(expanded) {
					shrink();
				}
				else {
					expand();
				}
				return;
			}
		}
		/// <summary>
		/// Only popup buttons reach this; the press already selected the state in buttonMouseDown,
		/// so the release just collapses the popup when CloseOnPopupSelect is true.
		/// </summary>
		protected void buttonMouseUp(object sender, MouseEventArgs mea)
		{
			if(sender != button && this.closeOnPopupSelect) shrink();
		}
		/// <summary>
		/// Hovering the collapsed main button in mouse-over mode arms showTimer; entering any
		/// button while expanded cancels a pending collapse. base.OnMouseEnter raises the panel's
		/// MouseEnter event without running the override below.
		/// </summary>
		protected void buttonMouseEnter(object sender, System.EventArgs e)
		{
			this.BringToFront();
			this.Parent.Invalidate();
			if(!expanded && sender==button) {
				if(currentBehaviour == Behaviours.OPEN_WITH_MOUSEOVER) {
					showTimer.Start();
				}
			}
			else if(expanded) {
				hideTimer.Stop();
			}
			base.OnMouseEnter(e);
		}

		/// <summary>
		/// Leaving any child cancels a pending expand and arms the collapse; reaching another child
		/// or the panel background within timerDelay stops hideTimer again, so moving across the
		/// open popup keeps it open.
		/// </summary>
		protected void buttonMouseLeave(object sender, System.EventArgs e)
		{
			if(showTimer.Enabled) showTimer.Stop();
			hideTimer.Start();
		}

		/// <summary>
		/// The bordered popup buttons lie outside the collapsed bounds, so they only show once
		/// expanded; while expanded the current state's label is bold, the description strip is
		/// filled and a separator runs under the main button row.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			
			// paint only enabled buttons
			for(int i = 0; i<numStates; ++i) {
				g.DrawRectangle(borderPen,buttons[i].Bounds);
			}
			if(expanded)
			{
				for(int i = 0; i<numStates; ++i) {
					if(state == i) {
						g.DrawString(buttonTexts[i],textFontBold,textBrush,textLayoutRectangles[i],textFormatter);
					}
					else {
						g.DrawString(buttonTexts[i],textFont,textBrush,textLayoutRectangles[i],textFormatter);
					}
				}
				g.FillRectangle(Brushes.GhostWhite,descriptionTextRect);
				g.DrawString(descriptionText,textFont,textBrush,descriptionTextRect,textFormatter);
				g.DrawLine(borderPen,0,button.Height,this.Width,button.Height); // separator line
			}

			base.OnPaint(e);
		}


		
		/// <summary>
		/// Keeps the description strip from the main button's right edge to the panel's right edge
		/// at the main button's height; the null check covers size changes raised before initCode
		/// creates button.
		/// </summary>
		protected override void OnSizeChanged(System.EventArgs e)
		{
			if(button!=null) descriptionTextRect.Size = new Size(this.Width-button.Width,button.Height);
			base.OnSizeChanged (e);
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			hideTimer.Stop();
			this.BringToFront();
			base.OnMouseEnter (e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			if(showTimer.Enabled) showTimer.Stop();
			hideTimer.Start();
			base.OnMouseLeave (e);
		}
		


		/// <summary>
		/// Each timer stops itself on its first tick, so it acts as a one-shot delay.
		/// </summary>
		protected void showTimerTickListener(object sender, System.EventArgs e)
		{
			showTimer.Stop();
			startExpand();
		}
		protected void hideTimerTickListener(object sender, System.EventArgs e)
		{
			hideTimer.Stop();
			startshrink();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Label i sits at x = (button.Width + i*itemWidth)*scaleX below the strip, with popup
		/// button i centred in that slot. At scale 1 with 16-pixel buttons, itemWidth 50 and a
		/// 20-pixel strip, item 1's label is at (66, 41) and its button at (83, 25);
		/// expandStepVertical becomes 16+30+20+10 = 76, and there is one horizontal step per state.
		/// </summary>
		private void calculateLayout()
		{
			for(int i = 0; i < MAX_STATES; ++i) {
				textLayoutRectangles[i].Size = new Size((int)(itemWidth*scaleX),(int)(30*scaleY));
			}
			for(int i = 0; i < numStates; ++i) {
				textLayoutRectangles[i].Location = new Point((int)((button.Width+i*itemWidth)*scaleX),(int)((descriptionTextRect.Height+5)*scaleY + button.Height));
				buttons[i].Location = new Point((int)(textLayoutRectangles[i].X + (itemWidth*scaleX - button.Width)/2.0f),descriptionTextRect.Height + 5);
			}
			expandStepVertical = (int)(buttons[0].Height + (int)(textLayoutRectangles[0].Height/scaleY) + descriptionTextRect.Height/scaleY + 10);
			expandStepHorizontal = this.itemWidth;
			numVerticalExpandSteps = 1;
			numHorizontalExpandSteps = numStates;
		}

		/// <summary>
		/// Wraps to 0 past the last state: with 3 states, 2 goes to 0, and with 0 states the result
		/// is also 0.
		/// </summary>
		private void toggleState()
		{
			int tmp = state+1;
			if(tmp >= numStates) tmp = 0;
			setState(tmp);
			this.Invalidate();
		}

		/// <summary>
		/// Resets the visible popup buttons to NORMAL before marking the chosen one CHECKED.
		/// StateChanged fires only when the index differs and before the field is updated, so
		/// handlers reading State still see the old value; _state indexes buttons directly, so it
		/// must be within 0..MAX_STATES-1.
		/// </summary>
		private void setState(int _state)
		{
			for(int i = 0; i < numStates; ++i) {
				buttons[i].CurrentState = MultiStateButton.states.NORMAL;
			}
			if(_state!=state) {
				if(StateChanged!=null)StateChanged(this,_state);
			}
			state = _state;
			buttons[state].CurrentState = MultiStateButton.states.CHECKED;
			button.ButtonImage = buttons[state].ButtonImage;
			button.Invalidate();
			this.Invalidate();
		}

		/// <summary>
		/// Adds one scaled itemWidth per state and, on the first step only, one scaled vertical
		/// step, then shifts the panel one pixel up and left, which shrink undoes. With 3 states at
		/// scale 1 and a 16x16 button, the width goes from 16 to 166 and the height from 16 to 92.
		/// </summary>
		private void expand()
		{
			this.BorderStyle = BorderStyle.FixedSingle;
			Rectangle bounds = this.Bounds;
			for(int i = 0; i < numHorizontalExpandSteps; ++i) {
				bounds.Width += (int)(expandStepHorizontal*scaleX);
				if(i < numVerticalExpandSteps) {
					bounds.Height += (int)(expandStepVertical*scaleY);
				}
				this.Bounds = bounds;
				this.Invalidate(true);
			}
			this.Width += numHorizontalExpandSteps;
			bounds.Location = new Point(bounds.Location.X-1,bounds.Location.Y-1);
			this.Bounds = bounds;
			this.Invalidate(true);
			expanded = true;
		}

		void startshrink()
		{
			shrink();
		}

		void startExpand()
		{
			expand();
		}

		/// <summary>
		/// Returns at once when not expanded; otherwise it reverses expand step by step,
		/// invalidating the parent over the uncovered right column and bottom band, measured in
		/// parent coordinates from Location. It then restores the location, drops the border,
		/// clears expanded and raises PopupClosed with the current state.
		/// </summary>
		private void shrink()
		{
			if(!expanded) return;
			Rectangle stemRightRect = new Rectangle(this.Location.X + this.Width - expandStepHorizontal, this.Location.Y,expandStepHorizontal,this.Height);
			Rectangle stemBottomRect = new Rectangle(this.Location.X, this.Location.Y + this.Height - expandStepVertical, this.Width, expandStepVertical);
			Rectangle bounds = this.Bounds;
			for(int i = numHorizontalExpandSteps-1; i >= 0; --i) {
				bounds.Width -= (int)(expandStepHorizontal*scaleX);
				if(i < numVerticalExpandSteps) {
					bounds.Height -= (int)(expandStepVertical*scaleY);
				}
				this.Bounds = bounds;
				this.Invalidate(true);
				if(this.Parent!=null)
				{
					this.Parent.Invalidate(stemRightRect,true);
					this.Parent.Invalidate(stemBottomRect,true);
				}
				// stemRightRect is the vacated right column, moving one unscaled step left per pass.
				// stemBottomRect is the bottom band, narrowing by the same step.
				stemRightRect.X -= expandStepHorizontal;
				stemBottomRect.Width -= expandStepHorizontal;
				if(i < numVerticalExpandSteps) {
					stemRightRect.Height -= expandStepVertical;
					stemBottomRect.Y -= expandStepVertical;
				}
			}
			this.Width -= numHorizontalExpandSteps;
			bounds.Location = new Point(bounds.Location.X+1,bounds.Location.Y+1);
			this.Bounds = bounds;
			this.Invalidate(true);
			expanded = false;
			this.BorderStyle = BorderStyle.None;
			if(PopupClosed!=null) PopupClosed(this,this.state);
		}

		/// <summary>
		/// Use this procedure to add ToolTip for custom control. Simply pass this reference to ToolTip object
		/// </summary>
		/// <returns>A reference to the button button inside this class</returns>
		public MultiStateButton getToolTipReference()
		{
			return button;
		}

		/// <summary>
		/// Scales the panel's location and size by dx and dy, then gives the main button and every
		/// popup button the new panel size instead of scaling each one.
		/// </summary>
		protected override void ScaleCore(float dx, float dy)
		{
			Size newSize = new Size();
			Point newLocation = new Point();
			newLocation.X = (int)(this.Location.X*dx);
			newLocation.Y = (int)(this.Location.Y*dy);
			newSize.Width = (int)(this.Width*dx);
			newSize.Height = (int)(this.Height*dy);
			this.Location = newLocation;
			this.Size = newSize;
			for(int i = 0; i<MAX_STATES; ++i) if(buttons[i] != null) buttons[i].Size = newSize;
			if(button!=null) button.Size = newSize;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Add a tooltip for this instead of ButtonMultiStatePopup instance itself
		/// </summary>
		[Description("add a tooltip for this instead of ButtonMultiStatePopup instance itself")]
		public MultiStateButton ToolTipControlReference { get { return button; } }


		/// <summary>
		/// This text will display topmost in the expanded window
		/// </summary>
		[Description("This text will display topmost in the expanded window")]
		public string DescriptionText { get { return descriptionText; } set { descriptionText = value;} }

		/// <summary>
		/// Set time-out for popup window show/hide behaviour
		/// </summary>
		[Description("Set time-out for popup window show/hide behaviour")]
		public int TimerDelay { get { return timerDelay; } set { 
									// Clamped to 100..5000 ms (50 becomes 100) and copied into
									// both timers once they exist.
									timerDelay = value; 
									if(timerDelay > 5000) timerDelay = 5000;
									else if(timerDelay<100) timerDelay = 100;
									if(showTimer!=null) showTimer.Interval = timerDelay;
									if(hideTimer!=null) hideTimer.Interval = timerDelay;
								} }

		/// <summary>
		/// Set the width of each item in the popup.
		/// </summary>
		[Description("Set the width of each item in the popup.")]
		public int ItemWidth { get { return itemWidth; } set { itemWidth = value; if(itemWidth<10) itemWidth = 10; calculateLayout(); } }


		/// <summary>
		/// Get the text associated with the currently selected item.
		/// </summary>
		public string getSelectedStateText { get { return buttonTexts[state]; } }

		/// <summary>
		/// Sits at (0,0) and mirrors the selected popup button's image; getToolTipReference and
		/// ToolTipControlReference return it.
		/// </summary>
		private MultiStateButton button; // The main button
		private int expandStepHorizontal;
		private int expandStepVertical;
		private int numHorizontalExpandSteps;
		private int numVerticalExpandSteps;
		/// <summary>
		/// True between expand and shrink; it decides whether labels are painted and whether a
		/// mouse-enter arms or cancels a timer.
		/// </summary>
		private bool expanded;
		private MouseEventHandler buttonMouseDownListener;
		private MouseEventHandler buttonMouseUpListener;
		
		private EventHandler buttonMouseEnterListener;
		private EventHandler buttonMouseLeaveListener;
		private Timer showTimer;
		private Timer hideTimer;

		private Rectangle descriptionTextRect;
		private StringFormat textFormatter;
		private Brush textBrush;
		private Pen borderPen;
		private Font textFont;
		private Font textFontBold;
		
		
		[Description("Select how many states the button will have")]
		private int numStates = 0;
		public bool AllowToggle { get { return this.allowToggle; } set { this.allowToggle = value; } }

		/// <summary>
		/// Choose whether the popup window closes when one of its items is selected
		/// </summary>
		public bool CloseOnPopupSelect { get { return this.closeOnPopupSelect; } set { closeOnPopupSelect = value; } }

		private Behaviours currentBehaviour = Behaviours.OPEN_WITH_MOUSEOVER; // default behaviour
		/// <summary>
		/// Select the behaviour of this controls popup window
		/// </summary>
		[Description("Select the behaviour of this controls popup window")]
		public Behaviours Behaviour { get { return currentBehaviour; } set { 
				// Switching to right-click mode stops both timers so that a pending hover expand
				// or collapse does not fire; the leave handlers still arm hideTimer afterwards.
				currentBehaviour = value; 
				if(currentBehaviour == Behaviours.OPEN_WITH_RIGHTMOUSE) {
					if(hideTimer!=null && showTimer!=null) {
						hideTimer.Stop();
						showTimer.Stop();	
					}
				}
			} }


		/// <summary>
		/// Index of the selected popup button; initCode starts it at 0.
		/// </summary>
		private int state; // The current state of this control
		public int State {
			get {
				return state; 
			} 
			set {
				// Goes through setState, so an assignment raises StateChanged and updates the main
				// button image.
				setState(value);
			}
		}
		#endregion
	}
}
