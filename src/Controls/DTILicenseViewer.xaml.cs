/*
 * Shows a dialog that lists license entries as clickable rows under a Product/Key/Valid Till
 * header, with one OK button below. Each entry string is split into a product and a key, and
 * GetValidTill turns the key into a year-and-quarter label. Each row is a styled button whose
 * inner three-column grid uses the header's column widths, so the columns line up. Clicking a row
 * stores that row's key in Global.LcnsKey2InstlUninstl and closes the dialog with a true result.
 * The OK button also closes it with true but stores nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for DTILicenseViewer.xaml
    /// </summary>
    public partial class DTILicenseViewer : Window
    {
        public DTILicenseViewer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each entry in keys must have the form "product:key". An entry without a colon makes
        /// text[1] throw, and anything after a second colon is dropped. An empty list gives only
        /// the header row.
        /// </summary>
        public DTILicenseViewer(string title, List<string> keys)
        {
            InitializeComponent();
            // Sets both the window caption and the title text block, so the two show the same
            // text.
            Title = MessageBoxTitle.Text = title;
            var b = new Button();
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
            b.HorizontalAlignment = HorizontalAlignment.Center;
            b.Click += OKButton_Click;
            b.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
            b.Margin = new Thickness(0,10,0,0);
            Grid.SetColumn(b, 0);
            ButtonGrid.Children.Add(b);
            // The header columns are 150, 300 and 100 pixels wide, and the per-row grids in the
            // loop use the same widths. Changing one set without the other puts the columns out of
            // line.
            var c0 = new ColumnDefinition() { Width = new GridLength(150, GridUnitType.Pixel) };
            var c = new ColumnDefinition() { Width = new GridLength(300, GridUnitType.Pixel) };
            var c1 = new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Pixel) };            
            LicnKyGrd.ColumnDefinitions.Add(c0);
            LicnKyGrd.ColumnDefinitions.Add(c);
            LicnKyGrd.ColumnDefinitions.Add(c1);
            // Row 0 holds the header, and the loop adds one 25-pixel row per key, placing key i in
            // row i + 1.
            var r = new RowDefinition() { Height = new GridLength(25, GridUnitType.Pixel) };            
            LicnKyGrd.RowDefinitions.Add(r);
            var txt1 = new TextBlock(){Text = "Product", };
            var txt2 = new TextBlock(){Text = "Key"};
            var txt3 = new TextBlock(){ Text = "Valid Till"};
            Grid.SetColumn(txt1, 0);
            Grid.SetRow(txt1, 0);
            Grid.SetColumn(txt2, 1);
            Grid.SetRow(txt2, 0);
            Grid.SetColumn(txt3, 2);
            Grid.SetRow(txt3, 0);
            txt1.Style = txt2.Style = txt3.Style = (Style)Application.Current.Resources["TextBlockStyle"];
            txt1.Padding = new Thickness(5,2,0,0);
            txt2.Padding = txt3.Padding = new Thickness(0, 2, 0, 0);
            txt1.Width = 150;
            LicnKyGrd.Children.Add(txt1);
            LicnKyGrd.Children.Add(txt2);
            LicnKyGrd.Children.Add(txt3);
            for (int i= 0;i<keys.Count;i++)
            {
                var brdr = new Border();
                brdr.Style = (Style)Application.Current.Resources["LicenseBorderStyle"];
                var btn = new Button();
                var gr = new Grid();
                var c2 = new ColumnDefinition() { Width = new GridLength(150, GridUnitType.Pixel) };
                var c3 = new ColumnDefinition() { Width = new GridLength(300, GridUnitType.Pixel) };
                var c4 = new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Pixel) };
                gr.ColumnDefinitions.Add(c2);
                gr.ColumnDefinitions.Add(c3);
                gr.ColumnDefinitions.Add(c4);                
                gr.RowDefinitions.Add(new RowDefinition());
                string[] text = keys[i].Split(':');
                var txt4 = new TextBlock() { Text = text[0].Trim() };
                txt4.TextAlignment = TextAlignment.Left;
                // LicenseKeyButton_Click finds the key by the "KeyTextblk" name prefix, so only
                // this text block in the row may carry it.
                var txt5 = new TextBlock() { Name="KeyTextblk"+i, Text = text[1].Trim()};
                var txt6 = new TextBlock(){Text = GetValidTill(txt5.Text)};
                txt4.Style = txt5.Style = txt6.Style = (Style)Application.Current.Resources["TextBlockStyle"];
                txt4.Padding = new Thickness(5, 2, 0, 0);
                txt5.Padding = txt6.Padding = new Thickness(0, 2, 0, 0);                
                Grid.SetRow(txt4, 0);
                Grid.SetRow(txt5, 0);
                Grid.SetColumn(txt4, 0);
                Grid.SetColumn(txt5, 1);
                Grid.SetRow(txt6, 0);
                Grid.SetColumn(txt6, 2);                
                gr.Children.Add(txt4);
                gr.Children.Add(txt5);
                gr.Children.Add(txt6);
                btn.Content = gr;                
                btn.Style = (Style)Application.Current.Resources["LicenseKeyButtonStyle"];
                brdr.Child = btn;
                btn.Click += LicenseKeyButton_Click;
                // Creates a new RowDefinition for every key, because a definition can belong to
                // only one grid collection.
                r = new RowDefinition() { Height = new GridLength(25, GridUnitType.Pixel) };
                
                LicnKyGrd.RowDefinitions.Add(r);
                Grid.SetRow(brdr, i + 1);
                Grid.SetColumn(brdr, 0);
                // The border spans all three columns, so the whole row is one button laid out by
                // its inner grid.
                Grid.SetColumnSpan(brdr, 3);
                LicnKyGrd.Children.Add(brdr);
            }
        }

        /// <summary>
        /// Builds the label from the first dash-separated segment of the key. Its third character
        /// is the quarter, and its fourth and fifth characters are a two-digit year, which gets
        /// "20" in front and is increased by one. For example, the segment "ab412" gives "412",
        /// year 2012 and quarter 4, and returns "2013 Q4". A segment shorter than five characters,
        /// or year characters that are not digits, make this throw.
        /// </summary>
        private string GetValidTill(string key)
        {
            var key2 = key.Split('-')[0].Trim().Substring(2, 3);
            var updatedYear = "20"+ key2.Substring(1, 2);
            var quater = key2.Substring(0, 1);
            return (Int32.Parse(updatedYear) + 1).ToString() + ' ' +'Q' + quater;            
        }

        private void LicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the key back from the clicked button's inner grid, so no index has to be
            // stored per button. If no text block matches, FirstOrDefault gives null and the .Text
            // access throws.
            Global.LcnsKey2InstlUninstl = ((Grid)((Button)sender).Content).Children.OfType<TextBlock>().Where((t) => t.Name.StartsWith("KeyTextblk")).FirstOrDefault().Text;
            DialogResult = true;
        }
        /// <summary>
        /// Setting DialogResult throws InvalidOperationException when the window was not opened
        /// with ShowDialog. In that case the catch shuts down the whole application, not just this
        /// window.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
