namespace CalvaBex.Common
{
    // Status numbers the codec sends on the host pipe: "<status>|<machineId>|<msg>".
    public enum CodecConnectionStatus
    {
        ConnectionSuccess,
        SetStartTime,
        ConnectionFlowUpdate,
        ConnectionType,
        RDPSwitchSession,
        AdminCredential,
        SessionQualityStatistic
    }

    // Commands the host writes to the codec pipe: "<command>|<msg>".
    public enum RemotePCPerformanceGeneralCommands
    {
        ViewerSessionId,
        UserWebSettingChanged
    }
}
