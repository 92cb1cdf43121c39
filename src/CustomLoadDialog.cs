namespace OpenSaveLibrary
{
	/// <summary>
	/// Placeholder for a parameterless load dialog.
	/// </summary>
	public class CustomLoadDialog
	{
		public CustomLoadDialog()
		{
		}

		/// <summary>
		/// Does nothing; calling it shows no window.
		/// </summary>
		public void show()
		{
		}
	}
}
