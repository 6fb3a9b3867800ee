namespace NorlaDex.Models
{
    /// <summary>
    /// Mediator message names: one per page to navigate to, and the error text of an unexpected failure.
    /// </summary>
    public enum ApplicationMessages
    {
        OnNavigationToMainEnrollScreen,
        OnNavigationToEnrollFingerprintScreen,
        OnNavigationToEnrollFingerprintResultScreen,
        OnNavigationToSendToServerResultScreen,
        OnNavigationToEnrollCardScreen,
        OnNavigationToEnrollCardResultScreen,
        OnNavigationToApplicationSettingsScreen,
        OnNavigationToRegisterDeviceScreen,
        OnNavigationToRegistedDeviceAuthScreen,
        OnNavigationToPreviousScreen,
        INTERNAL_ERROR
    }
}
