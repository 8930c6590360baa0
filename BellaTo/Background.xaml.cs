/*
 * Loads a style dictionary chosen by brand and screen DPI into this control the first time it
 * loads. It also shrinks the fixed grid row and column sizes by the DPI scale. If the chosen style
 * file cannot be loaded, it falls back to the 96 DPI Alririo file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogDebug;

namespace BellaTo
{
	public partial class Background : UserControl
	{
		/// <summary>
		/// Makes LoadResource run once. Loaded can fire again, and a second run would divide the
		/// grid sizes a second time.
		/// </summary>
		private bool _bCheckResource = false;

		public Background()
		{
			this.InitializeComponent();
		}

		private void Background_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!_bCheckResource)
			{
				LoadResource();
			}
		}

		private void LoadResource()
		{
			_bCheckResource = true;

			int iDPI = 96;
			string strDPI = "96";
			string strBrand = "Alririo";
			double dScale = 1.0;
			/// 切換Style檔
			ResourceDictionary dictionaryStyle = new ResourceDictionary();
            // These calls run outside the try, so their exceptions leave LoadResource with the
            // flag already set.
            iDPI = CheckEnvironment.Instance.CheckDPI();
            strDPI = iDPI.ToString();
            strBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
			try
			{
				// The file name is the brand without spaces plus the DPI. Brand "Alririo" at 120
				// DPI gives "AlririoStyle_120.xaml". Setting Source loads at once, so a missing
				// file throws here and the 96 DPI style is used instead.
				dictionaryStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/" + strBrand + "Style_" + strDPI + ".xaml");
			}
			catch (Exception ex)
			{
				dictionaryStyle.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoStyle_96.xaml");
				Log.e("[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iDPI + ".xaml", ex);
			}
			// Maps DPI to a scale factor; any other DPI keeps 1.0 and leaves the sizes unchanged.
			switch (iDPI)
			{
				case 96:
					dScale = 1.0;
					break;
				case 120:
					dScale = 1.25;
					break;
				case 144:
					dScale = 1.5;
					break;
				case 192:
					dScale = 2.0;
					break;
			}
			foreach (var rowDefinition in this.gdBackground.RowDefinitions)
            {
                if (rowDefinition.Height.IsAbsolute)
                {
                    // At 120 DPI a 100-unit row becomes 80; star and Auto sizes are skipped.
                    rowDefinition.Height = new GridLength(rowDefinition.Height.Value / dScale);
                    
                }
            }
            foreach (var columnDefinition in this.gdBackground.ColumnDefinitions)
            {
                if (columnDefinition.Width.IsAbsolute)
                {
                    columnDefinition.Width = new GridLength(columnDefinition.Width.Value / dScale);
                    
                }
            }
			/// 注入序列
			if (this.Resources.MergedDictionaries.Count > 0)
			{
				// Clearing first keeps a single style dictionary in the merged set.
				this.Resources.MergedDictionaries.Clear();
			}
			if (dictionaryStyle != null)
			{
				this.Resources.MergedDictionaries.Add(dictionaryStyle);
			}
		}
	}
}
