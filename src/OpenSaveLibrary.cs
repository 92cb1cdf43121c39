/*
 * Wraps native open and save dialogs, reached through WIN32.showOpenFileDialog and
 * WIN32.showSaveFileDialog, that show a scenario's comment next to the file list. Each dialog
 * class builds its callback delegates in the constructor and passes them to the native call. The
 * native side calls back to ask for a file's comment, to report the chosen file name and edited
 * comment, and, for saving, the menu checkbox and OK click. Comments come from a "Comment.txt" zip
 * entry (after decrypting ".esce" files to a temp file) or from SimboxManager for SimStore
 * scenarios. OpenFile then opens the reported name through a WinForms dialog object that is never
 * shown.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace OpenSaveLibrary {
    /// <summary>
    /// FileName and Comment are filled only by native callbacks while ShowDialog runs, and OpenFile
    /// depends on FileName, so ShowDialog must come first.
    /// </summary>
    public class ScenarioOpenDialog {
        OpenFileDialog ofd;
        IntPtr hwndOwner;

        /// <summary>
        /// Kept in fields so the delegates stay reachable for the object's lifetime; a delegate
        /// held only by native code can be garbage-collected while still in use.
        /// </summary>
        WIN32.OpenCallBack OFDCallBack;
        WIN32.OpenResultCallBack OFDResultCallBack;
        WIN32.OpenResultCallBack commentCB;

        string COMMENT_FILE_NAME="Comment.txt";
        string defaultExt;
        string initialDir = "";
        string fileName;
        string filter;
        /// <summary>
        /// filter_ret keeps the caller's pipe-separated text for the getter, while filter holds the
        /// NUL-separated form handed to native code.
        /// </summary>
        string filter_ret;
        int filterIndex;
        string comment;
        public string InitialDirectory  { get { return initialDir; } set{ initialDir = value; } }
        public string DefaultExtension {get{return defaultExt;}set{defaultExt=value;}}
        public string FileName {get{return fileName;}}
        public Encoding Encoding {get {return encoding;} set {encoding = value;}}
        public string Filter {
            get { return filter_ret; }
            set {
                filter = value;
                filter_ret = value;
                // Each '|' becomes NUL and one more NUL is appended, so "Scen|*.sce" becomes
                // "Scen\0*.sce\0". Setting null throws at ToCharArray.
                char[] s= filter.ToCharArray();
                for(int i=0;i<filter.Length;i++){
                    if(s[i]=='|') s[i]=(char)0;
                }
                filter = new string(s);
                filter += (char) 0;
            }
        }
        public int FilterIndex {get{return filterIndex;}set{filterIndex=value;}}
        public string Comment {get{return comment;}}
        /// <summary>
        /// ASCII by default, so comment bytes above 127 decode to '?' unless a caller sets another
        /// Encoding before the dialog runs.
        /// </summary>
        Encoding encoding = new ASCIIEncoding ();

        public ScenarioOpenDialog(IntPtr HWND_OWNER){
            hwndOwner = HWND_OWNER;
            ofd = new OpenFileDialog ();
            OFDCallBack = new WIN32.OpenCallBack (UnzipCommentProc);
            OFDResultCallBack = new WIN32.OpenResultCallBack (FileNameProc);
            commentCB = new WIN32.OpenResultCallBack (GetCommentProc);
        }

        /// <summary>
        /// A native return of 0 means cancel; any other value counts as OK. All callbacks fire
        /// during this call.
        /// </summary>
        public DialogResult ShowDialog(){
            if (WIN32.showOpenFileDialog ( ((int) hwndOwner),
                commentText, InitialDirectory, filter, DefaultExtension,
                OFDCallBack, commentCB, OFDResultCallBack) == 0) {
                return DialogResult.Cancel;
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// ofd is never shown; it only opens, for reading, the name FileNameProc stored.
        /// </summary>
        public Stream OpenFile() {
            ofd.FileName = FileName;
            return ofd.OpenFile ();
        }
        string commentText = "Comment:";
        public string CommentText { get { return commentText; } set { commentText = value; } }

        /// <summary>
        /// The native side passes a path and gets back display-ready text, marshalled as a wide
        /// string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        private String UnzipCommentProc(String s){
            Console.WriteLine("got request to extract comment from file: " + s + " from DLL library function");
            string _comment = "";
            bool m_bDeleteTemp = false;
            string scenefilepath = s;
            ZipInputStream zis = null;
            try{
                // SimStore scenarios take their comment from SimboxManager, and no zip is read.
                if (Simbox.Client.SimboxManager.IsSimStoreScenario(s)) {
                    Simbox.Client.SimboxManager.LoadCommentDirect(s, ref _comment);
                } else {

                    // The extension test is case-insensitive. The decrypted copy goes to a fresh
                    // temp file that the finally block deletes.
                    if (s.ToLower().EndsWith(".esce")) {
                        CryptoAdapterNS.CryptoAdapter m_cryptoAdapter = new CryptoAdapterNS.CryptoAdapter();
                        scenefilepath = Path.GetTempFileName();
                        m_bDeleteTemp = true;
                        m_cryptoAdapter.decrypt(s, scenefilepath);
                    }

                    zis = new ZipInputStream (File.OpenRead (scenefilepath));
                    ZipEntry entry;
                    // Every entry is scanned, so several entries named exactly "Comment.txt" would
                    // be concatenated. Read returns the data of the entry GetNextEntry just moved
                    // to.
                    while ((entry = zis.GetNextEntry()) != null) {
                        Console.WriteLine(entry.Name);
                        if (entry.Name.Equals(COMMENT_FILE_NAME)) {
                            Console.WriteLine("comment:"+_comment);
                            Decoder decoder = encoding.GetDecoder();
                            // Reads in 2048 byte blocks until Read returns zero. One decoder reads
                            // them all, so a character split across two blocks is carried over.
                            while(true) {
                                byte[] buf = new byte[2048];
                                int size = zis.Read (buf, 0, buf.Length);
                                if (size<=0) break;
                                char[] chars = new char[encoding.GetMaxCharCount (size)];
                                _comment+=new String (chars,0,decoder.GetChars (buf,0,size,chars,0));
                            }
                        }
                    }
                }
            } catch(Exception){}
            finally {
                // The zip stream is closed before the temp file is deleted, because the file
                // cannot be deleted on Windows while it is still open.
                if (zis != null) zis.Close ();
                if (m_bDeleteTemp) {
                    File.Delete(scenefilepath);
                }
            }

            // Stored comments use tabs as line breaks: CR and LF are dropped and each tab becomes
            // CRLF, so "a\tb\r\n" displays as "a\r\nb".
            StringBuilder sb = new StringBuilder ();
            for (int i = 0; i < _comment.Length; i++) {
                if ((_comment [i] != '\r') && (_comment [i] != '\n')) {
                    if (_comment [i] == '\t') {
                        sb.Append ("\r\n");
                    } else {
                        sb.Append (_comment [i]);
                    }
                }
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Reverses the display form for storage: a CRLF pair or a lone LF becomes one tab, and a
        /// lone CR is kept, so "a\r\nb\nc" becomes "a\tb\tc". A null argument leaves the previous
        /// comment unchanged.
        /// </summary>
        private void GetCommentProc([MarshalAs(UnmanagedType.LPWStr)]String _comment){
            if (_comment == null) return;
			Console.WriteLine("comment: "+_comment);
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < _comment.Length; i++) {
				if ((i < _comment.Length - 1) && (_comment [i] == '\r') && (_comment [i + 1] == '\n')) {
					sb.Append ("\t");
					i++;
				} else if (_comment [i] == '\n') { 
					sb.Append ("\t");
				} else { 
					sb.Append (_comment [i]);
				}
			}
			comment = sb.ToString ();
		}

        /// <summary>
        /// fileName is not cleared by a cancelled dialog, so it keeps the last reported name.
        /// </summary>
        private void FileNameProc([MarshalAs(UnmanagedType.LPWStr)]String _filename){
            fileName = _filename;
            Console.WriteLine ( "FileName set to \"" + _filename + "\"");
        }
    }

    /// <summary>
    /// Same callback scheme as the open dialog, plus a "Save menus" checkbox, an edit-menus button
    /// and an OK hook that can veto the chosen path.
    /// </summary>
    public class ScenarioSaveDialog {
        SaveFileDialog sfd;
        IntPtr hwndOwner;

        WIN32.OpenResultCallBack filenameCB;
        WIN32.OpenResultCallBack commentCB;
        WIN32.OpenResultCallBack savemenuCB;
        WIN32.OpenCallBack SSDCommentCallBack;
        WIN32.TrueFalseCallBack OKClickedCB;

        string COMMENT_FILE_NAME="Comment.txt";
        /// <summary>
        /// initialDir and defaultExt start as "\0" rather than empty and are passed to native code
        /// as they stand.
        /// </summary>
        string initialDir = "\0";
        string initialFile = "";
        string readOnlyWarningText = "File is read only. Please specify another file name to save to.";
        string commentText = "Comment:";
        string saveCheckBoxText = "Save menus";
        string editMenuButtonText = "Edit Menus...";
        string defaultExt = "\0";
        string fileName;
        string filter = "";
        string filter_ret = "";
        string comment = "";

        public string InitialDirectory  { get { return initialDir; } set{ initialDir = value; } }
        public string InitialFile { get { return initialFile; } set { initialFile = value; } }
        public string ReadOnlyWarningText { get { return readOnlyWarningText; } set { readOnlyWarningText = value; } }
        public string CommentText{ get { return commentText; } set { commentText = value; } }
        public string SaveCheckBoxText{ get { return saveCheckBoxText; } set { saveCheckBoxText = value; } }
        public string EditMenuButtonText{ get { return editMenuButtonText; } set { editMenuButtonText = value; } }
        public string DefaultExtension {get{return defaultExt;}set{defaultExt=value;}}
        /// <summary>
        /// Because it is settable, OpenFile can also be used with a name the caller supplies.
        /// </summary>
        public string FileName {get{return fileName;} set{fileName = value;}}
        public string Filter {
            get { return filter_ret; }
            set {
                filter = value;
                filter_ret = value;
                char[] s= filter.ToCharArray();
                for(int i=0;i<filter.Length;i++){
                    if(s[i]=='|') s[i]=(char)0;
                }
                filter = new string(s);
                filter += (char) 0;
            } 
        }
        public string Comment {get{return comment;} set {comment=value;}}
        public Encoding Encoding {get {return encoding;} set {encoding = value;}}

        Encoding encoding = new ASCIIEncoding ();

        /// <summary>
        /// Reset at the start of each ShowDialog and set only when native code reports "check".
        /// </summary>
        bool saveMenuChecked = false;
        bool checkBoxStartValue = true;

        public bool SaveMenuChecked { get { return saveMenuChecked; } }
        /// <summary>
        /// Write-only; it reaches native code as the last argument of showSaveFileDialog.
        /// </summary>
        public bool CheckBoxStartValue { set { checkBoxStartValue = value; } }

        public ScenarioSaveDialog(IntPtr HWND_OWNER){
            hwndOwner = HWND_OWNER;
            sfd = new SaveFileDialog ();
            filenameCB = new WIN32.OpenResultCallBack (GetFileNameProc);
            commentCB = new WIN32.OpenResultCallBack (GetCommentProc);
            savemenuCB = new WIN32.OpenResultCallBack (SaveMenuButtonClickProc);
            SSDCommentCallBack = new WIN32.OpenCallBack (UnzipCommentProc);
            OKClickedCB = new WIN32.TrueFalseCallBack (OnOKClicked);
        }

        /// <summary>
        /// Comment goes in as the initial text; GetCommentProc then overwrites it with the edited,
        /// tab-separated version.
        /// </summary>
        public DialogResult ShowDialog(){
            saveMenuChecked = false;
            if (WIN32.showSaveFileDialog ( ((int) hwndOwner),
                Comment, ReadOnlyWarningText, commentText, saveCheckBoxText, editMenuButtonText,
                InitialDirectory, InitialFile, filter, DefaultExtension,
                SSDCommentCallBack, commentCB, filenameCB, savemenuCB, OKClickedCB, checkBoxStartValue) == 0) {
                return DialogResult.Cancel;
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// SaveFileDialog.OpenFile creates the file or truncates an existing one.
        /// </summary>
        public Stream OpenFile(){
            sfd.FileName = FileName;
            return sfd.OpenFile ();
        }

        /// <summary>
        /// Same lookup and tab-to-CRLF formatting as the open dialog's UnzipCommentProc.
        /// </summary>
        private String UnzipCommentProc(String s){
            string _comment = "";
            bool m_bDeleteTemp = false;
            string scenefilepath = s;
            ZipInputStream zis = null;
            
            try{
                if (Simbox.Client.SimboxManager.IsSimStoreScenario(s)) {
                    Simbox.Client.SimboxManager.LoadCommentDirect(s, ref _comment);
                } else {
                    if (s.ToLower().EndsWith(".esce")) {
                        CryptoAdapterNS.CryptoAdapter m_cryptoAdapter = new CryptoAdapterNS.CryptoAdapter();
                        scenefilepath = Path.GetTempFileName();
                        m_bDeleteTemp = true;
                        m_cryptoAdapter.decrypt(s, scenefilepath);
                    }

                    zis = new ZipInputStream (File.OpenRead (scenefilepath));
                    ZipEntry entry;
                    while ((entry = zis.GetNextEntry()) != null) {
                        Console.WriteLine(entry.Name);
                        if (entry.Name.Equals(COMMENT_FILE_NAME)) {
                            Console.WriteLine("comment:"+_comment);
                            Decoder decoder = encoding.GetDecoder();
                            while(true) {
                                byte[] buf = new byte[2048];
                                int size = zis.Read (buf, 0, buf.Length);
                                if (size<=0) break;
                                char[] chars = new char[encoding.GetMaxCharCount (size)];
                                _comment+=new String (chars,0,decoder.GetChars (buf,0,size,chars,0));
                            }
                        }
                    }
                }
            } catch(Exception){Console.WriteLine("Not a .sce file");}
            finally {
                if (zis != null) zis.Close ();
                if (m_bDeleteTemp) {
                    File.Delete(scenefilepath);
                }
            }
            StringBuilder sb = new StringBuilder ();
            for (int i = 0; i < _comment.Length; i++) {
                if ((_comment [i] != '\r') && (_comment [i] != '\n')) {
                    if (_comment [i] == '\t') {
                        sb.Append ("\r\n");
                    } else {
                        sb.Append (_comment [i]);
                    }
                }
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Same CRLF/LF-to-tab conversion as the open dialog, but _comment is read without a null
        /// check.
        /// </summary>
        private void GetCommentProc(String _comment){
			Console.WriteLine("comment: "+_comment);
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < _comment.Length; i++) {
				if ((i < _comment.Length - 1) && (_comment [i] == '\r') && (_comment [i + 1] == '\n')) {
					sb.Append ("\t");
					i++;
				} else if (_comment [i] == '\n') { 
					sb.Append ("\t");
				} else { 
					sb.Append (_comment [i]);
				}
			}
			comment = sb.ToString ();
		}

        private void GetFileNameProc(String _filename){
            fileName = _filename;
			Console.WriteLine("filename: "+_filename);
        }

        public delegate void SaveMenusDelegate(EventArgs args);
        public event SaveMenusDelegate SaveMenuButtonClick;
        /// <summary>
        /// "check" only sets the flag; any other notification raises SaveMenuButtonClick if anyone
        /// has subscribed.
        /// </summary>
        private void SaveMenuButtonClickProc(string notification){
            if (notification == "check") {
                saveMenuChecked = true;
            } else {
                if (SaveMenuButtonClick != null) {
                    SaveMenuButtonClick (new EventArgs ());
                }
            }
        }

        public delegate bool OKDelegate(string path);
        public event OKDelegate OKClicked;

        /// <summary>
        /// With no subscriber the path is accepted (true). With several subscribers the multicast
        /// call returns only the last handler's result.
        /// </summary>
        public bool OnOKClicked(string path) {
            if (OKClicked != null) {
                return OKClicked (path);
            }
            return true;
        }
    }

    /// <summary>
    /// OnGotFocus has an empty body and never calls the base method, so GotFocus handlers attached
    /// to this list box are not raised. OnMouseDown only forwards to the base.
    /// </summary>
    public class ScenEditListBox : ListBox
    {
        public ScenEditListBox()
        {
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown (e);
        }
        protected override void OnGotFocus(EventArgs e)
        {
        }
    }
}
