namespace LordeFen
{
    public enum ExeNameEnum
    {
        CodecEngine,
        CoreViewer,
        FileTransfer,
        CommandLine ,
        DesktopShortcut,
        CodecChat, 
        Printer, 
        Service
    }
}
