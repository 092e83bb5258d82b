namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// The user's details sent with a licence activation
    /// </summary>
    public class PersonalDetail
    {
        #region Properties (3) 

        public string Name { get; set; }

        public string CompanyName { get; set; }

        public string Key { get; set; }
        #endregion Properties 
    }
}
