/*
 * Loading window whose layout direction, background and button styles depend on the UI culture and
 * on the theme from MainWindow. Closing it notifies Event_Click_Close subscribers before the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BellaTo
{
	/// <summary>
	/// LoadingWnd.xaml 的互動邏輯
	/// </summary>
	public partial class LoadingWnd : Window
	{
		public event EventHandler<RoutedEventArgs> Event_Click_Close;

		public LoadingWnd()
		{
			InitializeComponent();

			// The parent of a specific culture such as ar-EG is ar, so any Arabic UI culture
			// switches the window to right-to-left.
			if (CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
			{
				this.FlowDirection = FlowDirection.RightToLeft;
			}
			Theme theme = MainWindow.GetTheme();
			if (theme == Theme.HelloKitty)
			{
				this.Background = (Brush)this.FindResource("img_LoadingWndBG_HelloKitty");

				btn_close.Style = (Style)Application.Current.FindResource("CloseWindowSmall_Pink");

				btn_minimize.Style = (Style)Application.Current.FindResource("Minimize_Small_Pink");
			}
			else
			{
				this.Background = (Brush)this.FindResource("img_LoadingWndBG");

				btn_close.Style = (Style)Application.Current.FindResource("CloseWindowSmall");

				btn_minimize.Style = (Style)Application.Current.FindResource("Minimize_Small");
			}
		}

		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Subscribers run before Close. If raising the event throws, the catch swallows
				// the exception and the window stays open.
				Event_Click_Close(sender, e);

				this.Close();
			}
			catch
			{ }
		}

		private void btn_minimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

	}
}
