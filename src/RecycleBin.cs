/*
 * Deletes a file or folder through the Windows shell function SHFileOperation, called via P/Invoke
 * with a hand-declared SHFILEOPSTRUCT. The Send variants always add FOF_ALLOWUNDO, so the item
 * goes to the Recycle Bin, and any managed exception is shown in a message box. The private Delete
 * passes only the given flags and swallows exceptions, so DeleteCompletelySilently removes the
 * item permanently with no confirmation, progress or error dialogs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    public class RecycleBin
    {
        public enum FileOperationType : uint
        {
            FO_MOVE     = 0x0001,
            FO_COPY     = 0x0002,
            FO_DELETE   = 0x0003,
            FO_RENAME   = 0x0004,
        };

        [Flags]
        public enum FileOperationFlags : ushort
        {
            FOF_SILENT              = 0x0004,
            FOF_NOCONFIRMATION      = 0x0010,
            FOF_ALLOWUNDO           = 0x0040,
            FOF_SIMPLEPROGRESS      = 0x0100,
            FOF_NOERRORUI           = 0x0400,
            FOF_WANTNUKEWARNING     = 0x4000,
        } 

        /// <summary>
        /// Field order and marshaling follow the native struct: wFunc travels as a 4-byte value and
        /// fAnyOperationsAborted as a Win32 BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public FileOperationType wFunc;
            public string pFrom;
            public string pTo;
            public FileOperationFlags fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        } 
      
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        public static bool Send (string path, FileOperationFlags flags)
        {
            try
            {
                SHFILEOPSTRUCT shf = new SHFILEOPSTRUCT();
                shf.wFunc = FileOperationType.FO_DELETE;
                // pFrom is a list of null-terminated paths closed by one extra null, so a single
                // path needs two trailing nulls.
                shf.pFrom = path + "\0\0";
                shf.fFlags = FileOperationFlags.FOF_ALLOWUNDO | flags;
                // SHFileOperation returns 0 only when the file was removed.
                return SHFileOperation(ref shf) == 0;
            }
            catch (Exception x)
            {
                MessageBox.Show("Failed to delete " + path + " :\n" + x.Message);
                return false;
            }
        }

        /// <summary>
        /// FOF_WANTNUKEWARNING still warns when the item cannot be recycled and would be deleted
        /// permanently; SendSilently also hides the progress display.
        /// </summary>
        public static bool SendNormally (string path)
        {
            return Send (path, FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_WANTNUKEWARNING);
        }

        public static bool SendSilently(string path)
        {
            return Send(path, FileOperationFlags.FOF_SILENT | FileOperationFlags.FOF_NOCONFIRMATION | FileOperationFlags.FOF_WANTNUKEWARNING);
        }

        private static bool Delete(string path, FileOperationFlags flags)
        {
            try
            {
                SHFILEOPSTRUCT shf = new SHFILEOPSTRUCT();
                shf.wFunc = FileOperationType.FO_DELETE;
                shf.pFrom = path + "\0\0";
                shf.fFlags = flags;
                return SHFileOperation(ref shf) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DeleteCompletelySilently (string path)
        {
            return Delete(path, FileOperationFlags.FOF_SILENT |
                                FileOperationFlags.FOF_NOCONFIRMATION |
                                FileOperationFlags.FOF_NOERRORUI);
        }
    }
}
