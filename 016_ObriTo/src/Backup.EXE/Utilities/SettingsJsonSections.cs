namespace ObriTo
{
    // Sections of the performance settings.json that SerializationClasses writes; members are the ones CodecJson and
    // PerformanceCodecJson fill.
    public class Registration
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token { get; set; }
    }

    public class Features
    {
        public bool enableRecording { get; set; }
        public bool enableChat { get; set; }
        public bool enableUDP { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableFileTransfer { get; set; }
        public bool enableBHS { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableRestart { get; set; }
        public bool enableHideWallPaper { get; set; }
    }

    public class Accesscontrolsettings
    {
    }

    public class Helpdesksettings
    {
    }
}
