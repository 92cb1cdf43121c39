// Stand-in for the outside CryptoAdapter assembly, which decrypts encrypted scenarios (*.esce).
// Its own format: the 16-byte IV, then the AES-CBC ciphertext of the plain scenario zip, under
// the key below.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptoAdapterNS
{
	public class CryptoAdapter
	{
		static readonly byte[] key = Encoding.ASCII.GetBytes("OpenSaveLibrary stand-in key 256");

		public void decrypt(string sourceFile, string targetFile)
		{
			byte[] data = File.ReadAllBytes(sourceFile);
			using (Aes aes = Aes.Create())
			{
				byte[] iv = new byte[16];
				System.Array.Copy(data, iv, 16);
				using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
				{
					File.WriteAllBytes(targetFile, decryptor.TransformFinalBlock(data, 16, data.Length - 16));
				}
			}
		}
	}
}
