namespace ObriTo
{
    /// <summary>Icon of the tray balloon tip; same values as System.Windows.Forms.ToolTipIcon, to which NotifyIcon casts it.</summary>
    public enum BalloonTipIcon
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
