using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace OpenSaveLibrary.Tests
{
	/// <summary>
	/// Scenario files for the tests, made in a temporary folder: a zip holding Comment.txt, and
	/// the same encrypted in the format the CryptoAdapter stand-in reads.
	/// </summary>
	static class Scenarios
	{
		public static string Folder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string Write(string path, string comment)
		{
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
			{
				zip.PutNextEntry(new ZipEntry("Comment.txt"));
				byte[] text = Encoding.ASCII.GetBytes(comment);
				zip.Write(text, 0, text.Length);
			}
			return path;
		}

		public static string Encrypt(string plain, string path)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Encoding.ASCII.GetBytes("OpenSaveLibrary stand-in key 256");
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				using (FileStream file = File.Create(path))
				{
					file.Write(aes.IV, 0, 16);
					byte[] data = File.ReadAllBytes(plain);
					byte[] sealedData = encryptor.TransformFinalBlock(data, 0, data.Length);
					file.Write(sealedData, 0, sealedData.Length);
				}
			}
			return path;
		}
	}
}
