// Stand-in for the Hardcodet WPF tray icon library; it hands balloon tips on to H.NotifyIcon.Wpf.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The tray icon of H.NotifyIcon.Wpf with the balloon tip call the application uses.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, ToNotificationIcon(symbol));
        }

        private static NotificationIcon ToNotificationIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info:
                    return NotificationIcon.Info;
                case BalloonIcon.Warning:
                    return NotificationIcon.Warning;
                case BalloonIcon.Error:
                    return NotificationIcon.Error;
                default:
                    return NotificationIcon.None;
            }
        }
    }
}
