/*
 * Shows taskbar balloon tips whose title and message are used as keys into the application's
 * resources, so each is replaced by its resource text before display.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System.Resources;

namespace NorlaDex.Services
{
    public class TaskbarManager : ITaskbarManager
    {
        private readonly TaskbarIcon _taskbarIcon = null;
        private ResourceManager _resourceManager = null;
        private object _mutex = new object();

        public TaskbarManager(TaskbarIcon taskbarIcon)
        {
            _resourceManager = new ResourceManager(typeof(Properties.Resources));
            _taskbarIcon = taskbarIcon;
        }


        public void ShowBalloonTip(string title, string msg, BalloonIcon icon)
        {
            _taskbarIcon.ShowBalloonTip(GetLocalizedText(title), GetLocalizedText(msg), icon);
        }                

        private string GetLocalizedText(string msg)
        {         
            var stringFromLanguageFile = _resourceManager.GetString(msg);
            if (string.IsNullOrWhiteSpace(stringFromLanguageFile) == false)
            {
                return stringFromLanguageFile;
            }

            // A key with no text or only blank text in the resources is shown wrapped in percent
            // signs, so "Saved" becomes "%%Saved%%".
            return string.Format("%%{0}%%", msg);
        }
    }
}
