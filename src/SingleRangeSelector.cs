/*
 * Implements a Windows Forms control for picking a sub-range between Min and Max with two
 * draggable limit bands, while keeping the selection out of blocked ranges. Values drive
 * everything: a change is clamped by getNewValue, or in the other paths by their own checks,
 * against Min, Max, the other band and disallowedRanges; getPosFromValue then turns it into the
 * band's pixel X inside rangeRect, and a repaint follows. Mouse input arrives either on the
 * control or on a band, whose move events are converted into control coordinates and fed to the
 * same OnMouseMove. The fields draggedBand and isMovingArea decide whether one band or the whole
 * selection moves. The constructor needs InitializeComponent, then calculateLayout, then the
 * bands, then setupInitialState, in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace OpenSaveLibrary
{
	/// <summary>
	/// This is a custom control which accepts a min, max, step and shows the 
	/// user the range within which they might fine tune their value.
	/// The actual control can be operated in both discrete or continous mode
	/// both depending upon passed step parameter.
	/// </summary>
	public class SingleRangeSelector : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Pixel gap between the bottom of the min/max text boxes and the top of rangeRect.
        /// </summary>
        private int vertical_padding = 5;
        /// <summary>
        /// Extra pixels on each side of a band within which a click or hover still counts as
        /// hitting that band.
        /// </summary>
        private int tolerance = 2;
        /// <summary>
        /// Added to the width of each strip that InvalidateOnMove repaints, so the band's own
        /// pixels are redrawn too.
        /// </summary>
        private int bandWidth = 2;
        private System.Windows.Forms.Label valueLabel;
        private System.Windows.Forms.TextBox maxTextBox;
        private System.Windows.Forms.TextBox minTextBox;
        private string unitString = string.Empty;
        private string title = string.Empty;
        private System.ComponentModel.Container components;
        private LimitBand left, right;			// draggable limit bands
        /// <summary>
        /// Holds left then right, in that order; OnPaint reads limits[0] and limits[1] as the left
        /// and right band.
        /// </summary>
        private System.Collections.ArrayList limits;
        /// <summary>
        /// Holds DecimalPair entries put in order by setInvalidAreas; getNewValue, OnMouseMove and
        /// setInvalidAreas treat entry 0 as the lowest range and the last entry as the highest.
        /// </summary>
        private System.Collections.ArrayList disallowedRanges;
        /// <summary>
        /// With step below, these defaults give a 0..5 range in 0.5 steps until the caller sets
        /// other bounds.
        /// </summary>
        private decimal maxValue = 5;
        private decimal step = 0.5m;
        private System.Drawing.Rectangle rangeRect;		// Total band.
        private Font ValueDisplayFont;
        private Font BgTitleFont;
        private Color leftcolor = Color.OldLace;
        private Color rightcolor = Color.OldLace;

        /// <summary>
        /// Pixel X of the moving band before its latest move, so InvalidateOnMove can repaint the
        /// strip from the old position to the new one; updated after each move.
        /// </summary>
        private int lastBandPos = 0;
        /// <summary>
        /// Band being dragged, or null; set on mouse down over a band and cleared on mouse up.
        /// </summary>
        private LimitBand draggedBand = null;
        /// <summary>
        /// True while the shaded area between the bands is dragged; OnMouseMove checks it before
        /// draggedBand.
        /// </summary>
        private bool isMovingArea = false;
        /// <summary>
        /// Picks the gold rather than the black border pen in OnPaint.
        /// </summary>
        private bool highlight = false;

        /// <summary>
        /// Snapshot taken at mouse down when the whole selection is dragged: cursor X and both band
        /// positions. Each move is computed from this snapshot, not from the previous move.
        /// </summary>
        private int x_startmove, low_x_startmove, high_x_startmove;
        /// <summary>
        /// Width of the selection in value units, kept constant while the area moves if the free
        /// gap is wide enough.
        /// </summary>
        private decimal diff_val_startmove;

        /// <summary>
        /// The background will be filled with this color.
        /// </summary>
        [Category("Presentation")]
        [Description("The string description of the unit the value is displayed in")]
        public Color LeftColor
        {
            get { return leftcolor; }
            // Repaints because OnPaint uses this color as the start of the background gradient.
            set { leftcolor = value; Invalidate(); }
        }

        /// <summary>
        /// The background will be filled with this color.
        /// </summary>
        [Category("Presentation")]
        [Description("The string description of the unit the value is displayed in")]
        public Color RightColor
        {
            get { return rightcolor; }
            set { rightcolor = value; Invalidate(); }
        }

        /// <summary>
        /// Unit string to use for display.
        /// </summary>
        [Category("Presentation")]
        [Description("The string description of the unit the value is displayed in")]
        public string Unit
        {
            // Appended after the number in the value label; setting it does not repaint, so it
            // shows at the next label update.
            get { return unitString; }
            set { unitString = value; }
        }

        decimal minValue = 0;
        /// <summary>
        /// Minimum value for which the slider will extend.
        /// </summary>
        [Category("Presentation")]
        [Description("Minimum value")]
        public decimal Min
        {
            get { return minValue; }
            set 
            { 
                // Clamped to the range 0..maxValue, e.g. Min = 7 while Max is 5 gives 5. Bands
                // keep their values; setupInitialState or LowBound/HighBound reposition them.
                if (value < 0)minValue = 0;
                else if(value > maxValue) minValue = maxValue;
                else minValue = value;
                minTextBox.Text = minValue.ToString();
            }
        }

        /// <summary>
        /// Maximum value for which the slider will extend.
        /// </summary>
        [Category("Presentation")]
        [Description("Maximum value")]
        public decimal Max
        {
            get { return maxValue; }
            set 
            { 
                // Clamped to at least minValue and 0. To raise both bounds above the current Max,
                // set Max first; otherwise Min is cut to the old Max.
                if(value < 0) maxValue = 0;
                else if(value < minValue) maxValue = minValue;
                else maxValue = value;
                maxTextBox.Text = maxValue.ToString();
            }
        }

        /// <summary>
        /// Increment step value applicable on slider. If set to 0.1, then only
        /// increments of 0.1 on value will be permitted. Values at or below 0.1
        /// are raised to 0.1.
        /// </summary>
        [Category("Presentation")]
        [Description("The step to use for this control. The control can only take on positions on these steps (discrete values)")]
        public decimal Step
        {
            get { return step; }
            // Kept at no less than 0.1, and a value above 0.1 is capped at Max - Min. It is not
            // rechecked when Min or Max change later.
            set 
            { 
                if(value <= 0.1m)step = 0.1m; // dirty, but unfortunately necessary to deal with the missing zero divisor exception
                else if(value > maxValue - minValue) step = (maxValue - minValue);
                else step = value;
            }
        }

        /// <summary>
        /// Title to be shown on slider area
        /// </summary>
        [Category("Presentation")]
        [Description("The text displayed at top")]
        public string Title
        {
            get { return title; }
            set 
            {
                // The title font is recomputed so the new text fits inside rangeRect, then the
                // control is repainted.
                title = value;
                calculateBgFont();
                Invalidate();
            }
        }

        private bool _overlap = false;
        /// <summary>
        /// If true then limit bands overlap into each other
        /// be very very careful about setting this TRUE 
        /// </summary>
        [Category("Behaviour")]
        [Description("Set to true to allow limits to move over one another. Do not set this parameter at runtime.")]
        public bool OverLap
        {
            get { return _overlap; }
            set { _overlap = value; }
        }

        /// <summary>
        /// Get the value the lower slider of range is
        /// set to
        /// </summary>
        [Description("Get the value the lower slider of range is set to")]
        public decimal LowBound
        {
            get { return left.Value; }
            set 
            { 
                // The requested value passes through getNewValue, so it cannot come within one
                // step of the right band or go past a blocked range; the position is then derived
                // from the clamped value.
                left.Value = getNewValue( left, value );
                left.X = getPosFromValue( left.Value );
                Invalidate();
            }
        }

        /// <summary>
        /// Get the value the higher (rightmost) slider
        /// of range is set to
        /// </summary>
        [Description("Get the value the higher (rightmost) slider of range is set to")]
        public decimal HighBound
        {
            get { return right.Value; }
            set 
            { 
                // Clamped the same way as LowBound, relative to the left band's value and the
                // blocked ranges.
                right.Value = getNewValue( right, value );
                right.X = getPosFromValue( right.Value );
                Invalidate();
            }
        }

        /// <summary>
        /// InitializeComponent must come first because calculateLayout reads the text boxes and
        /// label it creates.
        /// </summary>
        public SingleRangeSelector()
        {
            InitializeComponent();

            limits = new System.Collections.ArrayList();
            disallowedRanges = new System.Collections.ArrayList();

            // Use delegates to reduce coupling.
            BandMouseDownHandler = new MouseEventHandler(this.OnBandMouseDown);
            BandMouseUpHandler = new MouseEventHandler(this.OnBandMouseUp);
            BandMouseMoveHandler = new MouseEventHandler(this.OnBandMouseMove);
            BandLeftHandler = new LimitBand.LeftDelegate(this.OnBandLeft);
            BandRightHandler = new LimitBand.RightDelegate(this.OnBandRight);

            // Both fonts use the control's font family; BgTitleFont is replaced by calculateBgFont
            // once a title is set.
            ValueDisplayFont = new Font(Font.FontFamily.Name, 10, FontStyle.Bold);
            BgTitleFont = new Font(ValueDisplayFont, ValueDisplayFont.Style);

            // Runs before the bands exist, so its band-height step is skipped here;
            // setupInitialState sizes the bands instead.
            calculateLayout();

            left = new LimitBand();
            right = new LimitBand();
            this.Controls.Add(left);
            this.Controls.Add(right);
            limits.Add(left);
            limits.Add(right);
        
            left.MouseDown += BandMouseDownHandler;
            right.MouseDown += BandMouseDownHandler;
            left.MouseUp += BandMouseUpHandler;
            right.MouseUp += BandMouseUpHandler;
            left.MouseMove += BandMouseMoveHandler;
            right.MouseMove += BandMouseMoveHandler;
            // Both bands share each handler; the sender argument tells the handlers which band
            // fired.
            left.Left += BandLeftHandler;
            right.Left += BandLeftHandler;
            left.Right += BandRightHandler;
            right.Right += BandRightHandler;

            setupInitialState();
        }

        /// <summary>
        /// Setup initial state of the control. <see cref="Min"/> and <see cref="Max"/> values
        /// must be set prior to calling this function.
        /// </summary>
        public void setupInitialState()
        {
            // initial setup.
            left.Value = this.Min;
            // Values are assigned directly from Min and Max rather than through getNewValue, and
            // each band is placed at the top of rangeRect with its full height.
            left.X = getPosFromValue(this.Min);
            left.Location = new Point(left.X, rangeRect.Top);
            left.Height = rangeRect.Height;

            right.Value = this.Max;
            right.X = getPosFromValue(right.Value);
            right.Location = new Point(right.X, rangeRect.Top);
            right.Height = rangeRect.Height;
        }

        /// <summary>
        /// Creates the value label and the two borderless text boxes at fixed positions in a 448 by
        /// 112 control. The max box is anchored top-right and the label to the bottom, so their
        /// positions follow resizing; calculateLayout reads those positions.
        /// </summary>
        private void InitializeComponent()
        {
            this.valueLabel = new System.Windows.Forms.Label();
            this.maxTextBox = new System.Windows.Forms.TextBox();
            this.minTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // valueLabel
            // 
            this.valueLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.valueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.valueLabel.Location = new System.Drawing.Point(144, 98);
            this.valueLabel.Name = "valueLabel";
            this.valueLabel.Size = new System.Drawing.Size(64, 16);
            this.valueLabel.TabIndex = 7;
            this.valueLabel.Text = "value";
            this.valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // maxTextBox
            // 
            this.maxTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.maxTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.maxTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.maxTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maxTextBox.Location = new System.Drawing.Point(392, 16);
            this.maxTextBox.Name = "maxTextBox";
            this.maxTextBox.Size = new System.Drawing.Size(56, 15);
            this.maxTextBox.TabIndex = 5;
            this.maxTextBox.Text = "MAX";
            this.maxTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // minTextBox
            // 
            this.minTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.minTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.minTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.minTextBox.Location = new System.Drawing.Point(0, 16);
            this.minTextBox.Name = "minTextBox";
            this.minTextBox.Size = new System.Drawing.Size(56, 15);
            this.minTextBox.TabIndex = 4;
            this.minTextBox.Text = "MIN";
            this.minTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // SingleRangeSelector
            // 
            this.Controls.Add(this.valueLabel);
            this.Controls.Add(this.maxTextBox);
            this.Controls.Add(this.minTextBox);
            this.Name = "SingleRangeSelector";
            this.Size = new System.Drawing.Size(448, 112);
            this.ResumeLayout(false);

        }

        // Makes a class' private data available to the user,
        // allowing him to indicate ranges which should be disabled.
        public void setInvalidAreas(DecimalPair[] invalidRanges)
        {
            // A null argument keeps the current ranges. An empty array clears them and returns at
            // the count check without repainting.
            if (invalidRanges == null)
                return;

            disallowedRanges.Clear();

            foreach (DecimalPair dp in invalidRanges)
            {
                disallowedRanges.Add(dp);
            }

            // Sort the ranges.
            disallowedRanges.Sort();

            int c = disallowedRanges.Count;

            if (c == 0)
                return;

            decimal first = ((DecimalPair)disallowedRanges[0]).first;
            decimal last = ((DecimalPair)disallowedRanges[c - 1]).second;

            // Conforms input to max min (next two if blocks).
            if (first < Min)
                Min = first;
            if (last > Max)
                Max = last;

            // The selection is placed in the first free gap: either before the first blocked
            // range, or between the first pair of ranges that do not touch, or after the last
            // range. Each of these branches repaints before it returns.
            if (first > Min)
            {
                left.Value = Min;
                right.Value = first;
                left.X = getPosFromValue(left.Value);
                right.X = getPosFromValue(right.Value);
                this.Invalidate();
                return;
            }

            // Looks for the first gap between neighbouring ranges. Example: Min 0, Max 10, ranges
            // (0,2), (2,4), (6,10): i=0 gives 2 and 2, no gap; i=1 gives 4 and 6, so the bands go
            // to 4 and 6.
            for (int i = 0; i < c - 1; i++)
            {
                decimal first_x = ((DecimalPair)disallowedRanges[i]).second;
                decimal second_x = ((DecimalPair)disallowedRanges[i + 1]).first;

                if (second_x > first_x)
                {
                    left.Value = first_x;
                    right.Value = second_x;
                    left.X = getPosFromValue(left.Value);
                    right.X = getPosFromValue(right.Value);
                    this.Invalidate();
                    return;
                }
            }

            if (last < Max)
            {
                left.Value = last;
                right.Value = Max;
                left.X = getPosFromValue(left.Value);
                right.X = getPosFromValue(right.Value);
                this.Invalidate();
                return;
            }

            // No free gap was found, so the bands keep their values and only the red overlay
            // changes.
            this.Invalidate();
        }

        // Calculates layout of text boxes and band range area.
        private void calculateLayout()
        {
            // The band area starts at the centre of the min box, and its width is the distance
            // between the two boxes' left edges, so it ends at the centre of the max box. With
            // boxes at X 0 and 392, each 56 wide, that gives X 28 and width 392.
            rangeRect.X = minTextBox.Location.X + (minTextBox.Width / 2);
            rangeRect.Width = maxTextBox.Location.X - minTextBox.Location.X;
            rangeRect.Y = minTextBox.Bottom + vertical_padding;
            // The height fills the space from below the text boxes down to the height reserved for
            // the value label.
            rangeRect.Height = this.Height - rangeRect.Y - valueLabel.Height;

            // The bands are null while the constructor's first calculateLayout runs.
            if (left != null && right != null)
            {
                left.Height = rangeRect.Height;
                right.Height = rangeRect.Height;
            }

            calculateBgFont();
        }

        /// <summary>
        /// Grows the title font one point at a time from 8.25 until the text no longer fits in
        /// rangeRect, then keeps the last size that fit. Example: if 12.25 is the first size too
        /// large, 11.25 is used. An empty title keeps the previous font.
        /// </summary>
        private void calculateBgFont()
        {
            // starting with an initial font of 8.25, keep growing the font
            // until it no longer fits in the rangeRect.
            if (title == string.Empty)
                return;

            float fSize = 8.25f;
            Graphics g = CreateGraphics();

            // Each replaced font is disposed before the field is reassigned.
            BgTitleFont.Dispose();
            BgTitleFont = new Font(Font.FontFamily.Name, fSize);
            SizeF sf = g.MeasureString(Title, BgTitleFont);
            
            while (sf.Height < rangeRect.Height && sf.Width < rangeRect.Width)
            {
                fSize++;
                BgTitleFont.Dispose();
                BgTitleFont = new Font(Font.FontFamily.Name, fSize);
                sf = g.MeasureString(Title, BgTitleFont);

                if (fSize > 1000)
                    return;
            }

            // The final font should be -1.
            BgTitleFont.Dispose();
            BgTitleFont = new Font(Font.FontFamily.Name, fSize - 1);

            g.Dispose();
        }

        /// <summary>
        /// The fonts are created in code rather than through the components container, so they are
        /// disposed here.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }

                if(ValueDisplayFont != null)
                    ValueDisplayFont.Dispose();
                if(BgTitleFont != null)
                    BgTitleFont.Dispose();
            }
            base.Dispose( disposing );
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // A double click within the span of the bands widens the selection as far as
            // getNewValue allows.
            if(IsInsideLimitArea(PointToClient(Cursor.Position)))
            {
                expandRegion();
            }
            base.OnDoubleClick(e);
        }

        /// <summary>
        /// A press within tolerance of a band picks that band for dragging; if both match, the
        /// later one in limits, the right band, wins.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if(IsInsideRangeArea(new Point(e.X, e.Y)))
            {
                foreach(LimitBand lb in limits)
                {
                    if(e.X >= lb.X - tolerance && e.X <= lb.X + lb.Width + tolerance)
                    {
                        lastBandPos = lb.X;
                        draggedBand = lb;
                        draggedBand.Focus();
                    }
                }
                // A press between the bands, at least tolerance away from each, starts moving the
                // whole selection and records the snapshot used by OnMouseMove.
                if(draggedBand == null && e.X >= left.X + left.Width + tolerance && e.X <= right.X - tolerance)
                {
                    isMovingArea = true;
                    x_startmove = e.X;
                    low_x_startmove = left.X;
                    high_x_startmove = right.X;
                    diff_val_startmove = right.Value - left.Value;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // In area-move mode, the code finds the free gap around the cursor, as
            // low_limit..high_limit, and fits the selection into it.
            if(isMovingArea)
            {
                Cursor.Current = System.Windows.Forms.Cursors.Hand;
                // While the cursor is outside rangeRect or over a blocked range, the bands stay
                // where they are.
                if(! IsAllowedDropPoint(new Point(e.X, e.Y)))
                    return;
                    
                int delta_x = e.X - x_startmove;
                decimal low_limit, high_limit;
                low_limit = Min;
                high_limit = Max;
                
                // Left of the first blocked range the gap is Min..first start; right of the last
                // it is last end..Max. Otherwise the loop walks the ranges, taking each passed
                // range's end as low_limit and stopping at the first range starting at or right of
                // the cursor. Example: ranges (2,4), (6,8), cursor at value 5 gives 4..6.
                if(disallowedRanges.Count > 0 && e.X <= getPosFromValue(((DecimalPair)disallowedRanges[0]).first))
                    high_limit = ((DecimalPair)disallowedRanges[0]).first;
                else if(disallowedRanges.Count > 0 && e.X >= getPosFromValue(((DecimalPair)disallowedRanges[disallowedRanges.Count-1]).second))
                    low_limit = ((DecimalPair)disallowedRanges[disallowedRanges.Count-1]).second;
                else
                {
                    foreach(DecimalPair pair in disallowedRanges)
                    {
                        if(getPosFromValue(pair.first) >= e.X)
                        {
                            high_limit = pair.first;
                            break;
                        }
                        low_limit = pair.second;
                    }
                }

               bool fit = false;

                // If the gap is narrower than the selection, the selection shrinks to fill the gap
                // instead.
                if( decimal.Subtract(high_limit, low_limit) >= diff_val_startmove)
                   fit = true;

                Console.WriteLine("fit=" + fit.ToString() + " low_limit=" + low_limit.ToString() + " high_limit=" + high_limit.ToString());

                if(fit)
                {
                    int highlimitX, lowlimitX;
                    highlimitX = getPosFromValue(high_limit);
                    lowlimitX = getPosFromValue(low_limit);
                
                    // The left band follows the cursor offset, snapped to a step, but not below
                    // low_limit. The right band trails it by the stored width, unless that passes
                    // high_limit; then the right band is pinned there and the left band pulled
                    // back by the width.
                    if( low_x_startmove + delta_x <= lowlimitX)
                        left.Value = low_limit;
                    else
                        left.Value = getValueFromCurrentPos(low_x_startmove+delta_x);

                    if( high_x_startmove + delta_x > highlimitX)
                    {
                        right.Value = high_limit;
                        left.Value = high_limit - diff_val_startmove;
                    }
                    else
                        right.Value = left.Value + diff_val_startmove;
                }
                else
                {
                    left.Value = low_limit;
                    right.Value = high_limit;
                }
                
                // The old positions are kept so that only the strips each band crosses are
                // repainted.
                int oldx = left.X;
                int oldx2 = right.X;
                
                left.X = getPosFromValue(left.Value);
                right.X = getPosFromValue(right.Value);

                this.InvalidateOnMove(oldx, left.X);
                this.InvalidateOnMove(oldx2, right.X);
                return;
            }
            else if(draggedBand != null)
            {
                // In band drag mode, the cursor X is snapped to a step value and then clamped by
                // getNewValue; the value label follows the band.
                decimal newv = getValueFromCurrentPos(e.X);
                newv = getNewValue(draggedBand, newv);
                draggedBand.Value = newv;
                draggedBand.X = getPosFromValue(draggedBand.Value);
                InvalidateOnMove(lastBandPos, draggedBand.X);
                updateValueLabel(draggedBand);

                lastBandPos = draggedBand.X;
                return;
            }
            else if(IsInsideRangeArea(new Point(e.X, e.Y)))
            {
                // Over the selection the cursor becomes a hand; the band check runs after it, so
                // near a band the resize cursor wins.
                if(IsInsideLimitArea(new Point(e.X, e.Y)))
                {
                    Cursor.Current = Cursors.Hand;
                }
                foreach(LimitBand lb in limits)
                {
                    if(e.X >= lb.X - tolerance && e.X <= lb.X + lb.Width + tolerance)
                        Cursor.Current = Cursors.SizeWE;
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing ends both drag modes and repaints the whole control.
            isMovingArea = false;
            draggedBand = null;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Paints in layers: gradient background, border, centred title, translucent green over
            // the selection, then translucent red over the blocked ranges.
            base.OnPaint (e);
        
            // look at bounds, don't paint if they are basically zero-size
            if(rangeRect.Width == 0 || rangeRect.Height == 0)
                return;

            LimitBand lb1 = (LimitBand)limits[0];
            LimitBand lb2 = (LimitBand)limits[1];

            Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(rangeRect, LeftColor, RightColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
            Brush f = new SolidBrush(Color.FromArgb(48, Color.Green));
            e.Graphics.FillRectangle(b, rangeRect);
            
            if(highlight)
                e.Graphics.DrawRectangle(Pens.Gold, rangeRect.X, rangeRect.Y, rangeRect.Width-1, rangeRect.Height-1);
            else
                e.Graphics.DrawRectangle(Pens.Black, rangeRect.X, rangeRect.Y, rangeRect.Width-1, rangeRect.Height-1);
        
            StringFormat sfmt = new StringFormat();
            sfmt.Alignment = StringAlignment.Center;
            sfmt.LineAlignment = StringAlignment.Center;
            e.Graphics.DrawString(Title, BgTitleFont, Brushes.LightGray, rangeRect, sfmt);
            // The green area runs from the left band's X to the right band's left bound.
            e.Graphics.FillRectangle(f, lb1.X, rangeRect.Top, lb2.Bounds.Left-lb1.X, rangeRect.Height);

            b.Dispose();
            f.Dispose();
            sfmt.Dispose();

            // Now fill in the invalid rangess.
            Brush _b = new SolidBrush(Color.FromArgb(100, Color.Red));

            // Blocked ranges are drawn last, so their red covers any green beneath them.
            foreach(DecimalPair ranges in disallowedRanges)
            {
                int x1 = getPosFromValue(ranges.first);
                int x2 = getPosFromValue(ranges.second);

                e.Graphics.FillRectangle(_b, x1, rangeRect.Top, x2 - x1, rangeRect.Height);
            }
            _b.Dispose();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Layout is recomputed and band positions are rebuilt from their unchanged values, so
            // the selection keeps its value range at the new width.
            calculateLayout();
            if(left != null && right != null)
            {
                left.X = getPosFromValue(left.Value);
                right.X = getPosFromValue(right.Value);
            }
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged (e);
            // Same recomputation as OnResize, run for size changes.
            calculateLayout();
            if(left != null && right != null)
            {
                left.X = getPosFromValue(left.Value);
                right.X = getPosFromValue(right.Value);
            }
            Invalidate();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            // The borderless text boxes take the control's background color.
            minTextBox.BackColor = BackColor;
            maxTextBox.BackColor = BackColor;
            base.OnBackColorChanged(e);
        }

        #region Delegate and delegating methods
        private MouseEventHandler BandMouseDownHandler;
        private MouseEventHandler BandMouseUpHandler;
        private MouseEventHandler BandMouseMoveHandler;

        // The delegates are needed since we need different
        // logic for both Left and Right bands. That much can
        // be done with some conditions inside the function
        // too, but we want to reduce coupling.
        private LimitBand.LeftDelegate BandLeftHandler;
        private LimitBand.RightDelegate BandRightHandler;

        protected void OnBandMouseDown(object sender, MouseEventArgs me)
        {
            // A press on the band itself reaches the band rather than the control, so the drag is
            // started here as well.
            draggedBand = (LimitBand)sender;
            draggedBand.Focus();
        }

        protected void OnBandMouseUp(object sender, MouseEventArgs me)
        {
            draggedBand = null;
        }

        protected void OnBandMouseMove(object sender, MouseEventArgs me)
        {
            // Trap current event.
            Point P = ((LimitBand)sender).PointToScreen(new Point(me.X, me.Y));
            // The band reports coordinates relative to itself; they pass through screen
            // coordinates into control coordinates so OnMouseMove can treat them like its own
            // events.
            P = PointToClient(P);
            MouseEventArgs ne = new MouseEventArgs(me.Button, me.Clicks, P.X, P.Y, me.Delta);
            OnMouseMove(ne);
        }

        protected void OnBandLeft(object sender, bool bigStep)
        {
            LimitBand lb = (LimitBand)sender;
            // Moves the band one step down, clamped by getNewValue, then repaints the strip it
            // crossed and updates the label.
            lb.Value = getNewValue(lb, lb.Value-step);
            lb.X = getPosFromValue(lb.Value);

            InvalidateOnMove(lastBandPos, lb.X);
            updateValueLabel(lb);
            lastBandPos = lb.X;
        }

        protected void OnBandRight(object sender, bool bigStep)
        {
            LimitBand lb = (LimitBand)sender;
            // Moves the band one step up, clamped by getNewValue, then repaints the strip it
            // crossed and updates the label.
            lb.Value = getNewValue(lb, lb.Value+step);
            lb.X = getPosFromValue(lb.Value);

            InvalidateOnMove(lastBandPos, lb.X);
            updateValueLabel(lb);
            lastBandPos = lb.X;
        }

        #endregion 

        #region Misc. functions
        private bool IsInsideRangeArea(Point p)
        {
            // The edges of rangeRect count as inside.
            if(p.Y <= rangeRect.Bottom && p.Y >= rangeRect.Top &&
                p.X >= rangeRect.Left && p.X <= rangeRect.Right)
                return true;
            return false;
        }

        private bool IsInsideLimitArea(Point p)
        {
            if(!IsInsideRangeArea(p))
                return false;
            // True from tolerance left of the left band to tolerance right of the right band's
            // right edge.
            if(p.X >= left.X - tolerance && p.X <= right.X + right.Width + tolerance)
                return true;
            return false;
        }

        private bool IsAllowedDropPoint(Point p)
        {
            if(!IsInsideRangeArea(p))
                return false;
            foreach (DecimalPair pair in disallowedRanges)
            {
                // The pixel ends of a blocked range count as blocked.
                if( p.X >= getPosFromValue(pair.first) && p.X <= getPosFromValue(pair.second))
                    return false;
            }
            return true;
        }

        private void InvalidateOnMove(int oldX, int newX)
        {
            Rectangle rc;
            rc = new Rectangle();
            rc.Y = rangeRect.Y;
            rc.Height = rangeRect.Height;
            // Example: old 100, new 140, with bandWidth 2, repaints X 100 with width 42 over the
            // full band height; child controls are repainted too.
            if (newX > oldX)
            {
                rc.X = oldX;
                rc.Width = newX - oldX + bandWidth;
            }
            else
            {
                rc.X = newX;
                rc.Width = oldX - newX + bandWidth;
            }
            Invalidate(rc, true);
        }

        /// <summary>
        /// Returns _value clamped to where this band may go. The limits start at Min and Max; the
        /// two bands are kept at least one step apart; the left band may not go below the end of
        /// the last blocked range ending before the right band; and the right band may not go above
        /// the start of the first range starting after the left band. Example: left 1, right 9,
        /// step 0.5, ranges (2,3), (5,6): left gets 6..8.5, right gets 1.5..2.
        /// </summary>
        private decimal getNewValue(LimitBand lb, decimal _value)
        {
            decimal min = Min;
            decimal max = Max;

            if (lb == right)
                min = left.Value + step;
            if (lb == left)
                max = right.Value - step;

            foreach(DecimalPair pair in disallowedRanges)
            {
                if (lb == left)
                {
                    if (pair.second < right.Value)
                        min = pair.second;
                }
                if (lb == right)
                {
                    if (pair.first > left.Value)
                    {
                        max = pair.first;
                        break;
                    }
                }
            }
            if (_value < min)
                _value = min;
            // If min ends up above max, this second check wins and max is returned.
            if (_value > max)
                _value = max;

            return _value;
        }

        private void updateValueLabel(LimitBand lb)
        {
            // A null band clears the label.
            if (lb == null)
            {
                valueLabel.Text = string.Empty;
                return;
            }
            
            // Centres the label under the band and shows the value followed by the unit.
            valueLabel.Location = new Point(lb.X - (valueLabel.Width/2) , valueLabel.Location.Y);
            valueLabel.Text = lb.Value.ToString() + " " + unitString;
            valueLabel.Invalidate();
        }

        /// <summary>
        /// Maps a pixel X to a step value: the fraction of the width is multiplied by the step
        /// count (Max - Min) / step + 1, truncated, and Min is moved that many steps. Example: Min
        /// 0, Max 5, step 0.5, rect 28..420, X 224: 0.5 × 11 = 5.5, which becomes 5 steps, so the
        /// value is 2.5. Positions outside the rect give values outside Min..Max.
        /// </summary>
        private decimal getValueFromCurrentPos(int _x)
        {
            float f = (float)(_x - rangeRect.Left) / (float)(rangeRect.Right-rangeRect.Left);
            int steps = ((int)(decimal.Divide(Max-Min,step)))+1;
            int x = (int)( f * steps );
            decimal v = Min;

            if(x >= 0)
                for (int i = 0; i < x; i++)
                    v = decimal.Add(v, step);
            else
            {
                for(int i = 0; i > x; i--)
                    v = decimal.Subtract(v, step);
            }
            return v;
        }

        private int getPosFromValue(decimal _value)
        {
            // Converts a value to a pixel offset by its proportion of Max - Min. Example: Min 0,
            // Max 5, value 2.5 and a rangeRect 392 wide starting at 28 give 28 + 196 = 224. When
            // Max equals Min every value sits at the left edge.
            if(maxValue == minValue)
                return rangeRect.Left;
            // The proportion is computed in float and truncated to an int, so values outside
            // Min..Max map outside rangeRect.
            float proportionf = (float)(_value-minValue) / (float)(maxValue-minValue);
            
            return (int) (rangeRect.Left + (proportionf * rangeRect.Width));
        }

        private void expandRegion()
        {
            // The left band is clamped against the current right band, then the right band against
            // the new left band.
            left.Value = getNewValue(left, Min);
            right.Value = getNewValue(right, Max);
            left.X = getPosFromValue(left.Value);
            right.X = getPosFromValue(right.Value);
            Invalidate();
        }
        #endregion
    }
}
