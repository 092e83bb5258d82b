namespace GrapeCity.Installers.Ultimate
{
    public enum ApplicationExitCode
    {
        /// <summary>
        /// Specifies an unknown license activation/deactivation issue
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Specifies a user cancelation during license activation/deactivation
        /// </summary>
        Cancel = 1,
        /// <summary>
        /// Specifies exit during license activation/deactivation encoutered bad or missing command-line arguments
        /// </summary>
        BadOrMissingParameters = 2,
        /// <summary>
        /// Specifies the failure to activate the license
        /// </summary>
        FailedToActivate = 3, // the license was not activated
        /// <summary>
        /// Specifies the failure to deactivate the license.
        /// </summary>
        FailedToDeactivate = 4,
        /// <summary>
        /// Specifies successful license activation.
        /// </summary>
        LicenseActivated = 5,
        /// <summary>
        /// Specifies successful license deactivation.
        /// </summary>
        LicenseDeactivated = 6,
        /// <summary>
        /// Specifies out-of-memory exit during license activation/deactivation.
        /// </summary>
        OutOfMemory = 7,
        /// <summary>
        /// Specifies a wininet related issue during license activation/deactivation.
        /// </summary>
        WininetError = 8,
        /// <summary>
        /// Specifies an error message received from the license activation server.
        /// </summary>
        ActivationServerError = 9,
        /// <summary>
        /// Specifies an invalid serial number received from the license activation server.
        /// </summary>
        InvalidSerialNumber = 10,
        /// <summary>
        /// Specifies that license activation was denied.
        /// </summary>
        ActivationDenied = 11,
        /// <summary>
        /// Specifies successful activation of trial license.
        /// </summary>
        EvalLicenseActivated = 12,
        /// <summary>
        /// Specifies unsuccessful activation of trial license.
        /// </summary>
        EvalLicenseFailed = 13
    }
}
