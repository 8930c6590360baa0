/*
 * Overlay control that starts hidden. Show toggles it between visible and collapsed, so a second
 * call hides it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace BellaTo
{
	/// <summary>
	/// MaskUI.xaml 的互動邏輯
	/// </summary>
	public partial class MaskUI : UserControl
	{
		public MaskUI()
		{
			InitializeComponent();
			this.Visibility = Visibility.Hidden;
		}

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
	}
}
