/*
 * Builds one tutorial page from its constructor arguments: the constructor stores them and calls
 * UpdateUI once, which applies the image style and the description text.
 */
using System.Windows;

namespace BellaTo
{
    /// <summary>
    /// One page of the Smart Control tutorial: an image from the application styles and its
    /// description.
    /// </summary>
    public partial class SmartControlPlgInfo : System.Windows.Controls.UserControl
    {
        private string _strDescription;
        private string _strResourceKeyName;
        private SmartControlManager.SmartControlTiles _iIndex;
        private SmartControlPlg _pParent;

        public SmartControlPlgInfo(string description, string resourceKeyName, SmartControlManager.SmartControlTiles index, SmartControlPlg parent)
        {
            InitializeComponent();
            this._strDescription = description;
            this._strResourceKeyName = resourceKeyName;
            this._iIndex = index;
            this._pParent = parent;
            UpdateUI();
        }

        private void UpdateUI()
        {
            // FindResource throws when the key isn't in the application resources; the catch then
            // leaves both the image and the text at their XAML defaults, because the text is set
            // after the style.
            try
            {
                img_Content.Style = (Style)Application.Current.FindResource(_strResourceKeyName);
                tb_Description.Text = _strDescription;
            }
            catch
            {
            }
        }
    }
}
