/*
 * Tests the two popup buttons. Button3State steps through its three states on left clicks. Set to
 * open with the right mouse button, it grows into a popup of state buttons and shrinks back on the
 * next right click, either at once (Blocking) or through its timer (Nonblocking), which the tests
 * wait for with Ui.Until. ButtonMultiStatePopup is checked for NumStates clamping against the
 * static MAX_STATES, selection by click, cycling through the main button, and its StateChanged and
 * PopupClosed events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace OpenSaveLibrary.Tests
{
	public class Button3StateTests
	{
		/// <summary>
		/// The expand and key tests need a button that opens on the right mouse button in a chosen
		/// rendering mode.
		/// </summary>
		static Button3State RightMouseButton(Button3State.PopupRenderingModes mode)
		{
			Button3State button = new Button3State();
			button.Behaviour = Button3State.behaviour.OPEN_WITH_RIGHTMOUSE;
			button.PopupRenderingMode = mode;
			return button;
		}

		[Fact]
		public void ALeftClickStepsTheStateAndShowsItsImage()
		{
			Button3State button = new Button3State();
			button.NoChangeImage = Ui.Square(Color.Gray);
			using (Ui.Show(button))
			{
				MultiStateButton main = button.ToolTipControlReference;
				Assert.NotNull(button.OnImage);
				Assert.NotNull(button.OffImage);
				// The button starts in NOCHANGE_STATE, so presses on the main button give ON, OFF,
				// then NOCHANGE again. Each time, the main button shows that state's image.
				Ui.Press(main, 1, 1);
				Assert.Equal(Button3State.states.ON_STATE, button.State);
				Assert.Same(button.OnImage, main.ButtonImage);
				Ui.Press(main, 1, 1);
				Assert.Equal(Button3State.states.OFF_STATE, button.State);
				Assert.Same(button.OffImage, main.ButtonImage);
				Ui.Press(main, 1, 1);
				Assert.Equal(Button3State.states.NOCHANGE_STATE, button.State);
				Assert.Same(button.NoChangeImage, main.ButtonImage);

				// A press on the popup's own offButton selects OFF directly, without stepping.
				Ui.Press(button.Controls["offButton"], 1, 1);
				Assert.Equal(Button3State.states.OFF_STATE, button.State);
			}
		}

		[Theory]
		[InlineData(Button3State.PopupRenderingModes.Blocking)]
		[InlineData(Button3State.PopupRenderingModes.Nonblocking)]
		public void ARightClickExpandsAndTheNextShrinks(Button3State.PopupRenderingModes mode)
		{
			Button3State button = RightMouseButton(mode);
			using (Ui.Show(button))
			{
				Ui.Press(button.ToolTipControlReference, 1, 1, MouseButtons.Right);
				// Nonblocking leaves the animation to the timer.
				Assert.Equal(mode == Button3State.PopupRenderingModes.Blocking, button.Width > 16);
				// The expanded size is 216 by 64; collapsed, the button is back to 16 by 16.
				Assert.True(Ui.Until(() => button.Size == new Size(216, 64)));
				Ui.Press(button.ToolTipControlReference, 1, 1, MouseButtons.Right);
				Assert.True(Ui.Until(() => button.Width == 16));
				Assert.Equal(16, button.Height);
			}
		}

		[Fact]
		public void ThePointerPassingOrRestingKeepsTheNonblockingPopupAsItIs()
		{
			Button3State button = RightMouseButton(Button3State.PopupRenderingModes.Nonblocking);
			using (Ui.Show(button))
			{
				MultiStateButton main = button.ToolTipControlReference;
				Ui.Call(main, "OnMouseEnter", EventArgs.Empty);
				Ui.Call(main, "OnMouseLeave", EventArgs.Empty);
				// Entering and leaving without a right press must leave the button collapsed.
				// Until with 0.6 seconds returns false when no change shows within that time.
				Assert.False(Ui.Until(() => button.Size != new Size(16, 16), 0.6));

				// Mono sends a leave and an enter as the popup grows under the resting pointer.
				Ui.Press(main, 1, 1, MouseButtons.Right);
				Ui.Call(main, "OnMouseLeave", EventArgs.Empty);
				Ui.Call(main, "OnMouseEnter", EventArgs.Empty);
				// Once open, the popup stays at full width for the next 0.6 seconds despite the
				// leave and enter.
				Assert.True(Ui.Until(() => button.Width == 216));
				Assert.False(Ui.Until(() => button.Width != 216, 0.6));
			}
		}

		[Theory]
		[InlineData(Button3State.PopupRenderingModes.Blocking)]
		[InlineData(Button3State.PopupRenderingModes.Nonblocking)]
		public void KeysStepToggleAndCloseTheExpandedPopup(Button3State.PopupRenderingModes mode)
		{
			Button3State button = RightMouseButton(mode);
			TextBox other = new TextBox();
			// The TextBox gives the form another control to move the focus to, so an arrow key
			// reaches the button only if the button claims it before the form's dialog-key
			// handling.
			other.Top = 100;
			using (Ui.Show(other, button))
			{
				// Before the popup is open, Right does not change the state.
				Ui.Key(button, Keys.Right);
				Assert.Equal(Button3State.states.NOCHANGE_STATE, button.State);

				Ui.Press(button.ToolTipControlReference, 1, 1, MouseButtons.Right);
				// The open width is written as 16 + 25 * 8, the 216 of the other tests.
				Assert.True(Ui.Until(() => button.Width == 16 + 25 * 8));
				// While the popup is open, Right and Left step the state forward and back, Space
				// here moves ON to OFF, and Return closes the popup.
				Ui.Key(button, Keys.Right);
				Assert.Equal(Button3State.states.ON_STATE, button.State);
				Ui.Key(button, Keys.Right);
				Assert.Equal(Button3State.states.OFF_STATE, button.State);
				Ui.Key(button, Keys.Left);
				Assert.Equal(Button3State.states.ON_STATE, button.State);
				Ui.Key(button, Keys.Space);
				Assert.Equal(Button3State.states.OFF_STATE, button.State);
				Ui.Key(button, Keys.Return);
				Assert.True(Ui.Until(() => button.Width == 16));
				Assert.Equal(16, button.Height);
			}
		}
	}

	public class ButtonMultiStatePopupTests
	{
		[Fact]
		public void NumStatesIsClampedAndShowsThatManyButtons()
		{
			ButtonMultiStatePopup popup = new ButtonMultiStatePopup();
			using (Ui.Show(popup))
			{
				// 12 is clamped to MAX_STATES, 10 by default, with every button visible. 3 shows
				// buttons 0 to 2 only, and -1 clamps to 0 and hides all.
				popup.NumStates = 12;
				Assert.Equal(ButtonMultiStatePopup.MAX_STATES, popup.NumStates);
				Assert.All(popup.Buttons, b => Assert.True(b.Visible));
				popup.NumStates = 3;
				Assert.True(popup.Buttons[2].Visible);
				Assert.False(popup.Buttons[3].Visible);
				popup.NumStates = -1;
				Assert.Equal(0, popup.NumStates);
				Assert.All(popup.Buttons, b => Assert.False(b.Visible));
			}
			// MAX_STATES is static, so a raised limit reaches popups built afterwards. The finally
			// restores 10 so other tests see the default even when an assert fails.
			ButtonMultiStatePopup.MAX_STATES = 12;
			try
			{
				popup = new ButtonMultiStatePopup();
				popup.NumStates = 12;
				popup.ButtonTexts[11] = "last";
				popup.State = 11;
				Assert.Equal("last", popup.getSelectedStateText);
			}
			finally
			{
				ButtonMultiStatePopup.MAX_STATES = 10;
			}
		}

		[Fact]
		public void AClickOnAPopupButtonSelectsItsState()
		{
			ButtonMultiStatePopup popup = new ButtonMultiStatePopup();
			popup.NumStates = 3;
			for (int i = 0; i < 3; i++)
				popup.Buttons[i].ButtonImage = Ui.Square(Color.FromArgb(80 * i, 0, 0));
			List<int[]> changes = new List<int[]>();
			// Each change records both the state passed to the event and popup.State at that
			// moment.
			popup.StateChanged += delegate(Control sender, int state) { changes.Add(new[] { state, popup.State }); };
			using (Ui.Show(popup))
			{
				Ui.Click(popup.Buttons[2]);
				Assert.Equal(2, popup.State);
				// The event fires with 2 while State still reads 0, so a handler reading State
				// instead of its argument sees the old state. The main button then takes the
				// chosen button's image.
				Assert.Equal(new[] { new[] { 2, 0 } }, changes);
				Assert.Same(popup.Buttons[2].ButtonImage, popup.ToolTipControlReference.ButtonImage);
			}
		}

		[Fact]
		public void TheMainButtonCyclesOnlyWhileAllowToggle()
		{
			ButtonMultiStatePopup popup = new ButtonMultiStatePopup();
			popup.NumStates = 2;
			using (Ui.Show(popup))
			{
				// With two states the main button cycles 0, 1, 0. After NumStates is cut to 1, a
				// click still gives 0, and with AllowToggle false a click leaves the state alone.
				Ui.Click(popup.ToolTipControlReference);
				Assert.Equal(1, popup.State);
				Ui.Click(popup.ToolTipControlReference);
				Assert.Equal(0, popup.State);
				popup.State = 1;
				popup.NumStates = 1;
				Ui.Click(popup.ToolTipControlReference);
				Assert.Equal(0, popup.State);
				popup.AllowToggle = false;
				Ui.Click(popup.ToolTipControlReference);
				Assert.Equal(0, popup.State);
			}
		}

		[Fact]
		public void AShrinkRaisesPopupClosedWithTheState()
		{
			ButtonMultiStatePopup popup = new ButtonMultiStatePopup();
			popup.NumStates = 3;
			// This popup uses the Behaviours enum for the right-button mode, not
			// Button3State.behaviour.
			popup.Behaviour = Behaviours.OPEN_WITH_RIGHTMOUSE;
			List<int> closed = new List<int>();
			popup.PopupClosed += delegate(Control sender, int state) { closed.Add(state); };
			using (Ui.Show(popup))
			{
				Ui.Press(popup.ToolTipControlReference, 1, 1, MouseButtons.Right);
				Assert.True(popup.Width > 16);
				// Clicking a state button in the open popup closes it, raising PopupClosed once
				// with that state, and the width returns to 16.
				Ui.Click(popup.Buttons[1]);
				Assert.Equal(new[] { 1 }, closed);
				Assert.Equal(16, popup.Width);
			}
		}
	}
}
