namespace NorlaDex.Models
{
    /// <summary>
    /// Page names; each equals the Name of its view model.
    /// </summary>
    public enum ViewModelsNames
    {
        LoginWiewModel,
        MainEnrollViewModel,
        EnrollFingerprintViewModel,
        EnrollFingerprintResultViewModel,
        SendToServerResultViewModel,
        EnrollCardViewModel,
        EnrollCardResultViewModel,
        ApplicationSettingsViewModel,
        RegisterDeviceVewModel,
        RegistedDeviceAuthViewModel
    }
}
