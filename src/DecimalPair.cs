using System;

namespace OpenSaveLibrary
{
	/// <summary>
	/// A pair of decimals with convenient CompareTo method. Used by the RangeSelector
	/// class.
	/// </summary>
	public class DecimalPair : IComparable
	{
		public decimal first;
		public decimal second;

		public DecimalPair(decimal d1, decimal d2)
		{
			first = d1;
			second = d2;
		}

		#region IComparable Members

		/// <summary>
		/// Only first is compared, so pairs with the same start sort as equal whatever their second
		/// value is.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj == null) return 1;

			if(!(obj is DecimalPair))
				throw new ArgumentException();

			if(first < ((DecimalPair)obj).first)
				return -1;
			else if(first > ((DecimalPair)obj).first)
				return 1;

			return 0;
		}

		#endregion
	}
}
