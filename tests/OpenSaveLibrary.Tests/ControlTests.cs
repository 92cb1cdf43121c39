/*
 * Exercises single controls the way a user would, through the Ui helpers on a shown form, and
 * checks the state, text, pixels or layout each one ends up with. Child parts are reached by
 * position in Controls, by name or by reflection, so these tests depend on how each control
 * arranges its children. Colours are compared through ToArgb, read at the centre of 16 by 16
 * squares.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OpenSaveLibrary.Tests
{
	public class ControlTests
	{
		[Fact]
		public void MultiStateButtonShowsPressedWhileTheMouseIsDown()
		{
			// The button reports PRESSED only between the mouse press and its release, then
			// returns to NORMAL.
			MultiStateButton button = new MultiStateButton(null);
			using (Ui.Show(button))
			{
				Ui.Press(button, 1, 1);
				Assert.Equal(MultiStateButton.states.PRESSED, button.CurrentState);
				Ui.Release(button, 1, 1);
				Assert.Equal(MultiStateButton.states.NORMAL, button.CurrentState);
			}
		}

		[Fact]
		public void MultiStateCheckBoxStepsThroughItsImagesAndWraps()
		{
			MultiStateCheckBox box = new MultiStateCheckBox();
			box.SelectFormImages.Images.Add(Ui.Square(Color.Red));
			box.SelectFormImages.Images.Add(Ui.Square(Color.Blue));
			// Items are added blue first, so clicks follow the item list rather than the image
			// list. The first click shows the image of item 0, which is image 1, blue; the next
			// shows red; the third wraps to blue again.
			box.SelectFormItems.Add(new SelectFormItem(1, "blue"));
			box.SelectFormItems.Add(new SelectFormItem(0, "red"));
			MultiStateCheckBox empty = new MultiStateCheckBox();
			using (Ui.Show(box, empty))
			{
				PictureBox picture = (PictureBox)box.Controls[0];
				foreach (Color expected in new[] { Color.Blue, Color.Red, Color.Blue })
				{
					Ui.Call(picture, "OnClick", EventArgs.Empty);
					Assert.Equal(expected.ToArgb(), ((Bitmap)picture.Image).GetPixel(8, 8).ToArgb());
				}
				// With no items, a click leaves the picture empty instead of failing.
				Ui.Call(empty.Controls[0], "OnClick", EventArgs.Empty);
				Assert.Null(((PictureBox)empty.Controls[0]).Image);
			}
		}

		[Fact]
		public void MultiStateCheckBoxListsItsItemsInsideTheSelectFormOnHover()
		{
			MultiStateCheckBox box = new MultiStateCheckBox();
			box.Left = 300;
			box.SelectFormImages.Images.Add(Ui.Square(Color.Red));
			box.SelectFormImages.Images.Add(Ui.Square(Color.Blue));
			box.SelectFormItems.Add(new SelectFormItem(0, "red"));
			box.SelectFormItems.Add(new SelectFormItem(1, "blue"));
			using (Ui.Show(box))
			{
				Ui.Call(box.Controls[0], "OnMouseHover", EventArgs.Empty);
				// selectForm is private, so it is read by reflection; the using disposes it when
				// the test ends.
				using (Form select = (Form)typeof(MultiStateCheckBox).GetField("selectForm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box))
				{
					Assert.True(select.Visible);
					// The form holds a picture box and then a label for each item, so indices 0
					// and 2 are the images and 1 and 3 the texts.
					Control[] items = select.Controls.Cast<Control>().ToArray();
					Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() },
						new[] { items[0], items[2] }.Select(p => ((Bitmap)((PictureBox)p).Image).GetPixel(8, 8).ToArgb()));
					Assert.Equal(new[] { "red", "blue" }, new[] { items[1].Text, items[3].Text });
					for (int i = 0; i < items.Length; i++)
					{
						// Each item starts at or to the right of the previous one's right edge,
						// and no further right than 16 pixels short of the form's client width.
						Assert.InRange(items[i].Left, i == 0 ? 0 : items[i - 1].Right, select.ClientSize.Width - 16);
					}
					// The list opens directly under the box, at the screen point of its lower left
					// corner, and hides when the pointer leaves.
					Assert.Equal(box.PointToScreen(new Point(0, box.Height)), select.Location);
					Ui.Call(box.Controls[0], "OnMouseLeave", EventArgs.Empty);
					Assert.False(select.Visible);
				}
			}
		}

		[Fact]
		public void NumericTextFieldPutsBackTextThatIsNotDigits()
		{
			NumericTextField field = new NumericTextField();
			using (Ui.Show(field))
			{
				field.Text = "123";
				Assert.Equal("123", field.Text);
				// Text that is not all digits is refused, and the field keeps its last accepted
				// value.
				field.Text = "12a";
				Assert.Equal("123", field.Text);
			}
		}

		[Fact]
		public void ScaledImageButtonPaintsTheImageOfItsState()
		{
			ScaledImageButton button = new ScaledImageButton();
			button.Size = new Size(40, 30);
			button.UpImage = Ui.Square(Color.Red, 4);
			button.DownImage = Ui.Square(Color.Blue, 4);
			using (Ui.Show(button))
			{
				// The images are 4 pixels square, so finding their colour at (30, 22) of the 40 by
				// 30 button shows that the current state's image is stretched over the button.
				Assert.Equal(Color.Red.ToArgb(), Ui.Paint(button).GetPixel(30, 22).ToArgb());
				Ui.Press(button, 1, 1);
				Assert.Equal(Color.Blue.ToArgb(), Ui.Paint(button).GetPixel(30, 22).ToArgb());
				Ui.Release(button, 1, 1);
				Assert.Equal(Color.Red.ToArgb(), Ui.Paint(button).GetPixel(5, 5).ToArgb());
			}
		}

		[Fact]
		public void VolumeTrackBarClampsItsValueAndReportsEachChange()
		{
			VolumeTrackBar bar = new VolumeTrackBar();
			int changes = 0;
			bar.ValueChanged += delegate { changes++; };
			bar.CurrentValue = 15;
			Assert.Equal(10, bar.CurrentValue);
			// Setting 15 again clamps to the same 10, so no second event is raised; the drop to 0
			// is the second change.
			bar.CurrentValue = 15;
			Assert.Equal(1, changes);
			bar.CurrentValue = -5;
			Assert.Equal(0, bar.CurrentValue);
			Assert.Equal(2, changes);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void VolumeTrackBarPaintsItsGradientFromTopToBottomColor(bool doubleBuffered)
		{
			VolumeTrackBar bar = new VolumeTrackBar();
			bar.GradientBackground = true;
			bar.GradientTopColor = Color.Red;
			bar.GradientBottomColor = Color.Blue;
			bar.DoubleBufferRenderingMode = doubleBuffered;
			using (Ui.Show(bar))
			{
				Ui.Paint(bar);
				Bitmap painted = Ui.Paint(bar);
				Color top = painted.GetPixel(3, 1), bottom = painted.GetPixel(3, bar.Height - 2);
				// The gradient blends, so the checks allow up to 55 of the other colour: red must
				// dominate near the top and blue near the bottom, with or without double
				// buffering.
				Assert.True(top.R > 200 && top.B < 55, top.ToString());
				Assert.True(bottom.B > 200 && bottom.R < 55, bottom.ToString());
			}
		}

		[Fact]
		public void VolumeTrackBarTakesItsValueFromAPressOnTheTrack()
		{
			VolumeTrackBar bar = new VolumeTrackBar();
			using (Ui.Show(bar))
			{
				// A press on the track sets the value from its height: y 2 gives the maximum 10, y
				// 30 gives 5 and y 59 gives 0. A click on the handle, Controls[0], leaves the
				// value unchanged.
				Ui.Click(bar, 10, 2);
				Assert.Equal(10, bar.CurrentValue);
				Ui.Click(bar, 10, 30);
				Assert.Equal(5, bar.CurrentValue);
				Ui.Click(bar.Controls[0], 3, 6);
				Assert.Equal(5, bar.CurrentValue);
				Ui.Click(bar, 10, 59);
				Assert.Equal(0, bar.CurrentValue);
			}
		}

		[Fact]
		public void VolumeTrackBarHandleStepsWithArrowAndPageKeys()
		{
			VolumeTrackBar bar = new VolumeTrackBar();
			bar.CurrentValue = 5;
			using (Ui.Show(bar))
			{
				Control handle = bar.Controls[0];
				Action<Keys> key = k => Ui.Key(handle, k);
				// Up and Down step by 1 and PageUp and PageDown by 5, clamped to 0 to 10, so the
				// second PageUp stays at 10.
				key(Keys.Up);
				Assert.Equal(6, bar.CurrentValue);
				key(Keys.Down);
				Assert.Equal(5, bar.CurrentValue);
				key(Keys.PageUp);
				Assert.Equal(10, bar.CurrentValue);
				key(Keys.PageUp);
				Assert.Equal(10, bar.CurrentValue);
				key(Keys.PageDown);
				Assert.Equal(5, bar.CurrentValue);
				Ui.Call(handle, "WndProc", Message.Create(handle.Handle, 0x20A, new IntPtr(0xFF880000L), IntPtr.Zero));
				Assert.Equal(0, bar.CurrentValue);
			}
		}

		[Fact]
		public void VolumeTrackBarHandleFollowsARangeChange()
		{
			VolumeTrackBar bar = new VolumeTrackBar();
			bar.CurrentValue = 5;
			// The handle's Top fits 48 × (1 − value / MaxValue): 5 of 10 gives 24 and 5 of 20
			// gives 36. Lowering MaxValue to 4 clamps the value to 4, which puts the handle at 0.
			Assert.Equal(24, bar.Controls[0].Top);
			bar.MaxValue = 20;
			Assert.Equal(5, bar.CurrentValue);
			Assert.Equal(36, bar.Controls[0].Top);
			bar.MaxValue = 4;
			Assert.Equal(4, bar.CurrentValue);
			Assert.Equal(0, bar.Controls[0].Top);
		}

		[Fact]
		public void CustomSaveDialogListsTheFilesOfItsFolder()
		{
			// CustomSaveDialog lists a fixed folder, so the test makes that folder with one file,
			// expects its full path as the only item, and deletes the folder afterwards.
			string folder = @"c:\gs\fonts";
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, "font.txt"), "");
				using (CustomSaveDialog dialog = new CustomSaveDialog())
				{
					ListView files = (ListView)dialog.Controls["filesListView"];
					Assert.Equal(new[] { Path.Combine(folder, "font.txt") }, new[] { files.Items[0].Text });
					Assert.Single(files.Items);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ScenEditListBoxRaisesNoGotFocus()
		{
			ScenEditListBox list = new ScenEditListBox();
			int focused = 0;
			list.GotFocus += delegate { focused++; };
			using (Ui.Show(list))
			{
				// DoEvents lets pending focus messages be handled before the count is checked; the
				// list takes the focus yet raises no GotFocus.
				Assert.True(list.Focus());
				Application.DoEvents();
				Assert.True(list.Focused);
				Assert.Equal(0, focused);
			}
		}
	}
}
