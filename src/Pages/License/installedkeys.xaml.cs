/*
 * Lists installed license keys as SerialKeysInfoCtrl rows, taking each key's name, value and a
 * "Valid Till" year-and-quarter worked out from the name. The page resizes the host window when it
 * opens; on Home it restores the 650 or 550 size that ActDeactPage was using, according to
 * showAuth, and navigates back.
 */
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GrapeCity.Installers.Ultimate.Pages.License
{
    /// <summary>
    /// Interaction logic for InstalledKeys.xaml
    /// </summary>
    public partial class InstalledKeys : Page
    {
        #region Declarations
        private object SentWindow;
        private NavigationWindow _navWindow;
        private bool _showAuth;
        #endregion

        #region Constructor
        public InstalledKeys(string[] keys, bool showAuth, NavigationWindow navWindow)
        {
            // Required to initialize variables 
            InitializeComponent();

            _navWindow = navWindow;
            _showAuth = showAuth;
            // Resizes the window for the key list.
            GraphicOps.AnimateSize(470, 635, AnimationMode.Fast, navWindow);
            
            foreach (string item in keys)
            {
                // Each entry needs at least one ';', with the name before it and the key after it.
                string[] keyDetails = item.Split(';');
                string key = keyDetails[1].Trim();
                string keyName = keyDetails[0].Trim();

                string validtill = string.Format("Valid Till: {0}", GetValidTill(keyName));                    

                SerialKeysInfoCtrl ski = new SerialKeysInfoCtrl(key, validtill, keyName);

                StackPnlKey.Children.Add(ski);
            }
        }
        #endregion

        #region Events
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Restores the size ActDeactPage had before navigating here.
            GraphicOps.AnimateSize(_showAuth ? 650 : 550, 576, AnimationMode.Fast, _navWindow);
            NavigationService.GoBack();
        }
        #endregion

        #region Helpers        
        /// <summary>
        /// For example, the name "AB417-X" gives first segment "AB417", whose characters 2–4 are
        /// "417". The year is "20"+"17"=2017 and the quarter is "4", so the result is "2018 Q4".
        /// The first segment must be at least five characters long.
        /// </summary>
        private string GetValidTill(string key)
        {
            string yr = key.Split('-')[0].Trim().Substring(2, 3);
            string year = "20" + yr.Substring(1, 2);
            string quat = yr.Substring(0, 1);
            return (int.Parse(year) + 1).ToString() + " Q" + quat ;            
        }
        #endregion
    }
}
