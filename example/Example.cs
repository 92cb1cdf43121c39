// One form holding one of each of the library's controls, and buttons that save and open a
// scenario through the scenario dialogs.
using System;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using OpenSaveLibrary;

/// <summary>
/// Demo window: it places one of each control at fixed client coordinates and prints their change
/// events to the console. Two buttons run the scenario open and save dialogs, which get this form's
/// window handle as their owner.
/// </summary>
class Example : Form
{
	/// <summary>
	/// Returns a new 16 by 16 bitmap filled with one colour. The Graphics is disposed after the
	/// clear, and the bitmap goes to the caller, who hands it to a control as an image.
	/// </summary>
	static Bitmap Square(Color color)
	{
		Bitmap square = new Bitmap(16, 16);
		using (Graphics g = Graphics.FromImage(square))
			g.Clear(color);
		return square;
	}

	Example()
	{
		Text = "OpenSaveLibrary example";
		ClientSize = new Size(560, 400);

		Button3State button3State = new Button3State();
		button3State.Location = new Point(10, 10);

		ButtonMultiStatePopup popup = new ButtonMultiStatePopup();
		popup.Location = new Point(60, 10);
		popup.ButtonSize = new Size(16, 16);
		popup.NumStates = 3;
		Color[] colors = { Color.Red, Color.Green, Color.Blue };
		// Fills indices 0 to 2, matching NumStates and the three colours. Button i gets a square
		// of colour i and the colour's name as text, so index 0 shows red and reads "Red".
		for (int i = 0; i < 3; i++)
		{
			popup.Buttons[i].ButtonImage = Square(colors[i]);
			popup.ButtonTexts[i] = colors[i].Name;
		}
		popup.StateChanged += delegate(Control sender, int state) { Console.WriteLine("ButtonMultiStatePopup state: " + state); };

		MultiStateCheckBox checkBox = new MultiStateCheckBox();
		checkBox.Location = new Point(110, 10);
		// The first number of each SelectFormItem is an index into SelectFormImages, so item 0
		// pairs with the orange square and item 1 with the purple one.
		checkBox.SelectFormImages.Images.Add(Square(Color.Orange));
		checkBox.SelectFormImages.Images.Add(Square(Color.Purple));
		checkBox.SelectFormItems.Add(new SelectFormItem(0, "orange"));
		checkBox.SelectFormItems.Add(new SelectFormItem(1, "purple"));

		NumericTextField numeric = new NumericTextField();
		numeric.Location = new Point(150, 10);

		ScaledImageButton scaled = new ScaledImageButton();
		scaled.Location = new Point(270, 10);
		scaled.Size = new Size(48, 24);
		scaled.UpImage = Square(Color.LightGreen);
		scaled.DownImage = Square(Color.DarkGreen);

		RangeSelector range = new RangeSelector();
		range.Location = new Point(10, 50);
		range.Title = "Range";
		range.Max = 100;
		range.Min = 0;
		range.Unit = "m";
		range.setInvalidAreas(new DecimalPair[] { new DecimalPair(40, 60) });

		SingleRangeSelector single = new SingleRangeSelector();
		single.Location = new Point(10, 180);
		single.Title = "Single range";
		single.Max = 10;
		single.Min = 0;
		single.Step = 0.5m;
		// Called after Max, Min and Step are set and before the invalid area 6 to 8 is given. With
		// Step 0.5 the bounds move in half units.
		single.setupInitialState();
		single.setInvalidAreas(new DecimalPair[] { new DecimalPair(6, 8) });

		VolumeTrackBar volume = new VolumeTrackBar();
		volume.Location = new Point(480, 10);
		volume.Size = new Size(70, 160);
		volume.DisplayTicks = true;
		volume.DisplayRange = true;
		volume.DisplayCurrentValue = true;
		volume.ValueChanged += delegate(VolumeTrackBar sender, int value) { Console.WriteLine("VolumeTrackBar value: " + value); };

		Button open = new Button();
		open.Text = "Open scenario...";
		open.Location = new Point(10, 320);
		open.Size = new Size(140, 28);
		open.Click += delegate { OpenScenario(); };

		Button save = new Button();
		save.Text = "Save scenario...";
		save.Location = new Point(160, 320);
		save.Size = new Size(140, 28);
		save.Click += delegate { SaveScenario(); };

		Controls.AddRange(new Control[] { button3State, popup, checkBox, numeric, scaled, range, single, volume, open, save });
	}

	void OpenScenario()
	{
		ScenarioOpenDialog dialog = new ScenarioOpenDialog(Handle);
		dialog.Filter = "Scenarios|*.sce;*.esce";
		// The result is logged whatever it is, so after a cancel FileName and Comment are printed
		// as the dialog left them.
		DialogResult result = dialog.ShowDialog();
		Console.WriteLine("Open: " + result + ", FileName: " + dialog.FileName + ", Comment: " + dialog.Comment);
	}

	void SaveScenario()
	{
		ScenarioSaveDialog dialog = new ScenarioSaveDialog(Handle);
		// Only plain .sce is offered for saving, while opening also accepts encrypted .esce files.
		dialog.Filter = "Scenarios|*.sce";
		if (dialog.ShowDialog() != DialogResult.OK)
			return;
		// Writes a zip with a single entry, named by COMMENT_FILE_NAME, holding the comment in the
		// dialog's Encoding. Disposing the ZipOutputStream finishes the archive and, as owner of
		// the stream from OpenFile, closes the file.
		using (ZipOutputStream zip = new ZipOutputStream(dialog.OpenFile()))
		{
			zip.PutNextEntry(new ZipEntry(ScenarioBaseDialog.COMMENT_FILE_NAME));
			byte[] comment = dialog.Encoding.GetBytes(dialog.Comment);
			zip.Write(comment, 0, comment.Length);
		}
		Console.WriteLine("Saved " + dialog.FileName + " with comment: " + dialog.Comment);
	}

	/// <summary>
	/// Windows Forms and its common dialogs need a single-threaded apartment on the UI thread.
	/// </summary>
	[STAThread]
	static void Main()
	{
		Application.Run(new Example());
	}
}
