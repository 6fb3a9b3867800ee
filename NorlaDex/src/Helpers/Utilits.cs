using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using NorlaDex.Models;

namespace NorlaDex.Helpers
{
    public static class Utilits
    {
        public static ApplicationSettings GetApplicationSettings()
        {
            return ApplicationSettings.Current;
        }

        public static string GetLastLogin()
        {
            return ApplicationSettings.Current.LastLogin;
        }

        public static void SetLastLogin(string login)
        {
            ApplicationSettings.Current.LastLogin = login;
            ApplicationSettings.Current.Save();
        }

        /// <summary>
        /// Drops the device's registration and credentials; the device signs in as new after a
        /// restart.
        /// </summary>
        public static void ForgetCloud()
        {
            var settings = ApplicationSettings.Current;
            settings.IsDeviceRegistered = false;
            settings.DeviceName = string.Empty;
            settings.DeviceLogin = string.Empty;
            settings.DevicePassword = string.Empty;
            settings.Save();
        }

        public static void RestartApplication()
        {
            Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The same name always gives the same id, so the device keeps its topics across starts.
        /// </summary>
        public static Guid GetDeviceID(string deviceName)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(deviceName ?? string.Empty)));
            }
        }

        /// <summary>
        /// Grades a template quality of 0 to 100; 0, the value of a failed enroll, is UNKNOWN.
        /// </summary>
        public static EmployeeFingerQuality GetEmployeeFingerQuality(double quality)
        {
            if (quality <= 0) return EmployeeFingerQuality.UNKNOWN;
            if (quality < 40) return EmployeeFingerQuality.BAD;
            if (quality < 60) return EmployeeFingerQuality.NORMAL;
            if (quality < 80) return EmployeeFingerQuality.GOOD;
            return EmployeeFingerQuality.EXCELLENT;
        }
    }
}
