/*
 * A thin vertical marker control, 2 pixels wide and black by default, that stands for one limit on
 * a range bar. Its X property moves it horizontally, and CompareTo orders bands by X so a list of
 * them can be sorted from left to right. While focused it shows the system highlight color, and on
 * losing focus it goes back to BandColor. The Left and Right arrow keys are turned into the Left
 * and Right events, always with largeStep false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	public class LimitBand : Control, IComparable
	{
		public delegate void LeftDelegate(object sender, bool largeStep);
		public delegate void RightDelegate(object sender, bool largeStep);
		
		public event LeftDelegate Left;
		public event RightDelegate Right;
		
		private bool _isSelected;
		private int _x;
		private decimal _value;
		private Color _bandcolor;
		
		public
		decimal Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
		
		public
		bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				Invalidate();
			}
		}

		public
		int X
		{
			get
			{
				return _x;
			}
			set
			{
				_x = value;
				// Only Location.X changes and Y is kept, so _x and Location.X stay equal as long
				// as X is always set through this property.
				Location = new Point(_x, Location.Y);
			}
		}

		public
		Color BandColor
		{
			get
			{
				return _bandcolor;
			}
			set
			{
				_bandcolor = value;
				BackColor = _bandcolor; // make sure backcolor is the same
			}
		}

		public LimitBand() : base()
		{
			_isSelected = false;
			_x = 0;
			Width = 2;
			BandColor = Color.Black;
		}
		
		public LimitBand(int _x) : base()
		{
			_isSelected = false;
			// The parameter hides the field, so this assigns the X property, which also moves the
			// control; the default constructor sets only the field and leaves Location untouched.
			X = _x;
			Width = 2;
			BandColor = Color.Black;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Cursor.Current = Cursors.SizeWE;
			base.OnMouseMove (e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			BackColor = Color.FromKnownColor(KnownColor.Highlight);

			base.OnGotFocus (e); 
		}

		protected override void OnLostFocus(EventArgs e)
		{
			BackColor = BandColor;
			
			base.OnLostFocus (e); 
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Console.WriteLine("ProcessCmdKey()");
			// An arrow key is consumed only when a handler is attached; otherwise it falls through
			// to the base processing.
			if(keyData == Keys.Left && Left != null)
			{
				Left(this, false);
				Console.WriteLine("LEFT");
				return true;
			}
			else if(keyData == Keys.Right && Right != null)
			{
				Right(this, false);
				Console.WriteLine("RIGHT");
				return true;
			}

			return base.ProcessCmdKey (ref msg, keyData);
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if(obj == null) return 1;

			if(!(obj is LimitBand))
				throw new ArgumentException();
			
			// Bands sort by ascending X, and two bands at the same X compare equal; any object
			// that is not a LimitBand throws.
			if(((LimitBand)obj).X > X)
				return -1;
			else if(((LimitBand)obj).X < X)
				return 1;
			
			return 0;
		}

		#endregion
	}
}
