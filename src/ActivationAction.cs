namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Possible activation actions under LicensePage
    /// </summary>
    public enum ActivationAction
    {
        Trial,
        /// <summary>
        /// In this case Authorization number and activation code are passed on command line as
        /// "/au:authorization number:activation code" option.
        /// </summary>
        ActivateSilently, 
        ActivateByPhone,
        ActivateByEmail, 
        ActivateOnWebSite,
        Deactivate
    }
}
