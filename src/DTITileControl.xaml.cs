using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
	/// <summary>
	/// Interaction logic for DTITileControl.xaml
	/// </summary>
	public partial class DTITileControl : System.Windows.Controls.UserControl
	{
		private TileTypeEnum _tileType;

		private string HelpLink;

		public event EventHandler TileButtonClicked;

// added for installation options
		 
        public enum TileInstallMode
		{
			DownloadOnly,
			DownloadAndInstall,
			Install
		}

		/// <summary>
		/// Initializes an instance of the DTITileControl class
		/// </summary>
		/// <param name="id">ID of the JDownloader package(s) that make up this tile</param>
		/// <param name="installOption">Determines if this tile is downloaded only, installed silently or installed interactively.</param>
		/// <param name="tileText">The text that will be shown on the tile.</param>
		/// <param name="tileColor">The color of the tile</param>
		/// <param name="tileImage">The image that will be shown on the tile.</param>
		public DTITileControl(string id, int installOption, string tileText, Brush tileColor, ImageSource tileImage, string msiUrl, string msiUrl64, string checkKey, string version, string helpLink)
		{
			InitializeComponent();
					
			this.TileTitle = tileText;

			this.Id = id;
			this.Installable = installOption != (int)OptionTypes.Download && !msiUrl.ToLower().EndsWith(".zip") && !msiUrl.ToLower().EndsWith(".vsix");
			if (!this.Installable || installOption == (int)OptionTypes.Download)
				this.DownloadOnly = true;
			else if (installOption == (int)OptionTypes.Unattended)
				this.SilentInstall = true;
			else if (installOption == (int)OptionTypes.Interactive)
				this.InteractiveInstall = true;

			this.DownloadUrl = msiUrl;
			this.DownloadUrl64 = msiUrl64;
			this.TileColor = tileColor == null ? Brushes.Transparent : tileColor;
			this.TileImage = tileImage;
			this.TileType = TileTypeEnum.Default;
			DwnldInstlChk.IsChecked = true;
			DwnldChk.IsChecked = false;
			if (helpLink != null)
			{
				HelpLink = string.Format(".resources.{0}", helpLink);	
			}

			this.InstallMode = this.DownloadOnly ? TileInstallMode.DownloadOnly : TileInstallMode.DownloadAndInstall;

			#region Eval Border stuff
			if (Global.UltimateLicenseFound)
				this.brdrEval.Visibility = Visibility.Hidden;
			else if (checkKey == null)
				this.brdrEval.Visibility = Visibility.Hidden;
			else
			{
				string[] keys = checkKey.Split(',');

				bool hideEval = false;
				foreach (var key in keys)
				{
					if (key == "ent" && Misc.CheckIfEnterpriseKey(version))
					{
						hideEval = true;
						break;
					}

                    else if (key == "wij" && Misc.CheckIfWijmoKey(version))
                    {
                        hideEval = true;
                        break;
                    }
					else if (key == "ult" && Misc.CheckIfUltimateInstalled())
					{
						hideEval = true;
						break;
					}
					else if(key == "api" && Misc.CheckIfAPIKey(version))
					{
						hideEval = true;
						break;
					}
				}
				this.brdrEval.Visibility = hideEval ? Visibility.Hidden : Visibility.Visible;
			}
			#endregion

			var products = Global.ProductXml.Root.Descendants("Product").Where(p => p.Attribute("name").Value == tileText);
			string toolTipHeader = products?.FirstOrDefault()?.Attribute("ToolTipHeader")?.Value;
			ToolTipHeader.Text = toolTipHeader != null ? toolTipHeader : tileText;
		}

		#region Public Properties

		#region StandardProperties
		/// <summary>
		/// The ID of the JDownloader package(s) that make up this tile
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Determines if this tile is installable or downloadable only.
		/// </summary>
		public bool Installable { get; set; }

		/// <summary>
		/// Download size in MB
		/// </summary>
		public int DownloadSize { get; set; }

		/// <summary>
		/// Download size for 64-bit download in MB
		/// </summary>
		public int DownloadSize64 { get; set; }

		/// <summary>
		/// URL to the MSI
		/// </summary>
		public string DownloadUrl { get; set; }
		/// <summary>
		/// URL to the MSI for 64-bit
		/// </summary>
		public string DownloadUrl64 { get; set; }

		/// <summary>
		/// String which contains the Product Title taken from Settings
		/// </summary>
		public string ProductTitleString { get; set; }

		/// <summary>
		/// String which contains the Product Version taken from Settings
		/// </summary>
		public string ProductVersionString { get; set; }

		#endregion StandardProperties

		#region UltimateSpecificProperties

		/// <summary>
		/// Set to true if this component will be installed silently.
		/// </summary>
		public bool SilentInstall { get; set; }

		/// <summary>
		/// Set to true if the user should be prompted to install this component interactively.
		/// </summary>
		public bool InteractiveInstall { get; set; }

		/// <summary>
		/// Set to true if this component isn't installable and should only be downloaded.
		/// </summary>
		public bool DownloadOnly { get; set; }

		/// <summary>
		/// Get or Set if the product is completed or not
		/// </summary>
		public bool Completed { get; set; }

		/// <summary>
		/// Get or Set if the product is completed or not for 64-bit
		/// </summary>
		public bool Completed64 { get; set; }



		/// <summary>
		/// URL of the help file
		/// </summary>
		public string DownloadHelpUrl { get; set; }

		/// <summary>
		/// Download size of the help file in MB
		/// </summary>
		public long DownloadHelpSize { get; set; }

		public string AdImage { get; set; }


		/// <summary>
		/// Text displaying all missing prerequisites
		/// </summary>
		public string MissingPrerequisitesString { get; set; }

		/// <summary>
		/// How this tile should be installed
		/// </summary>
		public TileInstallMode InstallMode { get; set; }




		#endregion UltimateSpecificProperties


		#endregion

		#region Public Routed Properties

		/// <summary>
		/// Title of the tile that should be shown
		/// </summary>
		public string TileTitle { get; set; }

		/// <summary>
		/// Text describing the tile packages
		/// </summary>
		public string Blurb { set { this.ToolTipBody.Text = value; } get { return this.ToolTipBody.Text; } }

		/// <summary>
		/// The color to be used side the Tile element
		/// </summary>
		[Bindable(true)]
		public Brush TileColor { set { this.ButtonBorder.Background = value; } get { return ButtonBorder.Background; } }

		/// <summary>
		/// The image source to be shown on the tile
		/// </summary>
		[Bindable(true)]
		public ImageSource TileImage { set { this.imgTileImage.Source = value; } get { return imgTileImage.Source; } }

		/// <summary>
		/// Is this tile selected for installation
		/// </summary>
		public bool Selected { set { this.cbSelect.IsChecked = value; } get { return cbSelect.IsChecked.Value; } }




		/// <summary>
		/// What type of tile is this
		/// </summary>
		public TileTypeEnum TileType
		{
			get
			{
				return this._tileType;
			}

			set
			{
				this._tileType = value;
				SetTileType();
			}
		}

        #endregion

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            if (cbSelect.Visibility == System.Windows.Visibility.Hidden)
            {
                if(!string.IsNullOrEmpty(HelpLink))
                {
                    string fileName = Check.Misc.ExtractResourceToTemp(HelpLink, "UltimateIconLibrary.pdf", "");
                    if(string.IsNullOrEmpty(fileName)) { return; }

                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = fileName
                    };
                    process.StartInfo = startInfo;
                    process.Start(); 
                    process.Dispose();
                }
                return;
            }

            this.cbSelect.IsChecked = Selected = !Selected;
            cbSelect_Click(sender, e);
		}

		private void TileButton_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		private void TileButton_MouseLeave(object sender, MouseEventArgs e)
		{
		}

		#region Private Methods

		/// <summary>
		/// Internal event to modify locked, alert, check, and tooltip parameters based on corresponding tilestatus
		/// </summary>
		void SetTileType()
		{
			AlertToolTip.Text = string.Empty;

			switch (this.TileType)
			{
				case TileTypeEnum.Default:
					imgTileAlert.Visibility = Visibility.Hidden;
					break;
				case TileTypeEnum.Installed:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = System.Windows.Application.Current.Resources["AlreadyInstallText"].ToString();
					AlertToolTipHeader.Text = System.Windows.Application.Current.Resources["AlreadyInstallHeader"].ToString();
					this.cbSelect.Visibility = System.Windows.Visibility.Hidden;
					DwnldChk.Visibility = System.Windows.Visibility.Hidden;
					DwnldInstlChk.Visibility = System.Windows.Visibility.Hidden;
					this.Selected = false;
					cbSelect_Click(null, null);
					break;
				case TileTypeEnum.AlreadyDownloaded:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = "Already Downloaded";
					AlertToolTipHeader.Text = "Install Only";
					DwnldInstlChk.Visibility = System.Windows.Visibility.Hidden;
					DwnldChk.Visibility = System.Windows.Visibility.Hidden;
					InstlChk.Visibility = System.Windows.Visibility.Visible;
					InstlChk.IsChecked = true;
					cbSelect_Click(null, null);
					break;
				case TileTypeEnum.OlderVersion:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = System.Windows.Application.Current.Resources["OlderVersionText"].ToString();
					AlertToolTipHeader.Text = "Older Version Installed";
					break;
				case TileTypeEnum.NewerVersion:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = System.Windows.Application.Current.Resources["NewerVersionText"].ToString();
					AlertToolTipHeader.Text = "Newer Version Installed";
					this.cbSelect.Visibility = System.Windows.Visibility.Hidden;
					this.Selected = false;
					cbSelect_Click(null, null);
					break;
				case TileTypeEnum.DownloadOnly:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = System.Windows.Application.Current.Resources["DownloadOnlyText"].ToString();
					AlertToolTipHeader.Text = "Download Only";
					break;
				case TileTypeEnum.MissingPrerequisites:
					imgTileAlert.Visibility = Visibility.Visible;
					AlertToolTip.Text = System.Windows.Application.Current.Resources["MissingPrerequisites"].ToString() + "\n" + this.MissingPrerequisitesString;
					AlertToolTipHeader.Text = System.Windows.Application.Current.Resources["MissingPrerequisitesHeader"].ToString();
					this.cbSelect.Visibility = System.Windows.Visibility.Hidden;
					this.Selected = false;
					cbSelect_Click(null, null);
					break;
				default:
					imgTileAlert.Visibility = Visibility.Hidden;
					break;
			}
		}
		#endregion

		#region Tile Add/Delete Event
		public delegate void TileAddedEventHandler(object sender, EventArgs e);
		public event TileAddedEventHandler TileAdded;

		public delegate void TileRemovedEventHandler(object sender, EventArgs e);
		public event TileRemovedEventHandler TileRemoved;

		/// <summary>
		/// This event get raise when an item gets added
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnTileAdded(EventArgs e)
		{
			if (TileAdded != null)
				TileAdded(this, e);
		}

		/// <summary>
		/// This event get raise when an item gets deleted
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnTileDeleted(EventArgs e)
		{
			if (TileRemoved != null)
				TileRemoved(this, e);
		}
		#endregion

        private void cbSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.cbSelect.IsChecked == true)
			{
				OnTileAdded(EventArgs.Empty);
			}

			if (this.cbSelect.IsChecked == false)
			{
				OnTileDeleted(EventArgs.Empty);
			}

			if (this.cbSelect.IsChecked == false)
			{
				if (this.TileType != TileTypeEnum.AlreadyDownloaded)
				{
					this.DwnldChk.IsChecked = false;
					this.DwnldInstlChk.IsChecked = false;
					this.DwnldChk.IsEnabled = false;
					this.DwnldInstlChk.IsEnabled = false;

				}
				else
				{
					this.InstlChk.IsChecked = false;
					this.InstlChk.IsEnabled = false;
				}

			}
			else
			{
				if (this.TileType != TileTypeEnum.AlreadyDownloaded)
				{
					this.DwnldChk.IsEnabled = true;
					this.DwnldInstlChk.IsEnabled = true;
					if (this.InstallMode == TileInstallMode.DownloadAndInstall)
						this.DwnldInstlChk.IsChecked = true;
					else
						this.DwnldChk.IsChecked = true;
				}
				else
				{
					this.InstlChk.IsChecked = true;
					this.InstlChk.IsEnabled = true;
				}
			}

			if (TileButtonClicked != null)
            {
                TileButtonClicked(this, new EventArgs());
            }

			try
			{
				if (e != null)
					e.Handled = true;
			}
			catch (Exception ex)
			{
				CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 383.ToString());
				CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
					CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
			}
        }

		private void DownloadOnlyChecked(object sender, RoutedEventArgs e)
		{
			if (this.cbSelect.IsChecked == true)
			{
				this.DwnldInstlChk.IsChecked = false;
				this.DwnldChk.IsChecked = true;
				this.InstallMode = TileInstallMode.DownloadOnly;
			}
		}

		private void DownloadAndInstallChecked(object sender, RoutedEventArgs e)
		{
			if (this.cbSelect.IsChecked == true)
			{
				this.DwnldChk.IsChecked = false;
				this.DwnldInstlChk.IsChecked = true;
				this.InstallMode = TileInstallMode.DownloadAndInstall;
			}
		}

		private void DownloadOnlyCheckedM(object sender, MouseButtonEventArgs e)
		{
			DownloadOnlyChecked(sender, null);
		}
		private void DownloadAndInstallCheckedM(object sender, MouseButtonEventArgs e)
		{
			DownloadAndInstallChecked(sender, null);
		}

		private void InstlChk_Checked(object sender, RoutedEventArgs e)
		{
			if (this.cbSelect.IsChecked == true)
			{
				this.DwnldChk.IsChecked = false;
				this.DwnldInstlChk.IsChecked = false;
				this.InstlChk.IsChecked = true;
				this.InstallMode = TileInstallMode.Install;
			}
		}

        private void ButtonBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            if(TileType != TileTypeEnum.Installed && TileType != TileTypeEnum.MissingPrerequisites && TileType != TileTypeEnum.NewerVersion)
            {
                ButtonBorder.Style = (Style)System.Windows.Application.Current.Resources["TileBorderStyleActive"];
            }
        }

        private void ButtonBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonBorder.Style = (Style)System.Windows.Application.Current.Resources["TileBorderStyle"];
        }

        public enum TileTypeEnum
        {
            Default,
            Installed,
            OlderVersion,
			DownloadOnly,
			MissingPrerequisites,
			NewerVersion,
            AlreadyDownloaded
        }
    }
}
