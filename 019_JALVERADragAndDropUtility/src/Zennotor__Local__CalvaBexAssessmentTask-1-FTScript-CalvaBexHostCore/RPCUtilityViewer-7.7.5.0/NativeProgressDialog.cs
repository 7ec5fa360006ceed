using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalleRix
{
    // Wrapper of the Windows shell progress dialog (IProgressDialog), shown by MainWindow.ShowFileCopyRate.
    public class NativeProgressDialog
    {
        [Flags]
        public enum PROGDLG : uint
        {
            Normal = 0x00000000,
            Modal = 0x00000001,
            AutoTime = 0x00000002,
            NoTime = 0x00000004,
            NoMinimize = 0x00000008,
            NoProgressBar = 0x00000010
        }

        [ComImport, Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IProgressDialog
        {
            void StartProgressDialog(IntPtr hwndParent, [MarshalAs(UnmanagedType.IUnknown)] object punkEnableModless, PROGDLG dwFlags, IntPtr pvResevered);
            void StopProgressDialog();
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pwzTitle);
            void SetAnimation(IntPtr hInstAnimation, ushort idAnimation);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.Bool)]
            bool HasUserCancelled();
            void SetProgress(uint dwCompleted, uint dwTotal);
            void SetProgress64(ulong ullCompleted, ulong ullTotal);
            void SetLine(uint dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.VariantBool)] bool fCompactPath, IntPtr pvResevered);
            void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, object pvResevered);
            void Timer(uint dwTimerAction, object pvResevered);
        }

        [ComImport, Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4")]
        private class ProgressDialogCoClass
        {
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private IProgressDialog dialog;
        private string title = string.Empty;
        private string cancelMessage = string.Empty;
        private string line1 = string.Empty, line2 = string.Empty, line3 = string.Empty;
        private uint value;
        private uint maximum = 100;

        public bool IsTransferCompleted { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; if (dialog != null) dialog.SetTitle(value); }
        }

        public string CancelMessage
        {
            get { return cancelMessage; }
            set { cancelMessage = value; if (dialog != null) dialog.SetCancelMsg(value, null); }
        }

        public uint Maximum
        {
            get { return maximum; }
            set { maximum = value; if (dialog != null) dialog.SetProgress(this.value, maximum); }
        }

        public uint Value
        {
            get { return value; }
            set { this.value = value; if (dialog != null) dialog.SetProgress(this.value, maximum); }
        }

        public string Line1
        {
            get { return line1; }
            set { line1 = value; if (dialog != null) dialog.SetLine(1, value, false, IntPtr.Zero); }
        }

        public string Line2
        {
            get { return line2; }
            set { line2 = value; if (dialog != null) dialog.SetLine(2, value, true, IntPtr.Zero); }
        }

        public string Line3
        {
            get { return line3; }
            set { line3 = value; if (dialog != null) dialog.SetLine(3, value, false, IntPtr.Zero); }
        }

        public bool HasUserCancelled
        {
            get { return dialog != null && dialog.HasUserCancelled(); }
        }

        public void ShowDialog(params PROGDLG[] flags)
        {
            PROGDLG dwFlags = PROGDLG.Normal;
            foreach (PROGDLG flag in flags)
            {
                dwFlags |= flag;
            }
            dialog = (IProgressDialog)new ProgressDialogCoClass();
            dialog.SetTitle(title);
            dialog.SetCancelMsg(cancelMessage, null);
            dialog.SetLine(1, line1, false, IntPtr.Zero);
            dialog.SetLine(2, line2, true, IntPtr.Zero);
            dialog.SetLine(3, line3, false, IntPtr.Zero);
            dialog.StartProgressDialog(IntPtr.Zero, null, dwFlags, IntPtr.Zero);
            dialog.SetProgress(value, maximum);
        }

        // Brings the dialog window in front once it has appeared.
        public void BringFront()
        {
            for (int i = 0; i < 20 && dialog != null; i++)
            {
                IntPtr hwnd = FindWindow(null, title);
                if (hwnd != IntPtr.Zero)
                {
                    SetForegroundWindow(hwnd);
                    return;
                }
                Thread.Sleep(250);
            }
        }

        public void CloseDialog()
        {
            if (dialog != null)
            {
                dialog.StopProgressDialog();
                Marshal.ReleaseComObject(dialog);
                dialog = null;
            }
        }
    }
}
