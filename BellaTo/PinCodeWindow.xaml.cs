/*
 * Shows a PIN code in a themed window, then swaps to a success panel that fades the window out and
 * closes it. The constructor fills in the text and applies scaling, right-to-left layout, and the
 * theme and model image styles. UpdatePinCode can be called from other threads to change the code,
 * while SetPinCodeVisibility and StartAnimation switch between the two panels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using BellaTo.Properties;

namespace BellaTo
{
    /// <summary>
    /// Interaction logic for PinCodeWindow.xaml
    /// </summary>
    public partial class PinCodeWindow : Window
    {
        public PinCodeWindow(string strPinCode = "")
        {
            InitializeComponent();
            tb_PincodeContent.Text = strPinCode;
            // Replaces the placeholder token in the XAML description with the configured model
            // name; if the token is absent, the text is left unchanged.
            tb_Description.Text = tb_Description.Text.Replace("%Dorrilix One%", SettingCommon.MODELNAME);
            if (MainWindow.ScaleRate != 1.0)
            {
                this.ScalePinWnd.ScaleX = MainWindow.ScaleRate;
                this.ScalePinWnd.ScaleY = MainWindow.ScaleRate;
            }
            //Mdoel and Theme
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                // For a culture such as ar-SA the parent is ar, which upper-cases to AR, so every
                // Arabic locale gets right-to-left layout.
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            title.Text = SettingCommon.APPLICATIONNAME;
            Theme th = MainWindow.GetTheme();
            // HelloKitty picks the pink style set and text colour; every other theme falls through
            // to the default set.
            if (th == Theme.HelloKitty)
            {
                img_icon.Style = (Style)Application.Current.FindResource("Logo_Kitty");
                btn_minimize.Style = (Style)Application.Current.FindResource("Minimize_Large_Pink");
                btn_close.Style = (Style)Application.Current.FindResource("CloseWindow_pink");
                img_Dorrilix.Style = (Style)Application.Current.FindResource("Dorrilix_HelloKitty_on");
                img_Connection.Style = (Style)Application.Current.FindResource("Connection_HelloKitty");
                img_Mobile.Style = (Style)Application.Current.FindResource("Remote_HelloKitty_on");
                tb_PincodeContent.Foreground = new SolidColorBrush(Color.FromRgb(0xF4, 0x9C, 0xC3));
            }
            else
            {
                img_icon.Style = (Style)Application.Current.FindResource("Logo");
                btn_minimize.Style = (Style)Application.Current.FindResource("Minimize_Large");
                btn_close.Style = (Style)Application.Current.FindResource("CloseWindow");
                img_Dorrilix.Style = (Style)Application.Current.FindResource("Dorrilix_on");
                img_Connection.Style = (Style)Application.Current.FindResource("Connection");
                img_Mobile.Style = (Style)Application.Current.FindResource("Remote_on");
                tb_PincodeContent.Foreground = new SolidColorBrush(Color.FromRgb(0x85, 0xB3, 0x3F));
            }
            // This runs after the theme block, so for Batman, Superman and Bianco the Dorrilix
            // image style overrides the theme's choice; other models keep the theme image.
            switch (MainWindow.GetModel())
            {
                case Model.Batman:
                case Model.Superman:
                    img_Dorrilix.Style = (Style)Application.Current.FindResource("Dorrilix_Batman_on");
                    break;
                case Model.Bianco:
                    img_Dorrilix.Style = (Style)Application.Current.FindResource("Dorrilix_Bianco_on");
                    break;
            }

        }
        public void UpdatePinCode(string strPinCode)
        {
            // Dispatcher.Invoke runs the update on the window's UI thread and blocks the caller
            // until it finishes, so worker threads can call this; any exception inside is
            // swallowed.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    tb_PincodeContent.Text = strPinCode;
                }
                catch (Exception)
                {
                }
            });
        }
        public void SetPinCodeVisibility()
        {
            sp_PinCode.Visibility = Visibility.Visible;
            sp_SuccessPair.Visibility = Visibility.Hidden;
        }
        public void StartAnimation()
        {
            // Hidden, unlike Collapsed, keeps the PIN panel's layout space, so the window does not
            // resize when the panels swap.
            sp_PinCode.Visibility = Visibility.Hidden;
            sp_SuccessPair.Visibility = Visibility.Visible;
            var fadeOut = new DoubleAnimation();
            // The fade waits 4 seconds, then takes 1.5 seconds to go from opacity 1 to 0, so
            // OnAnimationComplete closes the window about 5.5 seconds after this call.
            fadeOut.BeginTime = TimeSpan.FromSeconds(4);
            fadeOut.Duration = TimeSpan.FromSeconds(1.5);
            fadeOut.From = 1;
            fadeOut.To = 0;
            fadeOut.Completed += OnAnimationComplete;
            BeginAnimation(Window.OpacityProperty, fadeOut);
        }

        private void OnAnimationComplete(object sender, EventArgs eventArgs)
        {
            Close();
        }

        private void btn_minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
                // If the main window is hidden once this window has closed, the process exits with
                // code 0.
                if (Application.Current.MainWindow.Visibility == Visibility.Hidden)//P20170309-01152 when click close exit application when hide window
                {
                    System.Environment.Exit(0);
                }
            }
            catch (Exception)
            {
               
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Topmost and then clearing it raises the window above the others once,
            // without keeping it pinned on top.
            Topmost = true;
            Topmost = false;
        }
    }
}
