#define BLOCKING_RENDERING
#define NONBLOCKING_RENDERING

using System;
using System.Resources;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace OpenSaveLibrary
{
    public class Button3State : System.Windows.Forms.Panel
    {
        #region public enums
        public enum expandstyles 
		{
			FAST, NORMAL
		};
		public enum states 
		{
			NOCHANGE_STATE = -1, OFF_STATE = 0, ON_STATE = 1
		};
		public enum behaviour 
		{
			OPEN_WITH_MOUSEOVER, OPEN_WITH_RIGHTMOUSE
		};
        public enum PopupRenderingModes
        {
            Blocking,
            Nonblocking
        };
        #endregion
        #region private enum
        private enum AnimationModes
        {
            Shrinking, Expanding, Nothing
        }
        #endregion
        #region properties
        public expandstyles ExpandStyle
        {
            set { expandstyle = value; }
            get { return expandstyle; }
        }
        public behaviour Behaviour
        {
            set 
            {
                currentBehaviour = value;
                if (currentBehaviour == behaviour.OPEN_WITH_RIGHTMOUSE &&
                    hideTimer != null && showTimer != null)
                {
                    hideTimer.Stop();
                    showTimer.Stop();
                }
            }
            get { return currentBehaviour; }
        }
        public PopupRenderingModes PopupRenderingMode
        {
            set { popupRenderingMode = value; }
            get { return popupRenderingMode; }
        }
        public states State
        {
            set 
            {
                setState(value);
            }
            get { return state; }
        }
        public MultiStateButton ToolTipControlReference
        {
            get { return button; }
        }
        public Image OnImage
        {
            set 
            { 
                onImage = value;
                if (onButton != null)
                    onButton.ButtonImage = onImage; 
            }
            get { return onImage; }
        }
        public Image OffImage
        {
            set 
            {
                offImage = value;
                if (offButton != null)
                    offButton.ButtonImage = offImage; 
            }
            get { return offImage; }
        }
        public Image NoChangeImage
        {
            set 
            {
                noChangeImage = value;
                if (noChangeButton != null)
                    noChangeButton.ButtonImage = noChangeImage; 
            }
            get { return noChangeImage; }
        }
        
        [Description("Select the text to associate with buttons ON-state")]
        public string OnText
		{
			set
			{ 
				onText = value; 
			}
			get 
			{ 
				return onText; 
			}
		}
		[Description("Select the text to associate with buttons OFF-state")]
        public string OffText
		{
			set 
			{ 
				offText = value; 
			}
			get 
			{ 
				return offText; 
			}
		}
        [Description("Select the text to associate with buttons NOCHANGE-state")]
        public string NoChangeText
        {
            set
            {
                noChangeText = value;
            }
            get
            {
                return noChangeText;
            }
        }
        [Description("This text will display topmost in the expanded window")]
        public string DescriptionText
        {
            set 
            {   
                descriptionText = value; 
            }
            get
            {
                return descriptionText;
            }
        }
        [Description("Set time-out for popup window show/hide behaviour")]
        public int TimerDelay
        {
            set 
            {   
                timerDelay = value;
                if (timerDelay > 5000)
                    timerDelay = 5000;
                else if (timerDelay < 100)
                    timerDelay = 100;
                if (showTimer != null)
                    showTimer.Interval = timerDelay;
                if (hideTimer != null)
                    hideTimer.Interval = timerDelay;
            }
            get
            {
                return timerDelay;
            }
        }
        [Description("Set delay for each step in popup window animation")]
        public int AnimationTimerDelay
        {
            set 
            {
                if (value < 10)
                    animationTimerDelay = 10;
                else if (value > 100)
                    animationTimerDelay = 100;
                else
                    animationTimerDelay = value;
                if (animationTimer != null)
                {
                    animationTimer.Interval = animationTimerDelay;
                }
            }
            get
            {
                return animationTimerDelay;
            }
        }
        #endregion
        #region private vars
        private behaviour currentBehaviour;
        private AnimationModes currentAnimationMode = AnimationModes.Nothing;
        private PopupRenderingModes popupRenderingMode;
        private MultiStateButton button;
        private MultiStateButton onButton;
        private MultiStateButton offButton;
        private MultiStateButton noChangeButton;
        private string onText = "closed";
        private string offText = "open";
        private string noChangeText = "no change";
        private string descriptionText = "";
        private int timerDelay = 200;
        private int animationTimerDelay = 5;
        private Image onImage;
        private Image offImage;
        private Image noChangeImage;
        private expandstyles expandstyle = expandstyles.NORMAL;
        private states state = states.NOCHANGE_STATE;
        private bool expanded;
        private int buttonWidth = 16;
        private int buttonHeight = 16;
        private const int MARGIN = 25;
        private MouseEventHandler buttonMouseDownListener;
        private EventHandler buttonMouseEnterListener;
        private EventHandler buttonMouseLeaveListener;
        private Timer showTimer;
        private Timer hideTimer;
        private Timer animationTimer;
        private int animationStepCounter;
        private ResourceManager imageResource = new ResourceManager("OpenSaveLibrary.Button3StateImages",
            System.Reflection.Assembly.GetExecutingAssembly());
        private Rectangle onTextRect;
        private Rectangle offTextRect;
        private Rectangle noChangeTextRect;
        private Rectangle descriptionTextRect;
        private StringFormat textFormatter;
        private Brush textBrush;
        private Pen borderPen;
        private Font textFont;
        private Font textFontBold;
        #endregion
        #region Constructors & initialization
        /// <summary>
        /// public constructor
        /// </summary>
        public Button3State()
        {
            initCode(buttonWidth, buttonHeight);
        }
        public Button3State(int _width, int _height)
        {
            initCode(_width, _height);
        }
        private void initCode(int _width, int _height)
        {
            buttonWidth = _width;
            buttonHeight = _height;
            Width = _width;
            Height = _height;
            // Default state
            state = states.NOCHANGE_STATE;
            // default: popup is collapsed
            expanded = false;
            // default background color
            BackColor = System.Drawing.Color.FromArgb(192, 192, 220);
            // initialize timers used for mouseover show/hide behaviour of popup
            showTimer = new Timer();
            showTimer.Interval = timerDelay;
            showTimer.Tick += new EventHandler(showTimerTickListener);
            hideTimer = new Timer();
            hideTimer.Interval = timerDelay;
            hideTimer.Tick += new EventHandler(hideTimerTickListener);
            
            animationTimer = new Timer();
            animationTimer.Interval = animationTimerDelay;
            animationTimer.Tick += new EventHandler(animateOneStep);
            
            // create the main button and three state buttons
            // position buttons
            button = new MultiStateButton(this);
            noChangeButton = new MultiStateButton(this);
            onButton = new MultiStateButton(this);
            offButton = new MultiStateButton(this);

            button.Location = new Point(0, 0);
            button.Width = buttonWidth;
            button.Height = buttonHeight;
            button.BackColor = System.Drawing.Color.FromKnownColor(
                System.Drawing.KnownColor.Control);
            Controls.Add(button);            

            onButton.Location = new Point(50, 20);
            onButton.Width = buttonWidth;
            onButton.Height = buttonHeight;
            onButton.BackColor = System.Drawing.Color.FromKnownColor(
                System.Drawing.KnownColor.Control);
            onButton.Name = "onButton";
            Controls.Add(onButton);

            offButton.Location = new Point(110, 20);
            offButton.Width = buttonWidth;
            offButton.Height = buttonHeight;
            offButton.BackColor = System.Drawing.Color.FromKnownColor(
                System.Drawing.KnownColor.Control);
            offButton.Name = "offButton";
            Controls.Add(offButton);
            
            noChangeButton.Location = new Point(170, 20);
            noChangeButton.Width = buttonWidth;
            noChangeButton.Height = buttonHeight;
            noChangeButton.BackColor = System.Drawing.Color.FromKnownColor(
                System.Drawing.KnownColor.Control);
            noChangeButton.Name = "noChangeButton";
            Controls.Add(noChangeButton);

            // default button images
            OnImage = (Image) imageResource.GetObject("ClosedButtonImage");
            OffImage = (Image) imageResource.GetObject("OpenButtonImage");
            
            // add listener to each button
            buttonMouseDownListener = new MouseEventHandler(buttonMouseDown);
            button.MouseDown += buttonMouseDownListener;
            onButton.MouseDown += buttonMouseDownListener;
            offButton.MouseDown += buttonMouseDownListener;
            noChangeButton.MouseDown += buttonMouseDownListener;
            buttonMouseEnterListener = new EventHandler(buttonMouseEnter);
            button.MouseEnter += buttonMouseEnterListener;
            onButton.MouseEnter += buttonMouseEnterListener;
            offButton.MouseEnter += buttonMouseEnterListener;
            noChangeButton.MouseEnter += buttonMouseEnterListener;
            buttonMouseLeaveListener = new EventHandler(buttonMouseLeave);
            button.MouseLeave += buttonMouseLeaveListener;
            onButton.MouseLeave += buttonMouseLeaveListener;
            offButton.MouseLeave += buttonMouseLeaveListener;
            noChangeButton.MouseLeave += buttonMouseLeaveListener;

            textBrush = Brushes.Black;
            textFont = Font;
            textFontBold = new Font(textFont, FontStyle.Bold);
            textFormatter = new StringFormat();
            textFormatter.Alignment = StringAlignment.Center;
            textFormatter.LineAlignment = StringAlignment.Center;
            borderPen = Pens.Black;
            // calculate text positions
            onTextRect = new Rectangle(onButton.Location.X - MARGIN, 2 * buttonHeight,
                2 * MARGIN + onButton.Width, 30);
            offTextRect = new Rectangle(offButton.Location.X - MARGIN, 2 * buttonHeight,
                2 * MARGIN + offButton.Width, 30);
            noChangeTextRect = new Rectangle(noChangeButton.Location.X - MARGIN, 2 * buttonHeight,
                2 * MARGIN + noChangeButton.Width, 30);
            descriptionTextRect = new Rectangle(button.Right, 0, 0, 20);

            // set initial state of multibutton
            setState(states.NOCHANGE_STATE);
        }
        #endregion
        #region core behaviour
        private void toggleState()
        {
            switch (state)
            {
                case states.NOCHANGE_STATE:
                    state = states.ON_STATE;
                    setState(state);
                    break;
                case states.OFF_STATE:
                    state = states.NOCHANGE_STATE;
                    setState(state);
                    break;
                case states.ON_STATE:
                    state = states.OFF_STATE;
                    setState(state);
                    break;
            }
            Invalidate();
        }

        private void setState(states _state)
        {
            state = _state;
            switch (_state)
            {
                case states.NOCHANGE_STATE:
                    button.ButtonImage = noChangeImage;
                    noChangeButton.CurrentState = MultiStateButton.states.CHECKED;
                    onButton.CurrentState = MultiStateButton.states.NORMAL;
                    offButton.CurrentState = MultiStateButton.states.NORMAL;
                    break;
                case states.ON_STATE:
                    button.ButtonImage = onImage;
                    noChangeButton.CurrentState = MultiStateButton.states.NORMAL;
                    onButton.CurrentState = MultiStateButton.states.CHECKED;
                    offButton.CurrentState = MultiStateButton.states.NORMAL;
                    break;
                case states.OFF_STATE:
                    button.ButtonImage = offImage;
                    noChangeButton.CurrentState = MultiStateButton.states.NORMAL;
                    onButton.CurrentState = MultiStateButton.states.NORMAL;
                    offButton.CurrentState = MultiStateButton.states.CHECKED;
                    break;
            }
            button.Invalidate();
            Invalidate();
        }
        #endregion
        #region event listening & handling
        public void CallOnMouseHover(EventArgs e)
        {
            OnMouseHover(e);
        }
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
        }
        protected void buttonMouseDown(object sender, MouseEventArgs mea)
        {
            // check toggling of clicked button when using left mouse button
            if (mea.Button == MouseButtons.Left)
            {
                if (sender == button)
                {
                    toggleState();
                }
                else if (sender == noChangeButton)
                {
                    state = states.NOCHANGE_STATE;
                    setState(state);
                }
                else if (sender == onButton)
                {
                    state = states.ON_STATE;
                    setState(state);
                }
                else if (sender == offButton)
                {
                    state = states.OFF_STATE;
                    setState(state);
                }                
            }
            // expand/shrink toggle button when pressed using right mouse button and
            // behaviour is OPEN_WITH_RIGHTMOUSE
            else if (mea.Button == MouseButtons.Right)
            {
                if (sender == button && 
                    currentBehaviour == behaviour.OPEN_WITH_RIGHTMOUSE)
                {
                    if (popupRenderingMode == PopupRenderingModes.Nonblocking)
                    {
                        if (expanded)
                        {
                            startshrink();
                        }
                        else
                        {
                            if (!expanded &&
                                currentAnimationMode == AnimationModes.Expanding)
                            {
                                startshrink();
                            }
                            else
                            {
                                startExpand();
                            }
                        }
                    }
                    else
                    {
                        if (expanded)
                        {
                            shrink();
                        }
                        else
                        {
                            expand();
                        }
                    }
                }
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // draw button descriptions, the selected state's text in bold
			if (expanded)
			{
				if (state == states.ON_STATE)
					e.Graphics.DrawString(onText, textFontBold, textBrush,
						onTextRect, textFormatter);
				else
					e.Graphics.DrawString(onText, textFont, textBrush,
						onTextRect, textFormatter);
				if (state == states.OFF_STATE)
					e.Graphics.DrawString(offText, textFontBold, textBrush,
						offTextRect, textFormatter);
				else
					e.Graphics.DrawString(offText, textFont, textBrush,
						offTextRect, textFormatter);
				if (state == states.NOCHANGE_STATE)
					e.Graphics.DrawString(noChangeText, textFontBold, textBrush,
						noChangeTextRect, textFormatter);
				else
					e.Graphics.DrawString(noChangeText, textFont, textBrush,
						noChangeTextRect, textFormatter);
				// draw borders around buttons
				e.Graphics.DrawRectangle(borderPen, onButton.Bounds);
				e.Graphics.DrawRectangle(borderPen, offButton.Bounds);
				e.Graphics.DrawRectangle(borderPen, noChangeButton.Bounds);        
      
				// draw description text
				e.Graphics.DrawString(descriptionText, textFont, textBrush,
					descriptionTextRect, textFormatter);
				// draw line under first button
				e.Graphics.DrawLine(borderPen, 0, button.Height, Width, button.Height);
			}
            base.OnPaint(e);
        }
        protected override void OnSizeChanged(EventArgs e)
        {            
            if (button != null)
                descriptionTextRect.Size = new Size(this.Width - button.Width,
                    button.Height);
            base.OnSizeChanged(e);
        }
        protected void buttonMouseEnter(object sender, EventArgs e)
        {
            // bring control to front and refresh parent
            BringToFront();
            Parent.Invalidate();     
            // check whether popup window shall be shown
            bool open = expanded || currentAnimationMode == AnimationModes.Expanding;
            if (!open && sender == button)
            {
                if (currentBehaviour == behaviour.OPEN_WITH_MOUSEOVER)
                    showTimer.Start();
            }
            else if (open)
            {
                hideTimer.Stop();
            }
            base.OnMouseEnter(e);            
        }
        protected void buttonMouseLeave(object sender, EventArgs e)
        {            
            if (showTimer.Enabled)
            {
                showTimer.Stop();
            }
            hideTimer.Start();
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            hideTimer.Stop();
            BringToFront();
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            if (showTimer.Enabled)
            {
                showTimer.Stop();
            }
            hideTimer.Start();
            base.OnMouseLeave(e);
        }
        protected void showTimerTickListener(object sender, EventArgs e)
        {
            showTimer.Stop();
            startExpand();
        }
        protected void hideTimerTickListener(object sender, EventArgs e)
        {
            hideTimer.Stop();
            startshrink();
        }
        #endregion
        #region popup animation
        private void expand()
        {
            int numHorizontalExpandSteps = 25;
            int expandStepHorizontal = 8;
            int expandStepVertical = 4;
            int numVerticalExpandSteps = 12;
            if(expandstyle == expandstyles.FAST)
            {
                numHorizontalExpandSteps = 8;
                expandStepHorizontal = 25;
                expandStepVertical = 12;
                numVerticalExpandSteps = 4;
            }
            BorderStyle = BorderStyle.FixedSingle;
            Rectangle bounds = this.Bounds;
            for (int i = 0; i < numHorizontalExpandSteps; i++)
            {
                bounds.Width += expandStepHorizontal;
                if (i < numVerticalExpandSteps)
                    bounds.Height += expandStepVertical;
                Bounds = bounds;
                Invalidate(true);
                System.Threading.Thread.Sleep(2);
            }
            expanded = true;
            Focus();
        }

        private void startshrink()
        {
#if(NONBLOCKING_RENDERING)
            if (popupRenderingMode == PopupRenderingModes.Nonblocking)
            {
                // return immediately if part is already collapsed
                if (!expanded && currentAnimationMode != AnimationModes.Expanding)
                    return;
                currentAnimationMode = AnimationModes.Shrinking;
                animationTimer.Start();
            }
            else
            {
#endif
                shrink();
#if(NONBLOCKING_RENDERING)
            }
#endif
        }
        private void startExpand()
        {
#if(NONBLOCKING_RENDERING)
            if (popupRenderingMode == PopupRenderingModes.Nonblocking)
            {
                currentAnimationMode = AnimationModes.Expanding;
                animationTimer.Start();
            }
            else
            {
#endif
                expand();
#if(NONBLOCKING_RENDERING)
            }
#endif
        }

        private void animateOneStep(object sender, EventArgs e)
		{
            // Shrinking
            if (currentAnimationMode == AnimationModes.Shrinking)
            {
                expanded = false;
                Rectangle stemRightRect = new Rectangle(Location.X + Width - 8, Location.Y, 8, Height);
                Rectangle stemBottomRect = new Rectangle(Location.X, Location.Y + this.Height - 4, Width, 4);
                Rectangle bounds = Bounds;
                bounds.Width -= 8;
                if(animationStepCounter <= 12)
                    bounds.Height -= 4;
                animationStepCounter--;
                if(animationStepCounter == 0)
                {
                    animationTimer.Stop();
                    currentAnimationMode = AnimationModes.Nothing;
                    BorderStyle = BorderStyle.None;
                }
                Bounds = bounds;
                Invalidate(true);
                Parent.Invalidate(stemRightRect, true);
                Parent.Invalidate(stemBottomRect, true);
                stemRightRect.X -= 8;
                stemBottomRect.Width -= 8;
                if (animationStepCounter < 12)
                {
                    stemRightRect.Height -= 4;
                    stemBottomRect.Y -= 4;
                }
            }
            // Expanding
            else if (currentAnimationMode == AnimationModes.Expanding)
            {
                BorderStyle = BorderStyle.FixedSingle;
                Rectangle bounds = Bounds;
                bounds.Width += 8;
                if (animationStepCounter < 12)
                    bounds.Height += 4;
                Bounds = bounds;
                Invalidate(true);
                animationStepCounter++;
                if(animationStepCounter == 25)
                {
                    expanded = true;
                    animationTimer.Stop();
                    currentAnimationMode = AnimationModes.Nothing;
                    Focus();
                }
            }
        }

        private void shrink()
        {
            // return immediately if part is already collapsed
            if (!expanded)
                return;
            int numHorizontalExpandSteps = 25;
            int expandStepHorizontal = 8;
            int expandStepVertical = 4;
            int numVerticalExpandSteps = 12;
            if (expandstyle == expandstyles.FAST)
            {
                numHorizontalExpandSteps = 8;
                expandStepHorizontal = 25;
                expandStepVertical = 12;
                numVerticalExpandSteps = 4;
            }
            Rectangle stemRightRect = new Rectangle(Location.X + Width - expandStepHorizontal, 
                Location.Y, expandStepHorizontal, Height);
            Rectangle stemBottomRect = new Rectangle(Location.X, 
                Location.Y + Height - expandStepVertical, Width, expandStepVertical);

            Rectangle bounds = Bounds;
            for (int i = numHorizontalExpandSteps - 1; i >= 0; i--)
            {
                bounds.Width -= expandStepHorizontal;
                if(i < numVerticalExpandSteps)
                    bounds.Height -= expandStepVertical;
                Bounds = bounds;
                Invalidate(true);
                Parent.Invalidate(stemRightRect, true);
                Parent.Invalidate(stemBottomRect, true);
                stemRightRect.X -= expandStepHorizontal;
                stemBottomRect.Width -= expandStepHorizontal;
                if (i < numVerticalExpandSteps)
                {
                    stemRightRect.Height -= expandStepVertical;
                    stemBottomRect.Y -= expandStepVertical;
                }
                System.Threading.Thread.Sleep(2);
            }
            expanded = false;
            BorderStyle = BorderStyle.None;
        }
        #endregion
        #region keyboard control
        protected override bool IsInputKey(Keys keyData)
        {
            // the expanded popup handles these keys itself in OnKeyDown
            if (expanded && (keyData == Keys.Right || keyData == Keys.Left || keyData == Keys.Return))
                return true;
            return base.IsInputKey(keyData);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // check, if part is already collapsed
            if (!expanded)
                return;
            switch (e.KeyCode)
            {
                case Keys.Right:
                    if (state == states.NOCHANGE_STATE)
                        state = states.ON_STATE;
                    else if (state == states.ON_STATE)
                        state = states.OFF_STATE;
                    else
                        state = states.NOCHANGE_STATE;
                    setState(state);
                    break;

                case Keys.Left:
                    if (state == states.ON_STATE)
                        state = states.NOCHANGE_STATE;
                    else if (state == states.NOCHANGE_STATE)
                        state = states.OFF_STATE;
                    else
                        state = states.ON_STATE;
                    setState(state);
                    break;

                case Keys.Space:
                    toggleState();
                    break;

                case Keys.Return:
                    startshrink();
                    break;

                default:
                    break;
            }
            base.OnKeyDown(e);
        }
        #endregion
        #region convenience
        public MultiStateButton getToolTipReference()
        {
            return button;
        }
        #endregion
    }
}
