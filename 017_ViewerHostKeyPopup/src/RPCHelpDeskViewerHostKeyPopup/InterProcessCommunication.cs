using System;
using System.Runtime.InteropServices;

namespace ViewerHostKeyPopup
{
	public class InterProcessCommunication
	{
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;

			public int cbData;

			public IntPtr lpData;
		}

		public struct MsgCmd
		{
			public int module;

			public int command;

			public int value;
		}

		private const int WM_COPYDATA = 74;

		private IntPtr CompactUIHandle = System.IntPtr.Zero;

		public InterProcessCommunication(IntPtr StoredMainUIHandle)
		{
			CompactUIHandle = StoredMainUIHandle;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		public void SendMessage(int module_, int command_, int value_)
		{
			try
			{
				Log.WriteLogFile($"SendMessage() - To CompactUI -> Module : {module_}, Command : {command_}, Value : {value_}");
				if (CompactUIHandle == System.IntPtr.Zero)
				{
					return;
				}
				MsgCmd structure = default(MsgCmd);
				structure.module = module_;
				structure.command = command_;
				structure.value = value_;
				int size = Marshal.SizeOf(typeof(MsgCmd));
				IntPtr intPtr = Marshal.AllocHGlobal(size);
				Marshal.StructureToPtr(structure, intPtr, fDeleteOld: false);
				COPYDATASTRUCT lParam = default(COPYDATASTRUCT);
				lParam.dwData = System.IntPtr.Zero;
				lParam.cbData = size;
				lParam.lpData = intPtr;
				SendMessage(CompactUIHandle, WM_COPYDATA, System.IntPtr.Zero, ref lParam);
				Marshal.FreeHGlobal(intPtr);
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ InterProcessCommunication : SendMessage - " + ex.Message);
			}
		}
	}
}
