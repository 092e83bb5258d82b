namespace GrapeCity.Installers.Ultimate.Containers
{
    /// <summary>
    /// An installed product as its Uninstall key names it (RegistryOperations.GetGCInstalls).
    /// </summary>
    public class GrapeCityContainer
    {
        /// <summary>
        /// The key's DisplayName, compared with a catalog product's ControlPanelEntry.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// The key's DisplayVersion.
        /// </summary>
        public string Version { get; set; }
    }
}
