using System.Windows;
using System.Windows.Controls;

namespace BellaTo
{
    /// <summary>
    /// The settings panel over the portal's mask: the application name and version, and a close
    /// button that hides the panel and its mask.
    /// </summary>
    public partial class SettingUI : UserControl
    {
        private MaskUI _pMaskUI;

        public SettingUI(MaskUI mask)
        {
            InitializeComponent();
            _pMaskUI = mask;
            // Starts Hidden, like the mask it sits on.
            this.Visibility = Visibility.Hidden;

            tb_AppName.Text = SettingCommon.APPLICATIONNAME;
            tb_Version.Text = CheckEnvironment.Instance.GetAppVersion();
            if (MainWindow.GetTheme() == Theme.HelloKitty)
                btn_Close.Style = (Style)Application.Current.FindResource("CloseWindowSmall_Pink");
            else
                btn_Close.Style = (Style)Application.Current.FindResource("CloseWindowSmall");
        }

        /// <summary>
        /// Toggles: a visible panel collapses, otherwise it becomes visible.
        /// </summary>
        public void Show()
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            _pMaskUI.Visibility = Visibility.Collapsed;
        }
    }
}
