using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace OpenSaveLibrary.Tests
{
	/// <summary>
	/// Drives controls as a user would: through their own mouse, key and paint handlers, on a
	/// shown form.
	/// </summary>
	static class Ui
	{
		public static Form Show(params Control[] controls)
		{
			Form form = new Form();
			form.ClientSize = new Size(600, 400);
			form.Controls.AddRange(controls);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static object Call(Control control, string handler, params object[] args)
		{
			Type[] types = Array.ConvertAll(args, a => a is Message ? typeof(Message).MakeByRefType() : a.GetType());
			MethodInfo method = null;
			for (Type t = control.GetType(); method == null; t = t.BaseType)
				method = t.GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
			return method.Invoke(control, args);
		}

		public static void Press(Control control, int x, int y, MouseButtons button = MouseButtons.Left)
		{
			Call(control, "OnMouseDown", new MouseEventArgs(button, 1, x, y, 0));
		}

		public static void Move(Control control, int x, int y)
		{
			Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
		}

		public static void Release(Control control, int x, int y)
		{
			Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		public static void Click(Control control, int x = 1, int y = 1)
		{
			Press(control, x, y);
			Release(control, x, y);
		}

		/// <summary>
		/// A key press as the message loop hands it on: preprocessed first, where the form takes
		/// dialog keys such as the arrows to move the focus, then sent to the control unless used up.
		/// </summary>
		public static void Key(Control control, Keys key)
		{
			Message down = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			if (control.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed)
				Call(control, "WndProc", down);
		}

		public static Bitmap Square(Color color, int size = 16)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			return bitmap;
		}

		/// <summary>Paints the control through its OnPaint into a bitmap of its size.</summary>
		public static Bitmap Paint(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
				Call(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
			return bitmap;
		}

		/// <summary>Runs the form's message loop until the condition holds, for the given seconds at most.</summary>
		public static bool Until(Func<bool> condition, double seconds = 5)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
			return condition();
		}
	}
}
