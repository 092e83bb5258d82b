using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for ProxySettingCtrl.xaml
    /// </summary>
    public partial class ProxySettingCtrl : UserControl
    {
        public ProxySettingCtrl()
        {
            InitializeComponent();
        }
    }
}
