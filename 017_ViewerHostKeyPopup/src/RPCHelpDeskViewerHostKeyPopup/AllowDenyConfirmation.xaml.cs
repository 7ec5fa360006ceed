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
	public class AllowDenyConfirmation : Window, System.Windows.Markup.IComponentConnector
	{
		private DispatcherTimer FTTimer;

		internal Grid ConnectingGrid;

		internal System.Windows.Controls.TextBlock TransferredFilename;

		private bool _contentLoaded;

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

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri("/RPCHelpDeskViewerHostKeyPopup;component/allowdenyconfirmation.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.ConnectingGrid = (Grid)target;
				return;
			case 2:
				this.TransferredFilename = (System.Windows.Controls.TextBlock)target;
				return;
			default:
				this._contentLoaded = true;
				return;
			}
		}
	}
}
