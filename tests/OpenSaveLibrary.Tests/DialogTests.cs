/*
 * Runs the open and save dialogs without a window. Answer writes the user's answers one per line
 * and points SCENARIO_DIALOGS_INPUT at them, and ShowDialog consumes them in order. A save, as
 * used here, reads the file name, then a comment where an empty line keeps the current one, then
 * menu lines: "e" clicks the edit button and "y" or "n" sets the save menu box. Dispose clears
 * both environment variables before deleting the folder, so no answer file or store setting
 * reaches the next test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace OpenSaveLibrary.Tests
{
	/// <summary>
	/// The dialogs run through the stand-in ScenarioFileDialogs, which reads the user's answers
	/// from the file named by SCENARIO_DIALOGS_INPUT.
	/// </summary>
	public class DialogTests : IDisposable
	{
		readonly string folder = Scenarios.Folder();

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SCENARIO_DIALOGS_INPUT", null);
			Environment.SetEnvironmentVariable("SIMBOX_STORE", null);
			Directory.Delete(folder, true);
		}

		void Answer(params string[] lines)
		{
			string input = Path.Combine(folder, "answers.txt");
			File.WriteAllLines(input, lines);
			Environment.SetEnvironmentVariable("SCENARIO_DIALOGS_INPUT", input);
		}

		ScenarioOpenDialog OpenDialog()
		{
			ScenarioOpenDialog dialog = new ScenarioOpenDialog(IntPtr.Zero);
			dialog.Filter = "Scenarios|*.sce;*.esce";
			return dialog;
		}

		[Fact]
		public void OpenShowsTheCommentOfTheChosenScenario()
		{
			string scenario = Scenarios.Write(Path.Combine(folder, "s.sce"), "a\tb");
			Answer(scenario);
			ScenarioOpenDialog dialog = OpenDialog();
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal(scenario, dialog.FileName);
			// Comment keeps the tab as stored, whereas UnzipCommentProc returns it as a line
			// break. OpenFile gives a stream over the chosen file, as its length shows.
			Assert.Equal("a\tb", dialog.Comment);
			using (Stream stream = dialog.OpenFile())
				Assert.Equal(new FileInfo(scenario).Length, stream.Length);
		}

		[Fact]
		public void OpenReadsEncryptedAndStoreScenarios()
		{
			string scenario = Scenarios.Encrypt(Scenarios.Write(Path.Combine(folder, "s.sce"), "secret"), Path.Combine(folder, "s.esce"));
			Answer(scenario);
			ScenarioOpenDialog dialog = OpenDialog();
			dialog.ShowDialog();
			Assert.Equal("secret", dialog.Comment);

			// The same dialog is shown again. With SIMBOX_STORE naming the test folder, stored.sce
			// counts as a store scenario, and its comment comes from stored.sce.comment, though
			// stored.sce itself is never created.
			Environment.SetEnvironmentVariable("SIMBOX_STORE", folder);
			File.WriteAllText(Path.Combine(folder, "stored.sce.comment"), "from the store");
			Answer(Path.Combine(folder, "stored.sce"));
			dialog.ShowDialog();
			Assert.Equal("from the store", dialog.Comment);
		}

		[Fact]
		public void AnEmptyAnswerCancelsBothDialogs()
		{
			// An empty file name cancels either dialog.
			Answer("");
			Assert.Equal(DialogResult.Cancel, OpenDialog().ShowDialog());
			Answer("");
			Assert.Equal(DialogResult.Cancel, new ScenarioSaveDialog(IntPtr.Zero).ShowDialog());
		}

		[Fact]
		public void SaveKeepsTheCallersCommentAndWritesTheChosenFile()
		{
			string path = Path.Combine(folder, "new.sce");
			Answer(path, "", "");
			ScenarioSaveDialog dialog = new ScenarioSaveDialog(IntPtr.Zero);
			// An empty comment answer keeps the comment set before ShowDialog, and OpenFile
			// creates the chosen file, here holding only the byte 42. A comment typed on the next
			// run replaces the kept one.
			dialog.Comment = "kept\tcomment";
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal(path, dialog.FileName);
			Assert.Equal("kept\tcomment", dialog.Comment);
			using (Stream stream = dialog.OpenFile())
				stream.WriteByte(42);
			Assert.Equal(new byte[] { 42 }, File.ReadAllBytes(path));

			Answer(path, "typed comment", "");
			dialog.ShowDialog();
			Assert.Equal("typed comment", dialog.Comment);
		}

		[Fact]
		public void SaveOverAScenarioKeepsTheCommentItShows()
		{
			string scenario = Scenarios.Write(Path.Combine(folder, "s.sce"), "stored\tcomment");
			Answer(scenario, "", "");
			ScenarioSaveDialog dialog = new ScenarioSaveDialog(IntPtr.Zero);
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			// Saving onto an existing scenario with no comment typed takes up the comment stored
			// in it, tabs included.
			Assert.Equal("stored\tcomment", dialog.Comment);
		}

		[Fact]
		public void SaveStaysOpenUntilOKClickedAcceptsAName()
		{
			string refused = Path.Combine(folder, "refused.sce"), accepted = Path.Combine(folder, "accepted.sce");
			Answer(refused, "", "", accepted, "", "");
			ScenarioSaveDialog dialog = new ScenarioSaveDialog(IntPtr.Zero);
			// OKClicked refuses the first name, so the dialog reads the next three answers as a
			// new try and closes with OK on the accepted name.
			dialog.OKClicked += delegate(string path) { return path == accepted; };
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal(accepted, dialog.FileName);
		}

		[Fact]
		public void SaveReportsTheSaveMenusBoxAndTheEditMenusButton()
		{
			string path = Path.Combine(folder, "s.sce");
			ScenarioSaveDialog dialog = new ScenarioSaveDialog(IntPtr.Zero);
			int editClicks = 0;
			// "e" raises SaveMenuButtonClick once. The box then follows the answer, not
			// CheckBoxStartValue: started false and answered "y" it is checked, and started true
			// and answered "n" it is not.
			dialog.SaveMenuButtonClick += delegate { editClicks++; };
			dialog.CheckBoxStartValue = false;
			Answer(path, "", "e", "y");
			dialog.ShowDialog();
			Assert.True(dialog.SaveMenuChecked);
			Assert.Equal(1, editClicks);

			dialog.CheckBoxStartValue = true;
			Answer(path, "", "n");
			dialog.ShowDialog();
			Assert.False(dialog.SaveMenuChecked);
		}
	}
}
