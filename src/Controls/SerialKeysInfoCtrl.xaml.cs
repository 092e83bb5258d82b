/*
 * Shows one licence key as a row of three text fields: the product name, the serial and the
 * valid-till text, each set once in the constructor.
 */
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for SerialKeysInfoCtrl.xaml
    /// </summary>
    public partial class SerialKeysInfoCtrl : UserControl
    {
        public SerialKeysInfoCtrl(string productName, string validTill, string serial)
        {
            InitializeComponent();
            txtProduct.Text = productName;
            txtSerial.Text = serial;
            txtValidTill.Text = validTill;
        }
    }
}
