using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// A message line in ProgressPage's progress panel.
    /// </summary>
    public partial class ProgressMessageControl : UserControl
    {
        public ProgressMessageControl(string message)
        {
            InitializeComponent();
            MessageTxt.Text = message;
        }
    }
}
