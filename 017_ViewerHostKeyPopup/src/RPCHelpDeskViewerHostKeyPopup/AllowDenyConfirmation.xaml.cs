using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Diagnostics;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace ViewerHostKeyPopup
{
	public partial class AllowDenyConfirmation : Window
	{
		private DispatcherTimer FTTimer;

		public AllowDenyConfirmation()
		{
			InitializeComponent();
			this.FTTimer = new DispatcherTimer();
			this.FTTimer.Interval = TimeSpan.FromSeconds(2.0);
			this.FTTimer.Tick += IsRPCFTViewerRunning;
			this.FTTimer.Start();
		}

		private void IsRPCFTViewerRunning(object sender, EventArgs e)
		{
			Thread.Sleep(1);
			Process[] processesByName = Process.GetProcessesByName("RPCFTViewer");
			if (processesByName.Length == 0)
			{
				Application.Current.Shutdown();
				System.Environment.Exit(0);
			}
		}
	}
}
