// Stand-in for the client of the scenario store ("SimStore"), whose server can't be had. The store
// is the local folder named by the environment variable SIMBOX_STORE (unset: no store), and the
// comment it keeps for a scenario is the text of the file beside it named path + ".comment".
using System;
using System.IO;

namespace Simbox.Client
{
	public static class SimboxManager
	{
		public static bool IsSimStoreScenario(string path)
		{
			string store = Environment.GetEnvironmentVariable("SIMBOX_STORE");
			if (string.IsNullOrEmpty(store))
				return false;
			string folder = Path.GetFullPath(store).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(folder, StringComparison.Ordinal);
		}

		public static void LoadCommentDirect(string path, ref string comment)
		{
			if (File.Exists(path + ".comment"))
				comment = File.ReadAllText(path + ".comment");
		}
	}
}
