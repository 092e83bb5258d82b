/*
 * Shows a modal message box whose message sits inside a scroll viewer, with the title and message
 * written to text blocks in the template. The constructor fills ButtonGrid with one, two or three
 * buttons, giving each button its own column, according to the MessageBoxButton value. The first
 * button closes the dialog with a true result and every other button closes it with false, so
 * callers tell them apart by ShowDialog's return value. A title of exactly "Error" is drawn in red
 * at normal weight, and DownloadControl opens its error boxes with that title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Installers.Ultimate.Controls
{
    public partial class DTIMessageBoxWithScrollBar : Window
    {
        #region ClassProperties
        /// <summary>
        /// Hides Window.Title with new, so this setter changes only the title text block. Code that
        /// holds the object as a Window reaches the base caption instead.
        /// </summary>
        public new string Title
        {
            get { return MessageBoxTitle.Text; }
            set { MessageBoxTitle.Text = value; }
        }

        public string Message
        {
            get { return MessageBoxMessage.Text; }
            set { MessageBoxMessage.Text = value; }
        }
        #endregion ClassProperties        
        /// <summary>
        /// Adds no buttons, so ButtonGrid stays as the template defines it.
        /// </summary>
        public DTIMessageBoxWithScrollBar()
        {
            InitializeComponent();            
        }

        public DTIMessageBoxWithScrollBar(string title, string message, MessageBoxButton button, bool scrollBarVisibility = true)
        {
            InitializeComponent();        
            msgScrollBar.VerticalScrollBarVisibility = scrollBarVisibility
                    ? ScrollBarVisibility.Visible
                    : ScrollBarVisibility.Hidden;
            Title = title;
            Message = message;
            // The match is exact and case-sensitive, so a title such as "error" keeps the default
            // styling.
            if(title == "Error")
            {
                MessageBoxTitle.FontWeight = FontWeights.Normal;
                MessageBoxTitle.Foreground = new SolidColorBrush(Colors.Red);                
            }
                
            if (button == MessageBoxButton.OK)
            {
                // A single centered button in one column closes the dialog with true.
                var b = new Button();                
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                b.HorizontalAlignment = HorizontalAlignment.Center;
                b.Click += OKButton_Click;
                b.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                Grid.SetColumn(b, 0);
                ButtonGrid.Children.Add(b);

            }
            else if(button == MessageBoxButton.OKCancel)
            {
                // OKCancel and YesNo build the same two-column layout: column 0 returns true and
                // column 1 returns false.
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                var b1 = new Button { HorizontalAlignment = HorizontalAlignment.Center };
                b1.Click += OKButton_Click;
                b1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                Grid.SetColumn(b1, 0);
                ButtonGrid.Children.Add(b1);
                var b2 = new Button();
                b2.HorizontalAlignment = HorizontalAlignment.Center;
                b2.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                b2.Click += CancelButton_Click;
                Grid.SetColumn(b2, 1);
                ButtonGrid.Children.Add(b2);
            }
            else if (button == MessageBoxButton.YesNo)
            {
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                var b1 = new Button { HorizontalAlignment = HorizontalAlignment.Center };
                b1.Click += OKButton_Click;
                b1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                Grid.SetColumn(b1, 0);
                ButtonGrid.Children.Add(b1);
                var b2 = new Button();
                b2.HorizontalAlignment = HorizontalAlignment.Center;
                b2.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                b2.Click += CancelButton_Click;
                Grid.SetColumn(b2, 1);
                ButtonGrid.Children.Add(b2);
            }
            else if (button == MessageBoxButton.YesNoCancel)
            {
                // Builds three columns in which the first button returns true and the second and
                // third both return false. A caller therefore cannot tell No from Cancel by the
                // dialog result.
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { });
                var b1 = new Button { HorizontalAlignment = HorizontalAlignment.Center };
                b1.Click += OKButton_Click;
                b1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                Grid.SetColumn(b1, 0);
                ButtonGrid.Children.Add(b1);
                var b2 = new Button();
                b2.HorizontalAlignment = HorizontalAlignment.Center;
                b2.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                b2.Click += CancelButton_Click;
                Grid.SetColumn(b2, 1);
                ButtonGrid.Children.Add(b2);
                var b3 = new Button();
                b3.HorizontalAlignment = HorizontalAlignment.Center;
                b3.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                b3.Click += CancelButton_Click;
                Grid.SetColumn(b3, 2);
                ButtonGrid.Children.Add(b3);

            }  

            
            
        }        

        #region Events
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            // Assigning false closes a dialog opened with ShowDialog and makes that call return
            // false.
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult throws if the window was not shown modally. The catch then
            // shuts down the application instead of closing only this box.
            try
            {
                DialogResult = true;
            }
            catch (Exception)
            {
                Application.Current.Shutdown();                
            }            
        }
        #endregion Events


    }
}
