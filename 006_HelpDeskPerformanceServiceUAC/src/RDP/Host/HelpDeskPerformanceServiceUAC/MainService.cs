using System;
using CalvaBex.Common;

namespace CalvaBex.Host
{
    // The performance host service as run by HelpDeskPerformanceServiceUAC (user mode, UAC): loads the host settings,
    // follows settings.json changes, and closes the codec processes it started when it is stopped.
    public class MainService
    {
        private readonly RpcAppConnect rpcAppConnect = new RpcAppConnect();
        private readonly NamedPipe namedPipe = new NamedPipe();

        public void Start(string[] args)
        {
            RpcAppDef.IsUAC_Mode = true;
            LogWriter.Info("***** Starting performance service (UAC) v" + ApplicationUtils.GetProductVersion() + " " + string.Join(" ", args ?? new string[0]) + " *****");

            StorageFactory.DefaultStorage.LoadSettings();
            namedPipe.PipeNotify += OnPipeNotify;
            CalvaBexNotifier.Instance.RegistrationStatusUpdated += OnRegistrationStatusUpdated;
            CalvaBexNotifier.Instance.FeatureStatusUpdated += OnFeatureStatusUpdated;
            SettingsFileMonitor.Instance.Start();
            LogWriter.Info("Registration valid: " + SettingsFileMonitor.Instance.IsRegistrationValid + ", host enabled: " + StorageFactory.DefaultStorage.IsHostEnabled());
        }

        public void StopService()
        {
            LogWriter.Info("***** Stopping performance service (UAC) *****");
            SettingsFileMonitor.Instance.Stop();
            CalvaBexNotifier.Instance.RegistrationStatusUpdated -= OnRegistrationStatusUpdated;
            CalvaBexNotifier.Instance.FeatureStatusUpdated -= OnFeatureStatusUpdated;
            namedPipe.PipeNotify -= OnPipeNotify;
            rpcAppConnect.CloseAllApps();
        }

        private void OnRegistrationStatusUpdated()
        {
            LogWriter.Info("Registration status updated, valid: " + SettingsFileMonitor.Instance.IsRegistrationValid);
            if (!SettingsFileMonitor.Instance.IsRegistrationValid)
            {
                rpcAppConnect.CloseAllApps();
            }
        }

        private void OnFeatureStatusUpdated()
        {
            RpcAppFeatures features = StorageFactory.DefaultStorage.GetFeatures();
            LogWriter.Info("Feature settings updated: " + (features != null ? features.ToString() : "none"));
        }

        private void OnPipeNotify(Pipe pipe)
        {
            if (pipe.CodecConnectionStatus == CodecConnectionStatus.AdminCredential)
            {
                rpcAppConnect.ProcessAdminCredentialsReceived(pipe.AdminCredentials);
            }
        }
    }
}
