using System;

namespace CalvaBex.Common
{
    // Hands settings.json changes noticed by SettingsFileMonitor on to the host service.
    public class CalvaBexNotifier
    {
        public static CalvaBexNotifier Instance = new CalvaBexNotifier();

        public event Action RegistrationStatusUpdated;
        public event Action FeatureStatusUpdated;

        private CalvaBexNotifier()
        {
        }

        public void NotifyRegistrationStatusUpdate()
        {
            RegistrationStatusUpdated?.Invoke();
        }

        public void NotifyFeatureStatusUpdate()
        {
            FeatureStatusUpdated?.Invoke();
        }
    }
}
