namespace IxvaVan.Common
{
    /// <summary>
    /// Status lines the viewer writes to the deep-integration pipe: "&lt;int&gt;|&lt;machineId&gt;[|msg]".
    /// </summary>
    public enum DeepIntegrationOutMessage
    {
        BrokerNotReady,
        ChatClosed,
        ChatConnectionInProgress,
        ChatStarted,
        CodecClosed,
        ConnectRequestCancelled,
        ConnectRequestTimedOut,
        Connecting,
        ConnectionNotReady,
        ConnectionNotReadyChat,
        ConnectionNotReadyFTU,
        ConnectionSuccess,
        ConnectionType,
        FTUAuthenticationCancelled,
        FTUAuthenticationTimedOut,
        FTUClosed,
        FTUConnected,
        FTUConnectionInProgress,
        FTUErrorCheckPolicyPackage,
        FTUErrorCheckRemoteUserLogOff,
        FTUStarted,
        HostConnected,
        HostConnectionInProgress,
        HostDetailNotAvailable,
        HostDetailNotAvailableFTU,
        HostInvalidToken,
        HostIsThisComputer,
        HostIsThisComputerFTU,
        HostNotReady,
        HostNotReadyChat,
        HostNotReadyFTU,
        HostOffline,
        HostOfflineFTU,
        InvalidToken,
        PermissionDenied,
        SendErrorReportFailed,
        SendErrorReportInProgress,
        SendErrorReportNoLog,
        SendErrorReportProgress,
        SendErrorReportStartedProcessing,
        SendErrorReportSuccess,
        WaitingforthePermission
    }

    /// <summary>
    /// Commands the integrating application sends on the deep-integration pipe: "&lt;int&gt;|...".
    /// </summary>
    public enum CalvaBexPerformanceCommand
    {
        ConnectToHost,
        ConnectToChat,
        ConnectToFTU,
        Restart,
        RestartSafeMode,
        CloseConnection,
        SendErrorReport,
        CloseFTUConnection,
        ExitApp
    }

    /// <summary>
    /// Status lines the codec sends on its per-session pipe: "&lt;int&gt;|&lt;machineId&gt;|&lt;msg&gt;".
    /// </summary>
    public enum ConnectionProgressStatus
    {
        ConnectionSuccess,
        SetStartTime,
        ConnectionFlowUpdate,
        ConnectionType,
        ChatStarted,
        ChatClosed,
        FTUStarted,
        FTUClosed,
        CodecClosed,
        InvalidToken,
        Authenticating,
        WaitingforthePermission,
        AuthenticationCancelled,
        PermissionDenied,
        AuthenticationSuccess,
        PermissionGranted
    }

    /// <summary>
    /// Commands the viewer writes to the codec's per-session pipe: "&lt;int&gt;|&lt;msg&gt;".
    /// </summary>
    public enum CalvaBexPerformanceGeneralCommands
    {
        ViewerSessionId,
        UserWebSettingChanged
    }

    /// <summary>
    /// Progress of the error-report upload, as reported by S3CompatibleLogUploader.LogNotify.
    /// </summary>
    public enum S3ProgressStatus
    {
        Started,
        InProgress,
        NoLog,
        Failed,
        Progress,
        Completed
    }

    public enum CalvaBexPerformanceStatus
    {
        SendErrorReportFileSize = 100
    }
}
