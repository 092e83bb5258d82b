/*
 * Hosts the installer's page navigation and picks the first page at startup. It shows an internet
 * error page when there is no connection or GetProductsXml returns false, and the home page
 * otherwise. It also removes the Backspace shortcut for going back and lets the window be dragged
 * with the left mouse button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using GrapeCity.Installers.Ultimate.Pages;


namespace GrapeCity.Installers.Ultimate
{
	/// <summary>
	/// Interaction logic for HomeWindow.xaml
	/// </summary>
	public partial class HomeWindow : NavigationWindow
	{
		public HomeWindow()
		{
			InitializeComponent();

			// Styling a window in a Navigation Window is a bit tricky - here we fix this issue
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = this.FindResource(typeof(Window)) });

			// Only the Backspace key gesture is removed, so Backspace no longer navigates back
			// while other back gestures stay. The loop stops right after the removal, so it does
			// not keep enumerating the changed collection.
			foreach (InputGesture gesture in NavigationCommands.BrowseBack.InputGestures)
			{
				if (gesture is KeyGesture && ((KeyGesture)gesture).DisplayString.Equals("Backspace"))
				{
					  NavigationCommands.BrowseBack.InputGestures.Remove(gesture);
					  break;
				}
			}		

			// NoInternet is checked first, so GetProductsXml is never called when offline.
			if (Global.NoInternet)
			{
                GraphicOps.AnimateSize(600, 800, AnimationMode.Fast);
                InternetErrorInfoPage page = new InternetErrorInfoPage();
				this.NavigationService.Navigate(page);
			}		
			else if (CommonOps.GetProductsXml())
			{
                DTIHomePage page = new DTIHomePage();
                this.NavigationService.Navigate(page);
			}
			else
            {
                GraphicOps.AnimateSize(600, 800, AnimationMode.Fast);
				InternetErrorInfoPage page = new InternetErrorInfoPage();
				this.NavigationService.Navigate(page);
			}
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}
	}
}
