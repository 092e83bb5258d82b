namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// How a tile's product is installed (DTITileControl's installOption).
    /// </summary>
    public enum OptionTypes
    {
        /// <summary>
        /// Installed silently.
        /// </summary>
        Unattended = 0,

        /// <summary>
        /// Only downloaded.
        /// </summary>
        Download = 1,

        /// <summary>
        /// Installed through the product's own installer screens.
        /// </summary>
        Interactive = 2
    }
}
