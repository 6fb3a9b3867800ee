/*
 * Current is read from the JSON file once, the first time the class is used, and is shared by the
 * whole program. Changes stay in memory until Save writes every property back, with enums as
 * names.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace NorlaDex.Models
{
    /// <summary>
    /// The application's settings, kept in NorlaDex.settings.json beside the executable. The file
    /// ships with defaults; Save writes the current values over it.
    /// </summary>
    public class ApplicationSettings
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly string _settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorlaDex.settings.json");
        /// <summary>
        /// StringEnumConverter writes enums such as Locale as their names, e.g. "ru_RU", and reads
        /// them back the same way.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// If the file is missing or unreadable, Load throws inside the type initializer, which
        /// surfaces as a TypeInitializationException on first use.
        /// </summary>
        public static ApplicationSettings Current { get; } = Load();

        public CloudTypes CloudType { get; set; }
        public string CloudUrl { get; set; }
        public bool IsDeviceRegistered { get; set; }
        public string DeviceName { get; set; }
        public string DeviceLogin { get; set; }
        public string DevicePassword { get; set; }
        public bool ShowEmployeeShortName { get; set; }
        public bool CardReaderEnabled { get; set; }
        public SupportedCardReaders CardReaderType { get; set; }
        public bool BiometricScannerEnabled { get; set; }
        public Locales Locale { get; set; }
        public string LastLogin { get; set; }

        /// <summary>
        /// JsonIgnore keeps the version, which is read from the assembly, out of the file.
        /// </summary>
        [JsonIgnore]
        public string ApplicationVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// When the write fails, this returns false and logs, without throwing.
        /// </summary>
        public bool Save()
        {
            try
            {
                File.WriteAllText(_settingsFile, JsonConvert.SerializeObject(this, _jsonSettings));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "error save application settings to " + _settingsFile);
                return false;
            }
        }

        private static ApplicationSettings Load()
        {
            return JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(_settingsFile), _jsonSettings);
        }
    }
}
