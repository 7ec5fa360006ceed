using System;
using System.Runtime.InteropServices;

namespace ObbeZa
{
    // The Windows shell progress dialog (IProgressDialog) that shows copy-paste and drag-drop transfers into Explorer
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
            [PreserveSig] [return: MarshalAs(UnmanagedType.Bool)] bool HasUserCancelled();
            void SetProgress(uint dwCompleted, uint dwTotal);
            void SetProgress64(ulong ullCompleted, ulong ullTotal);
            void SetLine(uint dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.VariantBool)] bool fCompactPath, IntPtr pvResevered);
            void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, object pvResevered);
            void Timer(uint dwTimerAction, IntPtr pvResevered);
        }

        [ComImport, Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4")]
        private class ProgressDialogCoClass
        {
        }

        private IProgressDialog dialog;
        private uint value;
        private uint maximum = 100;

        public string Title { get; set; } = string.Empty;
        public string CancelMessage { get; set; } = string.Empty;
        private readonly string[] lines = { string.Empty, string.Empty, string.Empty };
        public string Line1 { get { return lines[0]; } set { SetLine(0, value); } }
        public string Line2 { get { return lines[1]; } set { SetLine(1, value); } }
        public string Line3 { get { return lines[2]; } set { SetLine(2, value); } }

        private void SetLine(int index, string text)
        {
            lines[index] = text ?? string.Empty;
            dialog?.SetLine((uint)index + 1, lines[index], index == 1, IntPtr.Zero);
        }

        public uint Value
        {
            get { return value; }
            set { this.value = value; dialog?.SetProgress(this.value, maximum); }
        }

        public uint Maximum
        {
            get { return maximum; }
            set { maximum = value; dialog?.SetProgress(this.value, maximum); }
        }

        public bool HasUserCancelled
        {
            get { return dialog != null && dialog.HasUserCancelled(); }
        }

        public void ShowDialog(params PROGDLG[] flags)
        {
            PROGDLG dwFlags = PROGDLG.Normal;
            foreach (PROGDLG flag in flags)
                dwFlags |= flag;
            dialog = (IProgressDialog)new ProgressDialogCoClass();
            dialog.SetTitle(Title);
            dialog.SetCancelMsg(CancelMessage, null);
            for (int i = 0; i < lines.Length; i++)
                SetLine(i, lines[i]);
            dialog.StartProgressDialog(IntPtr.Zero, null, dwFlags, IntPtr.Zero);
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
