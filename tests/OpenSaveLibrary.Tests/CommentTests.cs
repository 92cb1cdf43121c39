/*
 * Checks how ScenarioBaseDialog reads and stores scenario comments. UnzipCommentProc turns the
 * tabs in a plain or encrypted scenario's comment into CRLF breaks and gives an empty string for a
 * file that is not a zip, while GetCommentProc turns CRLF or LF breaks into tabs in Comment. The
 * assembly attribute keeps tests from running at the same time, so environment variables and shown
 * forms set by one test never meet another.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenSaveLibrary.Tests
{
	public class CommentTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own temporary folder,
		/// which Dispose removes with its files.
		/// </summary>
		readonly string folder = Scenarios.Folder();

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ReadsTheCommentOfAScenarioWithTabsAsLineBreaks()
		{
			string scenario = Scenarios.Write(Path.Combine(folder, "s.sce"), "a\tb");
			Assert.Equal("a\r\nb", new ScenarioBaseDialog().UnzipCommentProc(scenario));
		}

		[Fact]
		public void ReadsTheCommentOfAnEncryptedScenario()
		{
			string scenario = Scenarios.Encrypt(Scenarios.Write(Path.Combine(folder, "s.sce"), "a\tb"), Path.Combine(folder, "s.esce"));
			Assert.Equal("a\r\nb", new ScenarioBaseDialog().UnzipCommentProc(scenario));
		}

		[Fact]
		public void AFileThatIsNotAZipHasNoComment()
		{
			string path = Path.Combine(folder, "plain.sce");
			File.WriteAllText(path, "not a zip");
			Assert.Equal("", new ScenarioBaseDialog().UnzipCommentProc(path));
		}

		[Fact]
		public void KeepsLineBreaksOfTheDialogsCommentAsTabs()
		{
			ScenarioBaseDialog dialog = new ScenarioBaseDialog();
			// A CRLF pair and a lone LF each become one tab, so "a\r\nb\nc" gives two tabs.
			dialog.GetCommentProc("a\r\nb\nc");
			Assert.Equal("a\tb\tc", dialog.Comment);
		}
	}
}
