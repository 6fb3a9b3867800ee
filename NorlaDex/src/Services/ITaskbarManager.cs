using Hardcodet.Wpf.TaskbarNotification;

namespace NorlaDex.Services
{
    public interface ITaskbarManager
    {
        /// <summary>
        /// Title and message are resource keys.
        /// </summary>
        void ShowBalloonTip(string title, string msg, BalloonIcon icon);
    }
}
