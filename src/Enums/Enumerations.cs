namespace GrapeCity.Installers.Ultimate.Enums
{
    /// <summary>
    /// Exit code returned by the C1LicenseActivation application.
    /// </summary>
    public enum ApplicationExitCode
    {
        /// <summary>
        /// Error! Exit code not defined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// User canceled application.
        /// </summary>
        Cancel = 1,

        /// <summary>
        /// Bad or missing parameters.
        /// </summary>
        BadOrMissingParameters = 2,

        /// <summary>
        /// License activation failed.
        /// </summary>
        FailedToActivate = 3,

        /// <summary>
        /// License deactivation failed.
        /// </summary>
        FailedToDeactivate = 4,

        /// <summary>
        /// License activation with valid serial number succeeded.
        /// </summary>
        LicenseActivated = 5,

        /// <summary>
        /// License deactivation succeeded.
        /// </summary>
        LicenseDeactivated = 6,

        /// <summary>
        /// Operation failed because of a memory error.
        /// </summary>
        OutOfMemory = 7,

        /// <summary>
        /// WinInet error.
        /// </summary>
        WininetError = 8,

        /// <summary>
        /// Error when communicating with the ActivationServer.
        /// </summary>
        ActivationServerError = 9,

        /// <summary>
        /// Invalid serial number.
        /// </summary>
        InvalidSerialNumber = 10,

        /// <summary>
        /// Activation attempt on already activated serial.
        /// </summary>
        ActivationDenied = 11,

        /// <summary>
        /// Evaluation license server activation succeeded.
        /// </summary>
        EvalLicenseActivated = 12,

        /// <summary>
        /// Evaluation license server activation failed.
        /// </summary>
        EvalLicenseFailed = 13,
    }

    /// <summary>
    /// Supported action during license activation/trial.
    /// </summary>
    public enum ActivationAction
    {
        /// <summary>
        /// Start Trial.
        /// </summary>
        Trial = 0,

        /// <summary>
        /// Silently activate a license serial.
        /// </summary>
        ActivateSilently = 1,

        /// <summary>
        /// Activate a license serial by calling the GrapeCity team.
        /// </summary>
        ActivateByPhone = 2,

        /// <summary>
        /// Activate a license serial over email.
        /// </summary>
        ActivateByEmail = 3,

        /// <summary>
        /// Activate a license serial over web.
        /// </summary>
        ActivateOnWebSite = 4,

        /// <summary>
        /// Deactivate a previously activated license serial.
        /// </summary>
        Deactivate = 5
    }
}
