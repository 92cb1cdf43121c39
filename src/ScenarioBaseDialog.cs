/*
 * Holds the settings and results of a scenario open/save dialog, some of them received through
 * callbacks that take wide strings marshaled as LPWStr, apparently from a native library.
 * GetFileNameProc and GetCommentProc store what the user entered; a comment is stored with its
 * line breaks turned into tabs. UnzipCommentProc reads the Comment.txt entry from a zip archive,
 * decrypting .esce files into a temporary copy first, and turns the tabs back into CRLF line
 * breaks. Text read from the archive is decoded with the Encoding property.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using CryptoAdapterNS;

namespace OpenSaveLibrary
{
	public class ScenarioBaseDialog
	{
		public ScenarioBaseDialog()
		{
		}

		// immutable constants
		public const string COMMENT_FILE_NAME = "Comment.txt";

		// filter members
		public string InitialDirectory
		{
			get
			{
				return initialDir;
			}
			set
			{
				initialDir = value;
			}
		}
		string initialDir = "";
		
		public string InitialFile
		{
			get
			{
				return initialFile;
			}
			set
			{
				initialFile = value;
			}
		}
		string initialFile = "";
		
		public string Filter
		{
			get
			{
				return filter_ret;
			}
			set
			{
				// The getter returns the text as it was given, while the private copy turns each
				// '|' into NUL and adds one more at the end: "Text|*.txt" becomes "Text\0*.txt\0",
				// the double-NUL list form that Win32 file dialogs read.
				filter = value;
				filter_ret = value;
				char[] filter_temp = filter.ToCharArray();
				for(int i=0; i<filter.Length; i++)
				{
					if(filter_temp[i] == '|')
						filter_temp[i] = '\0';
				}
				filter = new String(filter_temp);
				filter += "\0"; // double zero termination is needed
			}
		}
		string filter = "";
		string filter_ret = "";
		
		public int FilterIndex
		{
			get
			{
				return filterIndex;
			}
			set
			{
				filterIndex = value;
			}
		}
		int filterIndex;

		// Windows specific members
		public string DefaultExtension
		{
			get
			{
				return defaultExt;
			}
			set
			{
				defaultExt = value;
			}
		}
		string defaultExt = "";

		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}
		string fileName;
		public void GetFileNameProc([MarshalAs(UnmanagedType.LPWStr)] String _filename)
		{
			fileName = _filename;
			System.Console.WriteLine("FileName set to \"" + _filename + "\"");
		}

		// SaveDialog specific members
		public System.Text.Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}
		System.Text.Encoding encoding = System.Text.Encoding.UTF8;

		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}
		string comment;

		public string CommentText
		{
			get
			{
				return commentText;
			}
			set
			{
				commentText = value;
			}
		}
		string commentText = "Comment:";

		public void GetCommentProc([MarshalAs(UnmanagedType.LPWStr)] String _comment)
		{
			// A null comment leaves the previously stored comment unchanged.
			if(_comment == null)
				return;
			System.Console.WriteLine("comment: " + _comment);
			
			StringBuilder sanitized = new StringBuilder();
			for(int i=0; i<_comment.Length; i++)
			{
				// line breaks
				if(i < _comment.Length - 1 && _comment[i] == 13 && _comment[i+1] == 10)
				{
					sanitized.Append("\t");
					i++;
				}
				else if( _comment[i] == 10)
					sanitized.Append("\t");
				else
					sanitized.Append(_comment[i]);
			}

			comment = sanitized.ToString();
		}

		[return: MarshalAs(UnmanagedType.LPWStr)]
		public string UnzipCommentProc(string s)
		{
			Console.WriteLine("got request to extract comment from file: " + s + " from DLL library function");
			
			string comment = "";
			// check for encrypted file, handle transparently for user
			bool encrypted = false;
			// For a plain archive tempFile stays equal to s, so the finally block deletes only
			// decrypted copies.
			string tempFile = s;	// decryption is performed on a copy of the original file
			ZipInputStream zipInputStream = null;
			
			try
			{
				// The extension is compared after ToLower, so ".ESCE" also counts as encrypted.
				if(s.ToLower().EndsWith(".esce"))
				{
					// decrypt our scenario so that we can work with it
					CryptoAdapter ca = new CryptoAdapter();
					tempFile = System.IO.Path.GetTempFileName();
					encrypted = true;
					ca.decrypt(s, tempFile);
				}

				zipInputStream = new ZipInputStream(File.OpenRead(tempFile));
				
				ZipEntry zipEntry;
				while((zipEntry = zipInputStream.GetNextEntry()) != null)
				{
					System.Console.WriteLine(zipEntry.Name);
					// The entry name must match exactly, including case; if several entries share
					// the name, their texts are joined together.
					if(zipEntry.Name.Equals(COMMENT_FILE_NAME))
					{
						Console.WriteLine("comment:" + comment);
						// One decoder reads every chunk, so a character split across two chunks
						// is carried over.
						Decoder decoder = encoding.GetDecoder();

						while(true)
						{
							// The entry is read in 2048-byte chunks until Read returns 0 or less.
							byte[] data = new byte[2048];
							int read = zipInputStream.Read(data, 0, data.Length);
							if(read <= 0)
								break;
							char[] chars = new char[encoding.GetMaxCharCount(read)];
							comment += new string(chars, 0, decoder.GetChars(data, 0, read, chars, 0));
						}
					}
				}
			}
			catch(Exception e)
			{
				// Any failure is swallowed, so the result holds whatever was read before the
				// error, possibly nothing.
				e.ToString();
			}
			finally
			{
				if(zipInputStream != null)
					zipInputStream.Close();
				if(encrypted)
					File.Delete(tempFile);
			}

			// This reverses GetCommentProc: every CR and LF is dropped and each tab becomes CRLF,
			// so "a\tb" comes back as "a\r\nb".
			StringBuilder sanitized = new StringBuilder();
			for(int i=0; i<comment.Length; i++)
			{
				if(comment[i] == 13 || comment[i] == 10)
					continue;
				if(comment[i] == '\t')
					sanitized.Append("\r\n");
				else
					sanitized.Append(comment[i]);
			}
			return sanitized.ToString();
		}
	}
}
