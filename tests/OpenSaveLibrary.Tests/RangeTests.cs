/*
 * Tests the two range controls through mouse and key input. RangeSelector adds a LimitBand at the
 * x of each click on its bar, up to MaxBands, and keeps dragged bands clear of their neighbours
 * unless OverLap is set. It removes a band on Delete and shows a band's value with its unit.
 * SingleRangeSelector keeps a low and a high bound within its range and a step apart, and fits
 * them into the first gap between invalid areas. It moves or widens the selection by drag, double
 * click and arrow keys.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace OpenSaveLibrary.Tests
{
	public class RangeSelectorTests
	{
		static LimitBand[] Bands(Control selector)
		{
			// Sorted by X so that index 0 is the leftmost band.
			return selector.Controls.OfType<LimitBand>().OrderBy(b => b.X).ToArray();
		}

		[Fact]
		public void ClicksOnTheBarAddBandsUpToMaxBands()
		{
			RangeSelector selector = new RangeSelector();
			using (Ui.Show(selector))
			{
				foreach (int x in new[] { 60, 120, 180 })
					Ui.Click(selector, x, 50);
				// The default MaxBands stops at two bands, so the click at 180 adds nothing; -1
				// removes the limit.
				Assert.Equal(new[] { 60, 120 }, Bands(selector).Select(b => b.X));
				selector.MaxBands = -1;
				Ui.Click(selector, 180, 50);
				Ui.Click(selector, 200, 50);
				Assert.Equal(4, Bands(selector).Length);
			}
		}

		[Theory]
		[InlineData(false, 116)]
		[InlineData(true, 200)]
		public void ADraggedBandStaysClearOfItsNeighbourUnlessOverLap(bool overlap, int expected)
		{
			RangeSelector selector = new RangeSelector();
			selector.OverLap = overlap;
			using (Ui.Show(selector))
			{
				Ui.Click(selector, 60, 50);
				Ui.Click(selector, 120, 50);
				// The press at 61 grabs the band at 60. Dragged to 200, it stops at 116, 4 pixels
				// short of its neighbour at 120, unless OverLap lets it pass to 200.
				Ui.Press(selector, 61, 50);
				Ui.Move(selector, 200, 50);
				Ui.Release(selector, 200, 50);
				Assert.Equal(new[] { 120, expected }.OrderBy(x => x), Bands(selector).Select(b => b.X));
			}
		}

		[Fact]
		public void DeleteRemovesTheBandAndFocusesItsNeighbour()
		{
			RangeSelector selector = new RangeSelector();
			selector.MaxBands = -1;
			using (Ui.Show(selector))
			{
				foreach (int x in new[] { 60, 120, 180 })
					Ui.Click(selector, x, 50);
				// Deleting the middle band leaves 60 and 180 and gives the focus to the band left
				// of it.
				Ui.Key(Bands(selector)[1], Keys.Delete);
				Assert.Equal(new[] { 60, 180 }, Bands(selector).Select(b => b.X));
				Assert.True(Bands(selector)[0].Focused);
			}
		}

		[Fact]
		public void TheValueLabelShowsTheBandsValueAndUnit()
		{
			RangeSelector selector = new RangeSelector();
			selector.Max = 20;
			selector.Min = 10;
			selector.Unit = "m";
			using (Ui.Show(selector))
			{
				// With Min 10 and Max 20, x 28 reads as 10 and x 132 as 15. The label is the
				// value, a space and the Unit.
				Ui.Click(selector, 132, 50);
				Assert.Equal("15 m", selector.Controls["valueLabel"].Text);
				Ui.Click(selector, 28, 50);
				Assert.Equal("10 m", selector.Controls["valueLabel"].Text);
			}
		}
	}

	public class SingleRangeSelectorTests
	{
		[Fact]
		public void BoundsAreClampedAndKeptAStepApart()
		{
			SingleRangeSelector selector = new SingleRangeSelector();
			// The default range here runs from 0 to 5 with a step of 0.5. -1 clamps to 0, and a
			// HighBound of 0 is pushed one step above the low bound. A HighBound of 9 clamps to 5,
			// and a LowBound of 9 stops one step below the high bound.
			selector.LowBound = -1;
			Assert.Equal(0m, selector.LowBound);
			selector.HighBound = 0;
			Assert.Equal(0.5m, selector.HighBound);
			selector.HighBound = 9;
			Assert.Equal(5m, selector.HighBound);
			selector.LowBound = 9;
			Assert.Equal(4.5m, selector.LowBound);
		}

		[Fact]
		public void InvalidAreasPutTheSelectionInTheFirstFreeGapAndBoundIt()
		{
			SingleRangeSelector selector = new SingleRangeSelector();
			selector.setInvalidAreas(new[] { new DecimalPair(2, 3) });
			// The selection takes the first free gap: with 2 to 3 invalid it is 0 to 2. The areas
			// need not be sorted, as 3 to 4 with 0 to 1 gives 1 to 3, and later bounds stay
			// clamped inside that gap.
			Assert.Equal(new[] { 0m, 2m }, new[] { selector.LowBound, selector.HighBound });
			selector.setInvalidAreas(new[] { new DecimalPair(3, 4), new DecimalPair(0, 1) });
			Assert.Equal(new[] { 1m, 3m }, new[] { selector.LowBound, selector.HighBound });
			selector.LowBound = 0;
			selector.HighBound = 5;
			Assert.Equal(new[] { 1m, 3m }, new[] { selector.LowBound, selector.HighBound });
		}

		[Fact]
		public void DraggingBetweenTheBandsMovesTheSelectionKeepingItsWidth()
		{
			SingleRangeSelector selector = new SingleRangeSelector();
			selector.LowBound = 1;
			selector.HighBound = 2;
			using (Ui.Show(selector))
			{
				// The press at 145 lies between the bands. Moving 39 pixels right shifts both
				// bounds by 0.5, keeping the width of 1.
				Ui.Press(selector, 145, 60);
				Ui.Move(selector, 184, 60);
				Ui.Release(selector, 184, 60);
				Assert.Equal(new[] { 1.5m, 2.5m }, new[] { selector.LowBound, selector.HighBound });
			}
		}

		[Fact]
		public void ADoubleClickInsideWidensAsFarAsTheInvalidAreasAllow()
		{
			SingleRangeSelector selector = new SingleRangeSelector();
			selector.setInvalidAreas(new[] { new DecimalPair(0, 0.5m), new DecimalPair(4, 5) });
			selector.LowBound = 2;
			selector.HighBound = 3;
			using (Ui.Show(selector))
			{
				// The double click is placed by the cursor's screen position, so the cursor is
				// moved inside the selection first. The bounds then widen to the nearest invalid
				// area edges, 0.5 and 4.
				Cursor.Position = selector.PointToScreen(new Point(224, 60));
				Ui.Call(selector, "OnDoubleClick", System.EventArgs.Empty);
				Assert.Equal(new[] { 0.5m, 4m }, new[] { selector.LowBound, selector.HighBound });
			}
		}

		[Fact]
		public void ArrowKeysOnABandMoveItOneStep()
		{
			SingleRangeSelector selector = new SingleRangeSelector();
			selector.LowBound = 1;
			selector.HighBound = 3;
			using (Ui.Show(selector))
			{
				LimitBand[] bands = selector.Controls.OfType<LimitBand>().ToArray();
				// ProcessCmdKey takes the Message by reference. As the result shows, bands[1]
				// moves the high bound and bands[0] the low one, each by one step of 0.5.
				Ui.Call(bands[1], "ProcessCmdKey", new Message(), Keys.Right);
				Ui.Call(bands[0], "ProcessCmdKey", new Message(), Keys.Left);
				Assert.Equal(new[] { 0.5m, 3.5m }, new[] { selector.LowBound, selector.HighBound });
			}
		}
	}
}
