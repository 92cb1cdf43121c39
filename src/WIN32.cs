/*
 * Declares entry points of a native library that shows open and save file dialogs, with strings
 * passed as UTF-16 and delegates passed as function pointers. Besides the int each call returns,
 * data moves between the two sides through the delegate parameters.
 */
using System.Runtime.InteropServices;

namespace OpenSaveLibrary
{
    public class WIN32
    {
        /// <summary>
        /// The caller must keep each delegate instance referenced for as long as native code may
        /// call it, since marshaling keeps it alive only for the duration of the call.
        /// </summary>
        public delegate bool TrueFalseCallBack([MarshalAs(UnmanagedType.LPWStr)] string str);
        public delegate void OpenResultCallBack([MarshalAs(UnmanagedType.LPWStr)] string str);        
        /// <summary>
        /// Unlike the other two delegates, OpenCallBack also hands a UTF-16 string back to the
        /// native caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public delegate string OpenCallBack([MarshalAs(UnmanagedType.LPWStr)] string filename);

        /// <summary>
        /// The private constructor prevents instances; the class only groups static declarations.
        /// </summary>
        private WIN32()
        {
        }
        
        /// <summary>
        /// Both imports use stdcall and take the owner window handle as a 32-bit int.
        /// </summary>
        [DllImport("ScenarioFileDialogs.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int showOpenFileDialog(int handle_owner,
                               [MarshalAs(UnmanagedType.LPWStr)] string commentheader,
                               [MarshalAs(UnmanagedType.LPWStr)] string initialdir,
                               [MarshalAs(UnmanagedType.LPWStr)] string filter,
                               [MarshalAs(UnmanagedType.LPWStr)] string defaultExt,
                               OpenCallBack ocb,
                               OpenResultCallBack commentReturnCallback, OpenResultCallBack filenamecallback);


        /// <summary>
        /// The trailing bool is marshaled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("ScenarioFileDialogs.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int showSaveFileDialog(int handle_owner,
                                    [MarshalAs(UnmanagedType.LPWStr)] string commentToDisplay, 
                                    [MarshalAs(UnmanagedType.LPWStr)] string readOnlyWarningText,  
                                    [MarshalAs(UnmanagedType.LPWStr)] string commentheader, 
                                    [MarshalAs(UnmanagedType.LPWStr)] string savecheckboxheader,
                                    [MarshalAs(UnmanagedType.LPWStr)] string editmenubuttonheader,
                                    [MarshalAs(UnmanagedType.LPWStr)] string initialdir,
                                    [MarshalAs(UnmanagedType.LPWStr)] string initialFile,                                     
                                    [MarshalAs(UnmanagedType.LPWStr)] string filter,                                    
                                    [MarshalAs(UnmanagedType.LPWStr)] string defaultextension, 
                                    OpenCallBack ocb, 
                                    OpenResultCallBack  commentcallback, 
                                    OpenResultCallBack  filenamecallback,
                                    OpenResultCallBack savemenubuttoncallback,
                                    TrueFalseCallBack okclickedcallback,
                                    bool checkBoxStartValue                                
                                    );
    }
}
