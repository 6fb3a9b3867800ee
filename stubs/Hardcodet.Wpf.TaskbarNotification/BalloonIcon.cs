// Stand-in for the Hardcodet WPF tray icon library; it hands balloon tips on to H.NotifyIcon.Wpf.
namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The symbol shown in a balloon tip.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
